/*
 * Keeps per-user interface settings as named values: message-shown flags, reminder and
 * upgrade-notice dates, a remembered drop-down value, dialog positions and one window's geometry.
 * The constructor builds a database store and a registry store and wraps both in a composite
 * store, through which every property reads and writes. Each getter turns a missing value into a
 * default constant or a computed date. The private helpers spread positions and window geometry
 * over several integer keys. Every accessor first calls CheckObjectDisposed, so the object cannot
 * be used once Dispose has run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Tellerix.Common.Configuration;
using Tellerix.Util.Common;

namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// Implements the setter interface, so one instance serves both reading and writing; Dispose
    /// releases its database store.
    /// </summary>
    internal sealed class LocalUserInterfaceOptionsConfiguration : ILocalUserInterfaceOptionsConfigurationSetter, IDisposable
    {
        #region Private Constants

        /// <summary>
        /// Fallbacks used when a key has never been stored: a fresh profile reports the wizard,
        /// welcome and first-sync messages as not yet shown, but treats the private sync setting
        /// page as already visited and alerts as on.
        /// </summary>
        private const bool DefaultWizardShown = false;
        private const bool DefaultWelcomeMessageShown = false;
        private const bool DefaultFirstTimeSyncMessageShown = false;
        private const bool DefaultPrivateSyncSettingPageVisited = true;
        private const bool DefaultAlertsEnabled = true;
        /// <summary>
        /// Returned by LastAssociationQueueLinkState when no integer is stored under its key.
        /// </summary>
        private const AssociationQueueLinkState DefaultAssociationQueueLinkState =
        AssociationQueueLinkState.ContactQueue;

        /// <summary>
        /// Stored key strings; lookups match on the string, so editing one leaves values saved
        /// under the old string unread. Several constants differ from their strings, e.g. the
        /// page-visited key is stored as PrivateRecordSyncSettingReminderShown.
        /// </summary>
        private const string PrivateRecordSyncSettingReminderDateIdentifier = "PrivateRecordSyncSettingReminderDate";
        private const string PrivateRecordSyncSettingPageVisitedIdentifier = "PrivateRecordSyncSettingReminderShown";
        private const string ProductUpgradeNotificationDateIdentifier = "ProductUpgradeNotificationDateIdentifier";

        private const string ProductUpgradeNotificationOnlineVersionIdentifier =
        "ProductUpgradeNotificationOnlineVersionIdentifier";

        private const string LastUserSelectedOAuthServerDropDownListValueIdentifier =
        "LastUserSelectedOAuthServerDropDownListValue";

        private const string WizardShownIdentifier = "WizardShown";
        private const string WelcomeMessageShownIdentifier = "WelcomeMessageShown";
        private const string FirstTimeSyncMessageShownIdentifier = "FirstTimeSyncMessageShown";
        private const string AlertsEnabledIdentifier = "AlertsEnabled";
        private const string AboutBoxLocationXIdentifier = "AboutBoxLocationX";
        private const string AboutBoxLocationYIdentifier = "AboutBoxLocationY";
        private const string SettingsWizardLocationXIdentifier = "SettingsWizardLocationX";
        private const string SettingsWizardLocationYIdentifier = "SettingsWizardLocationY";
        private const string ErrorDetailsIdentifier = "ErrorDetailsLocationX";
        /// <summary>
        /// Suffixes the window-location helpers append to a base key, so one window uses five keys;
        /// with base ErrorDetailsLocationX the width key becomes ErrorDetailsLocationXSizeWidth.
        /// </summary>
        private const string LocationIdentifierXSuffix = "LocationX";
        private const string LocationIdentifierYSuffix = "LocationY";
        private const string WidthIdentifierSuffix = "SizeWidth";
        private const string HeightIdentifierSuffix = "SizeHeight";
        private const string WindowStateIdentifierSuffix = "WindowState";
        private const string AssociationQueueLinkIdentifier = "AssociationQueueLink";

        /// <summary>
        /// Default reminder date: the date part of the largest DateTime converted to UTC, a
        /// midnight that lies after any real date.
        /// </summary>
        private static readonly DateTime DefaultPrivateSyncSettingsNextReminder =
        DateTime.MaxValue.ToUniversalTime().Date;

        #endregion

        #region Private Instance Fields

        /// <summary>
        /// All property reads and writes go through this composite of the registry and database
        /// stores.
        /// </summary>
        private readonly INameValueConfigurationPersistence compositeNameValueDatabasePersistence;
        /// <summary>
        /// Held with its concrete type because SetPoint and SetWindowsLocation call RemoveField on
        /// it directly and Dispose releases it.
        /// </summary>
        private readonly NameValueConfigurationDatabasePersistence databaseNameValueDatabasePersistence;
        private readonly INameValueConfigurationPersistence registryNameValueDatabasePersistence;
        /// <summary>
        /// Set by Dispose and tested by CheckObjectDisposed; never reset.
        /// </summary>
        private bool disposed;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Both stores take their location from BootstrapConfiguration. The composite's list holds
        /// the registry store first and the database store second, and the database store is also
        /// passed as its own argument.
        /// </summary>
        public LocalUserInterfaceOptionsConfiguration()
        {
            databaseNameValueDatabasePersistence =
            new NameValueConfigurationDatabasePersistence(
            BootstrapConfiguration.Instance.ConfigurationTableName);
            registryNameValueDatabasePersistence =
            new NameValueConfigurationRegistryPersistence(BootstrapConfiguration.Instance.RegistryRootPath);

            compositeNameValueDatabasePersistence =
            new CompositeNameValueConfigurationPersistence(
            new List<INameValueConfigurationPersistence>
            {
            registryNameValueDatabasePersistence,
            databaseNameValueDatabasePersistence
            },
            databaseNameValueDatabasePersistence);
        }

        #endregion

        #region ILocalUserInterfaceOptionsConfigurationSetter implementation

        public bool WizardShown
        {
            get
            {
                CheckObjectDisposed();

                // GetBoolean yields null for a missing key, and ?? swaps in the default constant;
                // the other boolean properties follow this same pattern.
                return
                compositeNameValueDatabasePersistence.GetBoolean(WizardShownIdentifier) ?? DefaultWizardShown;
            }
            set
            {
                CheckObjectDisposed();

                compositeNameValueDatabasePersistence.SaveBoolean(WizardShownIdentifier, value);
            }
        }

        public DateTime PrivateRecordSyncSettingReminderDate
        {
            get
            {
                CheckObjectDisposed();

                // An unset reminder reads as DefaultPrivateSyncSettingsNextReminder, not as today.
                return
                compositeNameValueDatabasePersistence.GetDateTime(PrivateRecordSyncSettingReminderDateIdentifier) ??
                DefaultPrivateSyncSettingsNextReminder;
            }
            set
            {
                CheckObjectDisposed();

                // Only UTC midnights pass the check, matching the shape of the getter's default: a
                // value of kind Local, or a UTC value at 00:00:30, fails.
                ErrorCheck.Assert(
                value.Kind == DateTimeKind.Utc && value.Hour == 0 && value.Minute == 0 && value.Second == 0 &&
                value.Millisecond == 0, "Invalid private record sync setting reminder datetime value.");

                compositeNameValueDatabasePersistence.SaveDateTime(
                PrivateRecordSyncSettingReminderDateIdentifier, value);
            }
        }

        public bool PrivateRecordSyncSettingVisited
        {
            get
            {
                CheckObjectDisposed();

                return
                compositeNameValueDatabasePersistence.GetBoolean(PrivateRecordSyncSettingPageVisitedIdentifier) ??
                DefaultPrivateSyncSettingPageVisited;
            }
            set
            {
                CheckObjectDisposed();

                compositeNameValueDatabasePersistence.SaveBoolean(
                PrivateRecordSyncSettingPageVisitedIdentifier, value);
            }
        }

        public DateTime ProductUpgradeNotificationDate
        {
            get
            {
                CheckObjectDisposed();

                // With nothing stored, the default takes today's local calendar day and stamps it
                // as UTC midnight without any time-zone conversion, so it also meets the setter's
                // UTC-midnight rule.
                return
                compositeNameValueDatabasePersistence.GetDateTime(ProductUpgradeNotificationDateIdentifier) ??
                new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0,
                DateTimeKind.Utc);
            }
            set
            {
                CheckObjectDisposed();

                ErrorCheck.Assert(
                value.Kind == DateTimeKind.Utc && value.Hour == 0 && value.Minute == 0 && value.Second == 0 &&
                value.Millisecond == 0, "Invalid product upgrade notification datetime value.");

                compositeNameValueDatabasePersistence.SaveDateTime(ProductUpgradeNotificationDateIdentifier, value);
            }
        }

        public string ProductUpgradeNotificationOnlineVersion
        {
            get
            {
                CheckObjectDisposed();

                return
                compositeNameValueDatabasePersistence.GetString(ProductUpgradeNotificationOnlineVersionIdentifier);
            }
            set
            {
                CheckObjectDisposed();

                // Null or empty skips validation and is saved as given. Otherwise the value must
                // split on dots into exactly three parts, each read with the invariant culture as
                // an integer of at least zero: 2.10.0 passes, 2.10 fails the count check.
                if (!string.IsNullOrEmpty(value))
                {
                    var versionStrings = value.Split('.');
                    ErrorCheck.Assert(versionStrings.Length == 3, "invalid product upgrade version value: expect x.x.x");
                    // The check is applied to every part, so a part such as -1 fails it.
                    ErrorCheck.ValidateEachElement(versionStrings, "value", t => int.Parse(t,
                    CultureInfo.InvariantCulture) >= 0,
                    "invalid product version");
                }
                compositeNameValueDatabasePersistence.SaveString(ProductUpgradeNotificationOnlineVersionIdentifier,
                    value);
            }
        }

        public string LastUserSelectedOAuthServerDropDownListValue
        {
            get
            {
                CheckObjectDisposed();

                return
                compositeNameValueDatabasePersistence.GetString(
                LastUserSelectedOAuthServerDropDownListValueIdentifier);
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveString(
                LastUserSelectedOAuthServerDropDownListValueIdentifier, value);
            }
        }

        /// <summary>
        /// Null means no saved position; see GetPoint and SetPoint.
        /// </summary>
        public Point? AboutBoxLocation
        {
            get
            {
                CheckObjectDisposed();

                return GetPoint(AboutBoxLocationXIdentifier, AboutBoxLocationYIdentifier);
            }
            set
            {
                CheckObjectDisposed();

                // A null value clears both stored coordinates instead of saving anything.
                SetPoint(AboutBoxLocationXIdentifier, AboutBoxLocationYIdentifier, value);
            }
        }

        public Point? SettingsWizardLocation
        {
            get
            {
                CheckObjectDisposed();

                return GetPoint(SettingsWizardLocationXIdentifier, SettingsWizardLocationYIdentifier);
            }
            set
            {
                CheckObjectDisposed();
                SetPoint(SettingsWizardLocationXIdentifier, SettingsWizardLocationYIdentifier, value);
            }
        }

        public WindowsLocation ErrorDetailsWindowsLocation
        {
            get
            {
                CheckObjectDisposed();
                return GetWindowsLocation(ErrorDetailsIdentifier);
            }
            set
            {
                CheckObjectDisposed();
                SetWindowsLocation(ErrorDetailsIdentifier, value);
            }
        }

        public bool WelcomeMessageShown
        {
            get
            {
                CheckObjectDisposed();
                return
                compositeNameValueDatabasePersistence.GetBoolean(WelcomeMessageShownIdentifier) ??
                DefaultWelcomeMessageShown;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveBoolean(WelcomeMessageShownIdentifier, value);
            }
        }

        public bool FirstTimeSyncMessageShown
        {
            get
            {
                CheckObjectDisposed();
                return
                compositeNameValueDatabasePersistence.GetBoolean(FirstTimeSyncMessageShownIdentifier) ??
                DefaultFirstTimeSyncMessageShown;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveBoolean(FirstTimeSyncMessageShownIdentifier, value);
            }
        }

        public bool AlertsEnabled
        {
            get
            {
                CheckObjectDisposed();
                return compositeNameValueDatabasePersistence.GetBoolean(AlertsEnabledIdentifier) ??
                DefaultAlertsEnabled;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveBoolean(AlertsEnabledIdentifier, value);
            }
        }

        public AssociationQueueLinkState LastAssociationQueueLinkState
        {
            get
            {
                CheckObjectDisposed();
                // The stored integer is cast straight back to the enum, so a missing key yields
                // ContactQueue and any stored number yields the enum value with that number.
                var state = DefaultAssociationQueueLinkState;
                int? storedState = compositeNameValueDatabasePersistence.GetInt(AssociationQueueLinkIdentifier);

                if (storedState != null)
                {
                    state = (AssociationQueueLinkState)storedState.Value;
                }

                return state;
            }
            set
            {
                CheckObjectDisposed();
                // Saved as the enum's underlying integer, which the getter casts back.
                compositeNameValueDatabasePersistence.SaveInt(AssociationQueueLinkIdentifier, (int)value);
            }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Releases the database store and marks the object disposed, after which every property
        /// accessor throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (databaseNameValueDatabasePersistence != null)
            {
                databaseNameValueDatabasePersistence.Dispose();
            }

            disposed = true;
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Helper Member Functions

        /// <summary>
        /// Reads X and Y as separate integer keys and returns a point only when both are present;
        /// if X is stored as 120 but Y is missing, the result is null rather than a point with a
        /// zero Y.
        /// </summary>
        private Point? GetPoint(string identifierX, string identifierY)
        {
            var x = compositeNameValueDatabasePersistence.GetInt(identifierX);
            var y = compositeNameValueDatabasePersistence.GetInt(identifierY);
            if ((x == null) || (y == null))
            {
                return null;
            }

            var point = new Point(x.Value, y.Value);
            return point;
        }

        /// <summary>
        /// A value saves both coordinates through the composite; null instead calls RemoveField on
        /// the database store for both keys, bypassing the composite.
        /// </summary>
        private void SetPoint(string identifierX, string identifierY, Point? point)
        {
            if (point != null)
            {
                compositeNameValueDatabasePersistence.SaveInt(identifierX, point.Value.X);
                compositeNameValueDatabasePersistence.SaveInt(identifierY, point.Value.Y);
            }
            else
            {
                databaseNameValueDatabasePersistence.RemoveField(identifierX);
                databaseNameValueDatabasePersistence.RemoveField(identifierY);
            }
        }

        /// <summary>
        /// Writes location, size and window state as five integer keys built from the base
        /// identifier and the suffixes, storing the window state as its enum number; null removes
        /// the same five keys from the database store.
        /// </summary>
        private void SetWindowsLocation(string identifier, WindowsLocation windowsLocation)
        {
            if (windowsLocation != null)
            {
                compositeNameValueDatabasePersistence.SaveInt(identifier + LocationIdentifierXSuffix,
                windowsLocation.Location.X);
                compositeNameValueDatabasePersistence.SaveInt(identifier + LocationIdentifierYSuffix,
                windowsLocation.Location.Y);
                compositeNameValueDatabasePersistence.SaveInt(identifier + WidthIdentifierSuffix,
                windowsLocation.Size.Width);
                compositeNameValueDatabasePersistence.SaveInt(identifier + HeightIdentifierSuffix,
                windowsLocation.Size.Height);
                compositeNameValueDatabasePersistence.SaveInt(identifier + WindowStateIdentifierSuffix,
                (int)windowsLocation.WindowState);
            }
            else
            {
                databaseNameValueDatabasePersistence.RemoveField(identifier + LocationIdentifierXSuffix);
                databaseNameValueDatabasePersistence.RemoveField(identifier + LocationIdentifierYSuffix);
                databaseNameValueDatabasePersistence.RemoveField(identifier + WidthIdentifierSuffix);
                databaseNameValueDatabasePersistence.RemoveField(identifier + HeightIdentifierSuffix);
                databaseNameValueDatabasePersistence.RemoveField(identifier + WindowStateIdentifierSuffix);
            }
        }

        /// <summary>
        /// Rebuilds a WindowsLocation only when all five integer keys are present; if any one is
        /// missing, even just the window state, it returns null instead of a partial result. The
        /// stored state number is cast back to FormWindowState.
        /// </summary>
        private WindowsLocation GetWindowsLocation(string identifier)
        {
            var x = compositeNameValueDatabasePersistence.GetInt(identifier + LocationIdentifierXSuffix);
            var y = compositeNameValueDatabasePersistence.GetInt(identifier + LocationIdentifierYSuffix);
            var width = compositeNameValueDatabasePersistence.GetInt(identifier + WidthIdentifierSuffix);
            var height = compositeNameValueDatabasePersistence.GetInt(identifier + HeightIdentifierSuffix);
            var windowState = compositeNameValueDatabasePersistence.GetInt(identifier + WindowStateIdentifierSuffix);
            if ((x != null) && (y != null) && (width != null) && (height != null) && (windowState != null))
            {
                return new WindowsLocation
                {
                    Location = new Point(x.Value, y.Value),
                    Size = new System.Drawing.Size(width.Value, height.Value),
                    WindowState = (System.Windows.Forms.FormWindowState)windowState.Value
                };
            }
            return null;
        }

        /// <summary>
        /// Throws once Dispose has run; every public accessor calls this before touching the
        /// stores.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("LocalUserInterfaceOptionsConfiguration");
            }
        }

        #endregion
    }
}
