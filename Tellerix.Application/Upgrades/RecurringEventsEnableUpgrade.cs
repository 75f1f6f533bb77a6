using System;
using System.Collections.Generic;
using Tellerix.Synchronization;
using System.Threading;
using log4net;
using Tellerix.Common.Factories;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common.Configuration;
using System.Globalization;
using Tellerix.Outlook;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Util.Common;

namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// This class performs a one-time reset of the synchronization data once
    /// syncing of recurring events is enabled through business policy.
    /// </summary>
    public sealed class RecurringEventsEnableUpgrade : CancelableOperation, IUpgrade
    {
        #region Member variables

        /// <summary>
        /// Logging object for this class.
        /// </summary>
        private ILog logger;

        /// <summary>
        /// Event fired when the upgrade process begins.
        /// </summary>
        private EventHandler<EventArgs> m_upgradeStartedEvent;

        /// <summary>
        /// Event fired when the upgrade process ends.
        /// </summary>
        private EventHandler<EventArgs> m_upgradeFinishedEvent;

        /// <summary>
        /// Object used to synchronize access to the start/cancel methods.
        /// </summary>
        private readonly object startCancelLock = new object();

        /// <summary>
        /// Object used to synchronize access to the configuration objects
        /// that are looked at/modified by this upgrade.
        /// </summary>
        private readonly object configLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the RecurringEventsEnableUpgrade class.
        /// </summary>
        public RecurringEventsEnableUpgrade()
        {
            logger = LoggerFactory.GetLogger(LoggerType.SyncEngine);
        }

        #endregion

        #region IUpgrade Members

        /// <summary>
        /// Event fired when the upgrade process begins.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeStartedEvent
        {
            add
            {
                // Lock-free add. Publish the combined delegate only if the field is unchanged
                // since it was read, otherwise retry with the newer value.
                EventHandler<EventArgs> upgradeStartedEvent = m_upgradeStartedEvent;
                EventHandler<EventArgs> eventBefore;
                do
                {
                    eventBefore = upgradeStartedEvent;
                    EventHandler<EventArgs> upgradeStartedEvent2 = (EventHandler<EventArgs>)Delegate.Combine(eventBefore, value);
                    upgradeStartedEvent = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref m_upgradeStartedEvent, upgradeStartedEvent2, eventBefore);
                }
                while (upgradeStartedEvent != eventBefore);
            }
            remove
            {
                // Removing the last handler sets the field to null, and Run checks for that before
                // raising.
                EventHandler<EventArgs> upgradeStartedEvent = m_upgradeStartedEvent;
                EventHandler<EventArgs> eventBefore;
                do
                {
                    eventBefore = upgradeStartedEvent;
                    EventHandler<EventArgs> upgradeStartedEvent2 = (EventHandler<EventArgs>)Delegate.Remove(eventBefore, value);
                    upgradeStartedEvent = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref m_upgradeStartedEvent, upgradeStartedEvent2, eventBefore);
                }
                while (upgradeStartedEvent != eventBefore);
            }
        }

        /// <summary>
        /// Event fired when the upgrade process ends.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeFinishedEvent
        {
            add
            {
                // This uses the same compare-and-retry pattern, so concurrent subscribers are
                // never lost.
                EventHandler<EventArgs> upgradeFinishedEvent = m_upgradeFinishedEvent;
                EventHandler<EventArgs> eventBefore;
                do
                {
                    eventBefore = upgradeFinishedEvent;
                    EventHandler<EventArgs> upgradeFinishedEvent2 = (EventHandler<EventArgs>)Delegate.Combine(eventBefore, value);
                    upgradeFinishedEvent = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref m_upgradeFinishedEvent, upgradeFinishedEvent2, eventBefore);
                }
                while (upgradeFinishedEvent != eventBefore);
            }
            remove
            {
                EventHandler<EventArgs> upgradeFinishedEvent = m_upgradeFinishedEvent;
                EventHandler<EventArgs> eventBefore;
                do
                {
                    eventBefore = upgradeFinishedEvent;
                    EventHandler<EventArgs> upgradeFinishedEvent2 = (EventHandler<EventArgs>)Delegate.Remove(eventBefore, value);
                    upgradeFinishedEvent = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref m_upgradeFinishedEvent, upgradeFinishedEvent2, eventBefore);
                }
                while (upgradeFinishedEvent != eventBefore);
            }
        }

        /// <summary>
        /// The upgrade precedence (before or after the synchronizer initializes).
        /// </summary>
        public UpgradePrecedence UpgradePrecedence { get { return UpgradePrecedence.PreSync; } }

        /// <summary>
        /// The version number of the upgrade.
        /// </summary>
        public string Version { get { return "0.0.0.0"; } }

        /// <summary>
        /// Indicates if the upgrade needs to be run.
        /// </summary>
        public bool NeedUpgrade
        {
            get
            {
                lock (configLock)
                {
                    using (ITellerixAdminOptionsConfiguration policyCfg = new ConfigurationProvider().GetTellerixAdminOptionsConfiguration())
                    {
                        // Outcomes by case. With the policy on, a stored false gives false. A
                        // stored true or null gives true unless event sync is unconfigured, None
                        // or Download. With the policy off, a stored true gives false, and false
                        // or null gives true so Run can record the pending state.
                        if (policyCfg.SyncRecurringEvents)
                        {
                            // A null status means no state was ever recorded for this upgrade.
                            bool? nuStatus = policyCfg.GetNeedsUpgrade(this.GetType());

                            if (nuStatus == false)
                            {
                                //Don't upgrade again
                                return false;
                            }

                            ConfigurationProvider configProv = new ConfigurationProvider();
                            ITellerixSyncEntityConfiguration syncCfg = configProv.GetTellerixSyncEntityConfiguration(TellerixOlEntityType.Event);
                            // Any event sync direction other than None or Download makes the reset
                            // worthwhile.
                            if ((ObjectExtensions.IsNull(syncCfg)) || (syncCfg.SyncDirection == SyncDirection.None) || (syncCfg.SyncDirection == SyncDirection.Import))
                            {
                                // Event syncing is disabled, or its direction is None or Download,
                                // so the upgrade does not need to be performed
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            //Chatter -> Outlook events syncing is disabled via  business policy
                            //So, we need to set the status (if it hasn't been registered or set
                            // to be explicitly turned off in a previous version, do so.

                            bool? nuStatus = policyCfg.GetNeedsUpgrade(this.GetType());

                            // With the policy off, true means "pending" is already recorded, so
                            // Run has nothing to add.
                            if (nuStatus == true)
                            {
                                //Don't upgrade
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if the upgrade is "major" (the user will have to click OK to run
        /// the upgrade).
        /// </summary>
        public bool MajorUpgrade { get { return false; } }

        /// <summary>
        /// Performs the recurring events reset if syncing of recurring events
        /// is enabled, otherwise registers that the upgrade is still pending.
        /// </summary>
        /// <param name="syncApplication">The sync application instance.</param>
        /// <param name="syncManager">The sync manager that will use the event log.</param>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "We want a general Exception catch here.")]
        public void Run(SyncApplication syncApplication, SyncManager syncManager)
        {
            // A null argument throws before the lock and before either event is raised.
            ErrorCheck.NotNull(syncApplication, "syncApplication");
            ErrorCheck.NotNull(syncManager, "syncManager");

            lock (startCancelLock)
            {
                // If this throws, it does so before the started event, so neither event fires.
                CheckCanceled();

                if (m_upgradeStartedEvent != null)
                {
                    m_upgradeStartedEvent(this, EventArgs.Empty);
                }

                try
                {
                    lock (configLock)
                    {
                        using (ITellerixAdminOptionsConfigurationSetter policyCfg = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
                        {
                            // The policy is read again here, so Run follows its current value even
                            // if it changed since NeedUpgrade was evaluated.
                            if (policyCfg.SyncRecurringEvents == true)
                            {
                                //The rollout of the 'sync recurring events' feature to the client 
                                // is enabled for this upgrade through business policy

                                Tellerix.Server.ITellerixSession tellerixSession = syncApplication.LoggedTellerixSession;

                                // Without a logged session the reset is skipped, yet the status
                                // below is still set to false. NeedUpgrade then returns false
                                // while the policy stays on.
                                if (tellerixSession != null)
                                {
                                    logger.Info("Performing Recurring Events ADC reset.");
                                    //One full upload of all data for the platonic
                                    // synchronizer ID for this version of the
                                    // client, to each configured store.

                                    tellerixSession.SyncOfflineData(true, policyCfg.SyncStateId, false, false);
                                }

                                //One-time setting to indicate this upgrade has been run, and
                                // should not be run again.
                                policyCfg.SetNeedsUpgrade(this.GetType(), false);
                            }
                            else
                            {
                                //Register that the business policy we'd need to run this upgrade
                                // hasn't been rolled out..

                                // .. so we will need to run this upgrade only if and when
                                // the policy is changed.
                                policyCfg.SetNeedsUpgrade(this.GetType(), true);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception before SetNeedsUpgrade leaves the stored status unchanged, so
                    // NeedUpgrade decides again on the next run. Nothing is rethrown.
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Exception thrown when attempting to run recurring events enable upgrade: {0}", e.Message);
                }
                finally
                {
                    // This runs on every path through the try, so the finished event always
                    // follows the started one.
                    if (m_upgradeFinishedEvent != null)
                    {
                        m_upgradeFinishedEvent(this, EventArgs.Empty);
                    }
                }
            }
        }
        

        #endregion
    }
}
