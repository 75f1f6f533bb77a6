using System;
using System.Collections.Generic;
using System.Linq;
using Tellerix.Synchronization;
using System.Threading;
using log4net;
using Tellerix.Common;
using Tellerix.Common.Factories;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common.Configuration;
using System.Globalization;
using Tellerix.Outlook;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Util.Common;

namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// This class checks the sync category configuration to see if the category is
    /// malformed.  That is, make sure the category is named chatter desktop so that
    /// features such as batch upload/download and non-specific event synchronization
    /// continue to work in chatter desktop 1.6.179 and later.
    /// </summary>
    public sealed class CategoryUpgrade : CancelableOperation, IUpgrade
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
        /// Creates a new instance of the CategoryUpgrade class.
        /// </summary>
        public CategoryUpgrade()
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
                // Lock-free add. Read the current delegate, build the combined list, and publish
                // it with CompareExchange only if the field still holds what was read. If another
                // thread changed the field in the meantime, retry with the value CompareExchange
                // returned. Delegates are immutable, so a lost race never corrupts the list.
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
                // Removing a handler that is not subscribed leaves the list unchanged. Removing
                // the last handler sets the field to null, which Run checks before raising the
                // event.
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
                // This uses the same compare-and-retry pattern as UpgradeStartedEvent, so
                // concurrent subscribers are never lost.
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
        public string Version { get { return "1.6.179.00"; } }

        /// <summary>
        /// Indicates if the upgrade needs to be run.
        /// </summary>
        public bool NeedUpgrade
        {
            get
            {
                // NeedUpgrade and Run take the same configLock, so the fix-needed flag is not read
                // while Run is changing it.
                lock (configLock)
                {
                    using (CategoryUpgradeConfig ugConfig = new CategoryUpgradeConfig())
                    {
                        return ugConfig.IsFixNeeded();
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
        /// Performs the category upgrade process and rename the category
        /// (if needed) to chatter desktop, or to the chatter desktop GUID
        /// if the category named chatter desktop already exists.
        /// </summary>
        /// <param name="syncApplication">The sync application instance.</param>
        /// <param name="syncManager">The sync manager that will use the event log.</param>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "We want a general Exception catch here.")]
        public void Run(SyncApplication syncApplication, SyncManager syncManager)
        {
            // The argument checks come before the lock and before UpgradeStartedEvent, so a null
            // argument throws without raising either event.
            ErrorCheck.NotNull(syncApplication, "syncApplication");
            ErrorCheck.NotNull(syncManager, "syncManager");

            lock (startCancelLock)
            {
                // If this throws, it does so before the started event, so neither event fires.
                // Past this point, the finally guarantees that UpgradeFinishedEvent follows
                // UpgradeStartedEvent.
                CheckCanceled();

                // Handlers run on this thread while startCancelLock is held. An exception from a
                // started handler is outside the try, so it escapes Run without the finished event
                // being raised.
                if (m_upgradeStartedEvent != null)
                {
                    m_upgradeStartedEvent(this, EventArgs.Empty);
                }

                try
                {
                    lock (configLock)
                    {
                        // The flag is checked again here because NeedUpgrade was evaluated in an
                        // earlier, separate lock acquisition and may no longer hold.
                        using (CategoryUpgradeConfig ugConfig = new CategoryUpgradeConfig())
                        {
                            // If the upgrade is still enabled, perform the upgrade
                            if (ugConfig.IsFixNeeded() == true)
                            {
                                ConfigurationProvider configProv = new ConfigurationProvider();
                                using (ILocalAdvancedOptionsConfigurationSetter adConfig = configProv.GetLocalAdvancedOptionsConfigurationSetter())
                                {
                                    // Get the correct name for the default category and create a dictionary to hold clients
                                    // for certain stores
                                    string syncCategoryName = CategoryManager.GetDefaultSyncCategory(SyncMethod.AllButMarkedToNotSync).Name;
                                    // Keyed by StoreId.ToString(). Only stores where a malformed
                                    // category was fixed are recorded. A store whose category was
                                    // fine or missing is scanned again for the next entity type.
                                    Dictionary<string, OLSyncCategory> storesProcessed = new Dictionary<string, OLSyncCategory>();

                                    // If the sync category was found for any of the entity types, fix it if needed
                                    foreach (TellerixOlEntityType entityType in new TellerixOlEntityType[] { TellerixOlEntityType.Contact, TellerixOlEntityType.Event, TellerixOlEntityType.Task} )
                                    {
                                        // Order matters. The first of Contact, TellerixEvent and
                                        // Task whose category gets fixed in a store decides the
                                        // category written for the later ones in that store.
                                        logger.InfoFormat(CultureInfo.InvariantCulture, "CategoryUpgrade is processing the category for the {0} sync entity.", entityType);

                                        bool foundCategoryID = false;

                                        IOLSyncFolderConfiguration syncFolderConfig = adConfig.GetClientSyncFolder(entityType);

                                        // Without a client sync folder there is no store to
                                        // search, so this entity's category configuration is left
                                        // untouched.
                                        if (syncFolderConfig == null)
                                        {
                                            logger.DebugFormat(CultureInfo.InvariantCulture, "No client sync folder configured for the {0}s.  Skipping processing.", entityType);
                                            continue;
                                        }

                                        OLSyncCategory syncCategory = adConfig.GetSyncCategory(entityType);

                                        // If there is no sync category, skip the processing
                                        if (syncCategory == null)
                                        {
                                            logger.InfoFormat(CultureInfo.InvariantCulture, "No sync category associated with the {0} entity.", entityType);
                                            continue;
                                        }
                                        
                                        // If the category for this store has already been processed, use the saved value
                                        if (storesProcessed.ContainsKey(syncFolderConfig.StoreId.ToString()))
                                        {
                                            // The saved category is written without looking at
                                            // this entity's own configured category, even if that
                                            // pointed at a different ID.
                                            adConfig.SetSyncCategory(entityType, storesProcessed[syncFolderConfig.StoreId.ToString()]);
                                        }
                                        else
                                        {
                                            
                                            // Holds the malformed category if found and the Chatter Desktop category if found.
                                            Tellerix.Outlook.CategoryWrapper catDeleteMalformed = null;
                                            Tellerix.Outlook.CategoryWrapper catNamedChatterDesktop = null;                                 
                                            
                                            // Fetch the current client categories
                                            using (CategoriesWrapper catWrapper = syncApplication.OLSession.GetCategoriesFromStoreOrSession(syncFolderConfig.StoreId))
                                            {
                                                // Check the categories if anyone has exactly the ID of our current sync category or
                                                // the chatter desktop name
                                                foreach (CategoryWrapper cat in catWrapper)
                                                {
                                                    // If we found the sync category ID, set the bool to true so
                                                    // we don't clear the entry from the config in case another
                                                    // store has the same sync category ID
                                                    
                                                    if (cat.Id.Equals(syncCategory.Id, StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        logger.DebugFormat(CultureInfo.InvariantCulture, "Found the sync category with ID: {0}", cat.Id);
                                                        // IDs are compared ordinally and names with the
                                                        // current culture, both ignoring case. A category
                                                        // matching the ID is never also taken as the named
                                                        // one, even when its name matches.
                                                        foundCategoryID = true;

                                                        // If the current sync category is malformed, flag it for deletion
                                                        if (!cat.Name.Equals(syncCategoryName, StringComparison.CurrentCultureIgnoreCase))
                                                        {
                                                            logger.InfoFormat(CultureInfo.InvariantCulture, "Possibly malformed category {0} found", cat.Name);
                                                            // A category whose ID matches and whose name already
                                                            // equals syncCategoryName counts as well formed and
                                                            // leaves catDeleteMalformed null.
                                                            catDeleteMalformed = cat;
                                                        }
                                                    }
                                                    // Otherwise, if we found the chatter desktop category, set the flag
                                                    else if (cat.Name.Equals(syncCategoryName, StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        catNamedChatterDesktop = cat;
                                                    }

                                                    // If both our categories were found, we can move on and save querying the rest of the
                                                    // categories
                                                    if (catNamedChatterDesktop != null && catDeleteMalformed != null)
                                                    {
                                                        // The loop exits early only when both are found. If
                                                        // either one is missing, every category in the store
                                                        // is enumerated.
                                                        break;
                                                    }
                                                }

                                                // If the current sync category was malformed, fix it either by renaming the category
                                                // to chatter desktop if there are no existing chatter desktop categories, or by deleting
                                                // the malformed one and setting the existing chatter desktop category as the sync category
                                                if (catDeleteMalformed != null)
                                                {
                                                    OLSyncCategory newSyncCategory = null;

                                                    if (catNamedChatterDesktop != null)
                                                    {
                                                        // The malformed category is deleted before the
                                                        // configuration is pointed at the existing named
                                                        // one. If the delete throws, the fix flag is not
                                                        // cleared, so the upgrade is attempted again.
                                                        logger.InfoFormat(CultureInfo.InvariantCulture, "Deleting the possibly malformed category with ID: {0} and Name: {1}", catDeleteMalformed.Id, catDeleteMalformed.Name);

                                                        // Delete the malformed category
                                                        syncApplication.OLSession.DeleteCategoryInStoreOrSession(syncFolderConfig.StoreId, catWrapper, catDeleteMalformed);

                                                        logger.InfoFormat(CultureInfo.InvariantCulture, "Setting the user's sync category to ID: {0} Name: {1}", catNamedChatterDesktop.Id, catNamedChatterDesktop.Name);
                                                        // Make the chatter desktop category the sync category
                                                        newSyncCategory = new OLSyncCategory(catNamedChatterDesktop.Name, catNamedChatterDesktop.Id);
                                                        adConfig.SetSyncCategory(entityType, newSyncCategory);
                                                    }
                                                    else
                                                    {
                                                        // The category keeps its ID. The store entry gets
                                                        // the new name, and the configuration is rewritten
                                                        // with the same ID and the new name.
                                                        logger.InfoFormat(CultureInfo.InvariantCulture, "Re-naming the user's sync category from {0} to {1}", catDeleteMalformed.Name, syncCategoryName);
                                                        // Make the sync category have the chatter desktop name
                                                        catDeleteMalformed.Name = syncCategoryName;
                                                        syncApplication.OLSession.UpdateCategoryInStoreOrSession(syncFolderConfig.StoreId, catWrapper, catDeleteMalformed);

                                                        newSyncCategory = new OLSyncCategory(syncCategoryName, catDeleteMalformed.Id);
                                                        adConfig.SetSyncCategory(entityType, newSyncCategory);
                                                    }

                                                    // Save the upgrade state for this store
                                                    storesProcessed[syncFolderConfig.StoreId.ToString()] = newSyncCategory;
                                                }
                                                // Otherwise, if the sync category ID was not set, clear it from the config 
                                                else if (!foundCategoryID)
                                                {
                                                    // Clearing happens only when no category in the
                                                    // store carries the configured ID. A well-formed
                                                    // match leaves the configuration untouched and is
                                                    // not recorded in storesProcessed.
                                                    logger.InfoFormat(CultureInfo.InvariantCulture, "The category with ID {0} was not found; clearing the configuration for this category.", syncCategory.Id);
                                                    adConfig.SetSyncCategoryToNull(entityType);
                                                }
                                            }
                                        }
                                    }
                                }

                                // This is reached only after all three entity types are processed
                                // without an exception. Any exception caught below leaves the flag
                                // set, so the upgrade runs again next time.
                                ugConfig.SetFixNeeded(false);
                            }
                            else
                            {
                                logger.InfoFormat(CultureInfo.InvariantCulture, "The CategoryUpgrade is not needed.", new object[] { });
                            }

                        }
                    }
                }
                // Outlook is not running - the upgrade cannot proceed
                catch (OLNotRunningException)
                {
                    // The fix flag stays set, so the upgrade is retried on a later run.
                    logger.Info("Outlook is not running.  Upgrade cannot proceed.");
                }
                catch (OLSessionException)
                {
                    // Set up an additional check to see if it's really running like before
                    using (ProcessWatcher foregroundProc = new ProcessWatcher("Outlook", false))
                    {
                        // After a session error, Outlook is probed directly. The result only
                        // decides whether to log; the flag stays set either way, and nothing is
                        // logged if Outlook is running.
                        foregroundProc.Refresh();
                        if (!foregroundProc.IsProcessRunning())
                        {
                            logger.Info("Outlook is not running.  Upgrade cannot proceed.");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any other exception is logged at debug level and not rethrown, so callers
                    // cannot tell a failed run from a successful one. The fix flag remains set.
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Exception thrown when attempting to update possibly malformed sync category: {0}", e.Message);
                }
                finally
                {
                    // This runs on every path through the try, including caught exceptions, so
                    // started and finished events stay paired.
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
