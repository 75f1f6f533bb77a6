using Tellerix.Common.Configuration;

namespace Tellerix.AddinCommon
{
    /// <summary>
    /// Gives access to the cached add-in configuration and a way to clear it.
    /// </summary>
    public interface IAddinConfigProvider
    {
        /// <summary>
        /// Use it to get Configuration info.
        /// </summary>
        IAddInConfiguration Configuration { get; }

        /// <summary>
        /// Refresh the configuration - presumably because we know something changed.
        /// </summary>
        void RefreshConfiguration();
    }
}
