using System;

namespace Tellerix.Application
{
    /// <summary>
    /// Used to abstract the view to control by the controller.  This is the interface contract of the view.
    /// </summary>
    public interface IAboutBoxView
    {
        /// <summary>
        /// Fired when the OK button is clicked.
        /// </summary>
        event EventHandler OkClicked;

        /// <summary>
        /// Control the header text on the window.
        /// </summary>
        string Header { get; set; }

        /// <summary>
        /// Control the product name displayed on the window
        /// </summary>
        string ProductName { get; set; }
        
        /// <summary>
        /// Control the version string on the window.
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// Control the copyright text displayed on the window.
        /// </summary>
        string Copyright { get; set; }

        /// <summary>
        /// Triggered when the help link is clicked on the UI
        /// </summary>
        event EventHandler HelpClicked;

        /// <summary>
        /// Occurs when TermsofUse text is clicked.
        /// </summary>
        event EventHandler TermsofUseClicked;

        /// <summary>
        /// Control the outlook trademark text displayed on the window.
        /// </summary>
        string OutlookTrademark { get; set; }

        /// <summary>
        /// Launches a browser on the passed url.
        /// </summary>
        /// <param name="uri">Uri to be launched</param>
        void LaunchBrowser(Uri uri);

        /// <summary>
        /// Allows showing a popup error message
        /// </summary>
        /// <param name="message">Message to appear in the popup</param>
        void ShowErrorPopupMessage(string message);

        /// <summary>
        /// Used to control the closing of the about box.
        /// </summary>
        void ExitView();
    }
}
