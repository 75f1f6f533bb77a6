using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Tellerix.Application
{
    /// <summary>
    /// Web browser events used to catch navigation errors.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
    public interface IDWebBrowserEvents2
    {
        /// <summary>
        /// Fired when a navigation fails.
        /// </summary>
        /// <param name="dispatchInterface">Browser object</param>
        /// <param name="url">Url that failed</param>
        /// <param name="frame">Frame name</param>
        /// <param name="statusCode">Status code</param>
        /// <param name="cancel">Whether to cancel the navigation</param>
        [DispId(271)]
        [SuppressMessage("Microsoft.Design", "CA1045", Justification = "Need reference parameters for NavigateError.")]
        void NavigateError(
            [In, MarshalAs(UnmanagedType.IDispatch)] object dispatchInterface,
            [In] ref string url,
            [In] ref string frame,
            [In] ref string statusCode,
            [In, Out] ref bool cancel);
    }
}
