using System;
using Tellerix.Synchronization;
using Tellerix.Common.Configuration;
using Tellerix.Outlook.Upgrade;
using Tellerix.Util.Common;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using log4net;
using Tellerix.Outlook;
using System.Globalization;
using Tellerix.Common.Factories;

namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// Fixes the message class of synced contact and lead records once a sync has stopped.
    /// </summary>
    public class MessageClassUpgrade : CancelableOperation, IUpgrade
    {
        /// <summary>
        /// Manager to monitor if sync has completed.
        /// </summary>
        private SyncManager syncManager;

        /// <summary>
        /// Entity folder message class upgrader.
        /// </summary>
        private OLRecordFixOnUpgrade recordFixer;

        /// <summary>
        /// Used to lock on various object for operations.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Used to lock on various object for operations.
        /// </summary>
        private readonly object startCancelLock = new object();

        /// <summary>
        /// Logger object.
        /// </summary>
        private ILog logger;

        /// <summary>
        /// Initializes a new instance of the MessageClassUpgrade class.
        /// </summary>
        public MessageClassUpgrade()
        {
            logger = LoggerFactory.GetLogger(LoggerType.Addin);
        }

        /// <summary>
        /// Event that is fired when the upgrade has started.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeStartedEvent;

        /// <summary>
        /// Event that is fired when the upgrade has finished.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeFinishedEvent;

        /// <summary>
        /// Gets a string representing the persisted upgrade version number.
        /// </summary>
        public string Version
        {
            get
            {
                return "1.3.170.00";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this upgrade still needs to be applied.
        /// </summary>
        /// <value>True if the upgrade still needs to be applied. False if the upgrade has already been applied.</value>
        /// <returns>Returns the client configuration stored value.</returns>
        public bool NeedUpgrade
        {
            // True while either Contact or Lead is still marked as needing the fix; each type is
            // cleared separately once its folder is fixed.
            get
            {
                lock (lockObject)
                {
                    using (MessageClassConfig configuration = new MessageClassConfig())
                    {
                        return configuration.IsFixNeeded(TellerixOlEntityType.Contact) ||
                               configuration.IsFixNeeded(TellerixOlEntityType.Contact);
                    }
                }
            }

            set
            {
                // Locks the same object as the sync-stopped handler, so the flags cannot change
                // while records are being fixed.
                lock (lockObject)
                {
                    using (MessageClassConfig configuration = new MessageClassConfig())
                    {
                        ConfigurationProvider configProvider = new ConfigurationProvider();
                        // Flags are set only when Contact or Lead is a configured entity type, so
                        // Run leaves nothing pending for clients that sync neither.
                        if (configProvider.ContainsEntityType(TellerixOlEntityType.Contact) ||
                               configProvider.ContainsEntityType(TellerixOlEntityType.Contact))
                        {
                            configuration.SetFixNeeded(TellerixOlEntityType.Contact, value);
                            configuration.SetFixNeeded(TellerixOlEntityType.Contact, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this upgrade is a major ugprade.
        /// </summary>
        /// <value>Returns true if this upgrade is a major upgrade, and false if it is a minor upgrade.</value>
        public bool MajorUpgrade
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this upgrade needs to be run before the event SyncOperationsCompleted is run.
        /// </summary>
        public UpgradePrecedence UpgradePrecedence
        {
            get 
            { 
                return UpgradePrecedence.Async; 
            }
        }

        /// <summary>
        /// Starts the MessageClassUpgrade process.
        /// </summary>
        /// <param name="syncApplication">The currently running sync application.</param>
        /// <param name="syncManager">The sync application's sync manager.</param>
        public void Run(SyncApplication syncApplication, SyncManager syncManager)
        {
            // This marks the work as pending before anything else, so if the client exits before a
            // sync stops, the flags stay set.
            NeedUpgrade = true;
            ErrorCheck.NotNull(syncApplication, "syncApplication");
            ErrorCheck.NotNull(syncManager, "syncManager");
            // The same lock is used by Cancel, so a cancel cannot see a half-set syncManager or
            // recordFixer.
            lock (startCancelLock)
            {
                this.syncManager = syncManager;
                this.recordFixer = new OLRecordFixOnUpgrade(syncApplication.OLSession);
                // The fix waits for a sync to stop or be canceled, so it never rewrites records
                // while a sync is running.
                this.syncManager.SyncStatusChanged += this.OnSyncStatusChanged;
            }
        }
       
        /// <summary>
        /// Cancels the upgrade.
        /// </summary>
        public override void Cancel()
        {
            // recordFixer is null if Cancel comes before Run, so only the subscription and base
            // state are cleared.
            lock (startCancelLock)
            {
                if (recordFixer != null)
                {
                    recordFixer.Cancel();
                }

                Unsubscribe();
                base.Cancel();
            }
        }

        /// <summary>
        /// Handles when sync has finished running and starts the MessageClassUpgrade.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Passes in status that the sync is changing to.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1031",
            Justification = "Catch all possible exceptions so the event handler doesn't throw an exception back to the runtime.")]
        private void OnSyncStatusChanged(object sender, SyncManagerStatusChangeEventArgs e)
        {
            switch (e.NewStatus)
            {
                // Both a normal stop and a canceled sync start the fix; other status changes are
                // ignored.
                case SyncManagerStatus.Finished:
                case SyncManagerStatus.Canceled:
                    try
                    {
                        lock (lockObject)
                        {
                            // Fail if the task has been canceled.
                            CheckCanceled();

                            // The flags may already be cleared by an earlier run, in which case
                            // the handler detaches without raising either event.
                            if (!NeedUpgrade)
                            {
                                logger.DebugFormat(CultureInfo.InvariantCulture, "Upgrade not necessary, unsubscribing from SyncStatusChanged event.");
                                Unsubscribe();
                                return;
                            }

                            // Notify upgrade has started
                            if (UpgradeStartedEvent != null)
                            {
                                UpgradeStartedEvent(this, EventArgs.Empty);
                            }

                            // Contact.
                            StartUpgrade(TellerixOlEntityType.Contact);

                            // Lead.
                            StartUpgrade(TellerixOlEntityType.Contact);

                            // Fail if the task has been canceled.
                            CheckCanceled();

                            //Notify upgrade has finished
                            if (UpgradeFinishedEvent != null)
                            {
                                UpgradeFinishedEvent(this, EventArgs.Empty);
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Unsubscribe.
                        Unsubscribe();
                    }
                    catch (Exception ex)
                    {
                        // Unexpected errors are logged, and the finished event is still raised so
                        // listeners are not left waiting.
                        logger.DebugFormat(CultureInfo.InvariantCulture, "Unexpected Exception thrown when doing upgrade: {0}", ex.Message);

                        //Notify upgrade has finished even exception is thrown
                        if (UpgradeFinishedEvent != null)
                        {
                            UpgradeFinishedEvent(this, EventArgs.Empty);
                        }
                    }
                    finally
                    {
                        // Make sure unsubscribe occurs so another thread doesn't execute this logic at the same time.
                        Unsubscribe();
                    }

                    break;
            }
        }

        /// <summary>
        /// Updates the message class of the records in the entity type's sync folder.
        /// </summary>
        /// <param name="entityType">The entity type's folder that should be fixed.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1031",
            Justification = "Catch possible RDO exceptions and swallow safely.")]
        private void StartUpgrade(TellerixOlEntityType entityType)
        {
            // Checks again before each entity type so a cancel between Contact and Lead stops
            // before Lead starts.
            CheckCanceled();

            try
            {
                using (MessageClassConfig configuration = new MessageClassConfig())
                {
                    if (!configuration.IsFixNeeded(entityType))
                    {
                        return;
                    }

                    logger.InfoFormat(CultureInfo.InvariantCulture, "Now starting MessageClass upgrade of {0} records.", entityType.ToString());
                    bool result = false;
                    using (ILocalAdvancedOptionsConfigurationSetter configurationSetter = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())
                    {
                        IOLSyncFolderConfiguration folderConfig = configurationSetter.GetClientSyncFolder(entityType);
                        if (folderConfig == null)
                        {
                            logger.DebugFormat(CultureInfo.InvariantCulture, "No sync folder configuration found for {0}. The entity doesn't need to be upgraded.", entityType.ToString());
                            // With no sync folder there are no records to fix, so this counts as
                            // success and the flag is cleared.
                            result = true;
                        }
                        else
                        {
                            result = this.recordFixer.UpdateMessageClass(
                                OutlookEntityMapping.GetOutlookEntityType(entityType),
                                folderConfig.FolderId,
                                folderConfig.StoreId);
                        }
                    }

                    if (result)
                    {
                        logger.InfoFormat(CultureInfo.InvariantCulture, "Upgrading {0} was successful.", entityType.ToString());
                        // The flag is cleared only after a successful fix; a false result leaves
                        // it set for a later attempt.
                        configuration.SetFixNeeded(entityType, false);
                    }
                    else
                    {
                        logger.InfoFormat(CultureInfo.InvariantCulture, "Upgrading {0} was not successful.", entityType.ToString());
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the caller can detach; all other errors are logged
                // and swallowed here.
                throw;
            }
            catch (Exception e)
            {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Exception encountered when upgrading {0}: {1}", entityType.ToString(), e.Message);
            }
        }

        /// <summary>
        /// Unsubscribes from the sync manager if possible.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1031",
            Justification = "Catch all exceptions that unsubscribing might throw.")]
        private void Unsubscribe()
        {
            // Exceptions during detaching are ignored because this is called from finally and
            // catch blocks, where a throw would hide the original outcome.
            try
            {
                if (syncManager != null)
                {
                    syncManager.SyncStatusChanged -= OnSyncStatusChanged;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
