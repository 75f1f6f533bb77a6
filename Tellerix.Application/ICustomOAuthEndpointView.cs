using System;

namespace Tellerix.Application
{
    /// <summary>
    /// Abstract the view that enables user to input custom endpoint and select sandbox to control by the controller.
    /// This is the interface contract of the view.
    /// </summary>
    public interface ICustomOAuthEndpointView
    {
        /// <summary>
        /// Fired when the OK button is clicked.
        /// </summary>
        event EventHandler OkClicked;

        /// <summary>
        /// Fired when the cancel button or close button is clicked.
        /// </summary>
        event EventHandler CancelClicked;

        /// <summary>
        /// The endpoint entered into the text box.
        /// </summary>
        string Endpoint { get; set; }

        /// <summary>
        /// Used to control whether error message is presented.
        /// </summary>
        bool HasError { get; set; }

        /// <summary>
        /// Used to close the view.
        /// </summary>
        void Close();
    }
}
