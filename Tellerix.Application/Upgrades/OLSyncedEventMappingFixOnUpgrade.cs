namespace Tellerix.Application.Upgrades
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Common.Factories;
    using Tellerix.Configuration;
    using Tellerix.Configuration.Client;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Synchronization;
    using Tellerix.Util.Common;
    using Tellerix.Util.DB;
    using Tellerix.Util.DB.SqlLite;

    /// <summary>
    /// Switches synced event mappings that still use EntryIDs over to GlobalAppointmentIDs on upgrade.
    /// </summary>
    public class OLSyncedEventMappingFixOnUpgrade : CancelableOperation
    {
        #region fields

        #region private fields

        /// <summary>
        /// Reference to the outlook session for use in retreiving outlook info
        /// </summary>
        private readonly IOLSession outlookSession;

        private log4net.ILog logger;

        /// <summary>
        /// Configuration provider
        /// </summary>
        private ConfigurationProvider configProvider;

        #endregion private fields

        #endregion fields

        #region .ctors

        /// <summary>
        /// Initializes a new instance of the OLSyncedEventMappingFixOnUpgrade class.
        /// </summary>
        public OLSyncedEventMappingFixOnUpgrade(IOLSession session)
        {
            ErrorCheck.NotNull(session, "session");
            logger = LoggerFactory.GetLogger(LoggerType.General);
            outlookSession = session;
            configProvider = new ConfigurationProvider();
        }

        #endregion .ctors

        #region public methods

        /// <summary>
        /// Fixes SyncedEventMappings on upgrade and gathers data to generate a report.
        /// </summary>
        /// <param name="records">Records returned when the reset mappings runs.</param>
        /// <param name="eventEntryIdToGlobalAppointmentIdMapping">Mappings from EntryIDs to GlobalAppointmentIDs.</param>
        /// <param name="idsToRemove">List of all IDs of Events that have been removed from Outlook.</param>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Exceptions can be swallowed safely and the status of a failure is returned.")]
        public bool UpdateEventRecordIds(out IDictionary<OLRecordId, IOLRecord> records, out IDictionary<OLRecordId, OLRecordId> eventEntryIdToGlobalAppointmentIdMapping, out IEnumerable<OLRecordId> idsToRemove)
        {
            // Starts as success so that having no EntryID-based mappings, or no Event sync folder,
            // counts as a finished upgrade rather than a failure.
            bool upgradeResult = true;

            OLRecordId syncFolderId = null;
            OLRecordId storeId = null;

            //id's of event recordids using EntryIDs
            IList<OLRecordId> eventIdsUsingEntryIds = new List<OLRecordId>();
            // The out parameters are set before the try block, so callers always get empty,
            // non-null collections even when an exception is caught.
            records = new Dictionary<OLRecordId, IOLRecord>();
            eventEntryIdToGlobalAppointmentIdMapping = new Dictionary<OLRecordId, OLRecordId>();
            idsToRemove = new List<OLRecordId>();

            try
            {
                this.CheckCanceled();

                //Get all of the mapped ids using EntryIDs
                eventIdsUsingEntryIds = GetAllMappedOutlookIdsUsingEntryIDs();

                // With no rows still flagged as using EntryIDs there is nothing to convert, and
                // the method returns true without touching Outlook or the configuration.
                if (eventIdsUsingEntryIds.Count > 0)
                {
                    using (var advOptsConfigProvider = configProvider.GetLocalAdvancedOptionsConfigurationSetter())
                    {
                        IOLSyncFolderConfiguration client = advOptsConfigProvider.GetClientSyncFolder(TellerixOlEntityType.Event);

                        if (client != null)
                        {
                            syncFolderId = client.FolderId;
                            storeId = client.StoreId;
                        }
                        else
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "No sync folder configured for Event sync.");
                            // A missing Event sync folder is treated as success, not failure,
                            // because there is no folder whose items could be looked up.
                            return true;
                        }
                    }

                    this.CheckCanceled();

                    //So that we can use GlobalAppointmentID in subsequent operations, update the SyncedEventMapping table to use the GlobalAppointmentIDs.
                    eventEntryIdToGlobalAppointmentIdMapping = GetGlobalAppointmentIDs(eventIdsUsingEntryIds, out records);

                    if (eventEntryIdToGlobalAppointmentIdMapping != null && eventEntryIdToGlobalAppointmentIdMapping.Count > 0)
                    {
                        this.CheckCanceled();

                        // Any EntryID that Outlook did not return is taken to be an item that no
                        // longer exists. For example, 10 mapped IDs with 7 found gives 3 to
                        // remove. This is a deferred Except query, so it is evaluated again each
                        // time it is enumerated.
                        idsToRemove = eventIdsUsingEntryIds.Except(eventEntryIdToGlobalAppointmentIdMapping.Keys);

                        this.logger.InfoFormat(CultureInfo.InvariantCulture, "Retrieved GlobalAppointmentIDs for {0} of {1} records.", eventEntryIdToGlobalAppointmentIdMapping.Count, eventIdsUsingEntryIds.Count);

                        this.CheckCanceled();

                        upgradeResult = UpdateSyncedEventMappings(eventEntryIdToGlobalAppointmentIdMapping, idsToRemove);
                    }
                    else
                    {
                        // None of the events were found, so all of their mappings are removed.
                        idsToRemove = eventIdsUsingEntryIds;
                        // An empty or null mapping still runs the update, so every stale EntryID
                        // row and its history row is deleted.
                        upgradeResult = UpdateSyncedEventMappings(eventEntryIdToGlobalAppointmentIdMapping, idsToRemove);

                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "No GlobalAppointmentIDs retrieved for events.");
                    }
                }
            }
            catch (OLNotRunningException)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Outlook is not running, upgrade can't proceed.");
                upgradeResult = false;
            }
            catch (OLFolderInvalidException)
            {
                //the folder where the synced Outlook Events lived are no longer valid to access.
                //let's assume all these events were deleted and the mapping records need to be removed.
                idsToRemove = eventIdsUsingEntryIds;
                // Nothing is deleted on this path; only idsToRemove is set for the caller. The
                // list is empty if the exception came before the EntryIDs were read.
                upgradeResult = true;
            }
            catch (OLSessionException) //handles case where folder isn't found, but still valid for access
            {
                // syncFolderId and storeId are still null if the exception was thrown before the
                // folder configuration was read. The check then depends on how IsFolderValid
                // treats null IDs.
                if (!outlookSession.IsFolderValid(syncFolderId, storeId))
                {
                    //the folder where the synced Outlook Events lived are no longer valid to access.
                    //let's assume all these events were deleted and the mapping records need to be removed.
                    idsToRemove = eventIdsUsingEntryIds;
                    upgradeResult = true;
                }
                else
                {
                    // A folder that is still valid means the session error was something else, so
                    // it is passed on to the caller instead of being swallowed.
                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so that the general catch below cannot turn it into an
                // ordinary failure result.
                throw;
            }
            catch (Exception ex)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Encountered exception during SyncedEventMapping ID update: {0}", ex.Message);
                upgradeResult = false;
            }

            return upgradeResult;
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Using the EntryID to GlobalAppointmentID mappings returned from outlook, remove the EventIDs that no longer exist in Outlook and update
        /// the mappings that had their keys as the EntryIDs to use the GlobalAppointmentIDs instead.
        /// </summary>
        /// <param name="eventEntryIdToGlobalAppointmentIdMappings">Mappings from EntryIDs to GlobalAppointmentIDs.</param>
        /// <param name="eventIdsRemoved">IDs of Events that no longer exist in Outlook.</param>
        /// <returns>True if all mappings were updated, false otherwise.</returns>
        private bool UpdateSyncedEventMappings(IDictionary<OLRecordId, OLRecordId> eventEntryIdToGlobalAppointmentIdMappings, IEnumerable<OLRecordId> eventIdsRemoved)
        {
            // The removals run before the re-keying updates. A failure at any single step returns
            // false, and the rows already changed stay changed, because nothing wraps these steps
            // in a transaction.
            using (var syncedEventMappingPersistence = new SyncedEventMappingPersistence())
            {
                using (var eventHistoryPersistence = new TellerixHistoryDatabasePersistence(TellerixEntityType.Event))
                {
                    foreach (var id in eventIdsRemoved)
                    {
                        // The mapping row is read before it is removed, because its SalesforceId
                        // is needed afterwards to delete the matching history row.
                        var item = syncedEventMappingPersistence.GetItem(id) as SyncedEventMappingItem;

                        if (!syncedEventMappingPersistence.RemoveItem(id))
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Error removing Event {0} from the SyncedEventMappings table.", id);
                            return false;
                        }

                        // A mapping row that was not found, or not of the expected type, gives a
                        // null item, and in that case no history row is removed.
                        if (item != null && !eventHistoryPersistence.RemoveItem(item.SalesforceId))
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Error removing Event {0} from the TellerixHistoryEVENT table.", id);
                            return false;
                        }
                    }
                }

                if (eventEntryIdToGlobalAppointmentIdMappings != null)
                {
                    foreach (var key in eventEntryIdToGlobalAppointmentIdMappings.Keys)
                    {
                        // Each key came from a row flagged as using EntryIDs. Assigning OutlookId
                        // assumes GetItem still finds that row, since no null check is made here.
                        SyncedMappingItem item = syncedEventMappingPersistence.GetItem(key) as SyncedMappingItem;
                        item.OutlookId = eventEntryIdToGlobalAppointmentIdMappings[key];

                        if (!syncedEventMappingPersistence.UpdateOrInsertItem(item))
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Error inserting Event {0} (TellerixId {1}) into the SyncedEventMappings.", eventEntryIdToGlobalAppointmentIdMappings[key], item.SalesforceId);
                            return false;
                        }
                    }
                }
            }
                
            return true;
        }

        /// <summary>
        /// Retrieve the GlobalAppointmentID's for the records in the SyncedEventMapping table using EntryID's.
        /// </summary>
        /// <param name="eventRecordIds">EntryID's to retrieve the GlobalAppointmentID's by.</param>
        /// <param name="records">records returned from the retrieve on outlook</param>
        /// <returns>Collection of mappings of EntryIDs to GlobalAppointmentIDs.</returns>
        private IDictionary<OLRecordId, OLRecordId> GetGlobalAppointmentIDs(IEnumerable<OLRecordId> eventRecordIds, out IDictionary<OLRecordId, IOLRecord> records)
        {
            Dictionary<OLRecordId, OLRecordId> eventEntryIdToGlobalAppointmentIdMappings = new Dictionary<OLRecordId, OLRecordId>();
            OLPropertiesXmlPersistence propertyPersistence = OLPropertiesXmlPersistence.Instance;
            // The lookup in Outlook is done by the EntryID property, so the returned records can
            // be matched back to the old mapping keys.
            OLPropertyInfo entryIdProperty = propertyPersistence.GetPropertyInfo(OLEntityType.Event, "EntryID");
            OLRecordId syncFolderId = null;
            OLRecordId storeId = null;
            IList<IOLRecord> eventRecords;
            IEnumerable<string> fieldsToRetrieve = this.GetFieldsToRetrieve();

            records = new Dictionary<OLRecordId, IOLRecord>();

            // A null field list means Event sync is off or not configured. The empty mapping is
            // returned, and the caller then treats every EntryID as removed.
            if (fieldsToRetrieve != null)
            {
                using (var advOptsConfigProvider = configProvider.GetLocalAdvancedOptionsConfigurationSetter())
                {
                    IOLSyncFolderConfiguration client = advOptsConfigProvider.GetClientSyncFolder(TellerixOlEntityType.Event);

                    if (client != null)
                    {
                        syncFolderId = client.FolderId;
                        storeId = client.StoreId;
                    }
                    else
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "No sync folder configuration for Events.");
                        return eventEntryIdToGlobalAppointmentIdMappings;
                    }
                }

                // Only the client names of the configured field mappings are requested, which
                // keeps the Retrieve limited to what Event sync uses.
                eventRecords = this.outlookSession.Retrieve(syncFolderId, storeId, OLEntityType.Event, entryIdProperty, eventRecordIds, fieldsToRetrieve);

                if (eventRecords != null)
                {
                    foreach (var olRecord in eventRecords)
                    {
                        if (olRecord != null)
                        {
                            // Dictionary.Add throws if the same EntryID comes back twice. That
                            // exception reaches the caller's general catch, which reports the
                            // upgrade as failed.
                            eventEntryIdToGlobalAppointmentIdMappings.Add(olRecord.EntryId, olRecord.Id);
                            records.Add(olRecord.EntryId, olRecord);

                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Record with EntryID {0} has GlobalAppointmentID {1}", olRecord.EntryId, olRecord.Id);
                        }
                    }
                }
            }

            return eventEntryIdToGlobalAppointmentIdMappings;
        }

        /// <summary>
        /// Get the fields that should be retreived in the Outlook session.
        /// </summary>
        /// <returns>Fields to retrieve in outlook session.</returns>
        private IEnumerable<string> GetFieldsToRetrieve()
        {
            var configProvider = new ConfigurationProvider();

            // Returning null here, as opposed to an empty list, is what tells
            // GetGlobalAppointmentIDs to skip the Outlook lookup entirely.
            if (!configProvider.ContainsEntityType(TellerixOlEntityType.Event))
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Events are not configured for sync.");
                return null;
            }

            using (var syncConfig = configProvider.GetTellerixSyncEntityConfiguration(TellerixOlEntityType.Event))
            {
                // A configured entity with SyncDirection.None is handled the same way as one that
                // is not configured.
                if (syncConfig.SyncDirection == SyncDirection.None)
                {
                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Events are not configured for sync.");
                    return null;
                }

                List<string> fields = new List<string>();
                foreach (FieldMapping fm in syncConfig.GetFieldMappings())
                {
                    fields.Add(fm.clientName);
                }

                return fields;
            }
        }

        /// <summary>
        /// Get all mapped Outlook record ids which are using EntryIDs rather than GlobalAppointmentIDs
        /// </summary>
        /// <returns>List of ids using EntryIDs</returns>
        private IList<OLRecordId> GetAllMappedOutlookIdsUsingEntryIDs()
        {
            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Querying all mapped Outlook record IDs which are using EntryID.");

            IList<OLRecordId> olRecordIds = new List<OLRecordId>();

            // If the database is not SQLite or the table is missing, an empty list is returned, so
            // the upgrade sees nothing to convert.
            SQLiteDatabase db = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            string tableNameInputParamName = "@tableName";

            if (db != null && db.TableExists("SyncedEventMapping"))
            {
                //check to make sure that the added column exists first of all
                string commandTextTableSql = string.Format(CultureInfo.InvariantCulture, "SELECT sql FROM sqlite_master WHERE tbl_name = {0} AND type = 'table'", tableNameInputParamName);
                string tableSql = null;

                using (var dbCommand = db.GetSqlStringCommand(commandTextTableSql))
                {
                    db.AddInParameter(dbCommand, tableNameInputParamName, DbType.String);
                    dbCommand.Parameters[tableNameInputParamName].Value = "SyncedEventMapping";

                    tableSql = db.ExecuteScalar(dbCommand) as string;
                }

                // This is a plain text match on the stored CREATE statement, so the column has to
                // appear in it exactly as "UsingEntryID INTEGER".
                if (tableSql != null && tableSql.Contains("UsingEntryID INTEGER"))
                {
                    string commandText = string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1} WHERE {2} = 1", "EntryId", "SyncedEventMapping", "UsingEntryID");
                    using (var command = db.GetSqlStringCommand(commandText))
                    using (var reader = db.ExecuteReader(command))
                    {
                        // Each returned EntryId becomes one OLRecordId. Duplicate EntryIds are
                        // kept as separate entries.
                        while (reader.Read())
                        {
                            olRecordIds.Add(new OLRecordId(reader.GetString(0)));
                        }
                    }
                }
                else
                {
                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "{0} table does not have the {1} column for querying against.", "SyncedEventMapping", "UsingEntryID");
                }
            }

            return olRecordIds;
        }

        #endregion private methods
    }
}
