using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Synchronization;
using Tellerix.Util.Common;
using log4net;
using System.Data;


namespace Tellerix.Server {
    ///-------------------------------------------------------------------
    /// <summary>
    ///  Implementation of <see cref="ITellerixSyncConnector"/>
    /// </summary>
    ///-------------------------------------------------------------------
    public class TellerixSyncConnector : CancelableOperation, ITellerixSyncConnector {
        //-------------------------------------------------------------------
        // [PUBLIC] Methods
        //-------------------------------------------------------------------

        ///-----------------------------------------------------------------
        /// <summary>
        ///  Constructor which takes TELLERIX session and the TELLERIX EntityType of records to be synchonized
        /// </summary>
        /// 
        /// <param name="session">TELLERIX session</param>
        /// <param name="type">Entity type</param>
        /// <param name="fields">Fields to include in data synchronization</param>
        /// 
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        ///-----------------------------------------------------------------
        public TellerixSyncConnector(ITellerixSession session, TellerixEntityType type, IEnumerable<string> fields) {
            ErrorCheck.NotNull(session, "session");
            // fields must hold at least one name and no empty names. It is kept as given and
            // enumerated again for every hash, so its contents should not change between calls.
            ErrorCheck.NotEmpty(fields, "fields");
            ErrorCheck.ElementsNotEmpty(fields, "fields");

            this.session = session;
            this.type = type;
            this.fields = fields;
            this.logger = LoggerFactory.GetLogger(LoggerType.OblaNia);
        }

        ///-----------------------------------------------------------------
        /// <summary>
        ///  Returns the entity type for this connector instance
        /// </summary>
        ///-----------------------------------------------------------------
        public TellerixEntityType EntityType {
            get { return this.type; }
        }

        ///-----------------------------------------------------------------
        /// <summary>
        ///  Initializes data for syncing
        /// </summary>
        /// <param name="session">
        ///  The TELLERIX session to use
        /// </param>
        /// <param name="resetSyncOfflineData">
        ///  true if should reset offline sync data (e.g. sync history). false if sync should be incremental
        /// </param>
        /// 
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        ///-----------------------------------------------------------------
        public static void InitializeData(ITellerixSession session, bool resetSyncOfflineData, bool fullIncrementalSync,
                                          bool manuallyInitiatedSync, TellerixOlEntityTypeFlag entitiesToSync)
        {
            ErrorCheck.NotNull(session, "session");

            try
            {
                // Replaces any helper from an earlier run. Passing true for resetSyncOfflineData
                // discards sync history; false keeps it for incremental sync.
                stateHelper = new TellerixSyncConnectorStateHelper(session, resetSyncOfflineData, fullIncrementalSync,
                                                               manuallyInitiatedSync,
                                                               entitiesToSync);
            } // try
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            } // catch
        } // InitializeData

        ///-----------------------------------------------------------------
        /// <summary>
        ///  Finalizes data synchronization, called after all entity types are handled
        /// </summary>
        /// <param name="session">
        ///  The TELLERIX session to use
        /// </param>
        /// 
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        ///-----------------------------------------------------------------
        public static void FinalizeData(ITellerixSession session) {
            ErrorCheck.NotNull(session, "session");

            // FinalizeData without a prior InitializeData, or a second call, does nothing.
            if (stateHelper == null) {
                // no state helper, no need to finalize
                return;
            } // if

            try {
                // Acknowledgement runs before Dispose because it still uses the helper. Clearing
                // the field afterwards makes a repeated FinalizeData return early.
                stateHelper.AcknowledgeCacheDataProcessed(session);
                stateHelper.Dispose();
                stateHelper = null;
            } // try
            catch (Exception ex) {
                HandleException(ex);
                throw;
            } // catch   
        } // FinalizeData

        ///-----------------------------------------------------------------
        /// <summary>
        ///  Retrieves changed data as a result of getUpdated and getDeleted calls  
        /// </summary>
        /// <?indent?>
        ///  You must first call InitializeData!
        /// <?/indent?>
        /// <?indent?>
        ///  Note that when items are being reported as deleted, then only the Id field is set, 
        ///  and they are of a generic <see cref="TellerixRecord"/> type.
        /// <?/indent?>
        /// 
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        ///-----------------------------------------------------------------
        public ChangedDataResult<ITellerixRecord> GetChangedData(bool checkActualDeletes) {
            // The checks run in order: disposed first, then missing InitializeData, then
            // cancellation.
            CheckObjectDisposed();

            if (stateHelper == null) {
                throw new InvalidOperationException("You must call InitializeData first");
            }

            CheckCanceled();

            try {
                ChangedDataResult<ITellerixRecord> results = stateHelper.GetCachedResultsByType(
                    session, this.type, fields, checkActualDeletes);

                logger.InfoFormat(
                    CultureInfo.InvariantCulture,
                    "[{0}] GetChangedData returning with {1} creates, {2} updates, {3} deletes and {4} errors",
                    this.type,
                    results.CreatedItems.Count,
                    results.UpdatedItems.Count,
                    results.DeletedItems.Count,
                    results.ErroredItems.Count
                );

                return results;
            }
            catch (Exception ex) {
                HandleException(ex);
                throw;
            }

        } // GetChangedData

        ///-----------------------------------------------------------------
        /// <summary>
        ///   Call to acknowledge that sync of changed data completed for given created and updated lists.
        /// </summary>
        /// 
        /// <param name="createdItems">
        ///  created records
        /// </param>
        /// <param name="updatedItems">
        ///  updated records
        /// </param>
        /// <param name="deletedItems">
        ///  deleted records
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">In case createdItems/updatedItems is null or one of their elements is null</exception>
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        ///-----------------------------------------------------------------
        public void AcknowledgeChangedData(IList<ITellerixRecord> createdItems, IList<ITellerixRecord> updatedItems, IList<ITellerixRecord> deletedItems) {
            CheckObjectDisposed();

            // Null elements are rejected up front, so the logging and the loops below can
            // dereference every record.
            ErrorCheck.ElementsNotNull(createdItems, "createdItems");
            ErrorCheck.ElementsNotNull(updatedItems, "updatedItems");
            ErrorCheck.ElementsNotNull(deletedItems, "deletedItems");

            if (stateHelper == null) {
                throw new InvalidOperationException("You must call InitializeData first");
            }

            try {
                logger.InfoFormat(
                    CultureInfo.InvariantCulture,
                    "[{0}] AckChangedData called with {1} creates, {2} updates, {3} deletes",
                    this.type,
                    createdItems.Count, 
                    updatedItems.Count, 
                    deletedItems.Count);

                // History is kept per entity type, so this only touches rows for this.type.
                using (TellerixHistoryDatabasePersistence history = new TellerixHistoryDatabasePersistence(this.type)) {
                    // Cancellation is checked between the three lists, not inside them. A cancel
                    // after creates have been handled leaves those creates acknowledged.
                    CheckCanceled();

                    // update the history with the given created records
                    this.AcknowledgeItemsToHistory(history, createdItems);

                    CheckCanceled();

                    // update the history with the given updated records
                    this.AcknowledgeItemsToHistory(history, updatedItems);

                    // no need for do transaction scope, operations are idempotent
                    CheckCanceled();

                    // for 'deletes', we actually have to remove the item from the history
                    IList<TellerixRecordId> itemsToDelete = new List<TellerixRecordId>(deletedItems.Count);
                    foreach (ITellerixRecord record in deletedItems) {
                        itemsToDelete.Add(record.Id);
                    } // foreach
                    // Deletes go through RemoveHistoryItems, which opens its own history
                    // persistence instead of reusing the one above. For events it also removes the
                    // stored occurrence rows.
                    RemoveHistoryItems(itemsToDelete);
                } // using
            }
            catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        } // AcknowledgeChangedData

        ///-----------------------------------------------------------------
        /// <summary>
        ///   Removes all create records from private event table.
        /// </summary>
        /// 
        /// <param name="createdItems">
        ///  created records
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">In case createdItems is null or one of its elements is null</exception>
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        ///-----------------------------------------------------------------
        public void RemoveCreatesFromPrivateEventsTable(IList<ITellerixRecord> createdItems) {
            CheckObjectDisposed();

            ErrorCheck.ElementsNotNull(createdItems, "createdItems");

            try {
                using (TellerixPrivateEventDatabasePersistence privateEventsHistory = new TellerixPrivateEventDatabasePersistence()) {
                    foreach (ITellerixRecord item in createdItems) {
                        // for now we only support events
                        if (item.Type != TellerixEntityType.Event) {
                            continue;
                        } // if

                        // The ISPRIVATE value must be present before IsPrivate is read. Records
                        // without it are not treated as private and are skipped.
                        if (item.GetBoolean("ISPRIVATE") != null && ((ITellerixEvent)item).IsPrivate) {
                            privateEventsHistory.RemoveItem(item.Id);
                        } // if
                    } // foreach
                } // using
            }
            catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        } // RemoveCreatesFromPrivateEventsTable

        ///-----------------------------------------------------------------
        /// <summary>
        ///   Adds all updated private events to the privateEvents table
        /// </summary>
        /// 
        /// <param name="updatedItems">
        ///  updated records
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">In case updatedItems is null or one of its elements is null</exception>
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        ///-----------------------------------------------------------------
        public IList<ITellerixRecord> AddPrivateEventUpdatesToTable(IList<ITellerixRecord> updatedItems) {
            CheckObjectDisposed();

            ErrorCheck.ElementsNotNull(updatedItems, "updatedItems");

            // Holds only the private events written to the table. It is empty when there are none,
            // and nothing is returned if an error occurs.
            IList<ITellerixRecord> updatedPrivates = new List<ITellerixRecord>();

            try {
                using (TellerixPrivateEventDatabasePersistence privateEventsHistory = new TellerixPrivateEventDatabasePersistence()) {
                    foreach (ITellerixRecord item in updatedItems) {
                        // for now we only support events
                        if (item.Type != TellerixEntityType.Event) {
                            continue;
                        } // if

                        // Same presence check as for creates. Only events that pass it are written
                        // and returned.
                        if (item.GetBoolean("ISPRIVATE") != null && ((ITellerixEvent)item).IsPrivate) {
                            privateEventsHistory.UpdateOrInsertItem(item);

                            updatedPrivates.Add(item);
                        } // if
                    } // foreach
                } // using
            }
            catch (Exception ex) {
                HandleException(ex);
                throw;
            }

            return updatedPrivates;
        } // AddPrivateEventUpdatesToTable

        ///-----------------------------------------------------------------
        /// <summary>
        ///   Update history with given created/updated records, but without affecting the actual last modified timestamps
        /// <?indent?>
        ///   This method is used when records are changed during a sync and we want to update the history to reflect them
        ///   without changing the user the records belong to (e.g. when MarkLocal is true)
        /// <?/indent?> 
        /// </summary>
        /// 
        /// <param name="createdUpdatedItems">
        ///  updated records
        /// </param>
        /// <param name="source">
        ///  source
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">In case updatedItems is null or one of its elements is null</exception>
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        ///-----------------------------------------------------------------
        public void UpdateRecordsHistory(IList<ITellerixRecord> createdUpdatedItems, Source source) {
            CheckObjectDisposed();

            ErrorCheck.ElementsNotNull(createdUpdatedItems, "createdUpdatedItems");

            // An empty list returns before the state helper check, so it succeeds even without
            // InitializeData.
            if (createdUpdatedItems.Count == 0) {
                return; // no bother
            } // if

            if (stateHelper == null) {
                throw new InvalidOperationException("You must call InitializeData first");
            } // if

            try {
                if (logger.IsDebugEnabled) {
                    logger.DebugFormat(
                        CultureInfo.InvariantCulture, 
                        "[{0}] UpdateRecordsHistory called with {1} creates or updates", 
                        this.type, 
                        createdUpdatedItems.Count);
                } // if

                using (TellerixHistoryDatabasePersistence history = new TellerixHistoryDatabasePersistence(this.type)) {
                    CheckCanceled();

                    // update the history with the given created records
                    this.AcknowledgeItemsToHistoryWithoutTimestamp(history, createdUpdatedItems, source);
                } // using
            }
            catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        } // UpdateRecordsHistory


        ///-----------------------------------------------------------------
        /// <summary>
        ///   Forces update (as part of the next sync) on the given records
        /// </summary>
        /// 
        /// <param name="recordIds">
        ///  IDs of records to force-update
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">In case recordIds is null or one of its elements is null</exception>
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        ///-----------------------------------------------------------------
        public void ForceUpdate(IList<TellerixRecordId> recordIds) {
            CheckObjectDisposed();

            // Only the list itself is checked. No state helper is used, so this can run outside a
            // sync.
            ErrorCheck.NotNull(recordIds, "recordIds");

            try {
                CheckCanceled();

                using (TellerixHistoryDatabasePersistence history = new TellerixHistoryDatabasePersistence(this.type)) {
                    // All force-update flags are set in one transaction. If any call fails, none
                    // of the flags are committed.
                    using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required)) {
                        foreach (TellerixRecordId recordId in recordIds) {
                            history.SetForceUpdate(recordId, true);
                        } // foreach

                        // commit all updates in a transaction
                        transaction.Complete();
                    } // using
                } // using
            }
            catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        } // ForceUpdate

        ///-----------------------------------------------------------------
        /// <summary>
        ///  Resets history for this type (clean all history)  
        /// </summary>
        /// 
        /// <exception cref="TellerixSyncConnectorException">In case of general error</exception>
        /// <exception cref="InvalidOperationException">Reset is required, but it can't be done during a sync operation.
        /// You must end the active sync operation before trying.</exception>
        ///-----------------------------------------------------------------
        public void ResetHistory() {
            CheckObjectDisposed();

            logger.DebugFormat("[{0}] Received ResetHistory call", this.type);

            try {
                // no need for synchronization, operations are idempotent
                using (TellerixHistoryDatabasePersistence history = new TellerixHistoryDatabasePersistence(this.type)) {
                    CheckCanceled();
                    history.DeleteAllItems();
                } // using

                // Only contacts have their mobile marks cleared, and that deletes records through
                // the session, not just local history.
                if (this.type == TellerixEntityType.Contact) {
                    // Clean all the MobileMarkedRecords of users' own contacts
                    ResetMobileMarkedRecords();
                } // if
            }
            catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        } // resetHistory

        ///-----------------------------------------------------------------
        /// <summary>
        ///   for 'deletes': remove the item from the history
        /// <?indent?>
        ///   for 'deletes' that are actually updates(event exception changes): remove the exception record itself
        /// <?/indent?> 
        /// </summary>
        ///-----------------------------------------------------------------
        public void RemoveHistoryItems(IList<TellerixRecordId> itemsToDelete) {

            // There is no disposed check or HandleException here, so persistence exceptions escape
            // unwrapped when this is called directly.
            using (TellerixHistoryDatabasePersistence history = new TellerixHistoryDatabasePersistence(this.type)) {
                if (this.type ==TellerixEntityType.Event) {
                    using (TellerixModifyExceptionReplicationPersistence history2 = new TellerixModifyExceptionReplicationPersistence()) {
                        using (TellerixDeleteExceptionReplicationPersistence history3 = new TellerixDeleteExceptionReplicationPersistence()) {
                            foreach (TellerixRecordId recordId in itemsToDelete) {
                                // For events, the history row and every modified and deleted
                                // occurrence row keyed to this master id are removed together, so
                                // no occurrence rows outlive their series.
                                history.RemoveItem(recordId);
                                history2.DeleteItemsByMasterId(recordId);
                                history3.DeleteItemsByMasterId(recordId);
                            } // foreach
                        } // using
                    } // using
                }
                else {
                    foreach (TellerixRecordId recordId in itemsToDelete) {
                        history.RemoveItem(recordId);
                    } // foreach
                } // if
            } // using
        } // RemoveHistoryItems

        //-------------------------------------------------------------------
        // [PROTECTED] Methods
        //-------------------------------------------------------------------

        //-------------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // Dispose

        //-------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            // Only sets the flag. The shared state helper is not disposed here; FinalizeData does
            // that.
            disposed = true;
        } // Dispose

        //-------------------------------------------------------------------
        protected void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("TellerixSyncConnector");
            } // if
        } // CheckObjectDisposed

        //-------------------------------------------------------------------
        // [PRIVATE] Methods
        //-------------------------------------------------------------------

        //-------------------------------------------------------------------
        private static void HandleException(Exception ex) {
            // Cancellation is rethrown as is, so callers see OperationCanceledException and not a
            // wrapped TellerixSyncConnectorException.
            if (ex is OperationCanceledException) {
                //handle canceled case as-is.
                throw ex;
            } // if

            // Any other exception type is wrapped with its message and inner exception, so callers
            // only ever see TellerixSyncConnectorException, TellerixSessionException or cancellation. For the
            // two expected types this method returns normally, and the caller's bare throw
            // rethrows the original.
            if (!(ex is TellerixSessionException || ex is TellerixSyncConnectorException))
            {
                throw new TellerixSyncConnectorException(ex.Message, ex);
            } // if   
        } // HandleException

        //-------------------------------------------------------------------
        private static void PersistExceptions(TellerixEvent eventRecord)
        {
            ErrorCheck.NotNull(eventRecord, "Event is null");

            // persist modified occurrences (Add/Modify)
            if (eventRecord.RecurrenceData.ModifiedOccurrences.Count > 0)
            {
                // The persistence is opened only when there are occurrences of that kind to store.
                using (TellerixModifyExceptionReplicationPersistence history = new TellerixModifyExceptionReplicationPersistence())
                {
                    foreach (KeyValuePair<DateTime, ITellerixEvent> entry in eventRecord.RecurrenceData.ModifiedOccurrences)
                    {
                        var tellerixRecord = entry.Value as TellerixRecord;
                        history.UpdateOrInsertItem(tellerixRecord);
                    } // foreach
                } // using
            } // if

            // persist deleted occurrences (Delete)
            if (eventRecord.RecurrenceData.DeletedOccurrences.Count > 0)
            {
                using (TellerixDeleteExceptionReplicationPersistence history = new TellerixDeleteExceptionReplicationPersistence())
                {
                    foreach (KeyValuePair<DateTime, ITellerixRecord> entry in eventRecord.RecurrenceData.DeletedOccurrences)
                    {
                        var tellerixRecord = entry.Value as TellerixRecord;
                        history.UpdateOrInsertItem(tellerixRecord);
                    } // foreach
                } // using
            } // if
        } // PersistExceptions

        //-------------------------------------------------------------------
        private void AcknowledgeItemsToHistory(TellerixHistoryDatabasePersistence history, IEnumerable<ITellerixRecord> items)
        {
            foreach (ITellerixRecord item in items)
            {
                // Each record gets its own transaction. Its history upsert, the occurrence rows of
                // a recurring event and its acknowledgement commit together. A failure or
                // cancellation partway through the list leaves the records already processed
                // committed.
                using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required)) {
                    TellerixEvent eventRecord = item as TellerixEvent;
                    // For recurring events the content hash also covers the recurrence fields. A
                    // separate hash covers the critical-change fields, and the recurrence end date
                    // is stored, so a pattern change can be told apart from ordinary field
                    // changes. All other records store only the hash over the synced fields and
                    // the system mod stamp.
                    if (eventRecord != null && eventRecord.EventType == EventType.PatternMaster) {
                        // We currently don't support recurring context event outside the sync event range. But just in case we handle
                        //   the case anyway
                        history.UpdateOrInsertItem(new TellerixHistoryItem(
                            item.Id,
                            item.DisplayName,
                            item.GetCryptoHash(fields.Union(TellerixEventRecurrenceData.RecurrenceFields)),
                            item.GetCryptoHash(TellerixEventRecurrenceData.CriticalChangeFields),
                            eventRecord.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly,
                            TellerixSyncConnectorStateHelper.GetReadSystemModStampFieldValue(item),
                            null)
                        );

                        PersistExceptions(eventRecord);
                    } else {
                        history.UpdateOrInsertItem(new TellerixHistoryItem(
                            item.Id,
                            item.DisplayName,
                            item.GetCryptoHash(fields),
                            TellerixSyncConnectorStateHelper.GetReadSystemModStampFieldValue(item))
                        );
                    }
                    // The acknowledgement comes only after the history row is written, inside the
                    // same transaction.
                    history.AckItem(item.Id);

                    // no need for do distributed transaction, operations are idempotent
                    transaction.Complete();
                }
            } // foreach
        } // AcknowledgeItemsToHistory

        //-------------------------------------------------------------------
        private void AcknowledgeItemsToHistoryWithoutTimestamp(TellerixHistoryDatabasePersistence history, IEnumerable<ITellerixRecord> items, Source source) {
            // no need for do distributed transaction, operations are idempotent
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required)) {
                // One transaction spans the whole list, so all records commit or roll back
                // together, unlike the per-record transactions used when acknowledging.
                foreach (ITellerixRecord item in items)
                {
                    // Only id, display name, field hash and source are set. No mod stamp is
                    // passed, so the stored timestamps are not supplied from this record.
                    var record = new TellerixHistoryItem(item.Id) { DisplayName = item.DisplayName, FieldsHash = item.GetCryptoHash(fields), Source = source };
                    history.UpdateFieldHashOrInsertItem(record);
                    if (record.IsMobileMarkedRecordCandidate)
                    {
                        // Candidates are collected on the shared state helper, which is why this
                        // path needs InitializeData.
                        stateHelper.AddMarkForSyncCandidate(record);
                    }
                }
                transaction.Complete();
            }
        } // AcknowledgeItemsToHistoryWithoutTimestamp

        //-------------------------------------------------------------------
        private void ResetMobileMarkedRecords() {

            // The user id is placed inside a quoted query literal, so it is escaped first.
            string query = string.Format(
                CultureInfo.InvariantCulture,
                "select Id, TargetObjectId from MobileMarkedRecord where OwnerId='{0}'",
                EscapeQueryLiteral(Convert.ToString(session.UserId, CultureInfo.InvariantCulture)));

            IQueryResultCollection<ITellerixRecord> results = session.Query(query);
            string keyPrefix = session.Cache.GetSObjectMetadata(EntityType).KeyPrefix;

            if (results.Count <= 0) {
                return;
            }

            List<TellerixRecordId> recordsToDelete = new List<TellerixRecordId>();

            foreach (ITellerixRecord record in results) {
                // Only marks whose target id starts with this entity's key prefix are removed, so
                // the same user's marks on records of other object types are kept. The comparison
                // is ordinal, so the prefix is matched exactly and not by culture rules.
                if (record.GetFieldAsTellerixRecordId("TargetObjectId").ToString().StartsWith(keyPrefix, StringComparison.Ordinal)) {
                    recordsToDelete.Add(record.Id);
                }
            }

            if (recordsToDelete.Count > 0) {
                // All matching marks are deleted in one call, and the call is skipped when none
                // match.
                session.Delete(recordsToDelete);
            }
        }

        //-------------------------------------------------------------------
        private static string EscapeQueryLiteral(string value) {
            // Null and empty values are returned unchanged.
            if (string.IsNullOrEmpty(value)) {
                return value;
            }

            // Backslashes must be doubled before quotes are escaped. In the other order, the
            // backslash added in front of each quote would be doubled too. Example: a\b'c becomes
            // a\\b\'c.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        } // EscapeQueryLiteral

        //-------------------------------------------------------------------
        // [PRIVATE] Fields
        //-------------------------------------------------------------------
        private readonly ILog logger;

        private readonly IEnumerable<string> fields;
        private readonly ITellerixSession session;
        private readonly TellerixEntityType type;

        /// <summary>
        /// Static, so one state helper is shared by every instance and every entity type for a
        /// whole sync run. InitializeData sets it and FinalizeData disposes and clears it. Instance
        /// methods that read it throw InvalidOperationException while it is null.
        /// </summary>
        private static TellerixSyncConnectorStateHelper stateHelper;

        private bool disposed;
        //-------------------------------------------------------------------
    } // TellerixSyncConnector
} // namespace
