using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Transactions;
using System.Xml;

using log4net;
using ADODB;
using SolmeVan;

using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Outlook;
using Tellerix.Outlook.Upgrade;
using Tellerix.Server;
using Tellerix.Synchronization;
using Tellerix.Util;
using Tellerix.Util.Common;
using Tellerix.Localization;

namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// Class for adding the Outlook GlobalAppointmentId to any Event record that does not already have that property.  This fix will only run on its own and
    /// does not run with a sync session.
    /// </summary>
    /// <remarks>
    /// This component will fix records which do not have a GlobalAppointmentId and are currently in view of the
    /// user's Event sync filter.
    /// The query will perform along the following lines:
    /// (date filter condition to find records in the sync range)
    /// AND (OOTB Outlook GlobalAppointmentId is null)
    /// The date filter condition is done in two parts:
    ///      ((clip end datetime is NOT NULL and not earlier than the query start) AND (clip start datetime is NOT NULL and not later than the query end))
    ///      OR
    ///      (clip end datetime is NULL and end datetime is not earlier than the query start)
    /// </remarks>
    public sealed class GlobalAppointmentIdUpgrade : CancelableOperation, IUpgrade
    {
        /// <summary>
        /// The number of days before today to filter records from to fix.  The user may
        /// change their sync filter and the upgrade will adjust accordingly to fix events within the new sync filter.
        /// </summary>
        public const int DefaultFilterLastNDays = 181;

        private log4net.ILog logger;

        /// <summary>
        /// Indicates whether or not the SyncManager SyncStatusChanged method has been subscribed.  This is to prevent
        /// multiple subscriptions between each upgrade attempt.
        /// </summary>
        private bool subscribedToSyncStatusChanged;

        /// <summary>
        /// Sync Manager reference.
        /// </summary>
        private SyncManager syncManager;

        /// <summary>
        /// Sync folder configuration for the event sync folder where it
        /// was queried at the end of the last run.
        /// </summary>
        private IOLSyncFolderConfiguration syncFolderConfiguration;

        /// <summary>
        /// Indicate that the section of the code that reads and writes the sestting is starting.
        /// </summary>
        private readonly object configLock = new object();
        
        /// <summary>
        /// Lock used to ensure Cancel and Start/Finish setting are serialized.
        /// </summary>
        private readonly object startCancelLock = new object();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GlobalAppointmentIdUpgrade()
        {
            logger = LoggerFactory.GetLogger(LoggerType.General);
        }

        /// <summary>
        /// Triggered when the upgrade has begun processing.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeStartedEvent;

        /// <summary>
        /// Triggered when the upgrade has finished processing.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeFinishedEvent;

        /// <summary>
        /// Gets the precedence group in which this item lies.
        /// </summary>
        UpgradePrecedence IUpgrade.UpgradePrecedence
        {
            get { return UpgradePrecedence.PreSync; }
        }

        /// <summary>
        /// Gets the version of the Upgrade for which it applies.
        /// </summary>
        /// <returns>String of the version string.</returns>
        string IUpgrade.Version
        {
            get { return "1.5.177.00"; }
        }

        /// <summary>
        /// Gets a value indicating whether this upgrade needs to be performed.
        /// </summary>
        bool IUpgrade.NeedUpgrade
        {
            get
            {
                bool needUpgrade = false;
                lock (configLock)
                {
                    using (GlobalAppointmentIdConfig globalAppointmentIdConfig = new GlobalAppointmentIdConfig())
                    {
                        // Needed if the fix is flagged or if we have not yet subscribed to sync manager status changes
                        needUpgrade = globalAppointmentIdConfig.IsFixNeeded() || !this.subscribedToSyncStatusChanged;
                    }
                }
                return needUpgrade;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this upgrade is a major upgrade.
        /// </summary>
        bool IUpgrade.MajorUpgrade
        {
            get { return false; }
        }

        /// <summary>
        /// Executes the upgrade operation.
        /// </summary>
        /// <param name="syncApplication">Sync Application reference.</param>
        /// <param name="syncManager">Sync Manager reference.</param>
        [SuppressMessage("Microsoft.Design", "CA1031",
            Justification = "Catch possible RDO exceptions and swallow safely.")]
        void IUpgrade.Run(SyncApplication syncApplication, SyncManager syncManager)
        {
            ErrorCheck.NotNull(syncApplication, "syncApplication");
            ErrorCheck.NotNull(syncManager, "syncManager");

            // Synchronize the cancel and running of the upgrade so there is no competition between the queries
            lock (startCancelLock)
            {
                // This runs inside startCancelLock, so a Cancel that arrives before this point is
                // seen here, and a Cancel that arrives later is seen by the later checks and returns once Run has finished.
                CheckCanceled();

                // Notify any subscribers that the upgrade initially started
                if (this.UpgradeStartedEvent != null)
                {
                    this.UpgradeStartedEvent(this, EventArgs.Empty);
                }

                try
                {
                    lock (configLock)
                    {
                        bool handleSyncStatusChanged = false;

                        // Subscribe to the SyncStatusChanged event for the sync manager object to recheck the need to upgrade upon a status change.
                        // Do this at the start of the upgrade rather than the end because we want to receive updates any time status changes.
                        // We subscribe to the new sync manager as soon as one is created; if the same sync manager object is passed again,
                        // we don't subscribe twice.

                        if (!object.ReferenceEquals(syncManager, this.syncManager))
                        {
                            // This is set before the folder lookups, so it stays true even when an
                            // early return below leaves the fix unfinished.
                            this.subscribedToSyncStatusChanged = true;
                            this.syncManager = syncManager;
                            syncManager.SyncStatusChanged += this.OnSyncStatusChanged;
                            handleSyncStatusChanged = true;
                        }

                        ConfigurationProvider provider = new ConfigurationProvider();
                        using (GlobalAppointmentIdConfig globalAppointmentIdConfig = new GlobalAppointmentIdConfig())
                        {
                            using (ILocalAdvancedOptionsConfigurationSetter configSetter = provider.GetLocalAdvancedOptionsConfigurationSetter())
                            {
                                CheckCanceled();

                                // Retrieve the current event sync folder from configuration.
                                IOLSyncFolderConfiguration currentFolderConfiguraton = null;

                                currentFolderConfiguraton = configSetter.GetClientSyncFolder(TellerixOlEntityType.Event);

                                if (currentFolderConfiguraton == null)
                                {
                                    // We could not get the current event sync folder, leave with the fix not needed
                                    globalAppointmentIdConfig.SetFixNeeded(false);
                                    return;
                                }

                                // Has the sync folder changed since the last run?
                                bool syncFolderSettingsChanged = false;
                                // The folder counts as changed when nothing is cached or when
                                // either the folder ID or the store ID differs. The new
                                // configuration is cached at once, so the next Run compares
                                // against it.
                                if ((this.syncFolderConfiguration == null) || (this.syncFolderConfiguration.FolderId != currentFolderConfiguraton.FolderId) || (this.syncFolderConfiguration.StoreId != currentFolderConfiguraton.StoreId))
                                {
                                    this.syncFolderConfiguration = currentFolderConfiguraton;
                                    syncFolderSettingsChanged = true;
                                }
                                                              
                                // Three things can force this pass: the stored fix flag, a sync
                                // manager seen for the first time, or a change of event folder. On
                                // the first Run with a given manager, handleSyncStatusChanged is
                                // true, so the query runs even when the stored flag is already
                                // false.
                                if (globalAppointmentIdConfig.IsFixNeeded() || handleSyncStatusChanged || syncFolderSettingsChanged)
                                {
                                    // First, make sure we store the keys we just fetched, in case they changed
                                    this.syncFolderConfiguration = currentFolderConfiguraton;

                                    CheckCanceled();

                                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Updating Events which are missing GlobalAppointmentIDs.");

                                    // Retry code as a workaround for an Outlook issue which sometimes presents itself on the first connect
                                    IRDOFolder evFolder = null;
                                    // The loop makes at most three attempts. Only
                                    // OLSessionException goes on to another attempt. A null
                                    // folder, an invalid folder or Outlook not running ends Run at
                                    // once. A successful lookup breaks out with evFolder set.
                                    for (int i = 0; i < 3; i++)
                                    {
                                        try
                                        {
                                            evFolder = syncApplication.OLSession.GetRawFolder(currentFolderConfiguraton.FolderId, currentFolderConfiguraton.StoreId);
                                            if (evFolder == null)
                                            {
                                                // We could not get the current event sync folder, leave with the fix not needed
                                                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Error retrieving Event sync folder {0} in store {1}", currentFolderConfiguraton.FolderId, currentFolderConfiguraton.StoreId);
                                                // A null folder is treated like a missing folder:
                                                // the fix is marked as not needed, so it does not
                                                // run again until a status change sets the flag.
                                                globalAppointmentIdConfig.SetFixNeeded(false);
                                                return;
                                            }

                                            break;
                                        }
                                        catch (OLFolderInvalidException)
                                        {
                                            // The folder no longer exists, set bool so we don't run again
                                            globalAppointmentIdConfig.SetFixNeeded(false);
                                            return;
                                        }
                                        catch (OLNotRunningException)
                                        {
                                            this.logger.Debug("Outlook is not running.  Upgrade cannot proceed.");
                                            // The fix flag is left as it is here, so a later Run
                                            // can try again once Outlook is available.
                                            return;
                                        }
                                        catch (OLSessionException)
                                        {
                                            // Check for Outlook running.
                                            using (ProcessWatcher pw = new ProcessWatcher("Outlook", false))
                                            {
                                                pw.Refresh();
                                                if (!pw.IsProcessRunning())
                                                {
                                                    this.logger.Debug("Outlook is not running.  Upgrade cannot proceed.");
                                                    return;
                                                }
                                            }

                                            // If synced event mappings have already been processed, consider the upgrade done.
                                            if (globalAppointmentIdConfig.SyncedEventMappingsAreProcessed)
                                            {
                                                globalAppointmentIdConfig.SetFixNeeded(false);
                                                return;
                                            }

                                            // On the last attempt, show the error and return.
                                            if (i == 2)
                                            {
                                                CustomErrorMessageBox dlg = new CustomErrorMessageBox();
                                                dlg.ErrorMessage = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORGeneral)
                                                  ["EventFolderConfigurationNotValidExceptionMessage"];
                                                dlg.ShowDialog();

                                                return;
                                            }
                                        }
                                    }

                                    try
                                    {
                                        // Gets the Record IDs of the Event records to process.  The list will include records returned with the sync filter
                                        // + the already mapped records if the synced event mappings have not been processed yet.
                                        IEnumerable<OLRecordId> outlookRecordIds = this.GetRecordEntryIdsToFix(syncApplication.OLSession, new OLRecordId(evFolder.EntryID), new OLRecordId(evFolder.StoreID), !globalAppointmentIdConfig.SyncedEventMappingsAreProcessed);

                                        // An empty set counts as done. The fix flag is cleared in
                                        // the else branch.
                                        if (outlookRecordIds.Count() > 0)
                                        {
                                            OLRecordFixOnUpgrade olRecordFixOnUpgrade = new OLRecordFixOnUpgrade(syncApplication.OLSession);
                                            IList<OLRecordId> brokenRecords = null;
                                            if (olRecordFixOnUpgrade.UpdateGlobalAppointmentId(evFolder, outlookRecordIds, out brokenRecords))
                                            {
                                                bool recordUpdateSuccessful = true;

                                                // Records that fail on the first pass get exactly
                                                // one more pass. Whatever still fails after it goes
                                                // to history and mapping removal.
                                                if (brokenRecords.Count > 0)
                                                {
                                                    // Retry the records that could not be updated on the first pass
                                                    IList<OLRecordId> stillBrokenRecords = null;
                                                    recordUpdateSuccessful = olRecordFixOnUpgrade.UpdateGlobalAppointmentId(evFolder, brokenRecords, out stillBrokenRecords);
                                                    brokenRecords = stillBrokenRecords;
                                                }
                                                
                                                if (recordUpdateSuccessful)
                                                {
                                                    // Removal runs only when the second pass itself
                                                    // reports success. If it reports failure, the fix
                                                    // flag stays true and the whole upgrade is retried
                                                    // on a later Run.
                                                    if (brokenRecords.Count > 0)
                                                    {
                                                        // If there are records that we could not successfully update, we should remove them from prior sync data history
                                                        // (and mappings if present) so that when we attempt to sync these items in future syncs, Outlook and Tellerix are seen as "new" records.
                                                        // Otherwise we are left in a state where Outlook cannot be synced to Tellerix anymore.
                                                        recordUpdateSuccessful = this.RemoveRecordsFromMappingAndHistories(brokenRecords);
                                                    }

                                                    if (recordUpdateSuccessful)
                                                    {
                                                        this.logger.Debug("Updating Event GlobalAppointmentIDs completed successfully.");
                                                        globalAppointmentIdConfig.SetFixNeeded(false);

                                                        // This flag is set only after a fully successful
                                                        // pass. A failed pass keeps the mapped events in the
                                                        // next query.
                                                        if (!globalAppointmentIdConfig.SyncedEventMappingsAreProcessed)
                                                        {
                                                            globalAppointmentIdConfig.SyncedEventMappingsAreProcessed = true;
                                                        }

                                                        return;
                                                    }

                                                    this.logger.Debug("Updating Event GlobalAppointmentIDs experienced an issue updating LANDANOR history and mapping persistence stores.");
                                                }
                                            }

                                            // Every failure path reaches this point with the fix
                                            // flag still true, so NeedUpgrade keeps reporting that
                                            // the upgrade is needed.
                                            this.logger.Debug("Updating Event GlobalAppointmentIDs did NOT complete successfully.");
                                        }
                                        else
                                        {
                                            this.logger.Info("No record IDs were returned for processing.");
                                            globalAppointmentIdConfig.SetFixNeeded(false);
                                        }
                                    }
                                    catch (OLFolderInvalidException)
                                    {
                                        this.logger.Debug("Folder not found, upgrade can't proceed.");
                                    }
                                    catch (OLNotRunningException)
                                    {
                                        this.logger.Debug("Outlook is not running, upgrade can't proceed.");
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        // Cancellation is rethrown so the general catch below does
                                        // not swallow it. The finally block still raises
                                        // UpgradeFinishedEvent.
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other exception is only logged. The fix flag stays
                                        // true, so the upgrade is tried again later.
                                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception thrown when looking for Events with no GlobalAppointmentID: {0}", ex.Message);
                                    }
                                }
                                else
                                {
                                    this.logger.Debug("The GlobalAppointmentID upgrade is not needed.");
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Notify any subscribers that the upgrade is about to finish, this is where they can unsubscribe if they wish
                    if (this.UpgradeFinishedEvent != null)
                    {
                        // This is raised on every exit from the try, including the early returns
                        // and exceptions, but not when CheckCanceled throws before the try.
                        this.UpgradeFinishedEvent(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the Upgrades and keeps this upgrade from running.
        /// </summary>
        public override void Cancel()
        {
            // Store the flag at once so that a running upgrade sees it at its next check
            base.Cancel();
            lock (startCancelLock)
            {
                // This takes the same lock as Run, so Cancel returns only after a running
                // upgrade has left its locked section.
            }
        }

        #region Private Methods

        /// <summary>
        /// Builds the Outlook query filter for records which could be upgraded.  This is based on the user's current sync filter and the range of dates
        /// which can be presented so we don't fix all records if the user has used All sync.
        /// </summary>
        /// <returns>Query filter.</returns>
        private static string BuildQueryFilterForRecordIds()
        {
            StringBuilder sbFilter = new StringBuilder();

            // Get the user's current filter if applicable
            string userAssignedFilterText = null;
            using (SyncEntityConfigurationDatabasePersistence syncEntityConfigurationDatabasePersistence = new SyncEntityConfigurationDatabasePersistence())
            {
                userAssignedFilterText = syncEntityConfigurationDatabasePersistence.GetSyncFilter(TellerixOlEntityType.Event);
            }

            using (ILocalAdvancedOptionsConfigurationSetter configSetter = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())
            {
                // Do the query based on the user's current filter and default filter days.
                OLPropertiesXmlPersistence propertiesXmlPersistence = OLPropertiesXmlPersistence.Instance;

                OLPropertyInfo olClipStart = propertiesXmlPersistence.GetPropertyInfoOrNamedProperty(OLEntityType.Event, "CLIPSTART");
                OLPropertyInfo olClipEnd = propertiesXmlPersistence.GetPropertyInfoOrNamedProperty(OLEntityType.Event, "CLIPEND");
                OLPropertyInfo olEnd = propertiesXmlPersistence.GetPropertyInfoOrNamedProperty(OLEntityType.Event, "END");
                OLPropertyInfo olGlobalAppt = propertiesXmlPersistence.GetPropertyInfoOrNamedProperty(OLEntityType.Event, "GLOBALAPPOINTMENTID");

                // Determine the start date to query.  If there is a filter, the earlier of the default and the filter start is used.
                DateTime startDateToQuery = DateTime.Today;
                // The query starts at today minus 181 days. A user filter that starts earlier
                // widens the range and never narrows it. For example, a filter starting 365 days
                // back moves the start to today minus 365.
                startDateToQuery = startDateToQuery.AddDays(-1.0 * DefaultFilterLastNDays);
                if (null != userAssignedFilterText)
                {
                    // Get the range of dates that the user's sync filter could possibly be in
                    EventSyncFilter evtFilter = new EventSyncFilter(userAssignedFilterText);
                    DateTime filterStartTime = evtFilter.CalculateStartDate();

                    // Use whichever start date is earlier
                    startDateToQuery = (DateTime.Compare(startDateToQuery, filterStartTime) < 0) ? startDateToQuery : filterStartTime;
                }

                DateTime endDateToQuery = DateTime.Today;
                // The upper bound is today plus MaxYearsInPastNonRecurring years. It does not
                // depend on the user's filter.
                endDateToQuery = endDateToQuery.AddYears(EventSyncFilter.MaxYearsInPastNonRecurring);
                DateTime endDateCompareTime = Util.Common.DateTimeHelper.ToUniversalTimeNotCached(endDateToQuery);
                // Both bounds are converted to UTC before formatting as "yyyy-MM-dd HH:mm:ss",
                // because the compared Outlook date properties are matched against these literal
                // strings.
                string formattedStartCompareTime = System.Xml.XmlConvert.ToString(Util.Common.DateTimeHelper.ToUniversalTimeNotCached(startDateToQuery), "yyyy-MM-dd HH:mm:ss");
                string formattedEndCompareTime = System.Xml.XmlConvert.ToString(endDateCompareTime, "yyyy-MM-dd HH:mm:ss");
                sbFilter.Append("WHERE ");

                // Query for all Records where the Clip End is not NULL and >= Formatted Start Time
                // AND the Clip Start is not NULL and <= Formatted End Time
                sbFilter.AppendFormat(CultureInfo.InvariantCulture, "((({0} IS NOT NULL) AND ({0} >= '{2}') AND ({1} IS NOT NULL) AND ({1} <= '{3}'))", olClipEnd.GetRdoPropertyTag(), olClipStart.GetRdoPropertyTag(), formattedStartCompareTime, formattedEndCompareTime);

                sbFilter.Append(" OR ");

                // Where the Record Clip End time is NULL and the Record End time is >= Formatted Start Time.
                sbFilter.AppendFormat(CultureInfo.InvariantCulture, "(({0} IS NULL) AND ({1} >= '{2}')))", olClipEnd.GetRdoPropertyTag(), olEnd.GetRdoPropertyTag(), formattedStartCompareTime);

                // Done with the date/time filter, next we want to query for all items that do not have a Glob Appt ID
                sbFilter.Append(" AND ");

                // check for null GlobalAppointmentId.
                sbFilter.AppendFormat(CultureInfo.InvariantCulture, "(\"{0}\" IS NULL)", olGlobalAppt.MapiPropTag);
            }

            return sbFilter.ToString();
        }

        /// <summary>
        /// Gets the MAPI prop tag for the indicated field.
        /// </summary>
        /// <param name="entityType">Outlook entity type.</param>
        /// <param name="fieldName">Field name.</param>
        /// <returns>MAPI prop tag.</returns>
        private static string GetPropTag(OLEntityType entityType, string fieldName)
        {
            // A missing property definition fails the assert here. Because the static prop tag
            // fields call this method, such a failure happens during type initialization.
            ErrorCheck.NotEmpty(fieldName, "fieldName");

            OLPropertyInfo propertyInfo = OLPropertiesXmlPersistence.Instance.GetPropertyInfoOrNamedProperty(entityType, fieldName);
            ErrorCheck.Assert(propertyInfo != null, string.Format(CultureInfo.InvariantCulture, "Property Info is null for {0}", fieldName));

            string propTag = propertyInfo.PropTag;
            return propTag;
        }

        /// <summary>
        /// Performs the query of records which could possibly be filtered in by the user's sync filter, omitting the one's that have GlobalAppointmentIDs.  It
        /// will also include the entry IDs which the user has already synced if requested.
        /// </summary>
        /// <param name="outlookSession">Outlook session object.</param>
        /// <param name="folderId">Folder entry ID.</param>
        /// <param name="storeId">Store entry ID.</param>
        /// <param name="includeSyncedEventMappings">Indicates whether or not the resulting set includes the events already in the mapping and thus synced event persistence.</param>
        /// <returns>List of records to update.</returns>
        private IEnumerable<OLRecordId> GetRecordEntryIdsToFix(IOLSession outlookSession, OLRecordId folderId, OLRecordId storeId, bool includeSyncedEventMappings)
        {
            Recordset dataSet = null;
            List<OLRecordId> recordEntryIdsToFix = new List<OLRecordId>();
            IEnumerable<OLRecordId> recordIdsFound = null;
            try
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Querying for records which will be picked up with the user's sync filter in the sync folder.");

                // Query the records using the OOTB GlobalAppointmentId.
                string queryFilter = BuildQueryFilterForRecordIds();
                // The recordset is a COM object. It is released right after the loop and again in
                // finally, so it is also released when CheckCanceled throws partway through.
                dataSet = outlookSession.QueryFolderRaw(folderId, storeId, OLEntityType.Event, null, queryFilter);

                this.logger.DebugFormat("Found {0} records.", dataSet.RecordCount);

                // For each record ...
                if (!dataSet.BOF && !dataSet.EOF)
                {
                    recordEntryIdsToFix.Capacity = dataSet.RecordCount;

                    dataSet.MoveFirst();
                    while (!dataSet.EOF)
                    {
                        // Cancellation is checked once per row, so a large folder can be abandoned
                        // between records.
                        CheckCanceled();

                        // Use the long term entry id, falling back to the short term entry id if it is not available.
                        string longTermEntryId = this.GetFieldValue(dataSet, longTermEntryIdPropTag) as string;
                        if (string.IsNullOrEmpty(longTermEntryId))
                        {
                            longTermEntryId = this.GetFieldValue(dataSet, shortTermEntryIdPropTag) as string;
                            if (string.IsNullOrEmpty(longTermEntryId))
                            {
                                // we don't want to process records without an entry id
                                this.logger.DebugFormat(CultureInfo.InvariantCulture, "No EntryID found for an item: {0}.  Skipping it.", dataSet.Fields.ToString());
                                dataSet.MoveNext();
                                continue;
                            }
                        }

                        // Skip records which already have a GlobalAppointmentId.
                        string globalAppointmentId = this.GetFieldValue(dataSet, "GLOBALAPPOINTMENTID") as string;
                        // The query already filters on a null GlobalAppointmentId. This check also
                        // drops rows where the property comes back as a non-empty string.
                        if (!string.IsNullOrEmpty(globalAppointmentId))
                        {
                            this.logger.DebugFormat("Event {0} already has a GlobalAppointmentID.  Skipping it.", longTermEntryId);
                            dataSet.MoveNext();
                            continue;
                        }

                        // add the long term entry id to the list to be processed
                        recordEntryIdsToFix.Add(new OLRecordId(longTermEntryId));

                        dataSet.MoveNext();
                    }
                }

                // The recordset is released before the mapping database is opened, so the COM
                // object is not held during that work.
                COMHelper.FinalReleaseComObject<Recordset>(ref dataSet);

                // Include any synced events we already have in the mapping.
                if (includeSyncedEventMappings)
                {
                    using (SyncedEventMappingPersistence syncedEventMappingPersistence = new SyncedEventMappingPersistence())
                    {
                        // Take the union of the queried ids and the mapped Outlook ids
                        recordIdsFound = recordEntryIdsToFix.Union(syncedEventMappingPersistence.GetAllMappedOutlookIds());
                    }
                }
                else
                {
                    recordIdsFound = recordEntryIdsToFix;
                }
            }
            finally
            {
                COMHelper.FinalReleaseComObject<Recordset>(ref dataSet);
            }

            return recordIdsFound;
        }

        /// <summary>
        /// Removes the Outlook records from history and mapping persistence along with the associated Salesforce records.  This will result in those Records, once synced, sync as
        /// first time syncs equivalent to adds new records on both Outlook and Salesforce.
        /// </summary>
        /// <param name="recordIds">Outlook record ids.</param>
        /// <returns>True if the records were removed successfully, otherwise false.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031",
            Justification = "Catch possible RDO exceptions and swallow safely.")]
        private bool RemoveRecordsFromMappingAndHistories(IEnumerable<OLRecordId> recordIds)
        {
            // The OL/LANDANOR history has to be removed along with the mapping.  The sync logic will "re-add" an Outlook record if it has history since it thinks that the mapping must
            // have been removed in error.
            using (OutlookHistoryDatabasePersistence olHistoryDatabase = new OutlookHistoryDatabasePersistence(OLEntityType.Event))
            using (TellerixHistoryDatabasePersistence tellerixHistoryDatabase = new TellerixHistoryDatabasePersistence(TellerixEntityType.Event))
            using (SyncedEventMappingPersistence syncedEventMappingDb = new SyncedEventMappingPersistence())
            {
                try
                {
                    foreach (OLRecordId recordId in recordIds)
                    {
                        CheckCanceled();

                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Record with EntryID {0} is being removed from the SyncedEventMapping, OutlookHistoryEvent, and TellerixHistoryEvent tables.", recordId);

                        // These must be done transactionally to avoid situations where partially updated records remain.
                        // Check existence of the mapping to see if this has been updated already.
                        using (TransactionScope ts = new TransactionScope())
                        {
                            SyncedEventMappingItem mappingItem = syncedEventMappingDb.GetItem(recordId) as SyncedEventMappingItem;
                            // A record without a mapping has nothing to remove. Its empty
                            // transaction is still completed.
                            if (mappingItem != null)
                            {
                                // Remove the Outlook history, but this might not exist but mapping does.
                                if (!olHistoryDatabase.RemoveItem(recordId))
                                {
                                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Event with EntryID {0} did not exist in the Outlook History persistence.", recordId);
                                }

                                // Remove the Tellerix History, but this might not exist but mapping does; see above.
                                if (!tellerixHistoryDatabase.RemoveItem(mappingItem.SalesforceId))
                                {
                                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Event with ID {0} did not exist in the Tellerix History persistence.", mappingItem.SalesforceId);
                                }

                                if (!syncedEventMappingDb.RemoveItem(recordId))
                                {
                                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Error removing Event with EntryID {0} from the Synced Item Mapping persistence.", recordId);
                                    // Returning before Complete rolls back this record's history
                                    // deletions. The caller then leaves the fix flag set.
                                    return false;
                                }
                            }
                            else
                            {
                                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Event with EntryID {0} does not exist in the Synced Item Mapping persistence.", recordId);
                            }

                            // Complete the transaction to make the updates pending in the transaction
                            // permanent.
                            ts.Complete();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception encountered while cleaning the Histories and Synced Item Mapping persistence: {0}", ex.Message);
                    // Any other exception ends the loop and reports failure. Cancellation is
                    // rethrown above.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Utility method to get the Recordset value of the passed in fieldName
        /// </summary>
        /// <param name="dataSet">The recordset of outlook dataset.</param>
        /// <param name="fieldName">Field name to get the value for.</param>
        /// <returns>Returns recordset's field value of specified field name.</returns>
        private object GetFieldValue(Recordset dataSet, string fieldName)
        {
            if (null == dataSet || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }

            Field fldColumn = null;
            try
            {
                // A missing column raises COMException here. It is logged and treated as a null
                // value.
                fldColumn = dataSet.Fields[fieldName];
            }
            catch (COMException ex)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Field {0} not found in recordset: {1}", fieldName, ex.Message);
                return null;
            }

            // A field without a name is treated as absent.
            if ((null == fldColumn) || (null == fldColumn.Name))
            {
                return null;
            }

            return fldColumn.Value;
        }

        /// <summary>
        /// Performed when the SyncStatus has changed. Upon the watched statuses, it resets the fix indicator to
        /// true so that we can attempt another upgrade, for example after the user has switched sync folders.
        /// </summary>
        /// <param name="sender">Object triggering the event.</param>
        /// <param name="e">SyncManager status change event arguments.</param>
        private void OnSyncStatusChanged(object sender, SyncManagerStatusChangeEventArgs e)
        {
            // Only NotStarted, Finished and Canceled set the fix flag again. Other statuses
            // leave it as it is.
            switch (e.NewStatus)
            {
                case SyncManagerStatus.NotStarted:
                case SyncManagerStatus.Finished:
                case SyncManagerStatus.Canceled:
                    // The flag is written under configLock, so it does not interleave with
                    // NeedUpgrade or with a running upgrade reading and writing it.
                    lock (configLock)
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Sync status changed to: {0}.  Setting the fix as needed again.", e.NewStatus);
                        // Set the fix to needed so it can start again to see if the sync folder changed
                        using (GlobalAppointmentIdConfig globalAppointmentIdConfig = new GlobalAppointmentIdConfig())
                        {
                            globalAppointmentIdConfig.SetFixNeeded(true);
                        }
                    }

                    break;
            }
        }
        #endregion

        #region Static Read Only Members
        /// <summary>
        /// Pre-generating the prop tag string since the PropTagFromHex property isn't thread save and the sync is now multithreaded.
        /// </summary>
        private static readonly string longTermEntryIdPropTag = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", GetPropTag(OLEntityType.Event, "LongTermEntryID"));

        /// <summary>
        /// Pre-generating the prop tag string since the PropTagFromHex property isn't thread save and the sync is now multithreaded.
        /// </summary>
        private static readonly string shortTermEntryIdPropTag = GetPropTag(OLEntityType.Event, "EntryID");
        #endregion
    }
}
