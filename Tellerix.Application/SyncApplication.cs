/*
 * Runs the background sync. The constructor prepares logging and the database if needed, creates
 * the Outlook and server sessions and the SyncManager, subscribes to their events and to the
 * upgrade manager's, checks credentials and the Outlook profile, opens the named-pipe service when
 * master, and arms a one-shot timer. Application state is a set of flags in status, changed only
 * through ChangeStatus under statusLock; each condition that blocks syncing is one flag, and
 * CanSyncNow is true only while none of NoSyncNowStates is set. The timer re-arms itself after
 * every tick, picks the entity types whose frequency has elapsed and starts a sync; SyncManager
 * status events then lead to CompleteSync, which gathers errors and held-back deletes, stores sync
 * times, sets the result flags and may raise the mass-delete warning.
 */
namespace Tellerix.Application
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.ServiceModel;
    using System.Threading;
    using log4net;
    using Tellerix.Application.Remoting;
    using Tellerix.Application.Upgrades;
    using Tellerix.Common.Configuration;
    using Tellerix.Common.Factories;
    using Tellerix.Configuration;
    using Tellerix.Configuration.Client;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Server.Partner;
    using Tellerix.Synchronization;
    using Tellerix.Util.Common;

    /// <summary>
    /// The background sync application: opens logging and the database, runs the start-up
    /// upgrades, watches Outlook, logs on to the server with the stored settings, owns the sync
    /// manager with its status, errors and progress, syncs on the configured frequency and hosts
    /// the service for the add-ins.
    /// </summary>
    public sealed class SyncApplication : IDisposable
    {
        /// <summary>
        /// Floor for the timer period: a configured SyncFrequency below 60 seconds is raised to 60
        /// and the throttling event is raised.
        /// </summary>
        private const int ClientSideSyncFrequencyThreshold = 60;    // seconds
        /// <summary>
        /// Wait before the first tick, both at start-up and after Outlook comes back.
        /// </summary>
        private const int FirstSyncDelay = 10000;                   // milliseconds

        /// <summary>
        /// Flags describing the current or last sync outcome; they are cleared together when a sync
        /// starts and again when it ends, so an old result never stays beside a new one.
        /// </summary>
        private const ApplicationStatus SyncResultStates = ApplicationStatus.Syncing | ApplicationStatus.SyncedWithErrors |
            ApplicationStatus.SyncedWithWarnings | ApplicationStatus.SyncFailed | ApplicationStatus.SyncNotAllowed | ApplicationStatus.SyncConfigurationInvalid;

        /// <summary>
        /// Any of these blocks timer syncs and SynchronizeIfPossible. The public Synchronize does
        /// not check them and relies only on the running-sync check.
        /// </summary>
        private const ApplicationStatus NoSyncNowStates = ApplicationStatus.Syncing | ApplicationStatus.OutlookNotConnected |
            ApplicationStatus.SalesforceCredentialsNotEntered | ApplicationStatus.UpgradesRunning | ApplicationStatus.PreSyncUpgradesPending |
            ApplicationStatus.SettingsOpen | ApplicationStatus.SyncProfileMismatch;

        private readonly ILog logger;
        /// <summary>
        /// Guards status so the read, change and compare in ChangeStatus happen as one step.
        /// </summary>
        private readonly object statusLock = new object();
        /// <summary>
        /// Serializes log on and log off, so concurrent callers never log on twice.
        /// </summary>
        private readonly object sessionLock = new object();
        /// <summary>
        /// Makes the running-sync check and Start one step, so two requests cannot both start a
        /// sync.
        /// </summary>
        private readonly object syncLock = new object();
        private readonly ConfigurationProvider configProvider = new ConfigurationProvider();
        private readonly ErrorCollection syncErrors = new ErrorCollection();
        private readonly ErrorCollection deleteWarnings = new ErrorCollection();
        /// <summary>
        /// Start time of the last successful sync per entity type, kept in memory only; it is empty
        /// after a restart, so every type is due on the first tick.
        /// </summary>
        private readonly Dictionary<TellerixOlEntityType, DateTime> lastEntitySync = new Dictionary<TellerixOlEntityType, DateTime>();
        private readonly OLSession olSession;
        private readonly TellerixSession tellerixSession;
        private readonly SyncManager syncManager;
        private readonly Timer syncTimer;
        private readonly TellerixApplicationService service;
        private ServiceHost serviceHost;
        private ApplicationStatus status;
        /// <summary>
        /// Set on a failed log-on and on a failed sync, and not cleared when a later sync succeeds.
        /// </summary>
        private Exception topException;
        private DateTime syncStartTime;
        private TellerixOlEntityTypeFlag syncedEntities;
        /// <summary>
        /// Decided when a sync starts and read by CompleteSync to know whether to store the full
        /// increment time.
        /// </summary>
        private bool fullIncrementSync;
        /// <summary>
        /// True while a mass-delete decision is being applied; CompleteSync reads it to avoid
        /// listing and warning about the same held-back deletes again.
        /// </summary>
        private bool actingOnDeletes;
        /// <summary>
        /// Also read by the timer callback so it does not re-arm a timer that has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Starts the application; the master instance also hosts the service for the add-ins.
        /// </summary>
        public SyncApplication(bool master)
        {
            BootstrapConfiguration bootstrap = BootstrapConfiguration.Instance;
            // Both set-ups are guarded, so a second instance in the same process reuses the logger
            // and database already opened.
            if (!LoggerFactory.Initialized)
            {
                LoggerFactory.Initialize(Path.Combine(bootstrap.BaseDirectory, bootstrap.LogSettingFilePath), bootstrap.UserBaseDirectory);
            }

            this.logger = LoggerFactory.GetLogger(LoggerType.General);
            this.logger.InfoFormat(CultureInfo.InvariantCulture, "Starting {0} {1}", AssemblyProduct, AssemblyVersion);
            if (!DatabaseFactory.Initialized)
            {
                DatabaseFactory.Initialize(bootstrap.DatabaseFilePath);
            }

            this.olSession = new OLSession();
            this.tellerixSession = new TellerixSession();
            this.syncManager = new SyncManager(this.olSession, this.tellerixSession);
            this.syncManager.SyncStatusChanged += this.OnSyncStatusChanged;
            this.olSession.OutlookRunningStatusChanged += this.OnOutlookRunningStatusChanged;
            // The initial status holds only OutlookNotConnected or nothing; every other flag
            // starts clear.
            this.status = this.olSession.OutlookRunning ? ApplicationStatus.None : ApplicationStatus.OutlookNotConnected;

            UpgradeManager upgrades = UpgradeManager.Instance;
            // The handlers are attached before Run, so status events raised by the start-up
            // upgrades already reach ChangeStatus.
            upgrades.UpgradeStartedEvent += this.OnUpgradeStarted;
            upgrades.UpgradeFinishedEvent += this.OnUpgradeFinished;
            upgrades.PreSyncUpgradesPendingEvent += this.OnPreSyncUpgradesPending;
            upgrades.PreSyncUpgradesNoLongerPendingEvent += this.OnPreSyncUpgradesNoLongerPending;
            upgrades.Run(this, this.syncManager);

            using (ITellerixAdminOptionsConfiguration admin = this.configProvider.GetTellerixAdminOptionsConfiguration())
            {
                // Megabytes to bytes in long arithmetic: 10 becomes 10,485,760, and sizes of 2048
                // or more do not overflow an int.
                LoggerFactory.SetLoggerOptions(admin.MaxLogFileSize * 1024L * 1024L, admin.MaxNumberLogFiles);
            }

            using (ITellerixLogOnConfiguration logOn = this.GetLogOnSettings())
            {
                if (!HasCredentials(logOn))
                {
                    // Missing credentials block syncing until SetLogOnConfiguration or a
                    // successful log-on clears this flag.
                    this.ChangeStatus(ApplicationStatus.SalesforceCredentialsNotEntered, ApplicationStatus.None);
                }
            }

            this.CheckProfile();
            if (master)
            {
                this.service = new TellerixApplicationService();
                // The service sees the server session only while it is logged on and is handed
                // null after log off.
                this.tellerixSession.LoggedOnEvent += (sender, e) => TellerixApplicationService.TellerixSession = this.tellerixSession;
                this.tellerixSession.LoggedOffEvent += (sender, e) => TellerixApplicationService.TellerixSession = null;
                this.OpenServiceHost();
            }

            // Period Infinite makes the timer one-shot; OnSyncTimer re-arms it at the end of each
            // run, so ticks never overlap.
            this.syncTimer = new Timer(this.OnSyncTimer, null, FirstSyncDelay, Timeout.Infinite);
        }

        public event EventHandler<SyncApplicationStatusChangeEventArgs> ApplicationStatusChangedEvent;

        /// <summary>
        /// Raised after a sync held back a mass delete; the tray asks the user what to do with it.
        /// </summary>
        public event EventHandler MassDeleteWarning;

        public event EventHandler<SyncApplicationClientSideSyncFrequencyThrottlingEventArgs> ClientSideSyncFrequencyThrottling;

        public event EventHandler<SyncApplicationEntitySyncFrequencyThrottlingEventArgs> EntitySyncFrequencyThrottling;

        public static string AssemblyProduct
        {
            get { return GetAssemblyAttribute<AssemblyProductAttribute>(a => a.Product); }
        }

        public static string AssemblyCopyright
        {
            get { return GetAssemblyAttribute<AssemblyCopyrightAttribute>(a => a.Copyright); }
        }

        public static string AssemblyVersion
        {
            get { return typeof(SyncApplication).Assembly.GetName().Version.ToString(); }
        }

        public ApplicationStatus ApplicationStatus
        {
            get
            {
                lock (this.statusLock)
                {
                    return this.status;
                }
            }
        }

        public bool CanSyncNow
        {
            // For example, SyncedWithErrors alone still allows a sync, while Syncing or
            // SettingsOpen set at the same time does not.
            get { return (this.ApplicationStatus & NoSyncNowStates) == ApplicationStatus.None; }
        }

        public bool IsSyncAllowed
        {
            get { return (this.ApplicationStatus & ApplicationStatus.SyncNotAllowed) == ApplicationStatus.None; }
        }

        public IOLSession OLSession
        {
            get { return this.olSession; }
        }

        /// <summary>
        /// The errors (and the held-back deletes) of the last sync.
        /// </summary>
        public ErrorListSource SyncErrors
        {
            // A new wrapper on each read, always over the same list, which CompleteSync clears and
            // refills.
            get { return new ErrorListSource(this.syncErrors); }
        }

        /// <summary>
        /// The deletes held back by the last sync, for the mass-delete warning.
        /// </summary>
        public IErrorList DeleteWarnings
        {
            get { return this.deleteWarnings; }
        }

        public Exception SyncTopLevelException
        {
            get { return this.topException; }
        }

        public bool SyncFrequencyThrottlingIsBeingApplied { get; private set; }

        public DateTime? LastSuccessfulSyncStartTime
        {
            get
            {
                using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
                {
                    // Written only by CompleteSync, and only for syncs that did not fail.
                    return local.LastSyncTime;
                }
            }
        }

        /// <summary>
        /// The server session, logged on with the stored settings when it is not yet.
        /// </summary>
        public ITellerixSession LoggedTellerixSession
        {
            get
            {
                // Callers arriving during a log-on wait here and then find the session already
                // logged on instead of logging on again.
                lock (this.sessionLock)
                {
                    if (!this.tellerixSession.LoggedOn)
                    {
                        try
                        {
                            using (ITellerixLogOnConfiguration logOn = this.GetLogOnSettings())
                            {
                                if (!HasCredentials(logOn))
                                {
                                    // GetLogOnFailureStatus below turns this into
                                    // SalesforceCredentialsNotEntered.
                                    throw new TellerixLogOnConfigurationAbsentException();
                                }

                                this.tellerixSession.LogOn(logOn);
                            }

                            // A successful log-on clears every log-on failure flag at once.
                            this.ChangeStatus(ApplicationStatus.None, ApplicationStatus.SalesforceLogOnStates);
                        }
                        catch (Exception ex)
                        {
                            // Errors judged non-continuable are rethrown without logging or any
                            // status change; others are recorded below and then rethrown as well,
                            // so callers always see the failure.
                            if (ExceptionAnalyzer.IsNonContinuableError(ex))
                            {
                                throw;
                            }

                            this.logger.Warn("Log on to the server failed", ex);
                            this.topException = ex;
                            // Replaces whatever log-on flag was set with the one for this failure,
                            // so only one log-on state shows at a time.
                            this.ChangeStatus(GetLogOnFailureStatus(ex), ApplicationStatus.SalesforceLogOnStates);
                            throw;
                        }
                    }

                    return this.tellerixSession;
                }
            }
        }

        public ITellerixLogOnConfiguration GetLogOnSettings()
        {
            return this.configProvider.GetTellerixLogOnConfiguration(true);
        }

        /// <summary>
        /// Stores the sign-in; First tells whether the account or server changed, Second whether
        /// the session of the previous account must be closed.
        /// </summary>
        public Pair<bool, bool> SetLogOnConfiguration(string userName, string password, string userId, string refreshToken, Uri serverUrl)
        {
            bool changed, logOff;
            using (ITellerixLogOnConfigurationSetter setter = this.configProvider.GetTellerixLogOnConfigurationSetter())
            {
                // Compared with the stored values before they are overwritten. Stored user A and
                // new user B give changed and logOff both true; a first sign-in with no stored id
                // gives changed true and logOff false.
                changed = !string.Equals(setter.UserId, userId, StringComparison.Ordinal) || setter.ServerUrl != serverUrl;
                logOff = changed && !string.IsNullOrEmpty(setter.UserId);
                setter.UserName = userName;
                setter.UserId = userId;
                setter.ServerUrl = serverUrl;
                // An empty password or token leaves the stored one untouched, so a password
                // sign-in keeps the token and the reverse.
                if (!string.IsNullOrEmpty(password))
                {
                    setter.UserPassword = SecureStringHelper.ToSecureString(password);
                }

                if (!string.IsNullOrEmpty(refreshToken))
                {
                    setter.UserOAuthRefreshToken = SecureStringHelper.ToSecureString(refreshToken);
                }
            }

            // Clears the old log-on failure flags so the next log-on attempt starts without them.
            this.ChangeStatus(ApplicationStatus.None, ApplicationStatus.SalesforceLogOnStates);
            return new Pair<bool, bool>(changed, logOff);
        }

        public void LogOffTellerixSession()
        {
            lock (this.sessionLock)
            {
                try
                {
                    this.tellerixSession.LogOff();
                }
                catch (Exception ex)
                {
                    if (ExceptionAnalyzer.IsNonContinuableError(ex))
                    {
                        throw;
                    }

                    this.logger.Warn("Log off failed; the session is dropped", ex);
                    // A failed log off still drops the session through Abort, so the session is
                    // not left half open.
                    this.tellerixSession.Abort();
                }
            }
        }

        public IDictionary<TellerixOlEntityType, SyncDirection> GetAllowedSyncEntities()
        {
            var allowed = new Dictionary<TellerixOlEntityType, SyncDirection>();
            foreach (TellerixOlEntityType entityType in TellerixOlEntityTypeMetadata.TellerixSyncableEntityTypes)
            {
                if (this.configProvider.ContainsEntityType(entityType))
                {
                    using (ITellerixSyncEntityConfiguration config = this.configProvider.GetTellerixSyncEntityConfiguration(entityType))
                    {
                        // Types with direction None are left out, so a missing key means the type
                        // is not synced.
                        if (config.SyncDirection != SyncDirection.None)
                        {
                            allowed[entityType] = config.SyncDirection;
                        }
                    }
                }
            }

            return allowed;
        }

        public void DeleteServerDownloadedConfiguration()
        {
            this.configProvider.DeleteServerDownloadedConfiguration();
        }

        /// <summary>
        /// Makes the next sync start over (reset history) for the given entity types.
        /// </summary>
        public void ResetConfiguration(IEnumerable<TellerixOlEntityType> entityTypes)
        {
            using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                foreach (TellerixOlEntityType entityType in entityTypes)
                {
                    local.SetResync(entityType, true);
                }
            }
        }

        /// <summary>
        /// The stored sync folder, or Outlook's default folder of the type when none is stored.
        /// </summary>
        public IOLSyncFolderConfiguration GetClientSyncFolder(TellerixOlEntityType entityType)
        {
            using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                IOLSyncFolderConfiguration stored = local.GetClientSyncFolder(entityType);
                if (stored != null)
                {
                    return stored;
                }
            }

            OLRecordId folder, store;
            this.olSession.GetDefaultFolder(OutlookEntityMapping.GetOutlookEntityType(entityType), out folder, out store);
            // The default folder is returned but not stored; the result is null when Outlook gives
            // no folder or no store for the type.
            return folder == null || store == null ? null : new OLSyncFolderConfiguration(folder, store);
        }

        /// <summary>
        /// Stores the sync folder; returns whether it differs from the one stored before.
        /// </summary>
        public bool SetClientSyncFolder(TellerixOlEntityType entityType, IOLSyncFolderConfiguration folder)
        {
            using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                IOLSyncFolderConfiguration current = local.GetClientSyncFolder(entityType);
                // The same folder and store means nothing is written and false is returned; when
                // nothing is stored yet the folder is always written and true returned.
                if (current != null && current.FolderId == folder.FolderId && current.StoreId == folder.StoreId)
                {
                    return false;
                }

                local.SetClientSyncFolder(entityType, folder);
                return true;
            }
        }

        public bool GetSyncPrivateRecords(TellerixOlEntityType entityType)
        {
            using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                return local.GetSyncPrivateRecords(entityType);
            }
        }

        public void SetSyncPrivateRecords(TellerixOlEntityType entityType, bool syncPrivate)
        {
            using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                local.SetSyncPrivateRecords(entityType, syncPrivate);
            }
        }

        public void SetClientProfileId(string profileId)
        {
            using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                local.SetClientProfileId(profileId);
            }

            // The profile check runs again at once, so a new id sets or clears the mismatch flag
            // without waiting for Outlook to restart.
            this.CheckProfile();
        }

        public void OnSettingsStarted(object sender, EventArgs e)
        {
            this.ChangeStatus(ApplicationStatus.SettingsOpen, ApplicationStatus.None);
        }

        public void OnSettingsFinished(object sender, EventArgs e)
        {
            this.ChangeStatus(ApplicationStatus.None, ApplicationStatus.SettingsOpen);
            // Add-ins are told to reread the configuration that the wizard may have changed.
            this.NotifyAddIns();
        }

        /// <summary>
        /// Percent complete of the running sync, averaged over its entity types.
        /// </summary>
        public int GetSyncProgress()
        {
            int total = 0, count = 0;
            foreach (TellerixOlEntityType entityType in TellerixOlEntityTypeMetadata.TellerixSyncableEntityTypes)
            {
                ISyncEntityProgress progress = this.syncManager.GetSyncEntityProgress(entityType);
                if (progress != null)
                {
                    total += progress.PercentComplete;
                    count++;
                }
            }

            // Integer average over the types that report progress: 100 and 50 give 75, 33 and 34
            // give 33, and no reports give 0.
            return count == 0 ? 0 : total / count;
        }

        public void Synchronize(bool manuallyInitiated)
        {
            this.Synchronize(manuallyInitiated, TellerixOlEntityTypeMetadata.AllEntityFlags);
        }

        public void SynchronizeIfPossible(bool manuallyInitiated)
        {
            if (this.CanSyncNow)
            {
                this.Synchronize(manuallyInitiated);
            }
        }

        public void RestartSync(bool manuallyInitiated)
        {
            // If the manager still reports a running status when Synchronize checks, the new
            // request is ignored.
            this.CancelSynchronize();
            this.Synchronize(manuallyInitiated);
        }

        public void CancelSynchronize()
        {
            try
            {
                this.syncManager.Cancel();
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.Warn("Cancelling the sync failed", ex);
            }
        }

        public void ProceedWithDelayedDeletes()
        {
            this.DecideDelayedDeletes(this.syncManager.ProceedWithDelayedDeletes);
        }

        public void DoNotProceedWithDelayedDeletes()
        {
            this.DecideDelayedDeletes(this.syncManager.DoNotProceedWithDelayedDeletes);
        }

        /// <summary>
        /// "Ask me later": the held-back deletes stay unapplied; the next sync finds them again.
        /// </summary>
        public void IgnoreMassDeleteWarnings()
        {
            this.logger.Info("Mass delete decision postponed to the next sync");
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            // The flag is set and the timer disposed first, so no new tick starts a sync during
            // teardown and a running tick does not re-arm.
            this.syncTimer.Dispose();
            UpgradeManager upgrades = UpgradeManager.Instance;
            upgrades.Cancel();
            // UpgradeManager.Instance is shared and outlives this object, so its handlers are
            // removed explicitly.
            upgrades.UpgradeStartedEvent -= this.OnUpgradeStarted;
            upgrades.UpgradeFinishedEvent -= this.OnUpgradeFinished;
            upgrades.PreSyncUpgradesPendingEvent -= this.OnPreSyncUpgradesPending;
            upgrades.PreSyncUpgradesNoLongerPendingEvent -= this.OnPreSyncUpgradesNoLongerPending;
            this.syncManager.Dispose();
            if (this.serviceHost != null)
            {
                try
                {
                    this.serviceHost.Close();
                }
                catch (CommunicationException)
                {
                    // When Close fails on a faulted channel, Abort tears the host down without the
                    // graceful close.
                    this.serviceHost.Abort();
                }
            }

            // Log off happens after the sync manager is disposed, so no sync uses the session
            // while it closes.
            this.LogOffTellerixSession();
            this.tellerixSession.Dispose();
            this.olSession.Dispose();
        }

        private static bool HasCredentials(ITellerixLogOnConfiguration logOn)
        {
            // A refresh token alone is enough; a password counts only together with a user name.
            return (logOn.UserOAuthRefreshToken != null && logOn.UserOAuthRefreshToken.Length > 0) ||
                (logOn.UserPassword != null && logOn.UserPassword.Length > 0 && !string.IsNullOrEmpty(logOn.UserName));
        }

        private static ApplicationStatus GetLogOnFailureStatus(Exception ex)
        {
            if (ex is TellerixLogOnConfigurationAbsentException)
            {
                return ApplicationStatus.SalesforceCredentialsNotEntered;
            }

            var serverException = ex as TellerixServerException;
            // Log-on hours and IP address restrictions map to SalesforceLogOnRestricted; other
            // log-on exceptions mean invalid credentials, and anything else means not connected.
            if (serverException != null && (serverException.ExceptionCode == ExceptionCode.INVALID_LOGIN_HOURS || serverException.ExceptionCode == ExceptionCode.INVALID_IP_ADDRESS))
            {
                return ApplicationStatus.SalesforceLogOnRestricted;
            }

            return ex is TellerixServerLogOnException ? ApplicationStatus.SalesforceCredentialsInvalid : ApplicationStatus.SalesforceNotConnected;
        }

        private static string GetAssemblyAttribute<T>(Func<T, string> value) where T : Attribute
        {
            var attribute = (T)Attribute.GetCustomAttribute(typeof(SyncApplication).Assembly, typeof(T));
            return attribute == null ? string.Empty : value(attribute);
        }

        private void Synchronize(bool manuallyInitiated, TellerixOlEntityTypeFlag entities)
        {
            try
            {
                // Log-on happens before syncLock is taken; a failed log-on is caught below,
                // logged, and no sync starts.
                ITellerixSession session = this.LoggedTellerixSession;
                lock (this.syncLock)
                {
                    if (SyncManager.IsRunningSyncStatus(this.syncManager.Status))
                    {
                        this.logger.Debug("Sync request ignored: a sync is running");
                        return;
                    }

                    using (ITellerixAdminOptionsConfiguration admin = this.configProvider.GetTellerixAdminOptionsConfiguration())
                    using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
                    {
                        DateTime? lastFull = local.LastFullIncrementSyncTime;
                        // With FullIncrementSyncFrequency 86400, a last full run 20 hours ago
                        // gives false and 25 hours ago gives true; a sync never run before always
                        // gives true.
                        this.fullIncrementSync = lastFull == null || DateTime.UtcNow >= lastFull.Value.AddSeconds(admin.FullIncrementSyncFrequency);
                    }

                    this.syncStartTime = DateTime.UtcNow;
                    // Kept for CompleteSync, which stamps only these types as synced.
                    this.syncedEntities = entities;
                    this.logger.InfoFormat(CultureInfo.InvariantCulture, "Starting sync of {0} on {1}", entities, session.ServerUrl);
                    this.syncManager.Start(new SyncParameters(manuallyInitiated, this.fullIncrementSync, entities));
                }
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.Error("Sync could not start", ex);
            }
        }

        private void DecideDelayedDeletes(Action decision)
        {
            try
            {
                // Set before the decision is applied; on success it stays set until the next
                // CompleteSync or a Canceled status clears it, and here it is cleared only on
                // failure.
                this.actingOnDeletes = true;
                decision();
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.actingOnDeletes = false;
                this.logger.Error("The mass delete decision could not be applied", ex);
            }
        }

        private void OnSyncTimer(object state)
        {
            // Default used if reading the admin options fails, so the timer still re-arms after 60
            // seconds.
            int frequency = ClientSideSyncFrequencyThreshold;
            try
            {
                using (ITellerixAdminOptionsConfiguration admin = this.configProvider.GetTellerixAdminOptionsConfiguration())
                {
                    // SyncFrequency 30 gives a period of 60 and a throttling event; 300 gives 300
                    // and no event.
                    frequency = Math.Max(admin.SyncFrequency, ClientSideSyncFrequencyThreshold);
                    this.SyncFrequencyThrottlingIsBeingApplied = admin.SyncFrequency < ClientSideSyncFrequencyThreshold;
                    if (this.SyncFrequencyThrottlingIsBeingApplied)
                    {
                        Raise(this.ClientSideSyncFrequencyThrottling, new SyncApplicationClientSideSyncFrequencyThrottlingEventArgs(ClientSideSyncFrequencyThreshold, frequency));
                    }
                }

                TellerixOlEntityTypeFlag due = this.GetDueEntities(frequency);
                // Nothing due, or a blocking flag set, means this tick starts nothing and just
                // re-arms.
                if (due != TellerixOlEntityTypeFlag.None && this.CanSyncNow)
                {
                    this.Synchronize(false, due);
                }
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.Error("Scheduled sync failed", ex);
            }
            finally
            {
                if (!this.disposed)
                {
                    // Seconds to milliseconds in long; runs even after an error, so scheduling
                    // goes on, but not once disposed.
                    this.syncTimer.Change(frequency * 1000L, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// The entity types whose own (possibly longer) sync frequency has elapsed.
        /// </summary>
        private TellerixOlEntityTypeFlag GetDueEntities(int frequency)
        {
            TellerixOlEntityTypeFlag due = TellerixOlEntityTypeFlag.None;
            using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                foreach (TellerixOlEntityType entityType in TellerixOlEntityTypeMetadata.TellerixSyncableEntityTypes)
                {
                    // A per-type frequency can only lengthen the period: global 60 with type 900
                    // gives 900 and a throttling event, while type 0 gives 60.
                    int entityFrequency = Math.Max(frequency, local.GetEntitySyncFrequency(entityType));
                    if (entityFrequency > frequency)
                    {
                        Raise(this.EntitySyncFrequencyThrottling, new SyncApplicationEntitySyncFrequencyThrottlingEventArgs(entityType, entityFrequency));
                    }

                    DateTime last;
                    lock (this.lastEntitySync)
                    {
                        // Not due while now is before last plus frequency: last 10:00 with 900
                        // seconds is due from 10:15; a type never synced in this process is due at
                        // once.
                        if (this.lastEntitySync.TryGetValue(entityType, out last) && DateTime.UtcNow < last.AddSeconds(entityFrequency))
                        {
                            continue;
                        }
                    }

                    due |= ToFlag(entityType);
                }
            }

            return due;
        }

        private static TellerixOlEntityTypeFlag ToFlag(TellerixOlEntityType entityType)
        {
            // Maps by member name, so each syncable type needs a flag member of the same name;
            // otherwise Enum.Parse throws.
            return (TellerixOlEntityTypeFlag)Enum.Parse(typeof(TellerixOlEntityTypeFlag), entityType.ToString());
        }

        private void OnSyncStatusChanged(object sender, SyncManagerStatusChangeEventArgs e)
        {
            switch (e.NewStatus)
            {
                case SyncManagerStatus.Running:
                    // Starting clears the previous result flags and sets Syncing in one change.
                    this.ChangeStatus(ApplicationStatus.Syncing, SyncResultStates);
                    break;
                case SyncManagerStatus.Finished:
                case SyncManagerStatus.Errored:
                    this.CompleteSync(e.NewStatus == SyncManagerStatus.Errored);
                    break;
                case SyncManagerStatus.Canceled:
                    this.actingOnDeletes = false;
                    // Only Syncing is cleared, but the earlier Running change already removed the
                    // old result flags, so no result shows after a cancel.
                    this.ChangeStatus(ApplicationStatus.None, ApplicationStatus.Syncing);
                    break;
                case SyncManagerStatus.SyncNotAllowed:
                    this.ChangeStatus(ApplicationStatus.SyncNotAllowed, ApplicationStatus.Syncing);
                    break;
                case SyncManagerStatus.SyncConfigurationInvalid:
                    this.ChangeStatus(ApplicationStatus.SyncConfigurationInvalid, ApplicationStatus.Syncing);
                    break;
            }
        }

        /// <summary>
        /// Collects the errors and held-back deletes of the finished sync and sets the result.
        /// </summary>
        private void CompleteSync(bool failed)
        {
            // Read and reset first: when the finished sync applied a mass-delete decision, its
            // suspicious deletes are neither listed nor warned about again.
            bool decidedDeletes = this.actingOnDeletes;
            this.actingOnDeletes = false;
            // Both lists are rebuilt from scratch for each sync, and are cleared even when the
            // sync failed.
            this.syncErrors.Clear();
            this.deleteWarnings.Clear();

            int errors = 0;
            foreach (TellerixOlEntityType entityType in TellerixOlEntityTypeMetadata.TellerixSyncableEntityTypes)
            {
                ISyncEntityProgress progress = this.syncManager.GetSyncEntityProgress(entityType);
                if (progress == null)
                {
                    continue;
                }

                TellerixOlEntityType type = entityType;
                if (progress.TopLevelException != null)
                {
                    // The item factories run inside AddError at once; AddError returns 1 only for
                    // a new id, so errors counts distinct listed items.
                    errors += this.AddError(this.syncErrors, () => new ErrorItem(type, progress.TopLevelException));
                }

                SyncErrors engineErrors = progress.SyncErrors;
                if (engineErrors == null)
                {
                    continue;
                }

                foreach (var error in engineErrors.TellerixUploadErrors)
                {
                    errors += this.AddError(this.syncErrors, () => new ErrorItem(error));
                }

                foreach (var error in engineErrors.OLRecordErrors)
                {
                    errors += this.AddError(this.syncErrors, () => new ErrorItem(error));
                }

                foreach (var error in engineErrors.OutlookUploadErrors)
                {
                    errors += this.AddError(this.syncErrors, () => new ErrorItem(error));
                }

                foreach (var error in engineErrors.TellerixRecordErrors)
                {
                    errors += this.AddError(this.syncErrors, () => new ErrorItem(error));
                }

                foreach (var error in engineErrors.MatchErrors)
                {
                    errors += this.AddError(this.syncErrors, () => new ErrorItem(error));
                }

                if (!decidedDeletes)
                {
                    foreach (IOLRecord delete in engineErrors.SuspiciousDeletes)
                    {
                        // Held-back deletes go into both lists but do not add to errors; they
                        // produce SyncedWithWarnings instead.
                        this.AddError(this.syncErrors, () => new ErrorItem(delete));
                        this.AddError(this.deleteWarnings, () => new ErrorItem(delete));
                    }
                }
            }

            // A failed sync ends in SyncFailed alone and stores no times, so its types stay due on
            // the next tick.
            ApplicationStatus result = ApplicationStatus.SyncFailed;
            if (failed)
            {
                this.topException = this.syncManager.TopException;
            }
            else
            {
                // Three errors and two held-back deletes give SyncedWithErrors and
                // SyncedWithWarnings; none of either gives None.
                result = (errors > 0 ? ApplicationStatus.SyncedWithErrors : ApplicationStatus.None) |
                    (this.deleteWarnings.Count > 0 ? ApplicationStatus.SyncedWithWarnings : ApplicationStatus.None);
                using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
                {
                    // The stored time is this sync's start time, the same one kept in
                    // lastEntitySync below.
                    local.LastSyncTime = this.syncStartTime;
                    if (this.fullIncrementSync)
                    {
                        local.LastFullIncrementSyncTime = this.syncStartTime;
                    }
                }

                lock (this.lastEntitySync)
                {
                    foreach (TellerixOlEntityType entityType in TellerixOlEntityTypeMetadata.TellerixSyncableEntityTypes)
                    {
                        if ((this.syncedEntities & ToFlag(entityType)) != TellerixOlEntityTypeFlag.None)
                        {
                            this.lastEntitySync[entityType] = this.syncStartTime;
                        }
                    }
                }
            }

            this.logger.InfoFormat(CultureInfo.InvariantCulture, "Sync ended: {0}, {1} errors, {2} held-back deletes", result, errors, this.deleteWarnings.Count);
            // Clears every result flag, Syncing included, then sets this result.
            this.ChangeStatus(result, SyncResultStates);
            this.NotifyAddIns();
            if (!decidedDeletes && this.deleteWarnings.Count > 0)
            {
                // Raised only after the status change and the add-in notice, and only when this
                // sync's deletes were not already decided.
                Raise(this.MassDeleteWarning, EventArgs.Empty);
            }
        }

        private int AddError(IErrorList list, Func<ErrorItem> create)
        {
            try
            {
                ErrorItem item = create();
                // Duplicates by ErrorItemId are skipped and count 0; a factory or Add that throws
                // is logged and also counts 0.
                if (!list.Contains(item.ErrorItemId))
                {
                    list.Add(item);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.Warn("A sync error could not be listed", ex);
            }

            return 0;
        }

        private void OnOutlookRunningStatusChanged(object sender, OutlookRunningStatusChangeEventArgs e)
        {
            this.logger.InfoFormat(CultureInfo.InvariantCulture, "Outlook running: {0}", e.Running);
            if (!e.Running)
            {
                this.ChangeStatus(ApplicationStatus.OutlookNotConnected, ApplicationStatus.None);
                // The flag is set before cancelling, so CanSyncNow is already false while the
                // cancel completes.
                this.CancelSynchronize();
                return;
            }

            this.ChangeStatus(ApplicationStatus.None, ApplicationStatus.OutlookNotConnected);
            // Runs on the thread pool so the Outlook event returns at once; it rechecks the
            // profile, reruns the upgrades, then restarts the first-sync wait.
            ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    this.CheckProfile();
                    UpgradeManager.Instance.Run(this, this.syncManager);
                    // Replaces any pending tick with one 10 seconds later.
                    this.syncTimer.Change(FirstSyncDelay, Timeout.Infinite);
                }
                catch (Exception ex)
                {
                    if (ExceptionAnalyzer.IsNonContinuableError(ex))
                    {
                        throw;
                    }

                    this.logger.Error("Start-up work after Outlook started failed", ex);
                }
            });
        }

        /// <summary>
        /// Sync is held while the Outlook profile is not the one this computer was set up with.
        /// </summary>
        private void CheckProfile()
        {
            // With Outlook not running the mismatch flag is left as it was.
            if (!this.olSession.OutlookRunning)
            {
                return;
            }

            string profileId;
            using (ILocalAdvancedOptionsConfigurationSetter local = this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                profileId = local.GetClientProfileId();
            }

            // No stored id never counts as a mismatch. Stored Work against running work matches,
            // since case is ignored; stored Work against Home is a mismatch.
            bool mismatch = !string.IsNullOrEmpty(profileId) && !string.Equals(profileId, this.olSession.ProfileName, StringComparison.OrdinalIgnoreCase);
            // Sets or clears only the mismatch flag, leaving the others untouched.
            this.ChangeStatus(mismatch ? ApplicationStatus.SyncProfileMismatch : ApplicationStatus.None, mismatch ? ApplicationStatus.None : ApplicationStatus.SyncProfileMismatch);
        }

        private void OpenServiceHost()
        {
            try
            {
                this.serviceHost = new ServiceHost(this.service, new Uri(BootstrapConfiguration.Instance.TellerixApplicationServiceBaseCommunicationsConnectionString));
                // Each endpoint is named after its contract under the base address, both over
                // named pipes.
                this.serviceHost.AddServiceEndpoint(typeof(IAddInConfiguration), new NetNamedPipeBinding(), typeof(IAddInConfiguration).Name);
                this.serviceHost.AddServiceEndpoint(typeof(IApplicationControl), new NetNamedPipeBinding(), typeof(IApplicationControl).Name);
                this.serviceHost.Open();
                this.logger.InfoFormat(CultureInfo.InvariantCulture, "Service for the add-ins open at {0}", this.serviceHost.BaseAddresses[0]);
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                // The failure is logged and not rethrown, so the application keeps running without
                // the add-in service.
                this.logger.Error("The service for the add-ins could not be opened", ex);
            }
        }

        /// <summary>
        /// Tells the subscribed add-ins to read the configuration again.
        /// </summary>
        private void NotifyAddIns()
        {
            if (this.service != null)
            {
                // Queued on the thread pool so the caller, such as the sync status handler, does
                // not wait on the add-ins; without a service nothing is sent.
                ThreadPool.QueueUserWorkItem(x => this.service.TheConfigurationHasBeenUpdated());
            }
        }

        private void OnUpgradeStarted(object sender, EventArgs e)
        {
            this.ChangeStatus(ApplicationStatus.UpgradesRunning, ApplicationStatus.None);
        }

        private void OnUpgradeFinished(object sender, EventArgs e)
        {
            this.ChangeStatus(ApplicationStatus.None, ApplicationStatus.UpgradesRunning);
        }

        private void OnPreSyncUpgradesPending(object sender, EventArgs e)
        {
            this.ChangeStatus(ApplicationStatus.PreSyncUpgradesPending, ApplicationStatus.None);
        }

        private void OnPreSyncUpgradesNoLongerPending(object sender, EventArgs e)
        {
            this.ChangeStatus(ApplicationStatus.None, ApplicationStatus.PreSyncUpgradesPending);
        }

        private void ChangeStatus(ApplicationStatus set, ApplicationStatus clear)
        {
            ApplicationStatus oldStatus, newStatus;
            lock (this.statusLock)
            {
                oldStatus = this.status;
                // Clear runs before set, so a flag in both ends up set. Syncing with SyncFailed,
                // set None and clear SyncResultStates, gives None.
                newStatus = this.status = (this.status & ~clear) | set;
            }

            // The event is raised only on a real change, outside the lock, on the thread that
            // called ChangeStatus.
            if (oldStatus != newStatus)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Application status changed from [{0}] to [{1}]", oldStatus, newStatus);
                Raise(this.ApplicationStatusChangedEvent, new SyncApplicationStatusChangeEventArgs(newStatus, oldStatus));
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            // The handler was read when the call was made, so a handler removed afterwards may
            // still run once.
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void Raise(EventHandler handler, EventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Gives the error list to the views that bind to it.
        /// </summary>
        public sealed class ErrorListSource
        {
            internal ErrorListSource(IErrorList dataSource)
            {
                this.DataSource = dataSource;
            }

            public IErrorList DataSource { get; private set; }
        }
    }
}
