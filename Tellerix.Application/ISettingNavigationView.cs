using System;
using System.Windows.Forms;

namespace Tellerix.Application
{
    /// <summary>
    /// Contract of the view hosting the settings pages.
    /// </summary>
    public interface ISettingNavigationView
    {
        /// <summary>
        /// Fired when cancel is clicked.
        /// </summary>
        event FormClosingEventHandler CancelClicked;

        /// <summary>
        /// Fired when change user is clicked.
        /// </summary>
        event EventHandler ChangeUserClicked;

        /// <summary>
        /// Fired when the view is closed.
        /// </summary>
        event FormClosedEventHandler Closed;

        /// <summary>
        /// User name.
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// Server url.
        /// </summary>
        Uri ServerUrl { get; set; }

        /// <summary>
        /// Shows a popup error message.
        /// </summary>
        /// <param name="message">Message</param>
        void ShowErrorPopupMessage(string message);

        /// <summary>
        /// Shows a message with OK and cancel buttons.
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>True if OK was clicked</returns>
        bool ShowOkCancelMessage(string message);

        /// <summary>
        /// Closes the views.
        /// </summary>
        void ExitViews();

        /// <summary>
        /// Launches a browser on the passed url.
        /// </summary>
        /// <param name="url">Url</param>
        void LaunchBrowser(Uri url);

        /// <summary>
        /// Flashes the view.
        /// </summary>
        void Flash();

        /// <summary>
        /// Checks whether change user is enabled.
        /// </summary>
        /// <returns>True if enabled</returns>
        bool IsChangeUserEnabled();

        /// <summary>
        /// Enables change user.
        /// </summary>
        /// <param name="currentUser">Current user</param>
        /// <param name="currentUrl">Current url</param>
        void SetChangeUserEnabled(string currentUser, Uri currentUrl);

        /// <summary>
        /// Disables change user.
        /// </summary>
        void SetChangeUserDisabled();
    }
}
