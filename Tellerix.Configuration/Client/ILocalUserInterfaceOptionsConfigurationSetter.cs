using System;
using System.Drawing;

namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// An interfaces for writing user interface preferences like wether or not the settings wizard has been shown.
    /// </summary>
    public interface ILocalUserInterfaceOptionsConfigurationSetter : IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether the settings wizard has been shown before.
        /// </summary>
        bool WizardShown
        {
            // The settings wizard is shown only while this is false.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the about box location, this value returns null if the user hasn't moved the about box.
        /// </summary>
        Point? AboutBoxLocation
        {
            // Null means the window was never moved, so it opens at its default position.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the location of the settings wizard windows.
        /// </summary>
        /// <value>The settings wizard windows location.</value>
        Point? SettingsWizardLocation
        {
            // As with the about box, null means no saved position.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the location and size of the error details windows.
        /// </summary>
        /// <value>The error details windows size.</value>
        WindowsLocation ErrorDetailsWindowsLocation
        {
            // This is not nullable, unlike the positions above, and holds both size and location.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [welcome message shown].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [welcome message shown]; otherwise, <c>false</c>.
        /// </value>
        bool WelcomeMessageShown
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the product upgrade notification date. Sets the date that the client was
        /// last notified about a new upgrade.
        /// </summary>
        /// <value>The product upgrade notification date.</value>
        DateTime ProductUpgradeNotificationDate
        {
            // This records when the user was last told about an upgrade, and it spaces out repeat
            // notices.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the product upgrade notification online version, only used when determining if
        /// we need to tray notification users or not (only notify users of new version if not-yet-dissmissed)
        /// </summary>
        /// <value>The product upgrade notification online version.</value>
        string ProductUpgradeNotificationOnlineVersion
        {
            // A notice is shown only when the version online differs from this one, so a version
            // the user dismissed is not shown again.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable Alerts
        /// </summary>
        /// <value>
        /// 	<c>true</c> if alerts are enabled; otherwise, <c>false</c>.
        /// </value>
        bool AlertsEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the first sync message has been shown before
        /// </summary>
        bool FirstTimeSyncMessageShown
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag indicating the association queue that lead to auto-open of the quick association
        /// queue window because there was data in this queue and, thus, links.
        /// </summary>
        AssociationQueueLinkState LastAssociationQueueLinkState
        {
            // This records which queue last opened the quick association window; None means
            // auto-open is suppressed.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the last user selected o auth server drop down list value.
        /// </summary>
        /// <value>The last user selected o auth server.</value>
        string LastUserSelectedOAuthServerDropDownListValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the date the next private setting reminder message should appear
        /// </summary>
        DateTime PrivateRecordSyncSettingReminderDate
        {
            // The private-records reminder stays hidden until this date.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [sync private records setting visited].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [sync private records setting visited]; otherwise, <c>false</c>.
        /// </value>
        bool PrivateRecordSyncSettingVisited
        {
            // Once the user has visited the setting, the reminder has no further purpose.
            get;
            set;
        }

    }
}
