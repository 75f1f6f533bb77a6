namespace Tellerix.Application.Upgrades
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Threading;
    using log4net;
    using Tellerix.Common.Factories;
    using Tellerix.Configuration.Client;
    using Tellerix.Outlook.Upgrade;
    using Tellerix.Synchronization;
    using Tellerix.Util.Common;

    /// <summary>
    /// Upgrades data from a prior version
    /// </summary>
    public class SentItemClassUpgrade : CancelableOperation, IUpgrade
    {
        /// <summary>
        /// Number of minutes to wait for Send-And-Add trigger's update to complete before timing out and unsubscribing from the SyncStatusChanged event.
        /// </summary>
        private const int SaaTriggerTimeout = 10;

        /// <summary>
        /// Sync manager used for syncing
        /// </summary>
        private SyncManager syncManager;

        /// <summary>
        /// Used to perform the actual data upgrade.
        /// </summary>
        private OLSentToSalesforceUpgrade dataUpgrader;

        /// <summary>
        /// Logger for the upgrade
        /// </summary>
        private ILog logger;

        /// <summary>
        /// Indicates the upgrade will start.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeStartedEvent;

        /// <summary>
        /// Indicates the upgrade ended.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeFinishedEvent;

        /// <summary>
        /// Put an object here that we'll lock on to prevent concurrent changes to 
        /// the upgrade class' state.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Variable that prevents a race condition when unsubscribing from the 
        /// SyncManager
        /// </summary>
        private readonly object startCancelLock = new object();

        /// <summary>
        /// Stores the timestamp indicating when we started testing the Send-And-Add trigger
        /// </summary>
        private static DateTime sendAndAddTriggerInitDT = DateTime.MinValue;

        /// <summary>
        /// Initializes new instance of the SentItemClassUpgrade class
        /// </summary>
        public SentItemClassUpgrade()
        {
            this.logger = LoggerFactory.GetLogger(LoggerType.General);
        }

        /// <summary>
        /// Gets a collection of version numbers that describe what this upgrade handles
        /// </summary>
        public string Version
        {
            get
            {
                return "1.3.170.00";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not this upgrade will need to be run
        /// on startup of the application.
        /// </summary>
        /// <value>
        /// True if the upgrade needs to run, false otherwise.
        /// </value>
        /// <remarks>
        /// There is no default.  Every implementation of IUpgrade must set this value to true
        /// explicitly before the first call to GetIsUpgradeNeeded.
        /// </remarks>
        public bool NeedUpgrade
        {
            // The value is read from and written to MessageClassConfig instead of a field, so it
            // persists between runs of the application.
            get 
            {
                lock (this.lockObject)
                {
                    using (var messageClassConfig = new MessageClassConfig())
                    {
                        return messageClassConfig.IsFixNeeded(Tellerix.Common.Configuration.TellerixOlEntityType.SentItem);
                    }
                }
            }

            set
            {
                lock (this.lockObject)
                {
                    using (var messageClassConfig = new MessageClassConfig())
                    {
                        messageClassConfig.SetFixNeeded(Tellerix.Common.Configuration.TellerixOlEntityType.SentItem, value);
                    }
                }
            }
        }

        /// <summary>
        /// A flag which indicates if we're performing a "major" upgrade
        /// </summary>
        public bool MajorUpgrade
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets when the upgrade needs to run relative to others
        /// </summary>
        public UpgradePrecedence UpgradePrecedence
        {
            // As an async upgrade, it waits for the sync manager's status changes rather than
            // running inline.
            get { return UpgradePrecedence.Async; }
        }

        /// <summary>
        /// Subscribes to the sync manager's status changes so that the upgrade runs
        /// when the SyncEngine is not active.
        /// </summary>
        /// <param name="syncApplication">The sync application that needs to be upgraded.</param>
        /// <param name="syncManager">Object managing sync events</param>
        /// <remarks>
        /// This is the main method of the upgrade class.  It is triggered by the SyncApplication
        /// if NeedsUpgrade is true.
        /// </remarks>
        public void Run(SyncApplication syncApplication, SyncManager syncManager)
        {
            // The fix flag is set before the argument checks, so it is persisted even if one of
            // the checks throws.
            this.NeedUpgrade = true;
            ErrorCheck.NotNull(syncApplication, "syncApplication");
            ErrorCheck.NotNull(syncManager, "syncManager");

            bool lockTaken = false;
            try
            {
                Monitor.Enter(startCancelLock, ref lockTaken);

                this.syncManager = syncManager;
                this.dataUpgrader = new OLSentToSalesforceUpgrade(syncApplication.OLSession);
                sendAndAddTriggerInitDT = DateTime.MinValue;

                // The actual work happens later, in OnSyncStatusChanged, each time a sync
                // completes or stops.
                this.syncManager.SyncStatusChanged += this.OnSyncStatusChanged;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(startCancelLock);
                }
            }
        }

        /// <summary>
        /// Cancels the class if is not already cancelled
        /// </summary>
        public override void Cancel()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(startCancelLock, ref lockTaken);

                sendAndAddTriggerInitDT = DateTime.MinValue;

                if (this.dataUpgrader != null)
                {
                    this.dataUpgrader.Cancel();
                }

                // Unsubscribing here stops later sync status changes from attempting the upgrade
                // again.
                this.Unsubscribe();

                base.Cancel();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(startCancelLock);
                }
            }
        }

        /// <summary>
        /// Event handler called on after a sync attempt is made.  It determines whether or not
        /// an upgrade is needed, and if so, does it.
        /// </summary>
        /// <param name="sender">The sync manager</param>
        /// <param name="e">event arguments</param>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Catch all possible exceptions so the event handler doesn't throw an exception back to the runtime.")]
        private void OnSyncStatusChanged(object sender, SyncManagerStatusChangeEventArgs e)
        {
            // The upgrade only runs while the sync engine is idle, that is, after a sync has
            // completed or been stopped.
            switch (e.NewStatus)
            {
                case SyncManagerStatus.Finished:
                case SyncManagerStatus.Canceled:

                    object lockObject = null;

                    try
                    {
                        bool lockTaken = false;

                        try
                        {
                            // The local copy of the lock object is assigned inside Enter so that
                            // the finally block releases the same object that was locked.
                            Monitor.Enter(lockObject = this.lockObject, ref lockTaken);

                            this.CheckCanceled();

                            if (sendAndAddTriggerInitDT == DateTime.MinValue)
                            {
                                sendAndAddTriggerInitDT = DateTime.Now;
                            }

                            // Time out if the test previously failed, e.g. because Outlook was disconnected from the server.
                            if (DateTime.Now.Subtract(sendAndAddTriggerInitDT).TotalMinutes >= SaaTriggerTimeout)
                            {
                                this.logger.InfoFormat(CultureInfo.InvariantCulture, "Send-And-Add update has timed out, unsubscribing from SyncStatusChanged event.");
                                // Calling Cancel here while holding lockObject re-enters
                                // startCancelLock. That is safe only because the other paths never
                                // take the two locks in the opposite order.
                                this.Cancel();
                                break;
                            }

                            if (!this.NeedUpgrade)
                            {
                                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Upgrade not necessary, unsubscribing from SyncStatusChanged event.");
                                this.Cancel();
                                break;
                            }

                            if (this.UpgradeStartedEvent != null)
                            {
                                this.UpgradeStartedEvent(this, EventArgs.Empty);
                            }

                            // only cancel if we're done with the upgrade
                            if (this.StartUpgrade())
                            {
                                this.Cancel();
                            }
                            else
                            {
                                // A pass that did not finish checks for cancellation here; a finished
                                // pass goes on to raise UpgradeFinishedEvent.
                                this.CheckCanceled();
                            }

                            if (this.UpgradeFinishedEvent != null)
                            {
                                this.UpgradeFinishedEvent(this, EventArgs.Empty);
                            }
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(lockObject);
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        this.Cancel();
                    }
                    catch (Exception ex)
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Unexpected Exception thrown when doing upgrade: {0}", ex.Message);

                        // The UpgradeFinishedEvent must be raised even if the upgrade fails.
                        // Otherwise, modal dialogs, like TooManyRecordsToSyncDialog, will not open.
                        // Those dialogs check the UpgradeFinishedEvent in the MainWindow.
                        if (this.UpgradeFinishedEvent != null)
                        {
                            this.UpgradeFinishedEvent(this, EventArgs.Empty);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Do the upgrade
        /// </summary>
        /// <returns>boolean of pass</returns>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Catch possible RDO exceptions and swallow safely.")]
        private bool StartUpgrade()
        {
            this.CheckCanceled();

            try
            {
                using (var messageClassConfig = new MessageClassConfig())
                {
                    bool passed = false;

                    // The flag is checked again here because it may have been cleared since
                    // NeedUpgrade was read, for example by an earlier pass. In that case false is
                    // returned and the subscription stays.
                    if (!messageClassConfig.IsFixNeeded(Tellerix.Common.Configuration.TellerixOlEntityType.SentItem))
                    {
                        return passed;
                    }

                    this.logger.InfoFormat(CultureInfo.InvariantCulture, "Now starting SentItemClass upgrade of Sent Item records.");

                    passed = this.dataUpgrader.RunSentToSalesforceUpgrade();
                    if (passed)
                    {
                        this.logger.InfoFormat(CultureInfo.InvariantCulture, "Upgrading Sent Item was successful.");
                        // The flag is cleared only after a successful pass, which makes a retry
                        // after a failure pick up the work again.
                        messageClassConfig.SetFixNeeded(Tellerix.Common.Configuration.TellerixOlEntityType.SentItem, false);
                    }
                    else
                    {
                        this.logger.InfoFormat(CultureInfo.InvariantCulture, "Upgrading Sent Item was not successful.");
                    }

                    return passed;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception encountered when upgrading Sent Item: {0}", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Unsubscribes from the sync manager's status changes
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Catch all exceptions that unsubscribing might throw.")]
        private void Unsubscribe()
        {
            try
            {
                if (this.syncManager != null)
                {
                    // Removing a handler that was never added has no effect, so it is fine for
                    // Cancel to call this more than once.
                    this.syncManager.SyncStatusChanged -= this.OnSyncStatusChanged;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
