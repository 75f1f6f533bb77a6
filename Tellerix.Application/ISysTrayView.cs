using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace Tellerix.Application
{
    /// <summary>
    /// Contract of the system tray view.
    /// </summary>
    public interface ISysTrayView
    {
        /// <summary>
        /// Fired when exit is clicked.
        /// </summary>
        event EventHandler ExitClicked;

        /// <summary>
        /// Fired when settings is clicked.
        /// </summary>
        event EventHandler SettingsClicked;

        /// <summary>
        /// Fired when the balloon tip is clicked.
        /// </summary>
        event EventHandler BalloonTipClicked;

        /// <summary>
        /// Fired when sync now is clicked.
        /// </summary>
        event EventHandler SyncNowClicked;

        /// <summary>
        /// Fired when view log is clicked.
        /// </summary>
        event EventHandler ViewLogClicked;

        /// <summary>
        /// Fired when about is clicked.
        /// </summary>
        event EventHandler AboutClicked;

        /// <summary>
        /// Fired when help is clicked.
        /// </summary>
        event EventHandler HelpClicked;

        /// <summary>
        /// Fired when hide alerts is clicked.
        /// </summary>
        event EventHandler HideAlertsClicked;

        /// <summary>
        /// Fired when sync status is clicked.
        /// </summary>
        event EventHandler SyncStatusClicked;

        /// <summary>
        /// Fired when view my configuration is clicked.
        /// </summary>
        event EventHandler ViewMyConfigurationClicked;

        /// <summary>
        /// Fired when the Outlook queue is clicked.
        /// </summary>
        event EventHandler OutlookQueueClicked;

        /// <summary>
        /// Fired when the tray icon is double clicked.
        /// </summary>
        event EventHandler SystemTrayIconDoubleClicked;

        /// <summary>
        /// Whether alerts are enabled.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044", Justification = "Since this property gets translated, there is no getter")]
        bool AlertsEnabled { set; }

        /// <summary>
        /// Whether sync now is enabled.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044", Justification = "Since this property gets translated, there is no getter")]
        bool SyncNowEnabled { set; }

        /// <summary>
        /// Whether the sync menu is visible.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044", Justification = "Since this property gets translated, there is no getter")]
        bool SyncMenuVisible { set; }

        /// <summary>
        /// Whether settings are enabled.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044", Justification = "Since this property gets translated, there is no getter")]
        bool SettingsEnabled { set; }

        /// <summary>
        /// Tag of the current balloon tip.
        /// </summary>
        object BalloonTipTag { get; }

        /// <summary>
        /// Activates the open forms.
        /// </summary>
        void ActivateOpenForms();

        /// <summary>
        /// Shows the settings.
        /// </summary>
        /// <returns>Window handle</returns>
        IntPtr ShowSettings();

        /// <summary>
        /// Closes the view.
        /// </summary>
        void ExitView();

        /// <summary>
        /// Sets the last sync status.
        /// </summary>
        /// <param name="value">Status text</param>
        /// <param name="toolTipText">Tool tip text</param>
        /// <param name="clickActionEnabled">Whether clicking is enabled</param>
        void SetLastSyncStatus(string value, string toolTipText, bool clickActionEnabled);

        /// <summary>
        /// Shows the about box.
        /// </summary>
        void ShowAbout();

        /// <summary>
        /// Updates the hide alerts tool tip.
        /// </summary>
        /// <param name="alertsEnabled">Whether alerts are enabled</param>
        void UpdateHideAlertsToolTip(bool alertsEnabled);

        /// <summary>
        /// Shows a balloon message.
        /// </summary>
        /// <param name="alertType">Alert type</param>
        /// <param name="caption">Caption</param>
        /// <param name="message">Message</param>
        /// <param name="tag">Tag</param>
        void ShowBalloonMessage(AlertType alertType, string caption, string message, object tag);

        /// <summary>
        /// Shows a popup error message.
        /// </summary>
        /// <param name="message">Message</param>
        void ShowPopupErrorMessage(string message);

        /// <summary>
        /// Shows the error list.
        /// </summary>
        /// <param name="application">Application</param>
        void ShowErrorList(SyncApplication application);

        /// <summary>
        /// Launches a browser on the passed url.
        /// </summary>
        /// <param name="url">Url</param>
        void LaunchBrowser(Uri url);

        /// <summary>
        /// Launches a text file.
        /// </summary>
        /// <param name="path">Path</param>
        void LaunchTextFile(string path);

        /// <summary>
        /// Sets the hover text.
        /// </summary>
        /// <param name="message">Message</param>
        void SetHoverText(string message);

        /// <summary>
        /// Sets the tray icon.
        /// </summary>
        /// <param name="icon">Icon</param>
        void SetSysTrayIcon(Icon icon);
    }
}
