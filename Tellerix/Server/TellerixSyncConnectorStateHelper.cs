using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Server.Entities;
using Tellerix.Synchronization;
using Tellerix.Util.Common;
using Tellerix.Util.DB;

namespace Tellerix.Server
{
    /// <summary>
    /// This class is a container of state for the processing of changes returned by a SyncOfflineData call.
    /// It contains handling for requery upon session expiration, detection and modification of
    /// "right" operations in a session-expired transaction, unit work for synchronizing between
    /// order independent manipulation of adapter-level data structures and sync offline data
    /// result data, and post-processing cleanup.
    ///
    /// Examples of cases handled by this class are: 1) a row is returned from SyncOfflineData,
    /// then the row is created, the ack fails and makes it into the create item candidate cache,
    /// yet the next sync offline data still returns the item as a creation candidate (this arises
    /// from the idiosyncratic way that Salesforce stores/retrieves data to/from storage, which
    /// is close to immitating a "serializable" transaction boundary processing scenario meeting
    /// the so-called "phantom" condition); 2) items in a transaction that ends up failing
    /// which were also marked for sync also must be kept in a candidate cache and incorporated
    /// into a subsequent transaction upon sync; and 3) crashes or terminations of the process
    /// could theoretically leave dirty data in the database and this cleanup process takes
    /// care of returning the tables to a "fresh" state after ack or reset.
    /// </summary>
    internal sealed class TellerixSyncConnectorStateHelper : CancelableOperation, IDisposable
    {
        private readonly log4net.ILog logger = LoggerFactory.GetLogger(LoggerType.OblaNia);
        private readonly TellerixRecordId loggedUserId;

        #region [Constructors (2)]

        /// <summary>
        /// Initializes the helper and sync offline data state.
        /// </summary>
        /// <remarks>
        /// The first of these two overloads calls TellerixSession.SyncOfflineData.
        /// This returns created, updated, and deleted sets of records.
        /// The created and updated items are then checked against persisted
        /// metadata about whether or not they are old candidates for creation,
        /// new candidates still missed on last attempt (e.g., by transaction rollback),
        /// etc. Any items no longer considered "new" or "deleted" are then moved to
        /// the respective cache and the new entities returned from SyncOfflineData
        /// are persisted.
        ///
        /// Note that remove and insert operations are serializable, which emulates
        /// "phantom" conditions to some degree.
        /// </remarks>
        /// <param name="session">An SOAP session to communicate with the server.</param>
        /// <param name="resetSyncOfflineData">
        /// Specifies whether to reset sync offline data, which will result in re-retrieving
        /// all data ignoring whatever cache may exist. This is also conceptually equivalent
        /// to a "full replication".
        /// </param>
        public TellerixSyncConnectorStateHelper(ITellerixSession session, bool resetSyncOfflineData, bool fullIncrementalSync, bool manuallyInitiatedSync)
            : this(session, resetSyncOfflineData, fullIncrementalSync, manuallyInitiatedSync, TellerixOlEntityTypeMetadata.AllEntityFlags)
        { }

        /// <summary>
        /// Initializes the helper and sync offline data state.
        /// </summary>
        /// <remarks>
        /// The first of these two overloads calls TellerixSession.SyncOfflineData.
        /// This returns created, updated, and deleted sets of records.
        /// The created and updated items are then checked against persisted
        /// metadata about whether or not they are old candidates for creation,
        /// new candidates still missed on last attempt (e.g., by transaction rollback),
        /// etc. Any items no longer considered "new" or "deleted" are then moved to
        /// the respective cache and the new entities returned from SyncOfflineData
        /// are persisted.
        ///
        /// Note that remove and insert operations are serializable, which emulates
        /// "phantom" conditions to some degree.
        /// </remarks>
        /// <param name="session">An SOAP session to communicate with the server.</param>
        /// <param name="resetSyncOfflineData">
        /// Specifies whether to reset sync offline data, which will result in re-retrieving
        /// all data ignoring whatever cache may exist. This is also conceptually equivalent
        /// to a "full replication".
        /// </param>
        /// <param name="entitiesToSync">List of tellerix entities to sync</param>
        public TellerixSyncConnectorStateHelper(ITellerixSession session, bool resetSyncOfflineData, bool fullIncrementalSync, bool manuallyInitiatedSync, TellerixOlEntityTypeFlag entitiesToSync)
        {
            ErrorCheck.NotNull(session, "session");

            this.manualSync = manuallyInitiatedSync;

            this.loggedUserId = new TellerixRecordId(session.UserId);
            DateTime preSyncServerTimestamp = session.GetServerTimestamp();

            // do full replication if there are any config changes which could result in entities to different to that last synced
            TellerixSyncOfflineDataResult syncOfflineDataResult = GetChangesAndMetaDataIfNecessary(session, resetSyncOfflineData, fullIncrementalSync, manuallyInitiatedSync, entitiesToSync);

            this.logger.InfoFormat("Sync Offline Result : CreatesUpdates:{0}, Deletes:{1}", syncOfflineDataResult.CreatesUpdates.Count, syncOfflineDataResult.Deletes.Count);

            CheckCanceled();

            //----------UNIT WORK BEGIN (no I/O, pure internal state manipulation from client-side / private adapter perspective)-------------------//

            //NOTE: statement ordering is relevant -- do internal data structure setup first, BEFORE any
            //processing needs to read said data structures ("what else could possibly go wrong?  :)" )...

            // cleanup ok to come after update in a "transaction" because the only thing that happens if cleanup doesn't complete
            // is that items may be re-processed, or that items that should be moved to deletes, should be moved to deletes.
            CleanupSyncDataState();

            // The watermark is the server time taken before the fetch, not after. Changes made
            // during the fetch then fall after it. HandleCreationOfMobileMarkedRecordFault asserts
            // that this watermark is set.
            SetChangeWatermark(preSyncServerTimestamp);

            IList<ITellerixRecord> createdOrUpdatedResults = new List<ITellerixRecord>(syncOfflineDataResult.CreatesUpdates.Count);

            foreach (ITellerixRecord changedRecord in syncOfflineDataResult.CreatesUpdates)
            {
                createdOrUpdatedResults.Add(changedRecord);
            }

            //----------UNIT WORK END (but can re-run pieces of it at DB level if any part fails to keep it atomic)-------------------//

            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
            {
                // The cache is built from historiesByType and read by both Set*Results calls, so
                // they see the same history snapshot.
                HistoryCache historyCache = new HistoryCache(historiesByType, true);

                // NOTE: THESE STATEMENTS MUST BE ARGUED IN ORDER AND LEAVE STATE-FREE ON FAILURE OF ANY INDIVIDUAL UNIT OF WORK
                this.SetCreateAndUpdateResults(createdOrUpdatedResults, historyCache);
                this.SetDeleteResults(syncOfflineDataResult, historyCache);

                // If Complete is never reached, the history writes in this scope roll back. The
                // in-memory result lists filled by the calls above are not rolled back.
                transactionScope.Complete(); // Failure to complete causes half of the updates in-flight to be aborted cleanly, which is acceptable.
            }

            // The token is set only after the history writes succeed.
            // AcknowledgeCacheDataProcessed refuses to run while it is null.
            this.token = syncOfflineDataResult.Token;
            // A reset triggered by the server's lastReset change persists until the next ack
            // clears it.
            this.resetSyncOfflineData = resetSyncOfflineData || syncOfflineDataResult.Reset;
        }

        #endregion Constructors

        #region [Properties (1)]

        /// <summary>
        /// A unique identifier for a client (deviceID) to sent to and stored on the TELLERIX server.
        /// </summary>
        private string SyncStateId
        {
            get
            {
                // The id is read from config once and cached. After that it is used for every
                // SyncOfflineData call and every ack on this instance.
                if (this.syncStateId != null)
                {
                    return this.syncStateId;
                }
                using (var config = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter()) {
                    this.syncStateId = config.SyncStateId;
                    // When no id is stored yet, one is generated and written back through the
                    // setter. Every later run then sends the same id.
                    if (String.IsNullOrEmpty(this.syncStateId))
                    {
                        this.syncStateId = GenerateAlphanumericId();
                        config.SyncStateId = this.syncStateId;
                    }
                }

                return this.syncStateId;
            }
        }

        #endregion Properties

        #region [Methods]

        // Public Methods
        /// <summary>
        /// Retrieves the cached results.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="type">The entity type.</param>
        /// <param name="fields">The set of fields to retrieve.</param>
        /// <param name="checkActualDeletes">Flag which specifies whether to check the
        /// server for actual deletes and filter out pseudo-deletes.
        /// This has to be true for users of the adapter who are not the intended owners of the
        /// records being read unless all deleted records the adapter knows about are being
        /// processed, otherwise the records will not be filtered and will cause issues
        /// as a result.</param>
        /// <returns>All results for the type and associated fields specified.</returns>
        public ChangedDataResult<ITellerixRecord> GetCachedResultsByType(ITellerixSession session, TellerixEntityType type, IEnumerable<string> fields, bool checkActualDeletes)
        {
            ErrorCheck.NotNull(session, "session");
            ErrorCheck.NotNull(type, "type");
            ErrorCheck.ElementsNotEmpty(fields, "fields");
            ErrorCheck.ElementsNotNull(fields, "fields");

            CheckObjectDisposed();

            if (this.entityTypeToChangedDataResultDictionary.ContainsKey(type))
            {
                // Recurrence listing was cancelling the delete of first entity, so no recurrence calcs are to be done for exception items
                // Instead a refresh call will happen from recurrence exception delete operation
                if (type != TellerixEntityType.EventRecurrenceDeleteException && type != TellerixEntityType.EventRecurrenceModifyException)
                {
                    lock (locker)
                    {
                        // The delete de-duplication list is cleared on each filter pass.
                        // AddRecordToDeletesList only suppresses duplicates within one call of
                        // FilterResultsCache.
                        this.runningDeletesListById.Clear();
                        FilterResultsCache(session, type, fields, checkActualDeletes);
                    }
                }
                // The result object returned here is the live one. A later CleanupSyncDataState
                // replaces the dictionary but not this instance.
                return this.entityTypeToChangedDataResultDictionary[type];
            }
            return new ChangedDataResult<ITellerixRecord>();
        }

        /// <summary>
        /// A client candidate cache for failing "mark for sync" operations.
        /// </summary>
        /// <remarks>
        /// To be called for cases where the server says a detail level delete is completed, yet none of its parents are in the candidate.
        /// This is because either not all "show deleted" details are returned for deleted records from the server, which is a known
        /// compromise / potential gap in the current algorithm, or when the algorithm fails to fully clean empty parents and/or log
        /// them in like a delete requires, which is an implementation issue.
        /// </remarks>
        /// <param name="item">A reference to the history item whose id was not found.</param>
        public void AddMarkForSyncCandidate(TellerixHistoryItem item)
        {
            ErrorCheck.NotNull(item, "item");
            this.markForSyncCandidateContainer.AddCandidate(item.Id);
        }

        /// <summary>
        /// Acknowledges the client level cached data processed to the server.
        /// </summary>
        /// <param name="session">The session context.</param>
        public void AcknowledgeCacheDataProcessed(ITellerixSession session)
        {
            ErrorCheck.NotNull(session, "session");

            CheckObjectDisposed();

            if (this.token == null)
            {
                throw new InvalidOperationException(
                    "You must call Initialize once before calling Finialize");
            }

            lock (locker)
            {
                // The server is acked first. Local state is cleared only after the ack call
                // returns without throwing.
                session.AckSyncOfflineData(this.token, this.SyncStateId);

                CleanupSyncDataState();

                this.resetSyncOfflineData = false;

                // This runs after resetSyncOfflineData is cleared, and it issues a fresh
                // SyncOfflineData call. It relies on the token having been acked already.
                this.MarkRecordsIfNotInNextResults(session);

                this.manualSync = false;
            }
        }

        /// <summary>
        /// The implementation of the IDisposable contract.
        /// </summary>
        public void Dispose()
        {
            if (this.historiesByType != null && this.historiesByType.Count > 0)
            {
                foreach (TellerixHistoryDatabasePersistence history in this.historiesByType.Values)
                {
                    history.Dispose();
                }
                this.historiesByType = null;
            }
            if (this.tellerixPrivateEventDatabasePersistence != null)
            {
                this.tellerixPrivateEventDatabasePersistence.Dispose();
                this.tellerixPrivateEventDatabasePersistence = null;
            }
            this.disposed = true;
            GC.SuppressFinalize(this);
        }

        // Internal Methods
        /// <summary>
        /// Selects proper and existent date stamp field for read.
        /// </summary>
        /// <param name="record">record to lookup</param>
        /// <returns>timestamp</returns>
        internal static DateTime? GetReadSystemModStampFieldValue(ITellerixRecord record)
        {
            // AssociationQueueItem records carry their change time in SystemModstamp. Every other
            // type uses LastModified.
            return record.Type == TellerixEntityType.AssociationQueueItem ? record.SystemModstamp : record.LastModified;
        }

        /// <summary>
        /// Generate a unique ID to be stored on the TELLERIX server to coorelate the client with an identity.
        /// </summary>
        /// <returns>
        /// Return a unique ID to be stored on the TELLERIX server to coorelate the client with an identity.
        /// </returns>
        internal static string GenerateAlphanumericId()
        {
            long i = 1;
            foreach (byte b in Guid.NewGuid().ToByteArray())
            {
                i *= (b + 1);
            }
            // Ticks are subtracted from the product of the Guid bytes, each plus one, and the
            // result is formatted as hex after an "S". The long multiply overflows freely; nothing
            // is checked here, so the value can be negative. For example, with bytes all 0 the
            // product is 1, so the id is "S" followed by the hex of 1 minus the ticks.
            return string.Format(CultureInfo.InvariantCulture, "S{0:x}", i - DateTime.Now.Ticks);
        }

        /// <summary>
        /// Handles problematic records.
        /// See inline description for what problems are dealt with.
        /// </summary>
        /// <param name="record">The problematic record to handle.</param>
        /// <param name="createCudResult">
        /// Cud result for the problematic record to handle.
        /// </param>
        internal void HandleCreationOfMobileMarkedRecordFault(ITellerixRecord record,
            TellerixCudResult createCudResult)
        {
            CheckObjectDisposed();
            foreach (TellerixServerCreateUpdateException serverError in createCudResult.GetErrors())
            {
                /*
                SINCE THIS CODE ONLY CHECKS THE ERROR CODE OF A SINGLE EXCEPTION, IT MAY BE NECESSARY IN THE FUTURE TO BECOME MORE SOPHISTICATED AND
                CONSIDER ALL THE EXCEPTIONS IN THE RAW ERROR RESULT.  CURRENTLY THIS PROBLEM IS ONLY SEEN WITH SINGLE-ERROR PROBLEM CASES...
                */
                if (serverError.StatusCode == Server.Partner.StatusCode.DUPLICATE_RECORD_IN_TARGET)
                {
                    // This cast is valid because every item in createMarkList is built as a
                    // TellerixMobileMarkedRecord; other record types throw here.
                    TellerixRecordId targetId = ((TellerixMobileMarkedRecord)record).TargetObjectId;
                    TellerixEntityType entityType = targetId.GetTellerixEntityType();
                    this.logger.ErrorFormat("[{0}] Duplicate marked record error for {1}.", entityType, targetId);

                    ErrorCheck.Assert(this.entityTypeToChangedDataResultDictionary[entityType].ChangeWatermark.HasValue, "Watermark is not set");
                    DateTime changeWatermark = this.entityTypeToChangedDataResultDictionary[entityType].ChangeWatermark.Value;

                    TellerixHistoryItem currentHistoryItem = this.historiesByType[entityType].GetItem(targetId);
                    // Both timestamps are set to the sync watermark and FieldsHash is kept as it
                    // was. The duplicate mark is treated as already current as of this sync.
                    TellerixHistoryItem replacementItem = new TellerixHistoryItem(targetId, currentHistoryItem.DisplayName, currentHistoryItem.FieldsHash, changeWatermark, changeWatermark);
                    this.historiesByType[targetId.GetTellerixEntityType()].UpdateOrInsertItem(replacementItem);
                }
                else
                {
                    // Any status other than duplicate propagates. The remaining marks in the batch
                    // are left unhandled.
                    throw serverError;
                }
            }
        }

        internal TellerixSyncOfflineDataResult GetChangesAndMetaDataIfNecessary(ITellerixSession session, bool resetSyncOfflineData, bool fullIncrementalSync, bool manuallyInitiatedSync, TellerixOlEntityTypeFlag entitiesToSync)
        {
            CheckObjectDisposed();

            // The flags enum's ToString gives a comma-separated list such as "Account, Contact".
            // Splitting on commas with optional spaces turns it into the entity names the server
            // call expects.
            string[] entityNames = Regex.Split(entitiesToSync.ToString(), @"\s*,\s*");
            Server.Partner.SyncOfflineDataResult syncOfflineDataResult = session.RawSyncOfflineData(resetSyncOfflineData, this.SyncStateId, fullIncrementalSync, manuallyInitiatedSync, entityNames);

            bool configReset = false;
            using (var setter = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
            {
                // Any change to the server's lastReset, including the first run when the stored
                // value differs, sets Reset. The constructor then ORs that into
                // resetSyncOfflineData.
                configReset = syncOfflineDataResult.lastReset != setter.LastReset;
                setter.LastReset = syncOfflineDataResult.lastReset;
                if (syncOfflineDataResult.lastConfigChange != setter.LastConfigChange)
                {
                    // Fetching the config and saving lastConfigChange share one transaction. If
                    // persisting the config fails, the marker is not advanced, so the next sync
                    // tries again.
                    using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
                    {
                        //Get the org settings
                        Tellerix.Configuration.Server.EmailClientConfigHelper.GetAndPersistTellerixConfiguration(session, logger);

                        //Update lastConfigChange
                        setter.LastConfigChange = syncOfflineDataResult.lastConfigChange;

                        transactionScope.Complete();
                    }
                }
            }

            return new TellerixSyncOfflineDataResult(syncOfflineDataResult, session) { Reset = configReset };
        }

        // Private Methods
        private static ICollection<string> GetFieldsForRetrieve(ITellerixSession session, TellerixEntityType entityType, IEnumerable<string> fields)
        {
            List<string> fieldsCollection = new List<string>(fields);
            // override entity fields here
            if (entityType == TellerixEntityType.Event || entityType == TellerixEntityType.Task)
            {
                // Events and tasks always need ACTIVITYDATE. OwnerId is added only when the
                // object's metadata has that field, because ownership checks elsewhere read
                // OwnerId on these types.
                if (!fieldsCollection.Exists(FindIgnoreCase("ACTIVITYDATE")))
                {
                    fieldsCollection.Add("ACTIVITYDATE");
                }
                if (!fieldsCollection.Exists(FindIgnoreCase("OwnerId")))
                {
                    SObjectMetadata currentSObjectMeta = session.Cache.GetSObjectMetadata(entityType);
                    if (currentSObjectMeta.Fields.ContainsKey("OwnerId"))
                    {
                        fieldsCollection.Add("OwnerId");
                    }
                }
            }
            return fieldsCollection;
        }

        /// <summary>
        /// Each record returned by the server drops its id from nonAckedItems. What remains are
        /// items the server no longer reports as changed.
        /// </summary>
        private static void FilterNonAckedItemsBasedOnCurrentResults(IEnumerable<ITellerixRecord> records, ref IDictionary<TellerixRecordId, TellerixHistoryItem> nonAckedItems)
        {
            if (nonAckedItems.Count == 0)
            {
                return;
            }

            foreach (ITellerixRecord record in records)
            {
                if (nonAckedItems.ContainsKey(record.Id))
                {
                    nonAckedItems.Remove(record.Id);
                }
            }
        }

        private static IList<ITellerixRecord> QueryTellerix(ITellerixSession session, ICollection<string> fieldsCollection, TellerixEntityType type, ICollection<TellerixRecordId> retrieveCandidates)
        {
            HashSet<string> fields = new HashSet<string>(fieldsCollection);
            if (type == TellerixEntityType.Event)
            {
                // Events always fetch the recurrence fields, in addition to the caller's fields,
                // so recurrence data can be built.
                fields.AddRange(TellerixEventRecurrenceData.RecurrenceFields);
            }

            IList<ITellerixRecord> records = session.Retrieve(fields, type, retrieveCandidates);
            // Callers index the results by the same position as retrieveCandidates, so a missing
            // entry must come back as a null slot and not shorten the list.
            ErrorCheck.Assert(records.Count == retrieveCandidates.Count, "Retrieved record count doesn't match requested record count");
            return records;
        }

        private static IList<ITellerixRecord> QueryAllTellerix(ITellerixSession session, ICollection<string> fieldsCollection, TellerixEntityType type, ICollection<TellerixRecordId> retrieveCandidates)
        {
            return session.Retrieve(fieldsCollection, type, retrieveCandidates, true);
        }

        private static bool IsNoOpUpdate(IEnumerable<string> fields, ITellerixRecord update, TellerixHistoryItem item)
        {
            ITellerixEvent eventItem = update as ITellerixEvent;
            // A synthesized master is never treated as a no-op. Otherwise the comparison is a hash
            // of the given fields against the stored FieldsHash.
            if (eventItem != null && eventItem.EventType == EventType.PatternMaster
                || !update.GetCryptoHash(fields).ArrayEquals(item.FieldsHash))
            {
                return false;
            }
            return true;
        }

        private static IDictionary<TellerixEntityType, ChangedDataResult<ITellerixRecord>> RefreshEntityTypeToChangedDataResultDictionary()
        {
            // EntityType to Changes Map
            Dictionary<TellerixEntityType, ChangedDataResult<ITellerixRecord>> dict = new Dictionary<TellerixEntityType, ChangedDataResult<ITellerixRecord>>();

            foreach (TellerixEntityType enumType in SupportedConnectorEntities)
            {
                dict[enumType] = new ChangedDataResult<ITellerixRecord>();
            }

            return dict;
        }

        private static IDictionary<TellerixEntityType, TellerixHistoryDatabasePersistence> GetHistoriesOrderedByType()
        {
            Dictionary<TellerixEntityType, TellerixHistoryDatabasePersistence> dict = new Dictionary<TellerixEntityType, TellerixHistoryDatabasePersistence>();

            foreach (TellerixEntityType enumType in SupportedConnectorEntities)
            {
                // Exception types get no history table of their own, so historiesByType has no key
                // for them.
                if (enumType != TellerixEntityType.EventRecurrenceDeleteException
                    && enumType != TellerixEntityType.EventRecurrenceModifyException)
                {
                    dict[enumType] = new TellerixHistoryDatabasePersistence(enumType);
                }
            }
            return dict;
        }

        private static IDictionary<TellerixRecordId, ITellerixRecord> GenerateIdRecordMapFromResults(IQueryResultCollection<ITellerixRecord> records)
        {
            IDictionary<TellerixRecordId, ITellerixRecord> idRecordDict = new Dictionary<TellerixRecordId, ITellerixRecord>(records.Count);

            foreach (ITellerixRecord record in records)
            {
                idRecordDict[record.Id] = record;
            }

            return idRecordDict;
        }

        private static bool ShouldFilterRecordFromFurtherProcessing(TellerixHistoryItem item, ITellerixRecord record)
        {
            if (TellerixEntityType.Task != record.Type)
            {
                return false;
            }

            ITellerixTask taskItem = record as ITellerixTask;
            // A completed task with no history is skipped entirely. A completed task that already
            // has history still flows through as an update.
            if (taskItem != null && item == null && taskItem.IsComplete)
            {
                return true;
            }
            return false;
        }

        private static bool IsPrivateTellerixEvent(ITellerixRecord record)
        {
            ErrorCheck.NotNull(record, "record");
            if (record.Type == TellerixEntityType.Event)
            {
                ITellerixEvent eventItem = record as ITellerixEvent;
                if (eventItem != null)
                {
                    // The event counts as private only when ISPRIVATE was actually returned. A
                    // missing field reads as not private.
                    if (eventItem.GetBoolean("ISPRIVATE").HasValue && eventItem.IsPrivate)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static void FindNonChangedItemsAndAck(IList<ITellerixRecord> recordsToCheck, IEnumerable<string> fields, TellerixHistoryDatabasePersistence history)
        {
            IList<ITellerixRecord> hasNoMissedOpRecuritems = new List<ITellerixRecord>();
            TellerixHistoryItem validatedItem;
            foreach (ITellerixRecord record in recordsToCheck)
            {
                validatedItem = history.GetItem(record.Id);
                ErrorCheck.Assert(null != validatedItem, "Cached Create item was not present in history.");

                if (IsNoOpUpdate(fields, record, validatedItem))
                {
                    hasNoMissedOpRecuritems.Add(record);
                    history.AckItem(record.Id);
                }
            }
            // Removal waits until the loop has finished so that recordsToCheck is not changed
            // while it is being enumerated.
            foreach (ITellerixRecord actualNoMissedOpRec in hasNoMissedOpRecuritems)
            {
                recordsToCheck.Remove(actualNoMissedOpRec);
            }
        }

        private void CheckObjectDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("TellerixSyncConnectorStateHelper");
            }
        }

        private bool ExistInPrivateEventsTable(ITellerixRecord record)
        {
            CheckObjectDisposed();
            ErrorCheck.NotNull(record, "record");
            // A new persistence object is created and disposed here, but the lookup itself uses
            // the shared field.
            using (new TellerixPrivateEventDatabasePersistence())
            {
                if (this.tellerixPrivateEventDatabasePersistence.GetItem(record.Id) != null)
                {
                    return true;
                }
            }
            return false;
        }

        private void FilterPrivateItemsBasedOnCurrentResults(IEnumerable<ITellerixRecord> records, ref IDictionary<TellerixRecordId, TellerixRecord> privateEvents)
        {
            CheckObjectDisposed();
            if (privateEvents.Count == 0)
            {
                return;
            }

            foreach (ITellerixRecord record in records)
            {
                if (privateEvents.ContainsKey(record.Id))
                {
                    privateEvents.Remove(record.Id);
                    // The private-events table row is removed as well, because the record already
                    // appears in the regular results.
                    tellerixPrivateEventDatabasePersistence.RemoveItem(record.Id);
                }
            }
        }

        private bool IsRecurrenceException(TellerixEntityType type)
        {
            ErrorCheck.NotNull(type, "type");
            CheckObjectDisposed();

            if (type == TellerixEntityType.EventRecurrenceDeleteException)
            {
                this.logger.Debug("SyncOfflineData returned a recurring event delete exception: ignoring it.");
                return true;
            }
            return false;
        }

        private void FilterNonDeletedItemsFromDeletes(ITellerixSession session, IList<ITellerixRecord> deleteCandidates, TellerixEntityType entityType, bool checkActualDeletes)
        {
            CheckObjectDisposed();

            if (checkActualDeletes && deleteCandidates.Count > 0)
            {
                IList<string> fields = new List<string>(2);
                fields.Add("id");
                fields.Add("OwnerId");

                IList<TellerixRecordId> ids = new List<TellerixRecordId>(deleteCandidates.Count);
                foreach (ITellerixRecord item in deleteCandidates)
                {
                    ids.Add(item.Id);
                }

                // This uses the retrieve overload with the extra true argument, not QueryTellerix.
                // No count check follows, because the loop below matches records by id, not by
                // position.
                IList<ITellerixRecord> tellerixRecords = QueryAllTellerix(session, fields, entityType, ids);

                foreach (ITellerixRecord item in tellerixRecords)
                {
                    // Only records the server still returns and that the logged user owns are
                    // pulled out of the deletes. A record that comes back as null, or one owned by
                    // someone else, stays a delete.
                    if (item != null && item.OwnerId == this.loggedUserId)
                    {
                        int foundMatchingIndex = -1;
                        for (int index = 0; index < deleteCandidates.Count; index++)
                        {
                            // Matching by id stops at the first hit. If deleteCandidates holds the
                            // same id twice, only the first copy is acked and removed here.
                            if (deleteCandidates[index].Id == item.Id)
                            {
                                foundMatchingIndex = index;
                                break;
                            }
                        }

                        if (foundMatchingIndex == -1)
                        {
                            // A retrieved record that was not requested is left alone.
                            this.logger.WarnFormat("Retrieved record which not requested in first place: {0}", item.Id);
                            continue;
                        }
                        this.logger.InfoFormat("Ignoring Record Delete as it is not deleted on Salesforce (it may be archived or out of the user's filter):{0}", item.Id);
                        this.historiesByType[deleteCandidates[foundMatchingIndex].Type].AckItem(deleteCandidates[foundMatchingIndex].Id);
                        deleteCandidates.RemoveAt(foundMatchingIndex);
                    }
                }
            }
        }

        private void MarkRecordsIfNotInNextResults(ITellerixSession session)
        {
            CheckObjectDisposed();

            if (this.markForSyncCandidateContainer.Candidates.Count < 1)
            {
                return;
            }

            TellerixSyncOfflineDataResult result = session.SyncOfflineData(false, this.SyncStateId, false, this.manualSync);
            IDictionary<TellerixRecordId, ITellerixRecord> idRecordMapFromResults = GenerateIdRecordMapFromResults(result.CreatesUpdates);

            foreach (TellerixRecordId recordId in idRecordMapFromResults.Keys)
            {
                if (this.markForSyncCandidateContainer.CandidateExists(recordId))
                {
                    this.markForSyncCandidateContainer.RemoveCandidate(recordId);
                }
            }

            HandleCreationOfMobileMarkedRecords(session, null, null, null, this.markForSyncCandidateContainer.Candidates);
        }

        private void FilterResultsCache(ITellerixSession session, TellerixEntityType type, IEnumerable<string> fields, bool checkActualDeletes)
        {
            CheckObjectDisposed();

            CheckCanceled();
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
            {
                try
                {
                    if (this.resetSyncOfflineData)
                    {
                        RemoveMatchingItemsInResetModeAndCheckForErrors(session, type, fields);
                    }
                    else
                    {
                        RemoveMatchingItemsInNonResetMode(type, fields);
                    }
                }
                finally
                {
                    // Complete runs in finally, so history acks made before an exception are still
                    // committed while the exception propagates.
                    transactionScope.Complete();
                }
            }

            CheckCanceled();
            IDictionary<TellerixRecordId, TellerixHistoryItem> nonAckedItems = this.historiesByType[type].GetNonAckedItems();

            CheckCanceled();
            FilterNonAckedItemsBasedOnCurrentResults(this.entityTypeToChangedDataResultDictionary[type].CreatedItems, ref nonAckedItems);

            CheckCanceled();
            FilterNonAckedItemsBasedOnCurrentResults(this.entityTypeToChangedDataResultDictionary[type].UpdatedItems, ref nonAckedItems);

            CheckCanceled();
            FilterNonAckedItemsBasedOnCurrentResults(this.entityTypeToChangedDataResultDictionary[type].DeletedItems, ref nonAckedItems);

            CheckCanceled();
            FilterNonDeletedItemsFromDeletes(session, this.entityTypeToChangedDataResultDictionary[type].DeletedItems, type, checkActualDeletes);

            if (type == TellerixEntityType.Event)
            {
                bool syncPrivateRecords = false;
                using (var getter = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())
                {
                    syncPrivateRecords = getter.GetSyncPrivateRecords(TellerixOlEntityType.Event);
                }
                if (syncPrivateRecords)
                {
                    // This runs before the recurrence pass, so private master events it adds are
                    // included when exceptions are attached.
                    RetrievePrivateRecordsFromTellerixAndAddToCreatesAndUpdatesList(session, type, fields);
                }
                using (var getter = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
                {
                    if (getter.SyncRecurringEvents)
                    {
                        ProcessRecurringExceptions();
                    }
                }
            }

            CheckCanceled();
            RetrieveAndSetNonAckedItemsAsDeletesOrErrorsOrMobileMarkedItems(session, type, fields, nonAckedItems);
        }

        private void RemoveMatchingItemsInResetModeAndCheckForErrors(ITellerixSession session, TellerixEntityType type, IEnumerable<string> fields)
        {
            CheckObjectDisposed();
            // Get all items that are created and modified
            IDictionary<TellerixRecordId, ITellerixRecord> idToSyncOfflineDataResultRecords = new Dictionary<TellerixRecordId, ITellerixRecord>();

            //first collect updates.
            foreach (ITellerixRecord item in this.entityTypeToChangedDataResultDictionary[type].UpdatedItems)
            {
                idToSyncOfflineDataResultRecords[item.Id] = item;
            }

            // if creates happen to overwrite modifies, that should be fine not to handle in this loop
            foreach (ITellerixRecord item in this.entityTypeToChangedDataResultDictionary[type].CreatedItems)
            {
                // Creates are added after updates, so a creates entry wins when the same id
                // appears in both.
                idToSyncOfflineDataResultRecords[item.Id] = item;
            }

            IList<ITellerixRecord> groupNoMisses = new List<ITellerixRecord>();
            IList<TellerixRecordId> retrieveCandidates = new List<TellerixRecordId>();

            // Now iterate and ack anything that matches 
            TellerixHistoryDatabasePersistence history = this.historiesByType[type];
            IDictionary<TellerixRecordId, TellerixHistoryItem> allHistoryItems = history.GetAllItems();

            foreach (TellerixRecordId historyItemId in allHistoryItems.Keys)
            {
                TellerixHistoryItem historyItem = allHistoryItems[historyItemId];
                ErrorCheck.Assert(null != historyItem, "Unexpected null in history results");

                ITellerixRecord myFoundRecord = idToSyncOfflineDataResultRecords.ContainsKey(historyItemId)
                                         ? idToSyncOfflineDataResultRecords[historyItemId] : null;

                if (myFoundRecord == null)
                {
                    // A history item that is absent from the results is retrieved again, so the
                    // server can show whether it is deleted, needs marking or unchanged.
                    retrieveCandidates.Add(historyItemId);
                }
                else if (IsNoOpUpdate(fields, myFoundRecord, historyItem))
                {
                    // if the item has no change (other than server appends)
                    // then anyway get ready to ack it and delete it, because:
                    // a) early termination (ctrl-c or crash) during
                    // SyncOfflineData or while receiving at client :- 
                    // may result processing earlier or later ack phases
                    // again - item may be present in object registry more than
                    // one place, causing duplicate replication to cloud views/system
                    // b) if after reset operation, an already replicated 
                    // applies for second time, results into duplication of processing, 
                    // which also will slow down second reset operation
                    groupNoMisses.Add(myFoundRecord);
                    history.AckItem(historyItemId);
                }
            }

            foreach (ITellerixRecord noMissedItem in groupNoMisses)
            {
                if (this.entityTypeToChangedDataResultDictionary[type].UpdatedItems.Contains(noMissedItem))
                {
                    this.entityTypeToChangedDataResultDictionary[type].UpdatedItems.Remove(noMissedItem);
                }
                else if (this.entityTypeToChangedDataResultDictionary[type].CreatedItems.Contains(noMissedItem))
                {
                    this.entityTypeToChangedDataResultDictionary[type].CreatedItems.Remove(noMissedItem);
                }
            }

            RetrieveVerifyAndMarkItemsPresentInHistoryButAbsentInSyncOfflineDataResults(session, type, fields, retrieveCandidates, allHistoryItems);
        }

        private void RetrieveVerifyAndMarkItemsPresentInHistoryButAbsentInSyncOfflineDataResults(ITellerixSession session, TellerixEntityType type, IEnumerable<string> fields, IList<TellerixRecordId> retrieveCandidates, IDictionary<TellerixRecordId, TellerixHistoryItem> historyItems)
        {
            CheckObjectDisposed();
            // AssociationQueueItem is never re-retrieved in either mode.
            if (type == TellerixEntityType.AssociationQueueItem)
            {
                return;
            }
            // Retrieve and verify all the items in PhantomList
            // Items which were created but not acked earlier, may
            // now present into the delta of current result set, but
            // if user removes/archives of them, that should again be
            // removed from result set while reset operation
            if (retrieveCandidates.Count < 1)
            {
                return;
            }

            IList<ITellerixRecord> createMarkList = new List<ITellerixRecord>();
            var retrieveMarkList = new Dictionary<TellerixRecordId, ITellerixRecord>();

            CheckCanceled();
            IList<ITellerixRecord> tellerixRecords = QueryTellerix(session, GetFieldsForRetrieve(session, type, fields), type, retrieveCandidates);
            CheckCanceled();
            for (int retrieveCount = 0; retrieveCount < retrieveCandidates.Count; retrieveCount++)
            {
                HandleRetrievedRecordState(fields, tellerixRecords[retrieveCount], historyItems[retrieveCandidates[retrieveCount]], ref createMarkList, true);
                retrieveMarkList.Add(retrieveCandidates[retrieveCount], tellerixRecords[retrieveCount]);
            }
            HandleCreationOfMobileMarkedRecords(session, historyItems, retrieveMarkList, fields, createMarkList);
        }

        private void HandleRetrievedRecordState(IEnumerable<string> fields, ITellerixRecord record, TellerixHistoryItem historyItem, ref IList<ITellerixRecord> createMarkList, bool resetMode)
        {
            CheckObjectDisposed();
            // No such record in Retrieve result, which should be added to DELETES collection
            if (record == null
                    || (((record.Type == TellerixEntityType.Event || record.Type == TellerixEntityType.Task) && record.OwnerId != this.loggedUserId)))
            {
                AddRecordToDeletesList(historyItem.Id);
                return;
            }
            // forcing the update if thats option is specified in history.
            if (historyItem.ForceUpdate
                && !historyItem.IsMobileMarkedRecordCandidate)
            {
                this.entityTypeToChangedDataResultDictionary[record.Type].UpdatedItems.Add(record);
            }
            else if (historyItem.IsMobileMarkedRecordCandidate)
            {
                createMarkList.Add(new TellerixMobileMarkedRecord { TargetObjectId = historyItem.Id });
            }
            else if (resetMode)
            {
                this.historiesByType[historyItem.Id.GetTellerixEntityType()].RemoveItem(historyItem.Id);
            }
            else if (IsNoOpUpdate(fields, record, historyItem))
            {
                //ack these items so that they are not processed next time
                // tell the history that has been acked so it just pulls the record.
                this.historiesByType[record.Type].AckItem(historyItem.Id);
            }
            else if (historyItem.Acked)
            {
                this.entityTypeToChangedDataResultDictionary[record.Type].UpdatedItems.Add(record);
            }
            else
            {
                this.entityTypeToChangedDataResultDictionary[record.Type].CreatedItems.Add(record);
            }
        }

        private void AddRecordToDeletesList(TellerixRecordId id)
        {
            CheckObjectDisposed();

            // The first delete for an id wins within one filter pass.
            if (this.runningDeletesListById.Contains(id))
            {
                return;
            }

            // Construct Deleted Item
            ITellerixRecord record = TellerixRecordFactory.Create(id);
            this.entityTypeToChangedDataResultDictionary[id.GetTellerixEntityType()].DeletedItems.Add(record);
            this.runningDeletesListById.Add(id);
        }

        private void RemoveMatchingItemsInNonResetMode(TellerixEntityType type, IEnumerable<string> fields)
        {
            CheckObjectDisposed();

            TellerixHistoryDatabasePersistence history = this.historiesByType[type];
            FindNonChangedItemsAndAck(this.entityTypeToChangedDataResultDictionary[type].CreatedItems, fields, history);
            FindNonChangedItemsAndAck(this.entityTypeToChangedDataResultDictionary[type].UpdatedItems, fields, history);
        }

        private void RetrieveAndSetNonAckedItemsAsDeletesOrErrorsOrMobileMarkedItems(ITellerixSession session, TellerixEntityType type, IEnumerable<string> fields, IDictionary<TellerixRecordId, TellerixHistoryItem> nonAckedItems)
        {
            CheckObjectDisposed();
            if (type == TellerixEntityType.AssociationQueueItem)
            {
                return;
            }
            // If the above set of filters yields a difference, then those items should be be on the same call to Retrieve to see if they result in a delete or a no-op update
            // that also possibly loses local "needs to be synced" data.  Hold onto a list of Ids in such circumstances.
            if (nonAckedItems.Count < 1)
            {
                return;
            }

            IList<ITellerixRecord> createMarkList = new List<ITellerixRecord>();
            var retrieveMarkList = new Dictionary<TellerixRecordId, ITellerixRecord>();
            // Check the server for items we still think need to be synced to determine if any of them have turned into a delete
            IList<TellerixRecordId> retrieveCandidates = new List<TellerixRecordId>(nonAckedItems.Keys);

            IList<ITellerixRecord> tellerixRecords = QueryTellerix(session, GetFieldsForRetrieve(session, type, fields), type, retrieveCandidates);
            CheckCanceled();
            // The loop bounds on nonAckedItems.Count, which equals the length of
            // retrieveCandidates because that list was built from its keys.
            for (int retrieveCount = 0; retrieveCount < nonAckedItems.Count; retrieveCount++)
            {
                HandleRetrievedRecordState(fields, tellerixRecords[retrieveCount], nonAckedItems[retrieveCandidates[retrieveCount]], ref createMarkList, false);
                retrieveMarkList.Add(retrieveCandidates[retrieveCount], tellerixRecords[retrieveCount]);
            }
            HandleCreationOfMobileMarkedRecords(session, nonAckedItems, retrieveMarkList, fields, createMarkList);
        }

        #region RetrievePrivateRecordsFromTellerixAndAddToCreatesAndUpdatesList() Method

        /// <summary>
        /// Method which queries all the private events present in DB's PrivateEvents table,
        /// removes those present in the current UpdatedItems or DeletedItems of
        /// changedDataResultDictionary for Events, and adds the remaining ones owned by
        /// the user as creates or updates.
        /// </summary>
        /// <param name="session">session for the WSC connector </param>
        /// <param name="type">entity type last queried</param>
        /// <param name="fields">fields collection to query the entities</param>
        private void RetrievePrivateRecordsFromTellerixAndAddToCreatesAndUpdatesList(ITellerixSession session, TellerixEntityType type,
            IEnumerable<string> fields)
        {
            CheckObjectDisposed();

            IDictionary<TellerixRecordId, TellerixRecord> privateEvents = null;

            lock (locker)
            {
                privateEvents = tellerixPrivateEventDatabasePersistence.GetAllItems();

                // With no stored private events there is nothing to fetch, so the lock is released
                // straight away.
                if (privateEvents == null || privateEvents.Count == 0)
                {
                    return;
                }

                FilterPrivateItemsBasedOnCurrentResults(this.entityTypeToChangedDataResultDictionary[type].UpdatedItems,
                    ref privateEvents);

                FilterPrivateItemsBasedOnCurrentResults(this.entityTypeToChangedDataResultDictionary[type].DeletedItems,
                    ref privateEvents);

                if (privateEvents.Count == 0)
                {
                    return;
                }

                // The remaining private ids are fetched with their full fields. Null slots,
                // meaning records gone from the server, and records owned by others are ignored.
                IList<ITellerixRecord> tellerixRecords = QueryTellerix(session, GetFieldsForRetrieve(session, type, fields), type,
                    privateEvents.Keys);

                foreach (ITellerixRecord record in tellerixRecords)
                {
                    if (record != null && record.OwnerId == loggedUserId)
                    {
                        if (this.historiesByType[TellerixEntityType.Event].GetItem(record.Id) != null)
                        {
                            this.entityTypeToChangedDataResultDictionary[type].UpdatedItems.Add(record);
                        }
                        else
                        {
                            this.entityTypeToChangedDataResultDictionary[type].CreatedItems.Add(record);
                        }
                    }
                }
            }
        }

        #endregion

        #region ProcessRecurringExceptions Method

        private void ProcessRecurringExceptions()
        {
            // dictionary of master event ids to master events
            IDictionary<TellerixRecordId, TellerixEvent> masterEvents = new Dictionary<TellerixRecordId, TellerixEvent>();

            // process master events, including ones that were not modified
            IList<ITellerixRecord> allMasterEvents = new List<ITellerixRecord>(this.entityTypeToChangedDataResultDictionary[TellerixEntityType.Event].CreatedItems);
            allMasterEvents.AddRange(this.entityTypeToChangedDataResultDictionary[TellerixEntityType.Event].UpdatedItems);
            for (int i = 0; i < allMasterEvents.Count; i++)
            {
                TellerixEvent masterEvent = allMasterEvents[i] as TellerixEvent;
                if (masterEvent != null && masterEvent.EventType != EventType.NonRecurring)
                {
                    TellerixRecordId eventId = null;
                    // Master events are keyed by their RECURRENCEACTIVITYID, not by their own Id.
                    // A duplicate key throws.
                    eventId = masterEvent.GetFieldAsTellerixRecordId("RECURRENCEACTIVITYID");
                    masterEvents.Add(eventId, masterEvent);
                }
            }

            // process modify exceptions: only need ones that reference modified master events
            // allow case where normal and modify exception get synced in one call
            IList<ITellerixRecord> allModifyExceptions = new List<ITellerixRecord>(this.entityTypeToChangedDataResultDictionary[TellerixEntityType.EventRecurrenceModifyException].CreatedItems);
            allModifyExceptions.AddRange(this.entityTypeToChangedDataResultDictionary[TellerixEntityType.EventRecurrenceModifyException].UpdatedItems);
            foreach (ITellerixRecord record in allModifyExceptions)
            {
                TellerixEvent modifyException = record as TellerixEvent;
                TellerixRecordId masterEventId = record.GetFieldAsTellerixRecordId("RECURRENCEACTIVITYID");
                TellerixEvent tellerixEvent = null;
                masterEvents.TryGetValue(masterEventId, out tellerixEvent);
                if (tellerixEvent != null)
                {
                    if (tellerixEvent.IsAllDay)
                    {
                        // All-day masters key modified occurrences by the raw original instance
                        // time. Timed masters use that time's local calendar date.
                        tellerixEvent.RecurrenceData.ModifiedOccurrences.Add((DateTime)record.GetDateTime("ORIGINALINSTANCEDATETIME"), modifyException);
                    }
                    else
                    {
                        tellerixEvent.RecurrenceData.ModifiedOccurrences.Add(((DateTime)record.GetDateTime("ORIGINALINSTANCEDATETIME")).ToLocalTime().Date, modifyException);
                    }
                }
            }

            // process delete exceptions: only need ones that reference modified master events
            IList<ITellerixRecord> deleteExceptions = new List<ITellerixRecord>(this.entityTypeToChangedDataResultDictionary[TellerixEntityType.EventRecurrenceDeleteException].CreatedItems);
            deleteExceptions.AddRange(this.entityTypeToChangedDataResultDictionary[TellerixEntityType.EventRecurrenceDeleteException].UpdatedItems);
            foreach (ITellerixRecord record in deleteExceptions)
            {
                TellerixRecordId masterEventId = record.GetFieldAsTellerixRecordId("RecurrenceEventId");
                TellerixEvent tellerixEvent = null;
                masterEvents.TryGetValue(masterEventId, out tellerixEvent);
                if (tellerixEvent != null)
                {
                    TellerixRecurrenceException deleteException = record as TellerixRecurrenceException;
                    // If the exception date falls after the recurrence end date then this is an old instance
                    // that shouldn't be cached, so remove the parent from the cache as well
                    if (tellerixEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly < deleteException.ActivityDateOriginal)
                    {
                        // Only UpdatedItems is searched, so a master that was listed in
                        // CreatedItems stays there as well as in DeletedItems.
                        this.entityTypeToChangedDataResultDictionary[TellerixEntityType.Event].UpdatedItems.Remove(tellerixEvent);
                        this.entityTypeToChangedDataResultDictionary[TellerixEntityType.Event].DeletedItems.Add(tellerixEvent);
                        masterEvents.Remove(masterEventId);
                        continue;
                    }
                    tellerixEvent.RecurrenceData.DeletedOccurrences.Add((DateTime)record.GetDateTime("ActivityDateOriginal"), record);
                }
            }
        }

        #endregion ProcessRecurringExceptions Method

        #region HandleRecurrenceException() Method

        #region Method_Description

        /// <summary>
        /// Handle recurrence exception.
        /// </summary>
        /// <param name="record">record to process. should not be null.</param>
        /// <returns>True if the record is a recurrence exception, (and is skipped for further processing) else false.</returns>
        #endregion
        private bool HandleRecurrenceException(ITellerixRecord record)
        {
            ErrorCheck.NotNull(record, "record");
            bool recurrenceException = false;
            bool syncRecurringEvents = false;

            using (var getter = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
            {
                if (getter.SyncRecurringEvents)
                {
                    syncRecurringEvents = true;
                }
            }

            // just store master events and modify exceptions.  recurrence engine takes care of the rest
            if (record.Type == TellerixEntityType.Event)
            {
                ITellerixEvent eventItem = record as ITellerixEvent;
                if (eventItem != null)
                {
                    // With recurring sync off, synthesized masters and exceptions are dropped
                    // before history is touched.
                    if (!syncRecurringEvents)
                    {
                        if (eventItem.EventType == EventType.PatternMaster || eventItem.EventType == EventType.PatternOccurrence)
                        {
                            this.logger.Debug("SyncOfflineData returned a recurring event master or modify exception: ignoring it.");
                            return true;
                        }
                    }
                    if (eventItem.EventType == EventType.PatternOccurrence)
                    {
                        this.logger.Debug("SyncOfflineData returned a recurring event modify exception: adding it for replication.");
                        // Modify exceptions are always filed as updates of their own type and skip
                        // the history write.
                        this.entityTypeToChangedDataResultDictionary[TellerixEntityType.EventRecurrenceModifyException].UpdatedItems.Add(record);
                        recurrenceException = true;
                    }
                }
            }
            else if (record.Type == TellerixEntityType.EventRecurrenceDeleteException)
            {
                if (!syncRecurringEvents)
                {
                    this.logger.Debug("SyncOfflineData returned a recurring event delete exception: ignoring it.");
                    return true;
                }
                this.logger.Debug("SyncOfflineData returned an EventRecurrenceException: adding it for replication.");
                this.entityTypeToChangedDataResultDictionary[TellerixEntityType.EventRecurrenceDeleteException].UpdatedItems.Add(record);
                recurrenceException = true;
            }
            return recurrenceException;
        }
        #endregion HandleRecurrenceException() Method
        private void HandleCreationOfMobileMarkedRecords(ITellerixSession session, IDictionary<TellerixRecordId, TellerixHistoryItem> historyItems, IDictionary<TellerixRecordId, ITellerixRecord> retrievedRecords, IEnumerable<string> fields, IList<ITellerixRecord> createMarkList)
        {
            CheckObjectDisposed();
            if (createMarkList.Count < 1)
            {
                return;
            }
            // All three of these arguments are null only when MarkRecordsIfNotInNextResults calls
            // in. In that mode a successful create is not followed up, because there is no history
            // item or retrieved record to compare against.
            bool validateCreation = (historyItems == null && retrievedRecords == null && null == fields);
            // Create a "mark for sync" item, which will cause the underlying CUD code to hit the server's "marked for sync" api.
            // This will mark deletes, etc. as "marked for sync" in a single step plus a single check to the tellerix_mobile_marked_record
            // table rather than having to (for example) call editsync as many times as records require marking for sync
            try
            {
                IList<TellerixCudResult> result = session.Create(createMarkList);
                // The result loop below pairs results with createMarkList by index, so the counts
                // must match one for one.
                ErrorCheck.Assert(createMarkList.Count == result.Count, "Created record count doesn't match result record count");
                ErrorCheck.ElementsNotNull(result, "Elements of the create result should not be null"); // said to guarantee this, but let's assert it based upon the context of this code for sanity
                for (int cudResultIndex = 0; cudResultIndex < createMarkList.Count; cudResultIndex++)
                {
                    TellerixMobileMarkedRecord record = createMarkList[cudResultIndex] as TellerixMobileMarkedRecord;
                    ErrorCheck.Assert(null != record, "Item in the create mark list did not cast to a mobile mark record");
                    if (!result[cudResultIndex].Success)
                    {
                        HandleCreationOfMobileMarkedRecordFault(createMarkList[cudResultIndex], result[cudResultIndex]);
                    }
                    else if(!validateCreation)
                    {
                        // Both lookups are keyed by TargetObjectId. Every mark record must come
                        // from a candidate that is also a key in historyItems and
                        // retrievedRecords, or this throws.
                        HandleMobileMarkRecordSuccess(fields, historyItems[record.TargetObjectId], retrievedRecords[record.TargetObjectId]);
                    }
                }
            }
            catch (TellerixSessionException)
            {
                //the provided session had expired so we want to try again with a new session to make this call.  this means making individual calls vs batch
                foreach (ITellerixRecord item in createMarkList)
                {
                    // Cancellation is checked between the one-by-one creates, so a cancel leaves
                    // only some of the marks created.
                    CheckCanceled(); //bail out if the connector says we're done!
                    TellerixCudResult result = session.Create(item);

                    ErrorCheck.Assert(null != result, "Create result should not be null");

                    TellerixMobileMarkedRecord record = item as TellerixMobileMarkedRecord;
                    ErrorCheck.Assert(null != record, "Item in the create mark list did not cast to a mobile mark record");
                    if (!result.Success)
                    {
                        HandleCreationOfMobileMarkedRecordFault(item, result);
                    }
                    else if (!validateCreation)
                    {
                        HandleMobileMarkRecordSuccess(fields, historyItems[record.TargetObjectId], retrievedRecords[record.TargetObjectId]);
                    }
                }
            }
        }

        private void HandleMobileMarkRecordSuccess(IEnumerable<string> fields, TellerixHistoryItem historyItem, ITellerixRecord retrievedRecord)
        {
            CheckObjectDisposed();

            if (retrievedRecord == null)
            {
                return;
            }
            if (IsNoOpUpdate(fields, retrievedRecord, historyItem))
            {
                //ack these items so that they are not processed next time
                // tell the history that has been acked so it just pulls the record.
                this.historiesByType[historyItem.Id.GetTellerixEntityType()].AckItem(historyItem.Id);
            }
            else if (historyItem.Acked)
            {
                this.entityTypeToChangedDataResultDictionary[retrievedRecord.Id.GetTellerixEntityType()].UpdatedItems.Add(retrievedRecord);
            }
            else
            {
                this.entityTypeToChangedDataResultDictionary[retrievedRecord.Id.GetTellerixEntityType()].CreatedItems.Add(retrievedRecord);
            }
        }

        private void SetChangeWatermark(DateTime changeWatermark)
        {
            CheckObjectDisposed();

            foreach (KeyValuePair<TellerixEntityType, ChangedDataResult<ITellerixRecord>> entry in this.entityTypeToChangedDataResultDictionary)
            {
                entry.Value.ChangeWatermark = changeWatermark;
            }
        }

        private void SetCreateAndUpdateResults(IList<ITellerixRecord> results, HistoryCache historyCache)
        {
            CheckObjectDisposed();

            bool syncPrivateRecords = false;
            using (var getter = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())
            {
                syncPrivateRecords = getter.GetSyncPrivateRecords(TellerixOlEntityType.Event);
            }

            foreach (ITellerixRecord record in results)
            {
                // deal with recurring events
                if (HandleRecurrenceException(record))
                {
                    continue;
                }

                TellerixHistoryItem historyItem = historyCache.GetItem(record.Type, record.Id);

                if (ShouldFilterRecordFromFurtherProcessing(historyItem, record))
                {
                    continue;
                }

                if (null == historyItem || !historyItem.Acked)
                {
                    // A new private event goes only into the private table, with no history row,
                    // when private sync is off.
                    if (!syncPrivateRecords && IsPrivateTellerixEvent(record))
                    {
                        this.tellerixPrivateEventDatabasePersistence.UpdateOrInsertItem(record);
                        continue;
                    }
                    this.entityTypeToChangedDataResultDictionary[record.Type].CreatedItems.Add(record);
                    // New history has a null FieldsHash, so a later no-op check always sees it as
                    // changed until it is hashed.
                    historyItem = new TellerixHistoryItem(record.Id, record.DisplayName, null, GetReadSystemModStampFieldValue(record))
                    {
                        // Save the date, as reported by TELLERIX (may be a little off from client time).
                        Source = Source.Salesforce
                    };
                }
                else
                {
                    // Updated item - process
                    if (!syncPrivateRecords && IsPrivateTellerixEvent(record) && this.ExistInPrivateEventsTable(record))
                    {
                        continue;
                    }

                    if (record.Type == TellerixEntityType.Event)
                    {
                        TellerixEvent eventRecord = record as TellerixEvent;
                        // Cached exception rows for a pattern master are dropped only when its
                        // critical-field hash changed from the stored one. A null stored hash
                        // skips this.
                        if (eventRecord != null && eventRecord.IsPatternMaster && historyItem.CriticalChangeHash != null
                            && !historyItem.CriticalChangeHash.ArrayEquals(record.GetCryptoHash(TellerixEventRecurrenceData.CriticalChangeFields)))
                        {
                            // need to clean out old exception data because most likely the linkage has changed
                            using (TellerixDeleteExceptionReplicationPersistence deleteExceptionPersistence = new TellerixDeleteExceptionReplicationPersistence())
                            using (TellerixModifyExceptionReplicationPersistence modifyExceptionPersistence = new TellerixModifyExceptionReplicationPersistence())
                            {
                                deleteExceptionPersistence.DeleteItemsByMasterId(record.Id);
                                modifyExceptionPersistence.DeleteItemsByMasterId(record.Id);
                            }
                        }
                    }

                    this.entityTypeToChangedDataResultDictionary[record.Type].UpdatedItems.Add(record);

                    // update history item to look non-dirty for next time
                    historyItem.DisplayName = record.DisplayName;
                    historyItem.LastModifiedTime = GetReadSystemModStampFieldValue(record);
                    historyItem.Source = Source.Salesforce;
                }

                this.historiesByType[record.Type].UpdateOrInsertItem(historyItem);
            }
        }

        private void SetDeleteResults(TellerixSyncOfflineDataResult results, HistoryCache historyCache)
        {
            CheckObjectDisposed();
            // VERY IMPORTANT: because of the idiosyncratic server modification timestamp granularity noted elsewhere in this class and rules governing Event/Task synchronization,
            // a record which is deleted by this user but returned in sync offline data (on which the user is not actually the owner), will cause the history item to be removed via this
            // logic --> LATER --> XPAth/Adapter actual delete or edit (phantom case close) will see the missing item but not treat it as an error, but instead as an already deleted item
            // (because if the item is deleted, an "error" in the CUD will not occur in this case...) --> the app no longer appears to be "in sync"

            foreach (TellerixRecordId item in results.Deletes)
            {
                TellerixEntityType entityType = item.GetTellerixEntityType();

                if (IsRecurrenceException(entityType))
                {
                    continue;
                }

                // Update the history item if we know about it
                TellerixHistoryItem historyItem = historyCache.GetItem(entityType, item);
                if (historyItem != null)
                {
                    // The four-argument constructor is used here to rewrite the history item for a
                    // known deleted id before it is reported as deleted.
                    TellerixHistoryItem markAcked = new TellerixHistoryItem(historyItem.Id, historyItem.DisplayName, historyItem.FieldsHash, historyItem.LastModifiedTime);
                    this.historiesByType[entityType].UpdateOrInsertItem(markAcked);
                }
                // Every non-exception delete is reported, whether or not history knew the id.
                this.entityTypeToChangedDataResultDictionary[entityType].DeletedItems.Add(TellerixRecordFactory.Create(item));
            }
        }
        private void CleanupSyncDataState()
        {
            // Clearing the token forces a new fetch before the next acknowledge.
            this.token = null;

            // The dictionary is rebuilt rather than only emptied, so every supported type gets a
            // fresh, empty result whose watermark is unset.
            this.entityTypeToChangedDataResultDictionary.Clear();
            this.entityTypeToChangedDataResultDictionary = RefreshEntityTypeToChangedDataResultDictionary();
        }

        #endregion [Methods]

        #region [Members]

        private static readonly IList<TellerixEntityType> SupportedConnectorEntities = new List<TellerixEntityType>
        {
            TellerixEntityType.Account,
            TellerixEntityType.AssociationQueueItem,
            TellerixEntityType.Contact,
            TellerixEntityType.Event,
            TellerixEntityType.Task,
            TellerixEntityType.EventRecurrenceDeleteException,
            TellerixEntityType.EventRecurrenceModifyException
        };

        private readonly object locker = new object();
        private readonly IList<TellerixRecordId> runningDeletesListById = new List<TellerixRecordId>();
        private readonly MarkForSyncCandidateContainer markForSyncCandidateContainer = new MarkForSyncCandidateContainer();

        private IDictionary<TellerixEntityType, TellerixHistoryDatabasePersistence> historiesByType = GetHistoriesOrderedByType();
        private TellerixPrivateEventDatabasePersistence tellerixPrivateEventDatabasePersistence = new TellerixPrivateEventDatabasePersistence();

        // Sync offline data-ish private state...
        private IDictionary<TellerixEntityType, ChangedDataResult<ITellerixRecord>> entityTypeToChangedDataResultDictionary =
            RefreshEntityTypeToChangedDataResultDictionary();
        private string token;
        private string syncStateId;
        private bool resetSyncOfflineData;
        private bool manualSync;
        private bool disposed;
        /// <summary>
        /// Field initializers run before the constructor body, so the first FindIgnoreCase use in
        /// GetFieldsForRetrieve always sees it set. It builds a case-insensitive match, so a caller
        /// passing "activitydate" or "ownerid" does not get a second copy of that field added.
        /// </summary>
        private static readonly Func<string, Predicate<string>> FindIgnoreCase = passedIn => fromList => fromList.Equals(passedIn, StringComparison.OrdinalIgnoreCase);
        #endregion [Members]
    }
}
