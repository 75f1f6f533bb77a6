using System;
using System.Collections.Generic;
using System.Globalization;

using log4net;
using Tellerix.Common.Factories;
using Tellerix.Configuration;
using Tellerix.Configuration.Server;
using Tellerix.Util.Common;
using Tellerix.Synchronization;
using System.Transactions;
using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// UpgradeManager describes the singleton instance of the upgrade management
    /// process.
    /// 
    /// To run upgrade routines, connectors should initialize a copy of UpgradeManager
    /// and call the Run() method.
    /// </summary>
    public sealed class UpgradeManager : CancelableOperation
    {
        /// <summary>
        /// Called when the upgrades have started.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeStartedEvent;

        /// <summary>
        /// Called when the upgrades have finished.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeFinishedEvent;

        /// <summary>
        /// Called when there are PreSync upgrades pending.
        /// </summary>
        public event EventHandler<EventArgs> PreSyncUpgradesPendingEvent;

        /// <summary>
        /// Called when PreSyncUpgradesPending changes from true to false.  If you attach handlers
        /// to PreSyncUpgradesPendingEvent and PreSyncUpgradesNoLongerPendingEvent, you guarantee
        /// a notification in all cases where PreSyncUpgradesPending returns true.
        /// </summary>
        public event EventHandler<EventArgs> PreSyncUpgradesNoLongerPendingEvent;

        /// <summary>
        /// Singleton instance of UpgradeManager.
        /// </summary>
        public static UpgradeManager Instance 
        {
            get 
            {
                return UpgradeManagerInstance.Instance;
            }
        }

        /// <summary>
        /// Returns whether there are any upgrades still running.  If there aren't any upgrade
        /// jobs in the queue, we don't consider that to be running.  Has to be called before Run()
        /// is called.
        /// </summary>
        public bool UpgradesRunning
        {
            get
            {
                lock (upgradesLock)
                {
                    // An empty list counts as not running, so this reads false both before any Run
                    // and after the list is cleared.
                    if (this.upgrades.Count == 0)
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "No upgrades in list, so no upgrades running.");
                        return false;
                    }

                    foreach (UpgradeStatus upgradeStatus in this.upgrades.Values)
                    {
                        if (upgradeStatus == UpgradeStatus.Running)
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Found an upgrade job which is running.");
                            return true;
                        }
                    }
                }

                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Didn't find any running upgrade jobs.");
                return false;
            }
        }

        /// <summary>
        /// Returns the number of upgrades which finished.
        /// </summary>
        public int UpgradesFinished
        {
            get
            {
                int count = 0;

                lock (upgradesLock)
                {
                    foreach (UpgradeStatus upgradeStatus in this.upgrades.Values)
                    {
                        if (upgradeStatus == UpgradeStatus.Finished)
                        {
                            count++;
                        }
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Returns whether any PreSync upgrades are pending installation.  Has to be
        /// called before the upgrades are run.
        /// </summary>
        public bool PreSyncUpgradesPending
        {
            get
            {
                lock (upgradesLock)
                {
                    foreach (IUpgrade upgrade in this.upgrades.Keys)
                    {
                        // A step blocks syncing only while it has PreSync precedence and still
                        // reports that it is needed.
                        if (upgrade.UpgradePrecedence == UpgradePrecedence.PreSync && upgrade.NeedUpgrade)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the version number of the addon.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Given two version strings, returns the number
        /// less than 0 if x is less than y.
        /// 0 if they are equal.
        /// greater than 0 if x is greater than y.
        /// The assumption is that the string will consist of at most 4 parts separated by , or .
        /// Parts which can't be parsed are treated as 0.
        /// </summary>
        public static int CompareUpgradeVersions(string x, string y)
        {
            // Make sure any null versions are compared as being less than
            // non-null versions.
            if (string.IsNullOrEmpty(x))
            {
                if (!string.IsNullOrEmpty(y))
                    return -1;

                return 0;
            }
            else if (string.IsNullOrEmpty(y))
                return 1;

            // Versions can have both , and . as the comma, so we split
            // on either.
            char[] delimiterChars = {',', '.'};

            // Compare the versions.
            string[] xs = x.Split(delimiterChars);
            string[] ys = y.Split(delimiterChars);

            //version strings should have 4 terms -- a.b.c.d
            for (int i = 0; i < 4; i++)
            {
                int xVal = 0;
                if (i < xs.Length && false == int.TryParse(xs[i], out xVal))
                    xVal = 0;

                int yVal = 0;
                if (i < ys.Length && false == int.TryParse(ys[i], out yVal))
                    yVal = 0;

                if (xVal < yVal)
                    return -1;

                if (xVal > yVal)
                    return 1;
            }

            // Couldn't find a point where the versions differ...
            return 0;
        }

        /// <summary>
        /// Compares the versions of two upgrades.  This sorts the versions
        /// so that all upgrades which set MajorUpgrade = true go before those which don't.
        /// Major upgrades are sorted in descending order, the others in ascending order.
        /// </summary>
        public static int CompareUpgrades(IUpgrade x, IUpgrade y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;

                return -1;
            }

            if (y == null)
                return 1;

            // Sort major update scripts before minor ones.
            int majors = x.MajorUpgrade.CompareTo(y.MajorUpgrade);
            // bool.CompareTo puts true above false, so negating it puts major upgrades first.
            if (majors != 0)
                return -majors;

            // Sort major upgrades descending as we want later ones to run before earlier ones.
            if (x.MajorUpgrade)
                return -CompareUpgradeVersions(x.Version, y.Version);

            return CompareUpgradeVersions(x.Version, y.Version);
        }

        #region CancelableOperation plumbing

        /// <summary>
        /// Cancels any upgrades which are running.  Newly added upgrades aren't guaranteed
        /// to be canceled.
        /// </summary>
        public override void Cancel()
        {
            // Store the flag at once so that a running Run stops before its next upgrade step
            base.Cancel();
            lock (startCancelLock)
            {
                lock (upgradesLock)
                {
                    foreach (IUpgrade upgrade in this.upgrades.Keys)
                    {
                        // Only steps marked Running get Cancel; steps added later or not yet
                        // started are not cancelled.
                        if (this.upgrades[upgrade] == UpgradeStatus.Running)
                            upgrade.Cancel();
                    }
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Removes all upgrades in the current upgrade list.  Call this and then add
        /// your own upgrades before calling Run to Initialize.
        /// </summary>
        public void InitializeUpgrades(IUpgrade[] newUpgrades)
        {
            ErrorCheck.NotNull(newUpgrades, "newUpgrades");

            lock (upgradesLock)
            {
                upgrades.Clear();
                foreach (IUpgrade upgrade in newUpgrades)
                {
                    // Each step's cancel flag is reset so a step cancelled in an earlier run can
                    // run again.
                    upgrade.CancelReset();
                    upgrades[upgrade] = UpgradeStatus.Initialized;
                }
            }
        }

        /// <summary>
        /// Intializes upgrades if the user hasn't already done so.  Then runs all
        /// upgrades.
        /// </summary>
        public void Run(SyncApplication syncApplication, SyncManager syncManager)
        {
            lock (startCancelLock)
            {
                // Cancelling first and then resetting lets a new Run stop a previous one and start
                // from a clean cancel state.
                this.Cancel();
                this.CancelReset();

                LoadVersion();

                lock (upgradesLock)
                {
                    //if the app has been running, the upgrades list won't be empty
                    if (this.upgrades.Count == 0)
                    {
                        this.InitializeDefaultUpgrades();
                    }
                    else //if the app has already been running (vs being newly created), clear the set status
                    {
                        ClearUpgradeStatus();
                    }

                    this.RunUpgrades(syncApplication, syncManager);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets up a list of default upgrades.  This has been separated into its own method
        /// so that it's more easily testable.
        /// </summary>
        internal void InitializeDefaultUpgrades()
        {
            lock (upgradesLock)
            {
                upgrades.Clear();
                // Insertion order does not matter; RunUpgrades sorts the steps by CompareUpgrades.
                upgrades[new WebControlReferenceUpgrade()] = UpgradeStatus.Initialized;
                upgrades[new CategoryUpgrade()] = UpgradeStatus.Initialized;
                upgrades[new GlobalAppointmentIdUpgrade()] = UpgradeStatus.Initialized;
                upgrades[new EventIdUpgrade()] = UpgradeStatus.Initialized;
                upgrades[new MessageClassUpgrade()] = UpgradeStatus.Initialized;
                upgrades[new SentItemClassUpgrade()] = UpgradeStatus.Initialized;
                upgrades[new Upgrade164()] = UpgradeStatus.Initialized;
                upgrades[new Upgrade166Patch()] = UpgradeStatus.Initialized;
                upgrades[new Upgrade168()] = UpgradeStatus.Initialized;
                upgrades[new Upgrade170()] = UpgradeStatus.Initialized;
                upgrades[new ShowPrivacySettingReminderUpgrade()] = UpgradeStatus.Initialized;
                upgrades[new Upgrade178()] = UpgradeStatus.Initialized;
                upgrades[new Upgrade180()] = UpgradeStatus.Initialized;
                upgrades[new RecurringEventsEnableUpgrade()] = UpgradeStatus.Initialized;
                upgrades[new Upgrade182()] = UpgradeStatus.Initialized;
            }
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1031",
            Justification = "Catch all possible exceptions so that version is set to 0 on error.")]
        internal void LoadVersion()
        {
            try
            {
                Version = this.databaseVersion.GetCurrentDatabaseVersion().ToString();
            }
            catch
            {
                Version = "0.0.0.0";
            }
        }

        internal void StoreVersion()
        {
            this.databaseVersion.UpdateVersion(new ProductVersionInfo(Version));
        }

        internal void OnUpgradeStarted(object sender, EventArgs e)
        {
            lock (upgradesLock)
            {
                // The cast throws if the sender is not an IUpgrade; steps raise this event with
                // themselves as the sender.
                upgrades[(IUpgrade)sender] = UpgradeStatus.Running;
            }

            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Upgrade started for object {0}", sender.ToString());
        }

        internal void OnUpgradeFinished(object sender, EventArgs e)
        {
            IUpgrade upgrade = sender as IUpgrade;
            lock (upgradesLock)
            {
                upgrades[upgrade] = UpgradeStatus.Finished;
            }

            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Upgrade finished for object {0}", sender.ToString());
        }

        /// <summary>
        /// Updates DatabaseVersion.LANDANOR_VERSION_HISTORY_TABLE to contain
        /// the current product version, as well as the date/time of that version.
        /// In addition, we update DatabaseVersion.LANDANOR_ADMIN_OPTIONS to indicate that
        /// the database version row is transaction protected.
        /// </summary>
        internal void RunVersionUpgrade()
        {
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                using (ITellerixAdminOptionsConfigurationSetter setter = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
                {
                    //Upgrade time changes export info.  By setting LastConfigChange to min value, we guarantee
                    //the next sync reads all items as opposed to reading none due to a time mismatch.
                    setter.LastConfigChange = DateTime.MinValue;
                }

                Version = DatabaseVersion.GetProductVersion();
                StoreVersion();

                //Mark the database as validated.
                DatabaseFactory.Validated = true;

                scope.Complete();
            }
        }

        /// <summary>
        /// Resets the status of all known upgrades to Initialized.
        /// </summary>
        private void ClearUpgradeStatus()
        {
            lock (upgradesLock)
            {
                // The keys are copied to an array first because InitializeUpgrades clears the
                // dictionary they come from.
                IUpgrade[] existingUpgrades = new IUpgrade[upgrades.Keys.Count];
                upgrades.Keys.CopyTo(existingUpgrades, 0);
                InitializeUpgrades(existingUpgrades);
            }
        }

        /// <summary>
        /// Runs every upgrade which is needed, in sorted order, and stores the
        /// resulting database version.
        /// </summary>
        private void RunUpgrades(SyncApplication syncApplication, SyncManager syncManager)
        {
            try
            {
                // Validated is set before any step runs, so database access inside the steps is
                // allowed.
                bool noVersion = string.IsNullOrEmpty(Version) || string.Equals(Version, "0.0.0.0");
                bool versionChanged = Version != DatabaseVersion.GetProductVersion();
                DatabaseFactory.Validated = true;
                bool haveUpgrades = this.upgrades.Count > 0;
                // Read before the steps run so the event at the end can fire only on a change from
                // pending to not pending.
                bool preSyncPending = this.PreSyncUpgradesPending;

                // With no stored version or no registered steps, no step runs; only the version
                // stamp is refreshed, and only when it differs from the product version.
                if (!noVersion && haveUpgrades)
                {
                    if (this.UpgradeStartedEvent != null)
                    {
                        this.UpgradeStartedEvent(this, null);
                    }

                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Starting {0} upgrade jobs.", this.upgrades.Count);

                    if (preSyncPending && this.PreSyncUpgradesPendingEvent != null)
                    {
                        this.PreSyncUpgradesPendingEvent(this, null);
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Some upgrades are required to run before synchronization.");
                    }

                    // When a session exists but Outlook is not running, listeners still get the
                    // finished event before the cancel exception, so a pending state they showed
                    // is closed.
                    if (syncApplication != null && syncApplication.OLSession != null && !syncApplication.OLSession.OutlookRunning)
                    {
                        if (this.UpgradeFinishedEvent != null)
                        {
                            this.UpgradeFinishedEvent(this, null);
                        }

                        throw new OperationCanceledException("Cannot run upgrades when Outlook and LANDANOR are not yet connected.");
                    }

                    // TimeSpan.MaxValue lets all steps share one transaction without it timing
                    // out; an early return or an exception rolls back whatever was not completed.
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                    {
                        IUpgrade[] sortedUpgrades = new IUpgrade[this.upgrades.Count];
                        this.upgrades.Keys.CopyTo(sortedUpgrades, 0);
                        Array.Sort(sortedUpgrades, new Comparison<IUpgrade>(CompareUpgrades));

                        for (int i = 0; i < sortedUpgrades.Length; i++)
                        {
                            this.CheckCanceled();

                            IUpgrade upgrade = sortedUpgrades[i];
                            IUpgrade nextUpgrade = null;
                            if (i + 1 < sortedUpgrades.Length)
                            {
                                nextUpgrade = sortedUpgrades[i + 1];
                            }

                            if (this.upgrades[upgrade] == UpgradeStatus.Finished)
                            {
                                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Skipping upgrade script '{0}' (version: {1}). Status is 'Finished.'", upgrade.ToString(), upgrade.Version);
                            }
                            else
                            {
                                noVersion = string.IsNullOrEmpty(Version) || string.Equals(Version, "0.0.0.0") || string.Equals(Version, "1.0.0.0");

                                // A step runs if it reports itself needed, or if the stored
                                // version is known and older than the step's version.
                                if (upgrade.NeedUpgrade || (!noVersion && CompareUpgradeVersions(Version, upgrade.Version) < 0))
                                {
                                    // A step already marked Running is not started again, but the
                                    // version-store check below still applies to it.
                                    if (this.upgrades[upgrade] != UpgradeStatus.Running)
                                    {
                                        // Handlers are removed before being added so repeated runs
                                        // on the same instance never attach them twice.
                                        upgrade.UpgradeStartedEvent -= new EventHandler<EventArgs>(OnUpgradeStarted);
                                        upgrade.UpgradeFinishedEvent -= new EventHandler<EventArgs>(OnUpgradeFinished);
                                        upgrade.UpgradeStartedEvent += new EventHandler<EventArgs>(OnUpgradeStarted);
                                        upgrade.UpgradeFinishedEvent += new EventHandler<EventArgs>(OnUpgradeFinished);

                                        upgrade.Run(syncApplication, syncManager);
                                        // The status is set to Finished here even if the step's
                                        // own finished event never fires.
                                        this.upgrades[upgrade] = UpgradeStatus.Finished;

                                        //A synchronous upgrade which is still needed has to be run again later.
                                        if (upgrade.UpgradePrecedence != UpgradePrecedence.Async && upgrade.NeedUpgrade)
                                        {
                                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "The '{0}' upgrade (version: {1}) is synchronous and still needed; exiting.  This will need to be run again later.", upgrade.ToString(), upgrade.Version);

                                            if (this.UpgradeFinishedEvent != null)
                                            {
                                                this.UpgradeFinishedEvent(this, null);
                                            }

                                            scope.Complete();
                                            return;
                                        }
                                    }

                                    //Store the version once the last upgrade with this version has run.
                                    if (CompareUpgradeVersions(Version, upgrade.Version) == -1 &&
                                        (nextUpgrade == null || CompareUpgradeVersions(upgrade.Version, nextUpgrade.Version) != 0) &&
                                        !upgrade.MajorUpgrade)
                                    {
                                        Version = upgrade.Version;
                                        StoreVersion();
                                    }
                                }
                                else
                                {
                                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Skipping upgrade script '{0}' (version: {1})", upgrade.ToString(), upgrade.Version);
                                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Database version is: {0}", Version);
                                }
                            }
                        }

                        // Runs inside the same transaction, so the final product version and the
                        // reset of the config timestamp commit together with the steps.
                        RunVersionUpgrade();
                        scope.Complete();
                    }

                    if (this.UpgradeFinishedEvent != null)
                    {
                        this.UpgradeFinishedEvent(this, null);
                    }

                    if (!this.PreSyncUpgradesPending && preSyncPending)
                    {
                        if (this.PreSyncUpgradesNoLongerPendingEvent != null)
                        {
                            this.PreSyncUpgradesNoLongerPendingEvent(this, null);
                        }

                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "All pre-synchronization upgrades have finished.");
                    }
                    else if (this.PreSyncUpgradesPending)
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Some pre-synchronization upgrades are stil pending.");
                    }
                }
                else if (versionChanged)
                {
                    RunVersionUpgrade();
                }
            }
            catch (OperationCanceledException)
            {
                this.logger.Info("Upgrade Manager Canceled");
                // A cancel is logged and passed on to any running steps rather than rethrown.
                this.Cancel();
            }
            catch (Exception ex)
            {
                // The message text and stack trace go into the wrapped exception; the dialog is
                // modal and blocks until dismissed before the rethrow.
                UpgradeException upgradeException = new UpgradeException("Upgrade Manager Error: " + ex.Message + Environment.NewLine + ex.StackTrace, ex);
                new CustomErrorMessageBox() { ErrorMessage = ExceptionMessageConverter.GetExceptionErrorMessages(upgradeException).Message }.ShowDialog();
                throw upgradeException;
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Singleton holder class. This avoids the need to use locks to protect the construction of the
        /// instance, which is important since we avoid calling the static constructor at process start.
        /// </summary>
        private class UpgradeManagerInstance
        {
            [SuppressMessage(
                "Microsoft.Performance",
                "CA1810",
                Justification = "Explicit static constructor so the compiler won't mark as beforefieldinit")]
            [SuppressMessage(
                "Microsoft.StyleCop.CSharp.MaintainabilityRules",
                "SA1409:RemoveUnnecessaryCode",
                Justification = "See above.")]
            static UpgradeManagerInstance() { }

            [SuppressMessage(
                "Microsoft.StyleCop.CSharp.MaintainabilityRules",
                "SA1409:RemoveUnnecessaryCode",
                Justification = "See above.")]
            private UpgradeManagerInstance() { }

            internal static readonly UpgradeManager Instance = new UpgradeManager();
        }

        private enum UpgradeStatus
        {
            Initialized,
            Running,
            Finished,
        };

        /// <summary>
        /// Tracks the upgrades we need to run, including their statuses.
        /// </summary>
        private Dictionary<IUpgrade, UpgradeStatus> upgrades = new Dictionary<IUpgrade, UpgradeStatus>();

        /// <summary>
        /// Allow only one init-run call at a time.  
        /// </summary>
        private readonly object startCancelLock = new object();

        /// <summary>
        /// Protect access to the upgrades collection.
        /// </summary>
        private readonly object upgradesLock = new object();

        private ILog logger = LoggerFactory.GetLogger(LoggerType.SyncEngine);
        private DatabaseVersion databaseVersion = new DatabaseVersion();

        /// <summary>
        /// Default constructor made private to enforce the singleton pattern.
        /// </summary>
        private UpgradeManager()
        {
            // Database access stays unvalidated until RunUpgrades or RunVersionUpgrade sets
            // Validated to true.
            DatabaseFactory.Validated = false;
        }

        #endregion
    }
}
