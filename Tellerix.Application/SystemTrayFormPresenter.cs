/*
 * Drives the tray icon, hover text, status menu item and balloon alerts of the sync application
 * from its status, and turns the view's menu clicks into actions. Status-change events, a one-shot
 * 120 ms timer, the constructor and locale changes all lead into
 * CalculateIconAndHoverTextAndStatus. Under a lock it picks an icon and texts, advances a
 * nine-frame progress animation during a sync, and raises completion, upgrade and reminder
 * balloons once a sync ends. Commands that start a sync, open a browser page or open the log run
 * on thread-pool threads, each guarded by an int flag set through Interlocked so that a second
 * click is ignored while one is running. Two more one-shot timers show upgrade and reminder
 * balloons that were put off because another balloon had just appeared. Dispose removes every
 * handler added in the constructor and stops the timers, and callbacks that still arrive check the
 * disposed flag.
 */
namespace Tellerix.Application
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Microsoft.Win32;
    using Tellerix.Application.Properties;
    using Tellerix.Common.Configuration;
    using Tellerix.Common.Factories;
    using Tellerix.Configuration;
    using Tellerix.Configuration.Client;
    using Tellerix.Configuration.Server;
    using Tellerix.Localization;
    using Tellerix.Util.Common;
    using log4net;

    /// <summary>
    /// Manages presentation logic for the recurring background sync application,
    /// whose interface is a system tray icon and a few menus.
    /// </summary>
    internal sealed class SystemTrayFormPresenter : IDisposable
    {
        // Private data
        private const short StatusChangeTimerInterval = 120;           // milliseconds
        /// <summary>
        /// Days before the upgrade balloon may show again: after it shows on day D, the next
        /// allowed date is D + 13, unless the server version changes first.
        /// </summary>
        private const int ProductUpgradeNotificationReminderOffsetInDays = 13;            
        /// <summary>
        /// Delay before a deferred balloon is shown when another balloon was just displayed. The
        /// timers are one-shot, so each deferral fires once.
        /// </summary>
        private const int NotificationTimerInterval = 25000;  // milliseconds
        /// <summary>
        /// Days added to the private-record reminder date each time the reminder is shown or
        /// deferred, so it can come back daily until the setting is visited.
        /// </summary>
        private const int PrivateSyncSettingReminderOffsetInDays = 1;
        /// <summary>
        /// Limit on the tray hover text. SetIconHoverText drops whole messages that do not fit
        /// rather than cutting one.
        /// </summary>
        private const short HoverTextMaxLength = 63;

        private readonly ILog logger;
        /// <summary>
        /// Serializes icon, hover text and status item updates, which come from the status event,
        /// the progress timer thread, the constructor and the locale-change handler.
        /// </summary>
        private readonly object iconandHoverTextLock = new object();

        private readonly SyncApplication application;
        private readonly ISysTrayView sysTrayView;
        /// <summary>
        /// One-shot timer that is re-armed after each calculation while a sync is shown. Each tick
        /// recomputes the tray state and so advances the animation by one frame.
        /// </summary>
        private readonly Timer statusUpdateTimer;
        /// <summary>
        /// Idle until CheckProductUpgradeNotification defers the upgrade balloon, then fires once
        /// after NotificationTimerInterval.
        /// </summary>
        private readonly Timer productUpgradeNotificationTimer;
        /// <summary>
        /// Idle until CheckPrivateSyncRecordSettingsReminder defers the reminder, then fires once
        /// after NotificationTimerInterval.
        /// </summary>
        private readonly Timer privateSyncSettingsReminderTimer;
        private readonly LocalizedStringDictionary localizedSysTrayStrings;
        private readonly LocalizedStringDictionary localizedErrorStrings;
        private readonly LocalizedStringDictionary localizedWizardStrings;
        private readonly AssociationQueueInfoManager associationQueueInfoManager;
        /// <summary>
        /// Rotating queue of progress frames. Its position decides when a finished sync may stop
        /// animating.
        /// </summary>
        private readonly SystrayProgressAnimationIconsManager syncProgressAnimationIconsManager = new SystrayProgressAnimationIconsManager();
        /// <summary>
        /// Checked by the timer callbacks so that ticks arriving after Dispose do nothing.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Set to 1 by Sync Now, even when the click is ignored, and cleared in the first
        /// calculation after a sync ends. ShowMessageOnSyncComplete reads it to treat the sync as
        /// user-started.
        /// </summary>
        private int syncNowClicked;
        /// <summary>
        /// Status used by the previous calculation. Comparing it with the current one detects when
        /// a sync starts and when it ends.
        /// </summary>
        private ApplicationStatus lastApplicationStatus;
        /// <summary>
        /// This and the next four ints are 0/1 running flags handled with
        /// Interlocked.CompareExchange and Exchange, which have no bool overload.
        /// outlookQueueRunning also guards the product download page.
        /// </summary>
        private int viewconfigurationRunning;
        private int outlookQueueRunning;
        private int helpRunning;
        private int syncNowRunning;
        private int viewSyncLogRunning;

        /// <summary>
        /// Initializes a new instance of the SystemTrayFormPresenter class.
        /// </summary>
        /// <param name="application">
        /// The SyncApplication for which the UI is being presented.
        /// </param>
        /// <param name="sysTrayView">
        /// The view that represents the user interface for this application.
        /// </param>
        public SystemTrayFormPresenter(SyncApplication application, ISysTrayView sysTrayView)
        {
            ErrorCheck.NotNull(application, "application");
            ErrorCheck.NotNull(sysTrayView, "sysTrayView");
            this.logger = LoggerFactory.GetLogger(LoggerType.UI);
            this.logger.Debug("System Tray started");
            this.localizedSysTrayStrings = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUISysTray);
            this.localizedErrorStrings = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORErrorMessages);
            this.localizedWizardStrings = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIWizard);
            this.application = application;
            this.associationQueueInfoManager = new AssociationQueueInfoManager();
            this.sysTrayView = sysTrayView;
            // Each of these twelve subscriptions has a matching removal in Dispose, so adding a
            // handler here needs a removal there too.
            this.sysTrayView.SyncNowClicked += SyncNowClicked;
            this.sysTrayView.SettingsClicked += SettingsClicked;
            this.sysTrayView.BalloonTipClicked += BalloonTipClicked;
            this.sysTrayView.ExitClicked += ExitClicked;
            this.sysTrayView.SystemTrayIconDoubleClicked += SystemTrayIconDoubleClicked;
            this.sysTrayView.AboutClicked += AboutClicked;
            this.sysTrayView.HelpClicked += HelpClicked;
            this.sysTrayView.HideAlertsClicked += HideAlertsClicked;
            this.sysTrayView.SyncStatusClicked += SyncStatusClicked;
            this.sysTrayView.ViewMyConfigurationClicked += ViewMyConfigurationClicked;
            this.sysTrayView.OutlookQueueClicked += OutlookQueueClicked;
            this.sysTrayView.ViewLogClicked += ViewLogClicked;

            // The initial menu state matches what ApplicationStatusChangedEvent sets later: Sync
            // Now needs both CanSyncNow and IsSyncAllowed, while the whole sync menu hides when
            // sync is not allowed.
            this.sysTrayView.SyncNowEnabled = this.application.CanSyncNow && this.application.IsSyncAllowed;
            this.sysTrayView.SyncMenuVisible = this.application.IsSyncAllowed;

            this.application.ApplicationStatusChangedEvent += ApplicationStatusChangedEvent;
            // SystemEvents is static, so its delegate keeps this presenter reachable until Dispose
            // removes the handler.
            SystemEvents.UserPreferenceChanged += SystemEventsUserPreferenceChanged;

            // The status timer exists before the first calculation, which re-arms it when a sync
            // is already running.
            this.statusUpdateTimer = new Timer(this.SyncProgressUpdateCallback);

            // Sets the first icon, hover text and status item from the current status before any
            // event arrives.
            this.CalculateIconAndHoverTextAndStatus();

            // Timers built with only a callback have no due time, so these stay idle until a check
            // defers a balloon through Change.
            this.productUpgradeNotificationTimer = new Timer(this.ProductUpgradeNotificationCallback);
            this.privateSyncSettingsReminderTimer = new Timer(this.PrivateSyncSettingsReminderCallback);

            // Shows the welcome balloon if the local configuration says it was never shown.
            this.ShowWelcomeMessageIfRequired();
        }
        
        /// <summary>
        /// Gets a value indicating whether Sync Now is running.
        /// </summary>
        public bool SyncNowRunning
        {
            // Nonzero only while the worker queued by SyncNowClicked is running Synchronize.
            get { return this.syncNowRunning != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether View My Configuration is running.
        /// </summary>
        public bool ViewconfigurationRunning
        {
            get { return this.viewconfigurationRunning != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the unresolved items page is being opened.
        /// </summary>
        public bool OutlookQueueRunning
        {
            get { return this.outlookQueueRunning != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether Help is running.
        /// </summary>
        public bool HelpRunning
        {
            get { return this.helpRunning != 0; }
        }
        /// <summary>
        /// Gets a value indicating whether View Sync Log is running.
        /// </summary>
        public bool ViewSyncLogRunning
        {
            get { return this.viewSyncLogRunning != 0; }
        }

        /// <summary>
        /// Returns the configured "show alert" setting
        /// </summary>
        public static bool ShowAlerts()
        {
            // Reads the setting fresh on each call, so a toggle through Hide Alerts applies to the
            // next balloon at once.
            using (var config = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                return config.AlertsEnabled;
            }
        }

        /// <summary>
        /// Disposes the SystemTrayFormPresenter and the memory it is using.
        /// </summary>
        public void Dispose()
        {
            // Removes the static SystemEvents handler first, then every view and application
            // handler that the constructor added.
            SystemEvents.UserPreferenceChanged -= this.SystemEventsUserPreferenceChanged;
            this.sysTrayView.SyncNowClicked -= this.SyncNowClicked;
            this.sysTrayView.SettingsClicked -= this.SettingsClicked;
            this.sysTrayView.BalloonTipClicked -= this.BalloonTipClicked;
            this.sysTrayView.ExitClicked -= this.ExitClicked;
            this.sysTrayView.SystemTrayIconDoubleClicked -= this.SystemTrayIconDoubleClicked;
            this.sysTrayView.AboutClicked -= this.AboutClicked;
            this.sysTrayView.HelpClicked -= this.HelpClicked;
            this.sysTrayView.HideAlertsClicked -= this.HideAlertsClicked;
            this.sysTrayView.SyncStatusClicked -= this.SyncStatusClicked;
            this.sysTrayView.ViewMyConfigurationClicked -= this.ViewMyConfigurationClicked;
            this.sysTrayView.OutlookQueueClicked -= this.OutlookQueueClicked;
            this.sysTrayView.ViewLogClicked -= this.ViewLogClicked;
            this.application.ApplicationStatusChangedEvent -= this.ApplicationStatusChangedEvent;

            // Disposing the timers stops future ticks, but a callback that is already queued may
            // still run. The disposed flag set below makes such callbacks return early.
            statusUpdateTimer.Dispose();
            productUpgradeNotificationTimer.Dispose();
            privateSyncSettingsReminderTimer.Dispose();

            this.disposed = true;
        }

        /// <summary>
        /// Decides whether an upgrade balloon is due and shows or defers it. It does nothing while
        /// sync throttling is applied, when the admin turned upgrade notices off, when the user
        /// turned alerts off, or when the server's client version is not newer than the installed
        /// one. It returns true both when the balloon is shown now and when it is deferred, and in
        /// both cases stores the next reminder date and the version it announced.
        /// </summary>
        internal bool CheckProductUpgradeNotification(
            ITellerixAdminOptionsConfigurationSetter adminConfig,
            ILocalUserInterfaceOptionsConfigurationSetter localUserInterfaceConfig,
            bool activeBalloon,
            ProductVersionInfo installedProductVersion)
        {
            bool isShown = false;
            if (!application.SyncFrequencyThrottlingIsBeingApplied)
            {
                if (adminConfig.UpgradeNotificationsOn && localUserInterfaceConfig.AlertsEnabled)
                {
                    // Zeroing Build keeps the installed build number out of the comparison with
                    // the server value built below.
                    installedProductVersion.Build = 0;

                    // since server version contains only one build, server version with 0 build# is compared with this sys tray version.
                    var serverProductVersionInfo = new ProductVersionInfo(adminConfig.ClientVersionNumber + ".0");

                    if (serverProductVersionInfo > installedProductVersion)
                    {
                        // today is the local calendar date tagged as UTC without conversion, so
                        // the reminder date rolls over at local midnight. The stored date uses the
                        // same convention.
                        var now = DateTime.Today;
                        var today = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc);
                        var lastOnlineVersion = localUserInterfaceConfig.ProductUpgradeNotificationOnlineVersion;
                        // Due when the stored date has arrived, or when a version was announced
                        // before and the server now offers a different one, which skips the 13-day
                        // wait. An empty stored version, as before the first notice, leaves only
                        // the date test.
                        if (localUserInterfaceConfig.ProductUpgradeNotificationDate <= today ||
                            (!string.IsNullOrEmpty(lastOnlineVersion) && lastOnlineVersion != adminConfig.ClientVersionNumber))
                        {
                            // If a balloon was just shown, the upgrade balloon is deferred 25
                            // seconds by the one-shot timer instead of replacing it. The callback
                            // reads the version from configuration again when it fires.
                            if (!activeBalloon)
                            {
                                this.ShowProductUpgradeNotificationBalloon(adminConfig.ClientVersionNumber);
                            }
                            else
                            {
                                this.productUpgradeNotificationTimer.Change(NotificationTimerInterval, Timeout.Infinite);
                            }

                            isShown = true;
                            // Example: a balloon shown or deferred on day D sets the next date to
                            // D + 13, so while the server version stays the same it is due again
                            // on day D + 13.
                            localUserInterfaceConfig.ProductUpgradeNotificationDate = today.AddDays(ProductUpgradeNotificationReminderOffsetInDays);
                            localUserInterfaceConfig.ProductUpgradeNotificationOnlineVersion = adminConfig.ClientVersionNumber;
                        }
                    }
                }                
            }

            return isShown;
        }

        /// <summary>
        /// Reminds the user about the private-record sync setting. It requires that sync throttling
        /// is off, that alerts are on, that some allowed entity syncs in the Import or Sync
        /// direction, that the setting page was never visited, and that the reminder date has
        /// arrived. It returns true when the reminder is shown or deferred.
        /// </summary>
        internal bool CheckPrivateSyncRecordSettingsReminder(ILocalUserInterfaceOptionsConfigurationSetter localUserInterfaceConfig, bool activeBalloon)
        {
            bool isShown = false;
            IDictionary<TellerixOlEntityType, SyncDirection> allowedEntities = this.application.GetAllowedSyncEntities();
            // Setups where every allowed entity has some other direction never get the reminder.
            bool outlookGetsData = allowedEntities.Values.Any(syncDirection => syncDirection == SyncDirection.Import || syncDirection == SyncDirection.Sync);
            if (!application.SyncFrequencyThrottlingIsBeingApplied && localUserInterfaceConfig.AlertsEnabled)
            {
                if (outlookGetsData)
                {                    
                    // Local midnight converted to UTC and truncated to a date. In time zones ahead
                    // of UTC this gives the previous calendar day.
                    DateTime today = DateTime.Today.ToUniversalTime().Date;
                    if (!localUserInterfaceConfig.PrivateRecordSyncSettingVisited && localUserInterfaceConfig.PrivateRecordSyncSettingReminderDate <= today)
                    {
                        if (!activeBalloon)
                        {
                            this.ShowPrivateRecordSyncSettingsReminder();
                        }
                        else
                        {
                            this.privateSyncSettingsReminderTimer.Change(NotificationTimerInterval, Timeout.Infinite);
                        }
                        
                        // Moves the date one day ahead whether the reminder was shown now or
                        // deferred. The reminder therefore appears at most once per date until
                        // PrivateRecordSyncSettingVisited becomes true.
                        localUserInterfaceConfig.PrivateRecordSyncSettingReminderDate = today.AddDays(PrivateSyncSettingReminderOffsetInDays);
                        isShown = true;
                    }
                }
            }

            return isShown;
        }

        /// <summary>
        /// Refreshes menu enablement and then recomputes icon and texts. Settings stays disabled
        /// while the Syncing flag is set.
        /// </summary>
        private void ApplicationStatusChangedEvent(object sender, SyncApplicationStatusChangeEventArgs e)
        {
            this.sysTrayView.SyncNowEnabled = application.CanSyncNow && application.IsSyncAllowed;
            this.sysTrayView.SyncMenuVisible = application.IsSyncAllowed;
            this.sysTrayView.SettingsEnabled = (application.ApplicationStatus & ApplicationStatus.Syncing) != ApplicationStatus.Syncing;
            this.CalculateIconAndHoverTextAndStatus();
        }

        /// <summary>
        /// Brings open forms forward, then shows the most relevant detail: the top sync exception
        /// for a failed sync, otherwise the profile-mismatch popup, otherwise the error list when
        /// sync is allowed and errors exist.
        /// </summary>
        private void SystemTrayIconDoubleClicked(object sender, EventArgs e)
        {
            logger.Debug("System Tray double clicked");
            bool isErrorMessageShown = false;

            this.sysTrayView.ActivateOpenForms();
            if ((this.application.ApplicationStatus & ApplicationStatus.SyncFailed) == ApplicationStatus.SyncFailed)
            {
                isErrorMessageShown = this.ShowTopExceptionErrorMessage();
            }
            else if ((this.application.ApplicationStatus & ApplicationStatus.SyncProfileMismatch) == ApplicationStatus.SyncProfileMismatch)
            {
                this.ShowProfileMismatchErrorMessage();
                isErrorMessageShown = true;
            }

            // The list also appears after a failed sync whose exception is null or gives an empty
            // message, because isErrorMessageShown stays false in that case.
            if (!isErrorMessageShown && this.application.IsSyncAllowed && this.application.SyncErrors.DataSource.Count > 0)
            {
                this.sysTrayView.ShowErrorList(application);
            }
        }

        /// <summary>
        /// Returns false when there is no top-level exception or its formatted text is empty, which
        /// lets callers fall back to another display.
        /// </summary>
        private bool ShowTopExceptionErrorMessage()
        {
            bool showed = false;
            Exception exceptionError = this.application.SyncTopLevelException;
            if (exceptionError != null)
            {
                string message = PresenterHelper.GetErrorMessageWithAdditionalDetails(exceptionError);

                if (!string.IsNullOrEmpty(message))
                {
                    showed = true;
                    this.sysTrayView.ShowPopupErrorMessage(message);
                }
            }

            return showed;
        }

        /// <summary>
        /// Popup form of the mismatch notice. It goes straight to the view's popup rather than
        /// through ShowMessageOnView, so the alerts check there does not apply.
        /// </summary>
        private void ShowProfileMismatchErrorMessage()
        {
            string message;
            using (var localAdvancedOptionsSetter = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())
            {
                // The configuration setter is disposed right after the profile id is read, and the
                // message is shown outside the using block.
                message = string.Format(
                    CultureInfo.InvariantCulture,
                    this.localizedSysTrayStrings["SyncProfileMismatchStatus"],
                    localAdvancedOptionsSetter.GetClientProfileId());
            }

            sysTrayView.ShowPopupErrorMessage(message);
        }

        private void ExitClicked(object sender, EventArgs e)
        {
            logger.Debug("Exit menu item clicked on System Tray");
            this.sysTrayView.ExitView();
        }

        private void SettingsClicked(object sender, EventArgs e)
        {
            logger.Debug("Setting menu item clicked");
            this.sysTrayView.ShowSettings();
        }

        /// <summary>
        /// The tag set when the balloon was shown picks the action. Others, any other value, or
        /// null does nothing.
        /// </summary>
        private void BalloonTipClicked(object sender, EventArgs e)
        {
            logger.Debug("Balloon Tip Clicked");
            object tagValue = this.sysTrayView.BalloonTipTag;
            if (tagValue != null)
            {
                if (object.Equals(tagValue, BalloonMessageTag.MultipleQueueMessage))
                {
                    this.ShowAssociationQueue();
                }
                else if (object.Equals(tagValue, BalloonMessageTag.ProductUpgradeNotification))
                {
                    this.ShowProductUpgradeDownloadPage();
                }
                else if (object.Equals(tagValue, BalloonMessageTag.PrivateRecordSyncSettingReminder))
                {
                    this.sysTrayView.ShowSettings();
                }
            }
        }

        /// <summary>
        /// The click is recorded before the running check. A click while Sync Now is already
        /// running still marks the current sync as user-started for the completion balloon.
        /// </summary>
        private void SyncNowClicked(object sender, EventArgs e)
        {            
            logger.Debug("Sync Now menu item clicked on System Tray");
            Interlocked.Exchange(ref this.syncNowClicked, 1);
            // Only the caller that swaps 0 for 1 queues the work. The worker sets the flag back to
            // 0 after Synchronize returns, and only then is another click accepted.
            if (Interlocked.CompareExchange(ref this.syncNowRunning, 1, 0) == 0)
            {
                ThreadPool.QueueUserWorkItem(x =>
                {
                    this.application.Synchronize(true);
                    Interlocked.Exchange(ref this.syncNowRunning, 0);
                });
            }
            else
            {
                logger.Debug("Sync Now menu item click on System Tray ignored: command is already running");
            }
        }

        private void AboutClicked(object sender, EventArgs e)
        {
            logger.Debug("About menu item clicked");
            this.sysTrayView.ShowAbout();
        }

        /// <summary>
        /// Opens help on a worker thread. It tries the session-specific help page first and falls
        /// back to ShowHelpWithoutLogin when no logon configuration exists or server logon fails.
        /// Other errors become an error balloon, unless ExceptionAnalyzer marks them as
        /// non-continuable; those are rethrown on the worker thread.
        /// </summary>
        private void HelpClicked(object sender, EventArgs e)
        {
            logger.Debug("Help menu item clicked on System Tray");

            if (Interlocked.CompareExchange(ref this.helpRunning, 1, 0) == 0)
            {
                ThreadPool.QueueUserWorkItem(x =>
                {
                    try
                    {
                        // The logon settings object is held only so that it is disposed. The
                        // session itself comes from application.LoggedTellerixSession.
                        using (application.GetLogOnSettings())
                        {
                            Uri helpUri = WebBrowserHelper.GetHelpUri(application.LoggedTellerixSession);
                            this.sysTrayView.LaunchBrowser(helpUri);
                        }
                    }
                    catch (TellerixLogOnConfigurationAbsentException)
                    {
                        // Use fall back if user has not logged on or logged on unsuccessfully.
                        ShowHelpWithoutLogin();
                    }
                    catch (Tellerix.Server.TellerixServerLogOnException)
                    {
                        ShowHelpWithoutLogin();
                    }
                    catch (Exception exception)
                    {
                        if (ExceptionAnalyzer.IsNonContinuableError(exception))
                        {
                            throw;
                        }

                        this.ShowErrorMessageOnView(this.localizedErrorStrings["SysTrayFormErrorInViewingHelp"], exception);
                    }

                    // Runs after success or a handled error, so the next Help click is accepted.
                    Interlocked.Exchange(ref this.helpRunning, 0);
                });
            }
            else
            {
                logger.Debug("Help menu item click ignored: command is already running");
            }
        }

        /// <summary>
        /// Toggles the stored alerts setting and pushes the new value to the view's checked state
        /// and tooltip. Example: a stored true becomes false, and a stored false becomes true.
        /// </summary>
        private void HideAlertsClicked(object sender, EventArgs e)
        {
            logger.Debug("Hide Alerts item clicked");
            using (var setter = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                bool isAlertEnabled = false;
                if (!setter.AlertsEnabled)
                {
                    logger.Debug("Alerts found disabled. Enabling now");
                    isAlertEnabled = true;
                }
                else
                {
                    logger.Debug("Alerts found enabled. Disabling now");
                }

                setter.AlertsEnabled = isAlertEnabled;
                this.sysTrayView.AlertsEnabled = isAlertEnabled;
                this.sysTrayView.UpdateHideAlertsToolTip(isAlertEnabled);
            }
        }

        /// <summary>
        /// The order matters: the errors list comes first, then settings for missing or invalid
        /// credentials, then the top exception for a restricted logon. Otherwise only a profile
        /// mismatch shows a popup, and any other status only logs.
        /// </summary>
        private void SyncStatusClicked(object sender, EventArgs e)
        {
            logger.Debug("Sync status item clicked");
            if ((application.ApplicationStatus & ApplicationStatus.SyncedWithErrors) == ApplicationStatus.SyncedWithErrors)
            {
                logger.Debug("Sync status SyncedWithErrors. Will show errors list");
                sysTrayView.ShowErrorList(application);
            }
            else if (
                ((application.ApplicationStatus & ApplicationStatus.SalesforceCredentialsInvalid) == ApplicationStatus.SalesforceCredentialsInvalid) ||
                ((application.ApplicationStatus & ApplicationStatus.SalesforceCredentialsNotEntered) == ApplicationStatus.SalesforceCredentialsNotEntered))
            {
                logger.Debug("Sync status SalesforceCredentialsInvalid. Will show settings");
                sysTrayView.ShowSettings();
            }
            else if ((application.ApplicationStatus & ApplicationStatus.SalesforceLogOnRestricted) == ApplicationStatus.SalesforceLogOnRestricted)
            {
                logger.Debug("Sync status SalesforceLogOnRestricted. Will show Exception Error");
                ShowTopExceptionErrorMessage();
            }
            else
            {
                if ((application.ApplicationStatus & ApplicationStatus.SyncProfileMismatch) == ApplicationStatus.SyncProfileMismatch)
                {
                    ShowProfileMismatchErrorMessage();
                }

                logger.Debug("Sync status good. Will not show anything");
            }
        }

        /// <summary>
        /// Same single-run pattern as Help but without a fallback: any continuable error becomes an
        /// error balloon.
        /// </summary>
        private void ViewMyConfigurationClicked(object sender, EventArgs e)
        {
            logger.Debug("View My configuration menu item clicked on System Tray");
            if (Interlocked.CompareExchange(ref this.viewconfigurationRunning, 1, 0) == 0)
            {
                ThreadPool.QueueUserWorkItem(x =>
                {
                    try
                    {
                        using (application.GetLogOnSettings())
                        {
                            Uri viewMyConfigUri = WebBrowserHelper.GetViewConfigurationUri(application.LoggedTellerixSession);
                            this.sysTrayView.LaunchBrowser(viewMyConfigUri);
                        }
                    }
                    catch (Exception exception)
                    {
                        if (ExceptionAnalyzer.IsNonContinuableError(exception))
                        {
                            throw;
                        }

                        this.ShowErrorMessageOnView(this.localizedErrorStrings["SysTrayFormErrorInViewingConfiguration"], exception);
                    }

                    Interlocked.Exchange(ref this.viewconfigurationRunning, 0);
                });
            }
            else
            {
                logger.Debug("View My configuration menu item click ignored: command is already running");
            }
        }

        private void OutlookQueueClicked(object sender, EventArgs e)
        {
            logger.Debug("My Unresolved Items menu item clicked on System Tray");
            this.ShowAssociationQueue();
        }

        /// <summary>
        /// Runs on the Help worker thread while helpRunning is still 1. It needs only the server
        /// URL from the logon settings, not a session. A failure here shows the same help error
        /// balloon as the main path.
        /// </summary>
        private void ShowHelpWithoutLogin()
        {
            try
            {
                using (ITellerixLogOnConfiguration logon = application.GetLogOnSettings())
                {
                    Uri helpUri = WebBrowserHelper.GetHelpUri(logon.ServerUrl);
                    this.sysTrayView.LaunchBrowser(helpUri);
                }
            }
            catch (Exception exception)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(exception))
                {
                    throw;
                }

                this.ShowErrorMessageOnView(this.localizedErrorStrings["SysTrayFormErrorInViewingHelp"], exception);
            }
        }

        /// <summary>
        /// Shared by the Unresolved Items menu item and the multiple-queue balloon click.
        /// ShowProductUpgradeDownloadPage takes the same outlookQueueRunning flag, so either one
        /// blocks the other until its worker finishes.
        /// </summary>
        private void ShowAssociationQueue()
        {
            if (Interlocked.CompareExchange(ref this.outlookQueueRunning, 1, 0) == 0)
            {
                ThreadPool.QueueUserWorkItem(x =>
                {
                    try
                    {
                        using (application.GetLogOnSettings())
                        {
                            Uri viewMyUnresolvedItemsUri = this.associationQueueInfoManager.GetLastKnownAssociationQueueUri(application.LoggedTellerixSession);
                            this.sysTrayView.LaunchBrowser(viewMyUnresolvedItemsUri);
                        }
                    }
                    catch (Exception exception)
                    {
                        if (ExceptionAnalyzer.IsNonContinuableError(exception))
                        {
                            throw;
                        }

                        // Uses the three-part overload, so the message body and the admin-detail
                        // heading come before the exception details.
                        this.ShowErrorMessageOnView(
                            this.localizedErrorStrings["SysTrayFormErrorInViewingOutlookQueue"],
                            this.localizedErrorStrings["SysTrayFormErrorInViewingOutlookQueueMsgBody"],
                            exception);
                    }

                    Interlocked.Exchange(ref this.outlookQueueRunning, 0);
                });
            }
            else
            {
                logger.Debug("My Unresolved Items menu item click ignored: command is already running");
            }
        }

        /// <summary>
        /// Opened from the upgrade balloon. It uses the session's download page and shares the
        /// running flag of ShowAssociationQueue.
        /// </summary>
        private void ShowProductUpgradeDownloadPage()
        {
            if (Interlocked.CompareExchange(ref this.outlookQueueRunning, 1, 0) == 0)
            {
                ThreadPool.QueueUserWorkItem(x =>
                {
                    try
                    {
                        using (application.GetLogOnSettings())
                        {
                            Uri uri = WebBrowserHelper.GetProductDownloadPageUri(application.LoggedTellerixSession);
                            this.sysTrayView.LaunchBrowser(uri);
                        }
                    }
                    catch (Exception exception)
                    {
                        if (ExceptionAnalyzer.IsNonContinuableError(exception))
                        {
                            throw;
                        }

                        this.ShowErrorMessageOnView(this.localizedErrorStrings["SysTrayFormErrorInViewingProductUpgradeDownloadPage"], exception);
                    }

                    Interlocked.Exchange(ref this.outlookQueueRunning, 0);
                });
            }
            else
            {
                logger.Debug("Product Upgrade Download Page click ignored: command is already running");
            }
        }

        private void ViewLogClicked(object sender, EventArgs e)
        {
            logger.Debug("View Sync Log clicked in System Tray");

            if (Interlocked.CompareExchange(ref this.viewSyncLogRunning, 1, 0) == 0)
            {
                ThreadPool.QueueUserWorkItem(x =>
                    {
                        try
                        {
                            // The path is for the sync engine's log, not the UI log this class
                            // writes to. An empty path is only logged and shows no balloon.
                            string logFilePath = LoggerFactory.GetLogFileName(LoggerType.SyncEngine);

                            if (!string.IsNullOrEmpty(logFilePath))
                            {
                                this.sysTrayView.LaunchTextFile(logFilePath);
                            }
                            else
                            {
                                logger.Info("Log file path is null or empty");
                            }
                        }
                        catch (Exception exception)
                        {
                            if (ExceptionAnalyzer.IsNonContinuableError(exception))
                            {
                                throw;
                            }

                            this.ShowErrorMessageOnView(this.localizedErrorStrings["SysTrayFormErrorInViewingLog"], exception);
                        }

                        Interlocked.Exchange(ref this.viewSyncLogRunning, 0);
                    });
            }
            else
            {
                this.logger.Debug("View Sync Log click on System Tray ignored: command is already running");
            }
        }

        /// <summary>
        /// Builds the error balloon text. When a body is given, the text is the body, a blank line
        /// and the admin-detail heading; the exception's message with details follows. The balloon
        /// needs both text and a caption, otherwise the text is only logged. Example: an empty body
        /// and a null exception give empty text, so a failed sync with no exception is logged
        /// instead of alerted.
        /// </summary>
        private void ShowErrorMessageOnView(string context, string msgbody, Exception ex)
        {
            StringBuilder message = new StringBuilder();
            if (!string.IsNullOrEmpty(msgbody))
            {
                message.Append(msgbody);
                message.Append(Environment.NewLine);
                message.Append(Environment.NewLine);
                message.Append(this.localizedErrorStrings["exceptionAdminDetail"]);
                message.Append(Environment.NewLine);
            }

            if (ex != null)
            {
                message.Append(PresenterHelper.GetErrorMessageWithAdditionalDetails(ex));
            }

            if (message.Length != 0 && !string.IsNullOrEmpty(context))
            {
                // Goes through ShowMessageOnView, so this balloon is also suppressed when alerts
                // are off.
                this.ShowMessageOnView(AlertType.Error, context, message.ToString(), BalloonMessageTag.Others);
            }
            else
            {
                logger.InfoFormat("Error Message Not shown because context or Message is Empty. Context:[{0}] Message:[{1}]", context ?? string.Empty, message.ToString());
            }
        }

        private void ShowErrorMessageOnView(string context, Exception ex)
        {
           this.ShowErrorMessageOnView(context, string.Empty, ex);
        }

        /// <summary>
        /// Every balloon passes through here. Alerts are read from configuration each time, and a
        /// null caption falls back to the product name.
        /// </summary>
        private void ShowMessageOnView(AlertType alertType, string context, string message, BalloonMessageTag tag)
        {
            if (!ShowAlerts())
            {
                this.logger.DebugFormat("Alerts are disabled for '{0}'", message);
                return;
            }

            sysTrayView.ShowBalloonMessage(alertType, context ?? SyncApplication.AssemblyProduct, message, tag);
        }

        /// <summary>
        /// Shared body of the two deferred-balloon timer callbacks. It skips work after Dispose and
        /// logs failures, because an exception escaping a thread-pool timer callback ends the
        /// process. Non-continuable errors are still rethrown.
        /// </summary>
        private void NotificationCallback(Action action)
        {
            try
            {
                if (this.disposed)
                {
                    return;
                }

                action();
            }
            catch (Exception exc)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(exc))
                {
                    throw;
                }

                logger.ErrorFormat("An error occurred in the Notification callback: {0}", exc);
            }
        }

        /// <summary>
        /// Reads the client version again when the timer fires, so the deferred balloon announces
        /// the version configured at that moment.
        /// </summary>
        private void ProductUpgradeNotificationCallback(object state)
        {
            NotificationCallback(() =>
                {
                    using (var setter = new ConfigurationProvider().GetTellerixAdminOptionsConfiguration())
                    {
                        this.ShowProductUpgradeNotificationBalloon(setter.ClientVersionNumber);
                    }
                });
        }

        private void PrivateSyncSettingsReminderCallback(object state)
        {
            NotificationCallback(() =>
                {
                    this.ShowPrivateRecordSyncSettingsReminder();
                });
        }

        /// <summary>
        /// Progress timer tick. Recomputing the tray state advances the animation and re-arms this
        /// timer while a sync is still shown as running.
        /// </summary>
        private void SyncProgressUpdateCallback(object state)
        {
            try
            {
                if (this.disposed)
                {
                    return;
                }

                this.CalculateIconAndHoverTextAndStatus();
            }
            catch (Exception exc)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(exc))
                {
                    throw;
                }

                logger.ErrorFormat("An error occurred in SyncProgressUpdateCallback: {0}", exc);
            }
        }        
        
        /// <summary>
        /// Returns null when no sync has succeeded yet. Otherwise it formats the start time in
        /// local time with the current culture, whose cache the locale handler clears.
        /// </summary>
        private string GetLastSyncTimeAsSyncStatusItem()
        {
            DateTime? last = application.LastSuccessfulSyncStartTime;
            return last != null
                ? string.Format(CultureInfo.CurrentCulture, this.localizedSysTrayStrings["SyncStatusMenuItemLastSyncTime"], last.Value.ToLocalTime())
                : null;
        }

        /// <summary>
        /// Central state calculation. Under the lock it picks the status to display, builds hover
        /// messages starting with the product name, and lets non-sync problems take priority over
        /// sync states. It then pushes the status item, hover text and icon to the view and raises
        /// follow-up alerts: the completion path after a sync ends, or otherwise a balloon for
        /// sync-not-allowed, invalid configuration or profile mismatch. It re-arms the 120 ms timer
        /// while a sync is shown as running and records the displayed status for the next call.
        /// </summary>
        [SuppressMessage("Microsoft.Mobility", "CA1601", Justification = "Not targetting any mobile device")]
        private void CalculateIconAndHoverTextAndStatus()
        {
            Icon icon;
            bool syncStatusClickable;
            string sstext, sststooltext;
            bool isSyncInProgress = false;

            lock (this.iconandHoverTextLock)
            {
                icon = null;
                ApplicationStatus status = this.application.ApplicationStatus;
                // While the previous call showed a sync, the displayed status stays Syncing until
                // the animation wraps to its first frame. Example: with 9 frames at 120 ms, a sync
                // that ends just after frame 2 is shown keeps animating through frames 3 to 9,
                // about 7 more ticks, before the real status appears.
                if ((this.lastApplicationStatus & ApplicationStatus.Syncing) == ApplicationStatus.Syncing
                        && !this.syncProgressAnimationIconsManager.AtStart)
                {
                    // Use last status (Syncing) as the calculation also depends on the percentage, 
                    // and the next calculation will continue on the percentage change
                    // But continue with no calculation if we haven't completed the back and forth animation.
                    status = this.lastApplicationStatus;
                }

                List<string> messages = new List<string>();
                messages.Add(SyncApplication.AssemblyProduct);

                // Handle application status messages that occur due to pre-requisites missing. Falling
                // through in this manner indicates that the message levels are in increasing order of 
                // importance and display.
                bool nonSyncConditionExists = this.CalculateIconAndHoverTextAndStatusForNonSyncStates(status, messages, out icon, out sstext, out sststooltext, out syncStatusClickable);
                if (!nonSyncConditionExists)
                {
                    isSyncInProgress = this.CalculateIconAndHoverTextAndStatusForSyncStates(status, messages, out icon, out sstext, out sststooltext, out syncStatusClickable);
                }

                this.sysTrayView.SetLastSyncStatus(sstext, sststooltext, syncStatusClickable);

                this.SetIconHoverText(messages);
                if (icon != null)
                {
                    this.sysTrayView.SetSysTrayIcon(icon);
                }

                // A sync end is detected here: the previous call showed Syncing and this one does
                // not report a sync in progress. Because of the hold above, this happens only once
                // the animation has wrapped.
                if ((this.lastApplicationStatus & ApplicationStatus.Syncing) == ApplicationStatus.Syncing && 
                    !isSyncInProgress)
                {
                    // This is the first call after the sync is complete
                    switch (status & ApplicationStatus.SyncingStates & ~ApplicationStatus.Syncing)
                    {
                        // Only the exact values listed act: no result flag, errors alone or
                        // warnings alone lead to the completion balloon, and a failure leads to an
                        // error balloon. Any other combination shows neither.
                        case ApplicationStatus.None:
                        case ApplicationStatus.SyncedWithErrors:
                        case ApplicationStatus.SyncedWithWarnings:
                            this.ShowMessageOnSyncComplete();
                            break;

                        case ApplicationStatus.SyncFailed:
                            this.ShowErrorMessageOnView(this.localizedErrorStrings["SysTrayFormSyncFailedBalloonCaption"], application.SyncTopLevelException);
                            break;
                    }

                    // Clears the user-started mark only at sync end, after
                    // ShowMessageOnSyncComplete has read it.
                    Interlocked.Exchange(ref this.syncNowClicked, 0);
                }
                else if ((application.ApplicationStatus & ApplicationStatus.SyncNotAllowed) == ApplicationStatus.SyncNotAllowed)
                {
                    // These checks read the live application status, not the held display status.
                    // They run on each calculation where the flag is set, so the balloon can
                    // repeat with every status event.
                    this.ShowMessageWhenNonEntitiesAreConfiguredToSync();
                }
                else if ((application.ApplicationStatus & ApplicationStatus.SyncConfigurationInvalid) == ApplicationStatus.SyncConfigurationInvalid)
                {
                    this.ShowInvalidConfigurationMessage();
                }
                else if ((application.ApplicationStatus & ApplicationStatus.SyncProfileMismatch) == ApplicationStatus.SyncProfileMismatch)
                {
                    this.ShowSyncProfileMismatchMessage();
                }

                if (isSyncInProgress)
                {
                    // The timer is one-shot with an infinite period, so it keeps ticking only
                    // while each calculation still sees a sync in progress.
                    statusUpdateTimer.Change(StatusChangeTimerInterval, Timeout.Infinite);
                }

                // Stores the displayed status, which may be the held Syncing value, so the hold
                // continues until the animation wraps.
                this.lastApplicationStatus = status;
            }
        }
       
        /// <summary>
        /// Fills the out values for states that block syncing and returns true if any of them
        /// applies. The defaults are no icon, empty status texts and a status item that cannot be
        /// clicked. The not-connected check stands alone, while the credential and connection
        /// checks form one chain. Hover messages can therefore combine, for example not-connected
        /// plus invalid credentials, and the later match decides the icon and status text.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822", Justification="Need to be instance to be consistent")]
        private bool CalculateIconAndHoverTextAndStatusForNonSyncStates(ApplicationStatus status, List<string> messages, out Icon sysTrayIcon, out string lastSyncStatusText, out string lastSyncStatusHoverText, out bool syncStatusClickable)
        {
            sysTrayIcon = null;
            lastSyncStatusText = string.Empty;
            lastSyncStatusHoverText = string.Empty;
            syncStatusClickable = false;

            bool nonSyncConditionExists = false;

            // Handle statuses that prevents sync from happening. These definitely indicate a problem, and hence the
            // user needs to know. SOL-8992

            // The sequence of statuses here matters. Think before you change.
            if ((status & ApplicationStatus.OutlookNotConnected) == ApplicationStatus.OutlookNotConnected)
            {
                nonSyncConditionExists = true;
                sysTrayIcon = Properties.Resources.DisconnectedStateIcon;
                messages.Add(this.localizedSysTrayStrings["OutlookNotConnectedHoverMessage"]);
                lastSyncStatusText = this.localizedSysTrayStrings["SyncStatusMenuItemOutlookNotConnected"];
                lastSyncStatusHoverText = this.localizedSysTrayStrings["SyncStatusMenuItemToolTipOutlookNotConnected"];
                syncStatusClickable = false;
            }

            // Credentials not entered sets no status text, so the item keeps the not-connected
            // text or stays empty.
            if ((status & ApplicationStatus.SalesforceCredentialsNotEntered) == ApplicationStatus.SalesforceCredentialsNotEntered)
            {
                // This doesn't overwrite the last sync status on the systray
                nonSyncConditionExists = true;
                sysTrayIcon = Properties.Resources.DisconnectedStateIcon;
                messages.Add(this.localizedSysTrayStrings["SalesforceCredentialsNotEnteredHoverMessage"]);
            }
            else if ((status & ApplicationStatus.SalesforceCredentialsInvalid) == ApplicationStatus.SalesforceCredentialsInvalid)
            {
                nonSyncConditionExists = true;
                sysTrayIcon = Properties.Resources.DisconnectedStateIcon;
                messages.Add(this.localizedSysTrayStrings["SalesforceCredentialsInvalidHoverMessage"]);
                lastSyncStatusText = this.localizedSysTrayStrings["SyncStatusMenuItemInvalidLoginCredentials"];
                lastSyncStatusHoverText = this.localizedSysTrayStrings["SyncStatusMenuItemToolTipInvalidLoginCredentials"];
                syncStatusClickable = true;
                this.logger.Debug("Application status is SalesforceCredentialsInvalid - showing balloon message");
                // This balloon is raised on every calculation while the credentials stay invalid,
                // subject to the alerts setting.
                this.ShowMessageOnView(AlertType.Error, null, this.localizedSysTrayStrings["SalesforceCredentialsInvalidBalloonMessage"], BalloonMessageTag.Others);
            }
            else if ((status & ApplicationStatus.SalesforceLogOnRestricted) == ApplicationStatus.SalesforceLogOnRestricted)
            {
                nonSyncConditionExists = true;
                sysTrayIcon = Properties.Resources.DisconnectedStateIcon;
                messages.Add(this.localizedSysTrayStrings["SalesforceLoginRestrictedHoverMessage"]);
                lastSyncStatusText = this.localizedSysTrayStrings["SyncStatusMenuItemLogonRestricted"];
                lastSyncStatusHoverText = this.localizedSysTrayStrings["SyncStatusMenuItemToolTipLogonRestricted"];
                syncStatusClickable = true;
            }
            else if ((status & ApplicationStatus.SalesforceNotConnected) == ApplicationStatus.SalesforceNotConnected)
            {
                nonSyncConditionExists = true;
                sysTrayIcon = Properties.Resources.DisconnectedStateIcon;
                messages.Add(this.localizedSysTrayStrings["SalesforceNotConnectedHoverMessage"]);
            }

            return nonSyncConditionExists;
        }

        /// <summary>
        /// Fills the out values for normal sync states and returns true only for a running sync.
        /// The defaults are the OK icon and the last successful sync time. The first matching flag
        /// overrides them, checked in this order: not allowed, profile mismatch, syncing, errors,
        /// warnings, invalid configuration, failed. When no flag matches, the defaults stand.
        /// </summary>
        private bool CalculateIconAndHoverTextAndStatusForSyncStates(ApplicationStatus status, List<string> messages, out Icon sysTrayIcon, out string lastSyncStatusText, out string lastSyncStatusHoverText, out bool syncStatusClickable)
        {
            sysTrayIcon = Properties.Resources.SyncOkStateIcon;
            lastSyncStatusText = this.GetLastSyncTimeAsSyncStatusItem();
            lastSyncStatusHoverText = this.localizedSysTrayStrings["SyncStatusMenuItemToolTipLastSyncTime"];
            syncStatusClickable = false;

            bool syncInProgress = false;
            if ((status & ApplicationStatus.SyncNotAllowed) == ApplicationStatus.SyncNotAllowed)
            {
                sysTrayIcon = Properties.Resources.NoSyncIcon;
                // With sync not allowed, the status item is blank and no hover message is added.
                lastSyncStatusText = string.Empty;
                lastSyncStatusHoverText = string.Empty;
            }
            else if ((status & ApplicationStatus.SyncProfileMismatch) == ApplicationStatus.SyncProfileMismatch)
            {
                sysTrayIcon = Properties.Resources.SyncErrorStateIcon;
                lastSyncStatusText = this.localizedSysTrayStrings["SyncProfileMismatchHover"];
                lastSyncStatusHoverText = this.localizedSysTrayStrings["SyncProfileMismatchHover"];
                messages.Add(lastSyncStatusText);
                syncStatusClickable = true;
            }
            else if ((status & ApplicationStatus.Syncing) == ApplicationStatus.Syncing)
            {
                // The progress text is formatted with GetSyncProgress on each tick, so the hover
                // text follows the percentage.
                messages.Add(string.Format(CultureInfo.InvariantCulture, this.localizedSysTrayStrings["SyncInProgressCompleteMessage"], application.GetSyncProgress()));
                syncInProgress = true;
       
                // The animation restarts only on the change into Syncing. Reset leaves the queue
                // alone if it is already at its first frame.
                if ((lastApplicationStatus & ApplicationStatus.Syncing) != ApplicationStatus.Syncing)
                {
                    // Sync just started                    
                    syncProgressAnimationIconsManager.Reset();
                }

                // Each call takes the next frame and puts it back at the end, so frames cycle from
                // 1 to 9 and repeat.
                sysTrayIcon = syncProgressAnimationIconsManager.Dequeue();
            }
            else if ((status & ApplicationStatus.SyncedWithErrors) == ApplicationStatus.SyncedWithErrors)
            {
                sysTrayIcon = Properties.Resources.SyncErrorStateIcon;
                if ((status & ApplicationStatus.SyncedWithWarnings) == ApplicationStatus.SyncedWithWarnings)
                {
                    messages.Add(this.localizedSysTrayStrings["SyncedWithErrorsAndWarningsHoverMessage"]);
                    // The counts come from the same SyncErrors list that the error list window
                    // shows.
                    lastSyncStatusText = string.Format(CultureInfo.CurrentCulture, this.localizedSysTrayStrings["SyncStatusMenuItemSyncedWithErrorsAndWarnings"], application.SyncErrors.DataSource.Count);
                    lastSyncStatusHoverText = string.Format(CultureInfo.CurrentCulture, this.localizedSysTrayStrings["SyncStatusMenuItemToolTipSyncedWithErrorsAndWarnings"]);
                    syncStatusClickable = true;
                }
                else
                {
                    messages.Add(this.localizedSysTrayStrings["SyncedWithErrorsHoverMessage"]);
                    lastSyncStatusText = string.Format(CultureInfo.CurrentCulture, this.localizedSysTrayStrings["SyncStatusMenuItemSyncedWithErrors"], application.SyncErrors.DataSource.Count);
                    lastSyncStatusHoverText = string.Format(CultureInfo.CurrentCulture, this.localizedSysTrayStrings["SyncStatusMenuItemToolTipSyncedWithErrors"]);
                    syncStatusClickable = true;
                }
            }
            else if ((status & ApplicationStatus.SyncedWithWarnings) == ApplicationStatus.SyncedWithWarnings)
            {
                sysTrayIcon = Properties.Resources.SyncErrorStateIcon;
                messages.Add(this.localizedSysTrayStrings["SyncedWithWarningsHoverMessage"]);
                lastSyncStatusText = string.Format(CultureInfo.CurrentCulture, this.localizedSysTrayStrings["SyncStatusMenuItemSyncedWithWarnings"], application.SyncErrors.DataSource.Count);
                lastSyncStatusHoverText = string.Format(CultureInfo.CurrentCulture, this.localizedSysTrayStrings["SyncStatusMenuItemToolTipSyncedWithWarnings"]);
                syncStatusClickable = true;
            }
            else if ((status & ApplicationStatus.SyncConfigurationInvalid) == ApplicationStatus.SyncConfigurationInvalid)
            {
                // No hover text change for this since it will not be visible and sticky anyway
                sysTrayIcon = Properties.Resources.SyncErrorStateIcon;
            }
            else if ((status & ApplicationStatus.SyncFailed) == ApplicationStatus.SyncFailed)
            {
                sysTrayIcon = Properties.Resources.SyncErrorStateIcon;
                messages.Add(this.localizedSysTrayStrings["SyncFailedHoverMessage"]);
            }

            return syncInProgress;
        }

        /// <summary>
        /// Runs at sync end. It shows the sync-complete balloon when the first-sync message is
        /// still pending, when the user started the sync, or when the unresolved-items queue has
        /// changes. It then checks the upgrade notice and, only if that was not shown, the
        /// private-record reminder. Whether the completion balloon appeared is passed on as
        /// activeBalloon, so those follow-ups are deferred 25 seconds instead of replacing it.
        /// </summary>
        private void ShowMessageOnSyncComplete()
        {
            AssociationQueueLinkState linkState = this.associationQueueInfoManager.DetermineAssociationQueueLinkState(application.LastSuccessfulSyncStartTime, true);
            using (var config = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                bool firstTimeMessageShown = false;
                // firstTime holds whether the first-sync message was already shown; false means it
                // is still pending.
                bool firstTime = config.FirstTimeSyncMessageShown;
                // A balloon is shown if the first-sync message has not been shown yet, if the user
                // started this sync, or if an unresolved-items queue has changes. Only a scheduled
                // sync after the first message, with no queue changes, shows nothing.
                if (!firstTime || this.syncNowClicked == 1 || linkState != AssociationQueueLinkState.None)
                {
                    // Several changed queues raise a warning whose tag makes a click open the
                    // queue page. Other states give an informational balloon.
                    AlertType alertType = linkState == AssociationQueueLinkState.MultipleQueues ? AlertType.Warning : AlertType.Info;
                    BalloonMessageTag tag = linkState == AssociationQueueLinkState.MultipleQueues ? BalloonMessageTag.MultipleQueueMessage : BalloonMessageTag.Others;
                    // A pending first-sync message is treated like a user-started sync when the
                    // message text is chosen.
                    bool isSyncNowClicked = this.syncNowClicked == 1 || !firstTime;
                    string message = this.associationQueueInfoManager.GetSyncCompleteWithAQMessage(linkState, isSyncNowClicked);
                    this.ShowMessageOnView(alertType, null, message, tag);
                    firstTimeMessageShown = true;
                    if (!firstTime)
                    {
                        config.FirstTimeSyncMessageShown = true;
                    }
                }

                // Both setters stay open during the checks, which write the next reminder dates
                // and the announced version into them.
                using (var adminSetter = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
                {
                    bool productUpgradeBalloonShown = this.CheckProductUpgradeNotification(
                        adminSetter,
                        config,
                        firstTimeMessageShown,
                        DatabaseVersion.GetProductVersionInfo());
                    if (!productUpgradeBalloonShown)
                    {
                        CheckPrivateSyncRecordSettingsReminder(config, firstTimeMessageShown);
                    }
                }
            }
        }

        /// <summary>
        /// Called while sync is not allowed. Only the upgrade notice can appear here, and with no
        /// balloon assumed active it shows at once when due.
        /// </summary>
        private void ShowMessageWhenNonEntitiesAreConfiguredToSync()
        {
            using (var config = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                using (var adminSetter = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
                {
                    CheckProductUpgradeNotification(adminSetter, config, false, DatabaseVersion.GetProductVersionInfo());
                }
            }
        }

        /// <summary>
        /// Shown on every calculation where the configuration is invalid, and logged as a warning.
        /// </summary>
        private void ShowInvalidConfigurationMessage()
        {
            this.ShowMessageOnView(
                AlertType.Warning,
                this.localizedErrorStrings["SysTrayFormErrorConfigurationHeader"],
                this.localizedErrorStrings["SysTrayFormErrorConfiguration"],
                BalloonMessageTag.Others);
            this.logger.Warn("Invalid LANDANOR-Outlook configuration detected.");
        }

        /// <summary>
        /// Balloon form of the mismatch notice. It is routed through ShowMessageOnView, so the
        /// alerts setting applies.
        /// </summary>
        private void ShowSyncProfileMismatchMessage()
        {
            string message;
            using (var localAdvancedOptionsSetter = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())
            {
                message = string.Format(
                    CultureInfo.InvariantCulture,
                    this.localizedSysTrayStrings["SyncProfileMismatchStatus"],
                    localAdvancedOptionsSetter.GetClientProfileId());
                this.ShowMessageOnView(
                    AlertType.Error,
                    null,
                    message,
                    BalloonMessageTag.Others);
            }
        }

        /// <summary>
        /// The tag makes a click on this balloon open the product download page.
        /// </summary>
        private void ShowProductUpgradeNotificationBalloon(string version)
        {
            string message = string.Format(
                CultureInfo.InvariantCulture,
                this.localizedSysTrayStrings["ProductUpgradeNotificationMessage"],
                version);
            this.ShowMessageOnView(
                AlertType.Info,
                null,
                message,
                BalloonMessageTag.ProductUpgradeNotification);
        }

        /// <summary>
        /// Inserts the wizard's label for the private option into the reminder text. The tag makes
        /// a click open settings.
        /// </summary>
        private void ShowPrivateRecordSyncSettingsReminder()
        {
            string privateLabel = this.localizedWizardStrings["PrivateSyncLabel"];
            string message = string.Format(
                CultureInfo.InvariantCulture,
                this.localizedSysTrayStrings["PrivateSyncSettingReminderBalloonMessage"],
                privateLabel);
            this.ShowMessageOnView(
                AlertType.Info,
                null,
                message,
                BalloonMessageTag.PrivateRecordSyncSettingReminder);
        }
       
        /// <summary>
        /// Joins messages with line breaks and stops at the first message that would reach 63
        /// characters, so later messages are dropped even if they are shorter. Example with a
        /// two-character line break and messages of 10, 40 and 20 characters: 10 fits (length 12);
        /// 12 + 40 = 52 fits (length 54); 54 + 20 = 74 stops the loop. Removing the trailing break
        /// leaves 52.
        /// </summary>
        private void SetIconHoverText(List<string> messages)
        {
            StringBuilder hoverMessage = new StringBuilder();
            for (int i = 0; i < messages.Count; i++)
            {
                if (hoverMessage.Length + messages[i].Length >= HoverTextMaxLength)
                {
                    break;
                }

                hoverMessage.Append(messages[i]);
                hoverMessage.Append(Environment.NewLine);
            }

            // Removes the trailing line break. When nothing fit, the text is empty and this step
            // is skipped.
            if (hoverMessage.Length != 0)
            {
                hoverMessage.Remove(hoverMessage.Length - Environment.NewLine.Length, Environment.NewLine.Length);
            }

            this.sysTrayView.SetHoverText(hoverMessage.ToString());
        }

        /// <summary>
        /// Only locale changes are handled. Cached culture data is cleared so that the last sync
        /// time is formatted again with the new regional settings. This runs under the same lock as
        /// the full calculation, so the two cannot interleave.
        /// </summary>
        private void SystemEventsUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            switch (e.Category)
            {
                case UserPreferenceCategory.Locale:
                    Thread.CurrentThread.CurrentCulture.ClearCachedData();
                    
                    // Refresh the last sync time in the menu
                    bool lockTaken = false;
                    try
                    {
                        // Monitor.Enter with lockTaken releases the lock only if it was acquired,
                        // the same guarantee a lock statement gives.
                        Monitor.Enter(this.iconandHoverTextLock, ref lockTaken);
                        this.sysTrayView.SetLastSyncStatus(
                            this.GetLastSyncTimeAsSyncStatusItem(),
                            this.localizedSysTrayStrings["SyncStatusMenuItemToolTipLastSyncTime"],
                            false);
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.iconandHoverTextLock);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// The flag is set even when alerts are off and no balloon appears, so the welcome is not
        /// offered again for this configuration.
        /// </summary>
        private void ShowWelcomeMessageIfRequired()
        {
            using (var config = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                if (!config.WelcomeMessageShown)
                {
                    this.ShowMessageOnView(
                        AlertType.Info,
                        null,
                        string.Format(CultureInfo.InvariantCulture, this.localizedSysTrayStrings["WelcomeMessage"], SyncApplication.AssemblyProduct),
                        BalloonMessageTag.Others);
                    config.WelcomeMessageShown = true;
                }
            }
        }

        /// <summary>
        /// Cycles through nine progress icons as a rotating queue. AtStart tells the presenter when
        /// a full cycle has completed.
        /// </summary>
        private class SystrayProgressAnimationIconsManager
        {
            private readonly Queue<Icon> syncProgressAnimationIcons = new Queue<Icon>();

            private Icon firstIcon;

            public SystrayProgressAnimationIconsManager()
            {
                this.Reset();
            }

            public bool AtStart
            {
                get
                {
                    // True when the next frame to be returned is the first one. It is false on an
                    // empty queue, which lets the first Reset fill it.
                    return this.syncProgressAnimationIcons.Count != 0 && this.syncProgressAnimationIcons.Peek() == this.firstIcon;
                }
            }

            public void Reset()
            {
                // Skipped when already at the first frame. Rotation keeps the frame order, so the
                // queue is then already in the state a rebuild would produce.
                if (!this.AtStart)
                {
                    this.syncProgressAnimationIcons.Clear();
                    this.firstIcon = Resources.SystrayProgressAnimation1;
                    this.syncProgressAnimationIcons.Enqueue(this.firstIcon);
                    this.syncProgressAnimationIcons.Enqueue(Resources.SystrayProgressAnimation2);
                    this.syncProgressAnimationIcons.Enqueue(Resources.SystrayProgressAnimation3);
                    this.syncProgressAnimationIcons.Enqueue(Resources.SystrayProgressAnimation4);
                    this.syncProgressAnimationIcons.Enqueue(Resources.SystrayProgressAnimation5);
                    this.syncProgressAnimationIcons.Enqueue(Resources.SystrayProgressAnimation6);
                    this.syncProgressAnimationIcons.Enqueue(Resources.SystrayProgressAnimation7);
                    this.syncProgressAnimationIcons.Enqueue(Resources.SystrayProgressAnimation8);
                    this.syncProgressAnimationIcons.Enqueue(Resources.SystrayProgressAnimation9);
                }
            }

            public Icon Dequeue()
            {
                // Rotates rather than removes, so the queue never empties after construction.
                Icon sysTrayIcon = this.syncProgressAnimationIcons.Dequeue();
                this.syncProgressAnimationIcons.Enqueue(sysTrayIcon);
                return sysTrayIcon;
            }
        }
    }
}
