using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Util.Common;
using log4net;
using Tellerix.Common.Factories;
using Tellerix.Outlook.Properties;
using Tellerix.Util.DB;
using System.Linq;

namespace Tellerix.Outlook
{
    /// <summary>
    /// OLSyncConcreteConnector - Concrete implementation of sync connector
    /// </summary>
    public class OLSyncConnector : CancelableOperation, IOLSyncConnector
    {
        #region Private Fields
        /// <summary>
        /// Every public entry point that reads or writes historyCache locks on it, so history reads
        /// and writes from different calls never interleave.
        /// </summary>
        private readonly ILog logger;
        private IOLSession session;
        private OLEntityType outlookEntityType;
        private IEnumerable<string> fields;
        private IEnumerable<string> hashFields;
        private OutlookHistoryDatabasePersistence historyCache;
        private OLSyncCategory syncCategory;
        private SyncMethod syncMethod;
        private bool syncPrivate;
        private bool disposed;
        #endregion

        #region Constructor
        /// <summary>
        /// Create a new sync connector for the given session, OL entity type, and fields to include.
        /// </summary>
        /// <param name="session">Session to use for Outlook operations.</param>
        /// <param name="outlookEntityType">Entity type being handled by this connector.</param>
        /// <param name="fields">List of fields to extract from the entity.</param>
        public OLSyncConnector(IOLSession session, OLEntityType outlookEntityType, IEnumerable<string> fields)
        {
            ErrorCheck.NotNull(session, "session");
            ErrorCheck.NotEmpty(fields, "fields");
            ErrorCheck.ElementsNotEmpty(fields, "fields");

            this.session = session;
            this.outlookEntityType = outlookEntityType;
            this.fields = fields;

            // Hash field names are matched case-insensitively. 'fields' stays the caller's list
            // for retrieval, while hashFields feeds every fields-hash comparison.
            KeySet<String> hashFieldsSet = new KeySet<string>(fields, StringComparer.OrdinalIgnoreCase);
            if (outlookEntityType == OLEntityType.Event)
            {
                hashFieldsSet.Union(OLEventRecurrenceData.RecurrenceFields);
            }
            this.hashFields = hashFieldsSet;

            logger = LoggerFactory.GetLogger(LoggerType.OLSyncConnector);

            // Create a history cache instance
            this.historyCache = new OutlookHistoryDatabasePersistence(this.outlookEntityType);

            // Sync category, sync method and the private-record flag are read once here. Later
            // configuration changes do not reach a connector that already exists.
            using (ILocalAdvancedOptionsConfigurationSetter localAdvOpsConfig = (new ConfigurationProvider()).GetLocalAdvancedOptionsConfigurationSetter())
            {
                TellerixOlEntityType syncEntityType = OutlookEntityMapping.GetSyncEntityType(OutlookEntityType);

                syncCategory = localAdvOpsConfig.GetSyncCategory(syncEntityType);
                syncMethod = localAdvOpsConfig.SyncMethod;
                syncPrivate = localAdvOpsConfig.GetSyncPrivateRecords(syncEntityType);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the outlook entity type
        /// </summary>
        public OLEntityType EntityType 
        {
            get
            {
                return this.outlookEntityType;
            }
        }
        /// <summary>
        /// Getter for OutlookEntityType
        /// </summary>
        internal OLEntityType OutlookEntityType
        {
            get
            {
                return this.outlookEntityType;
            }
        }

        /// <summary>
        /// Getter for HistoryCache
        /// </summary>
        internal OutlookHistoryDatabasePersistence HistoryCache
        {
            get
            {
                return this.historyCache;
            }
        }
        /// <summary>
        /// Given a list of Outlook Folders to check, returns the following pieces of information:
        /// new items, changed items, deleted items, and items that had errors while processing.
        /// </summary>
        /// <param name="folders">Folders to check for changes.</param>
        /// <param name="filter">Query filter. If NULL, all entities will be checked.</param>
        /// <param name="checkActualDeletes">Should we do a separate check to confirm that deleted items are actually deleted? Not needed for outgoing syncs.</param>
        /// <returns>ChangedDataResult containing changed data information.</returns>
        public ChangedDataResult<IOLRecord> GetChangedData(IEnumerable<IOLSyncFolderConfiguration> folders, string filter, bool checkActualDeletes)
        {
            CheckObjectDisposed();
            ErrorCheck.NotEmpty(folders, "folders");
            ErrorCheck.ElementsNotNull(folders, "folders");

            try
            {
                logger.DebugFormat("[{0}] Received GetChangedData call", outlookEntityType);

                DateTime startTime = DateTime.UtcNow;

                IDictionary<OLRecordId, OutlookHistoryItem> itemsHistoryState;

                // The history snapshot is taken under the lock and used for the whole pass, so
                // every comparison below is against one consistent state.
                lock (this.historyCache)
                {
                    itemsHistoryState = this.historyCache.GetAllItems();
                    logger.DebugFormat("[{0}] Outlook History has {1} items", outlookEntityType, itemsHistoryState.Count);

                    List<OLRecordId> folderItemsFound = new List<OLRecordId>();
                    List<Pair<IOLRecord, Exception>> erroredItems = new List<Pair<IOLRecord, Exception>>();
                    List<IOLRecord> itemsAddFull = new List<IOLRecord>();
                    List<IOLRecord> updatedData = new List<IOLRecord>();

                    foreach (OLSyncFolderConfiguration folder in folders)
                    {
                        CheckCanceled();

                        // In theory the filter does not apply to events.
                        IList<IOLRecord> itemsWithMinProps = session.QueryFolderWithMinFields(folder.FolderId, folder.StoreId, this.outlookEntityType, null, filter);
                        ErrorCheck.Assert(itemsWithMinProps != null, "OLSession Returned Null from QueryFolder");
                        logger.DebugFormat("[{0}] Received {1} items from folder", outlookEntityType, itemsWithMinProps.Count);

                        List<OLRecordId> itemsAddList = new List<OLRecordId>();
                        List<IOLRecord> itemsAddCompleteRecords = new List<IOLRecord>();

                        List<OLRecordId> itemsUpdateList = new List<OLRecordId>();
                        List<IOLRecord> itemsUpdateCompleteRecords = new List<IOLRecord>();

                        foreach (IOLRecord itemMinProp in itemsWithMinProps)
                        {
                            try
                            {
                                OutlookHistoryItem historyItem;
                                // historyItem is null when the id is not in history.
                                // ShouldFilterRecordFromFurtherProcessing depends on that null to
                                // recognise tasks that were never synced.
                                bool foundInHistory = itemsHistoryState.TryGetValue(itemMinProp.Id, out historyItem);

                                // A filtered item skips folderItemsFound. If it already has
                                // history, it becomes a delete candidate. For example, a record
                                // moved out of the sync category, or made private while private
                                // sync is off, is reported as deleted.
                                if (ShouldFilterRecordFromFurtherProcessing(historyItem, itemMinProp))
                                {
                                    continue;
                                }

                                if (!foundInHistory)
                                {
                                    logger.DebugFormat("[{0}] [Add] item {1} is new item", outlookEntityType, itemMinProp.OutlookDisplayName ?? itemMinProp.Id.ToString());
                                    itemsAddList.Add(itemMinProp.Id);
                                    itemsAddCompleteRecords.Add(itemMinProp);
                                }
                                else
                                {
                                    ErrorCheck.Assert(historyItem != null, "History item found null");

                                    bool addedAsRecurring = false;
                                    // A history row with a recurrence blob hash or a critical
                                    // change hash marks a recurring series. Such series always go
                                    // to the update list, even when LastModified is unchanged,
                                    // because auto-extension and exception changes are only
                                    // detected in DetectUpdatedRecords.
                                    if (OutlookEntityType == OLEntityType.Event)
                                    {
                                        if (historyItem.RecurrenceBlobHash != null || historyItem.CriticalChangeHash != null)
                                        {
                                            logger.DebugFormat("Adding recurring event to updates list {0}", itemMinProp.OutlookDisplayName ?? itemMinProp.Id.ToString());
                                            itemsUpdateList.Add(itemMinProp.Id);
                                            itemsUpdateCompleteRecords.Add(itemMinProp);
                                            addedAsRecurring = true;
                                        }
                                    }

                                    // Other records are re-read only when LastModified differs
                                    // from the stored value. DetectUpdatedRecords then confirms a
                                    // real change through the fields hash.
                                    if (!addedAsRecurring && historyItem.LastModifiedTime != itemMinProp.LastModified)
                                    {
                                        logger.DebugFormat("[{0}] [Update] item {1} has last modified time changed", outlookEntityType, itemMinProp.OutlookDisplayName ?? itemMinProp.Id.ToString());
                                        itemsUpdateList.Add(itemMinProp.Id);
                                        itemsUpdateCompleteRecords.Add(itemMinProp);
                                    }
                                }
                                // Records that later fail full retrieval are still counted as
                                // found here, so a retrieval error never turns into a delete.
                                folderItemsFound.Add(itemMinProp.Id);

                            }
                            catch (RecordLevelException r)
                            {
                                erroredItems.Add(new Pair<IOLRecord, Exception>(itemMinProp, r));
                                // Not adding to folderItemsFound, because you can't delete this item
                                // if it couldn't be processed.
                            }
                        }
                        CheckCanceled();

                        // Retrieve the data for the new items
                        RetrieveRecords(folder, itemsAddList, itemsAddCompleteRecords, erroredItems, itemsAddFull);

                        // itemsAddFull accumulates across folders, so items from earlier folders
                        // are checked again on each pass.
                        if (EntityType == OLEntityType.Event)
                        {
                            FilterUnsupportedPatterns(itemsAddFull);
                        }

                        CheckCanceled();

                        // Update the data for the changed items
                        updatedData.AddRange(DetectUpdatedRecords(folder, itemsUpdateList, itemsHistoryState, itemsUpdateCompleteRecords, erroredItems));
                        if (EntityType == OLEntityType.Event)
                        {
                            // New recurring series whose pattern is not in
                            // OLEvent.SupportedPatterns are dropped from the creates. This happens
                            // after the duration and mask checks in FilterUnsupportedPatterns.
                            itemsAddFull.RemoveAll(x =>
                            {
                                return !IsSyncableRecurringEvent(x);
                            });
                        }
                    }
                    CheckCanceled();

                    // Deletes can only be decided after every folder has been scanned, because an
                    // item counts as present if it was found in any of them.
                    IList<IOLRecord> deletedData = DetectDeletedRecords(checkActualDeletes, folders, itemsHistoryState, folderItemsFound, erroredItems);
                    CheckCanceled();

                    this.logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] GetChangedData returning with {1} creates, {2} updates, {3} deletes, and {4} errors",
                        this.outlookEntityType, itemsAddFull.Count, updatedData.Count, deletedData.Count, erroredItems.Count);
                    return new ChangedDataResult<IOLRecord>(itemsAddFull, updatedData, deletedData, erroredItems, startTime);

                }
            }
            catch (Exception ex)
            {
                // wrap any exception that isn't a known type into an Error exception
                HandleException(ex);

                // should never get here
                throw;
            }
        }

        /// <summary>
        /// Acknowledges that the specified data has been synced successfully, so that we can
        /// update the system's internal state.
        /// </summary>
        /// <param name="createdItems">Created items to acknowledge.</param>
        /// <param name="updatedItems">Updated items to acknowledge.</param>
        /// <param name="deletedItems">Deleted items to acknowledge.</param>
        public void AcknowledgeChangedData(IList<IOLRecord> createdItems, IList<IOLRecord> updatedItems, IList<IOLRecord> deletedItems)
        {
            CheckObjectDisposed();
            ErrorCheck.ElementsNotNull(createdItems, "createdItems");
            ErrorCheck.ElementsNotNull(updatedItems, "updatedItems");
            ErrorCheck.ElementsNotNull(deletedItems, "deletedItems");

            try
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Received AcknowledgeChangedData call with {1} creates, {2} updates, and {3} deletes", this.outlookEntityType, createdItems.Count, updatedItems.Count, deletedItems.Count);
                lock (this.historyCache)
                {
                    CheckCanceled();

                    // Creates and updates are written before deletes. A cancellation between steps
                    // leaves the earlier steps already applied to history.
                    UpdateHistoryItems(createdItems);

                    CheckCanceled();

                    UpdateHistoryItems(updatedItems);

                    CheckCanceled();

                    IList<OLRecordId> itemsToBeDeleted = new List<OLRecordId>(deletedItems.Count);
                    foreach (IOLRecord record in deletedItems)
                    {
                        itemsToBeDeleted.Add(record.Id);
                    }

                    // Events are removed through the record overload, so that the ISRECURRING flag
                    // set by DetectDeletedRecords controls whether the series' exception history
                    // is purged.
                    if (EntityType == OLEntityType.Event)
                    {
                        RemoveHistoryItems(deletedItems);
                    }
                    else
                    {
                        RemoveHistoryItems(itemsToBeDeleted);
                    }
                }
            }
            catch (Exception ex)
            {
                // wrap any exception that isn't a known type into an Error exception
                HandleException(ex);

                // should never get here
                throw;
            }
        }

        /// <summary>
        ///  Update the history repository with data from create/update records. This is to prevent the 
        ///  round trip check from identifying all of the records as changed since the PP sync ended
        ///  (which is when all of the data was captured).
        /// </summary>
        /// <param name="createdUpdatedItems">items which were part of create or update in PP</param>
        public void UpdateRecordsHistoryForCreatesAndUpdatesInOutlook(IList<IOLRecord> createdUpdatedItems)
        {
            CheckObjectDisposed();
            ErrorCheck.ElementsNotNull(createdUpdatedItems, "createdUpdatedItems");

            // An empty list returns before logging and before taking the lock.
            if (createdUpdatedItems.Count == 0)
            {
                return;
            }

            try
            {
                if (this.logger.IsDebugEnabled)
                {
                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Received UpdateRecordsHistoryForCreatesAndUpdatesInOutlook call with {1} creates or updates",
                        this.outlookEntityType, createdUpdatedItems.Count);
                }
                lock (this.historyCache)
                {
                    CheckCanceled();

                    UpdateHistoryItemsForCreatesAndUpdatesInOutlookWithoutTimeStamp(createdUpdatedItems);
                }
            }
            catch (Exception ex)
            {
                // wrap any exception that isn't a known type into an Error exception
                HandleException(ex);

                // should never get here
                throw;
            }
        }

        /// <summary>
        /// ResetHistory
        /// </summary>
        public void ResetHistory()
        {
            CheckObjectDisposed();

            try
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Received ResetHistory call", this.outlookEntityType);
                lock (this.historyCache)
                {
                   this.historyCache.DeleteAllItems();
                }
            }
            catch (Exception ex)
            {
                // wrap any exception that isn't a known type into an Error exception
                HandleException(ex);

                // should never get here
                throw;
            }
        }

        /// <summary>
        /// Supporting API
        /// </summary>
        /// <param name="itemsToDelete"></param>
        public void RemoveHistoryItems(IList<OLRecordId> itemsToDelete)
        {
            // For events, exception history is purged for every id, whether or not the id belonged
            // to a recurring series.
            if (this.EntityType == OLEntityType.Event)
            {
                using (OLRecurrenceExceptionDatabasePersistence db = new OLRecurrenceExceptionDatabasePersistence())
                {
                    foreach (OLRecordId item in itemsToDelete)
                    {
                        this.historyCache.RemoveItem(item);
                        db.DeleteItemsByMasterId(item);
                    }
                }
            }
            else
            {
                foreach (OLRecordId item in itemsToDelete)
                {
                    this.historyCache.RemoveItem(item);
                }
            }
        }

        /// <summary>
        /// Supporting API
        /// </summary>
        /// <param name="itemsToDelete"></param>
        public void RemoveHistoryItems(IList<IOLRecord> itemsToDelete)
        {
            using (OLRecurrenceExceptionDatabasePersistence db = new OLRecurrenceExceptionDatabasePersistence())
            {
                foreach (IOLRecord record in itemsToDelete)
                {
                    // Each record must be an OLRecord. Any other IOLRecord implementation throws
                    // InvalidCastException and stops the loop partway.
                    OLRecord itemToDelete = (OLRecord)record;

                    this.historyCache.RemoveItem(itemToDelete.Id);

                    var isRecurring = ((OLRecord)itemToDelete).GetBoolean("ISRECURRING");

                    // A missing ISRECURRING value counts as not recurring, so the series'
                    // exception rows are kept.
                    if (isRecurring != null)
                    {
                        if (((OLRecord)itemToDelete).GetBoolean("ISRECURRING").Value == true)
                        {
                            db.DeleteItemsByMasterId(itemToDelete.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PrePP: Handling Round Trip Exceptions
        /// </summary>
        /// <param name="records">List of Complete records for training</param>
        public void HandleRoundTripExceptions(List<IOLRecord> records)
        {
            CheckObjectDisposed();
            ErrorCheck.ElementsNotNull(records, "records");

            if (records.Count == 0)
            {
                return;
            }

            // Only recurring parents that carry deleted or modified occurrences touch the
            // exception store. All other records pass through unchanged. The pruning changes the
            // records' RecurrenceData in place.
            foreach (IOLRecord record in records)
            {
                OLEvent eventRecord = record as OLEvent;

                if (eventRecord != null)
                {
                    if (eventRecord.EventType == Tellerix.Common.EventType.PatternMaster)
                    {
                        if (eventRecord.RecurrenceData.DeletedOccurrences.Count != 0 || eventRecord.RecurrenceData.ModifiedOccurrences.Count != 0)
                        {
                            // Get all the exceptions from History table
                            using (OLRecurrenceExceptionDatabasePersistence exceptionHistoryPersistenceDatabase = new OLRecurrenceExceptionDatabasePersistence())
                            {
                                IList<OutlookHistoryItem> exceptionData = exceptionHistoryPersistenceDatabase.GetItemsByMasterId(eventRecord.Id);

                                foreach (OutlookHistoryItem exceptionRecord in exceptionData)
                                {
                                    // Exception rows without an original start time cannot be
                                    // matched, so they are ignored.
                                    if (exceptionRecord.ActivityDateTimeOriginal.HasValue)
                                    {
                                        // A deleted occurrence that is already in exception
                                        // history is removed and not checked again as a modified
                                        // one.
                                        if (eventRecord.RecurrenceData.DeletedOccurrences.Contains(exceptionRecord.ActivityDateTimeOriginal.Value))
                                        {
                                            // Remove the occurrence as the exception has been there in History table
                                            eventRecord.RecurrenceData.DeletedOccurrences.Remove(exceptionRecord.ActivityDateTimeOriginal.Value);
                                            continue;
                                        }

                                        IOLEvent modifiedException;

                                        bool modifiedExceptionFound = eventRecord.RecurrenceData.ModifiedOccurrences.TryGetValue(exceptionRecord.ActivityDateTimeOriginal.Value, out modifiedException);
                                        // A modified occurrence is dropped only when its hash over
                                        // 'hashFields' equals the stored FieldsHash. Any difference
                                        // keeps it for sending.
                                        if (modifiedExceptionFound && IterableDataHelper.ArrayEquals(modifiedException.GetCryptoHash(hashFields), exceptionRecord.FieldsHash))
                                        {
                                            // Remove the modified occurrence as the exception has not been modified and is there in history
                                            eventRecord.RecurrenceData.ModifiedOccurrences.Remove(exceptionRecord.ActivityDateTimeOriginal.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Disposes resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
       
        #region Protected Methods

        /// <summary>
        /// Disposes resources. 
        /// </summary>
        /// <param name="disposing">True to dispose resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The history cache is disposed only on an explicit Dispose. The flag below makes
            // every guarded public method throw ObjectDisposedException afterwards.
            if (disposing && this.historyCache != null)
            {
                this.historyCache.Dispose();
                this.historyCache = null;
            }
            this.disposed = true;
        }

        /// <summary>
        /// Check if the object is disposed. Throw excption if it is.
        /// </summary>
        protected void CheckObjectDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("OLSyncConnector");
            }
        }
        #endregion

        #region Private Methods 

        /// <summary>
        /// Removes recurring series the sync does not handle. The index only advances when nothing
        /// is removed, because RemoveAt shifts the next item into slot i.
        /// </summary>
        private void FilterUnsupportedPatterns(List<IOLRecord> createdItems)
        {
            int i = 0;
            while (i < createdItems.Count)
            {
                OLEvent eventRecord = createdItems[i] as OLEvent;

                if (eventRecord != null)
                {
                    if (eventRecord.EventType == Tellerix.Common.EventType.PatternMaster)
                    {
                        if (eventRecord.RecurrenceData.RecurrenceType == OLPatternType.RecursDaily ||
                            eventRecord.RecurrenceData.RecurrenceType == OLPatternType.RecursMonthly ||
                            eventRecord.RecurrenceData.RecurrenceType == OLPatternType.RecursWeekly ||
                            eventRecord.RecurrenceData.RecurrenceType == OLPatternType.RecursMonthly ||
                            eventRecord.RecurrenceData.RecurrenceType == OLPatternType.RecursMonthlyNth ||
                            eventRecord.RecurrenceData.RecurrenceType == OLPatternType.RecursYearly ||
                            eventRecord.RecurrenceData.RecurrenceType == OLPatternType.RecursYearlyNth)
                        {
                            // 1440 is 24 × 60, matching the 24-hour limit in the warning, so
                            // Duration is compared in minutes. For example, a 1500-minute daily
                            // series is skipped.
                            if (eventRecord.Duration > 1440)
                            {
                                logger.WarnFormat("Recurring Event - [{0}] is recurring with duration greater than 24 hours which not supported. Skipping this",
                                    eventRecord.Subject);
                                createdItems.RemoveAt(i);
                                continue;
                            }
                        }

                        // This switch runs only for series that passed the duration check, so a
                        // series can be rejected by either test.
                        switch (eventRecord.RecurrenceData.RecurrenceType)
                        {
                            case OLPatternType.RecursYearly:
                                if (eventRecord.RecurrenceData.RecurrenceBaseData.RecurrenceInterval > 1)
                                {
                                    logger.WarnFormat("Recurring Event - [{0}] is yearly recurring with recurrence interval greater than 1 which is not supported. Skipping this",
                                        eventRecord.Subject);
                                    createdItems.RemoveAt(i);
                                    continue;
                                }
                                break;
                            case OLPatternType.RecursYearlyNth:
                                if (eventRecord.RecurrenceData.RecurrenceBaseData.RecurrenceInterval > 1 || eventRecord.RecurrenceData.YearlyRelativeData.RecurrenceDayOfWeekMask == OLDaysOfWeek.EveryWeekday ||
                                    eventRecord.RecurrenceData.YearlyRelativeData.RecurrenceDayOfWeekMask == OLDaysOfWeek.EveryWeekendDay)
                                {
                                    logger.WarnFormat("Recurring Event - [{0}] is yearly recurring with recurrence interval greater than 1 or incorrect day of week mask. " +
                                        "Recurrence interval greater than 1 and Weekday, weekend day masks are not supported." + 
                                        "Skipping this",
                                        eventRecord.Subject);
                                    createdItems.RemoveAt(i);
                                    continue;
                                }
                                break;
                            case OLPatternType.RecursMonthlyNth:
                                if (eventRecord.RecurrenceData.MonthlyRelativeData.RecurrenceDayOfWeekMask == OLDaysOfWeek.EveryWeekday ||
                                    eventRecord.RecurrenceData.MonthlyRelativeData.RecurrenceDayOfWeekMask == OLDaysOfWeek.EveryWeekendDay)
                                {
                                    logger.WarnFormat("Recurring Event - [{0}] is monthly recurring with incorrect day of week mask. Weeday and weekend day masks are not supported." + 
                                        "Skipping this",
                                        eventRecord.Subject);
                                    createdItems.RemoveAt(i);
                                    continue;
                                }
                                break;
                        }
                    }
                }
                i++;
            }
        }

        private static bool IsSyncableRecurringEvent(IOLRecord record)
        {
            IOLEvent eventRecord = record as IOLEvent;

            // Non-events and non-recurring events are always considered syncable.
            if (eventRecord != null && eventRecord.EventType == Tellerix.Common.EventType.PatternMaster)
            {
                if (!OLEvent.SupportedPatterns.Contains(eventRecord.RecurrenceData.RecurrenceType))
                {
                    return false;
                }
            }
            return true;
        }

        private bool ShouldFilterRecordFromFurtherProcessing(OutlookHistoryItem historyItem, IOLRecord record)
        {
            // Tasks return from this branch either way, so the category and private filters are
            // never applied to them.
            if (OLEntityType.Task == record.EntityType)
            {
                IOLTask task = record as IOLTask;

                if (task != null)
                {
                    // remove completed tasks that were never synced
                    return historyItem == null && task.IsComplete;
                }
            }

            // applying selective sync filter to the record
            if (this.ApplySelectiveSyncFilter(record))
            {
                return true;
            }

            return false;
        }

        #region Private Helper Methods of GetChangedData

        /// <summary>
        /// An entity type mismatch throws and aborts the whole batch. Any other per-record failure
        /// is logged and skipped, so the remaining records are still written.
        /// </summary>
        private void UpdateHistoryItems(IList<IOLRecord> itemsToUpdate)
        {
            // Iterate through current changed items
            foreach (IOLRecord record in itemsToUpdate)
            {
                // Make sure the entity type in the history database matches. We shouldnt be adding new history items with mismatched types.
                if (record.EntityType != this.outlookEntityType)
                {
                    throw new ArgumentOutOfRangeException(String.Format(CultureInfo.InvariantCulture, Resources.EntityTypeDoesNotMatch, this.outlookEntityType, record.EntityType));
                }

                OutlookHistoryItem historyItem = null;

                try
                {
                    if (record.EntityType == OLEntityType.Event)
                    {
                        OLEvent newEvent = record as OLEvent;

                        if (newEvent != null && newEvent.EventType == Tellerix.Common.EventType.PatternMaster)
                        {
                            // A recurring parent stores the recurrence blob hash, the critical
                            // change hash, the next sync date and the occurrence count. It stores
                            // the end date only for RecurUntil and the occurrence limit only for
                            // EndAfterOccurrences. The end time is the last EndDateList entry, or
                            // TellerixPatternEndTime when the list is empty.
                            historyItem = new OutlookHistoryItem(newEvent.Id, record.DisplayName, record.GetCryptoHash(hashFields), record.LastModified,
                                null, record.GetCryptoHashForField(record.GetString("APPOINTMENTRECUR")),
                                record.GetCryptoHash(OLEventRecurrenceData.RecurrenceCriticalChangeFields), newEvent.RecurrenceData.NextSyncDate,
                                newEvent.RecurrenceData.TotalOccurrencesSynced, newEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind,
                                (newEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind == OLPatternEndKind.EndByDate) ?
                                newEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly :
                                null,
                                ((newEvent.RecurrenceData.EndDateList != null) && (newEvent.RecurrenceData.EndDateList.Count > 0)) ?
                                newEvent.RecurrenceData.EndDateList.Last() :
                                newEvent.RecurrenceData.TellerixPatternEndTime,
                                (newEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind == OLPatternEndKind.EndAfterOccurrences) ?
                                newEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndAfterOccurrences :
                                new Nullable<int>());

                            // The series' exceptions are written to the exception store at the
                            // same time, so that ProcessExceptions can recognise them on the next
                            // pass.
                            if (newEvent.RecurrenceData != null && newEvent.RecurrenceData.HasExceptions)
                            {
                                if (newEvent.RecurrenceData.DeletedOccurrences.Count > 0)
                                {
                                    // Update the deleted exceptions to history table
                                    this.UpdateDeleteExceptionsData(newEvent.Id, newEvent.RecurrenceData.DeletedOccurrences);
                                }

                                if (newEvent.RecurrenceData.ModifiedOccurrences.Count > 0)
                                {
                                    // Update the modified exceptions to history table
                                    this.UpdateModifyExceptionsData(newEvent.Id, newEvent.RecurrenceData.ModifiedOccurrences);
                                }
                            }
                        }
                        else
                        {
                            // Non-recurring events get no recurrence hashes. That is what keeps
                            // them out of the recurring branch in GetChangedData.
                            historyItem = new OutlookHistoryItem(record.Id, record.DisplayName, record.GetCryptoHash(hashFields), record.LastModified);
                        }
                    }
                    else
                    {
                        historyItem = new OutlookHistoryItem(record.Id, record.DisplayName, record.GetCryptoHash(hashFields), record.LastModified);
                    }
                    this.historyCache.UpdateOrInsertItem(historyItem);
                }
                catch (Exception ex)
                {
                    this.logger.Error("Error updating Outlook History Item: Id - " + record.Id, ex);
                }
            }
        }

        /// <summary>
        /// Processes and adjusts exceptions for a given Event record.
        /// </summary>
        /// <param name="record">Event record</param>
        private void ProcessExceptions(OLEvent record)
        {
            ErrorCheck.NotNull(record, "record");

            using (OLRecurrenceExceptionDatabasePersistence exceptionHistoryPersistenceDatabase = new OLRecurrenceExceptionDatabasePersistence())
            {
                IList<OutlookHistoryItem> exceptionData = exceptionHistoryPersistenceDatabase.GetItemsByMasterId(record.Id);

                // If there are no history exceptions, nothing to do here
                if (exceptionData.Count > 0)
                {
                    // Deleted and Modified occurrences come in the order of original start date and the order will be ascending
                    // It is tedious to match the exceptions if we don't sort the arrays and process.
                    Dictionary<DateTime, Pair<DateTime, IOLEvent>> currentModifiedOccurrences = new Dictionary<DateTime, Pair<DateTime, IOLEvent>>();
                    Dictionary<DateTime, DateTime> currentDeletedOccurrences = new Dictionary<DateTime, DateTime>();

                    // When iterating modified occurrences
                    // Because we ignore the milliseconds in History table and build a hash to check whether the recurrence was processed already or not,
                    // we need to build a local dictionary like above where the Key will be the date when history table is read, and the REAL date will be in the pair
                    foreach (KeyValuePair<DateTime, IOLEvent> currentModifiedRecurrence in record.RecurrenceData.ModifiedOccurrences)
                    {
                        // Keys are calendar dates. Two modified occurrences on the same date make
                        // Add throw ArgumentException, which DetectUpdatedRecords catches,
                        // reporting the whole series as errored.
                        currentModifiedOccurrences.Add(currentModifiedRecurrence.Key.Date, new Pair<DateTime, IOLEvent>(currentModifiedRecurrence.Key, currentModifiedRecurrence.Value));
                    }

                    // This is just date so that we can use DateTime.EqualityComparer. We are ignoring the fact that the occurrence is all day event and only hourly slot was changed
                    foreach (DateTime currentDeletedOccurrence in record.RecurrenceData.DeletedOccurrences)
                    {
                        // Keys are local calendar dates, so two deleted occurrences on the same
                        // local date also make Add throw ArgumentException.
                        currentDeletedOccurrences.Add(currentDeletedOccurrence.ToLocalTime().Date, currentDeletedOccurrence);
                    }

                    foreach (OutlookHistoryItem history in exceptionData)
                    {
                        if (currentDeletedOccurrences.Count > 0)
                        {
                            // Rows written by UpdateDeleteExceptionsData have a null FieldsHash.
                            // That null is what marks a history row as a deleted occurrence rather
                            // than a modified one.
                            if (currentDeletedOccurrences.ContainsKey(history.ActivityDateTimeOriginal.Value.Date) && (history.FieldsHash == null))
                            {
                                record.RecurrenceData.DeletedOccurrences.Remove(currentDeletedOccurrences[history.ActivityDateTimeOriginal.Value.Date]);
                                continue;
                            }
                        }

                        if (currentModifiedOccurrences.Count > 0)
                        {
                            Pair<DateTime, IOLEvent> currentModifiedRecurrence;
                            if (currentModifiedOccurrences.TryGetValue(history.ActivityDateTimeOriginal.Value, out currentModifiedRecurrence))
                            {
                                IOLEvent currentModifiedException = currentModifiedRecurrence.Second;
                                DateTime currentModifiedExceptionRealOriginalDateTime = currentModifiedRecurrence.First;

                                // If the LMD is same then exception has to be checked for appropriate entries in history and changes
                                if (history.LastModifiedTime == currentModifiedException.LastModified)
                                {
                                    // remove the occurrence from the updated occurrences if LMD are same. In which case the received occurrence is due to timezone/automatic extension
                                    // Also, this handles the case where a series record is synced the first time and is union of time of series + occurrence, where the occurrence will be a duplicate
                                    record.RecurrenceData.ModifiedOccurrences.Remove(currentModifiedExceptionRealOriginalDateTime);
                                    continue;
                                }

                                // The hash is taken on a clone so that the field removals and the
                                // date truncation below never alter the occurrence that will be
                                // sent.
                                OLEvent currentModifiedExceptionCloneForHashCheckingOnly = new OLEvent();
                                currentModifiedExceptionCloneForHashCheckingOnly.CopyFieldsFrom(currentModifiedException, hashFields);

                                // Remove the body so that hash value calculated is same
                                if (string.IsNullOrWhiteSpace(currentModifiedExceptionCloneForHashCheckingOnly.GetString("BODY")))
                                {
                                    currentModifiedExceptionCloneForHashCheckingOnly.SetFieldToBeRemoved("BODY");
                                }

                                // If the reminder is not set, remove the field so that it does not take part in the hash
                                if (!currentModifiedExceptionCloneForHashCheckingOnly.GetInt32("REMINDERMINUTESBEFORESTART").HasValue)
                                {
                                    currentModifiedExceptionCloneForHashCheckingOnly.SetFieldToBeRemoved("REMINDERMINUTESBEFORESTART");
                                }
                                
                                // The start is truncated to its date, in the same way
                                // UpdateModifyExceptionsData does before storing the hash.
                                currentModifiedExceptionCloneForHashCheckingOnly.StartDate = currentModifiedExceptionCloneForHashCheckingOnly.StartDate.Date;

                                // If the history entry is same as the exception being received, remove the occurrence from updated occurrences.
                                // In which case the received occurrence is due to timezone/automatic extension
                                if (IterableDataHelper.ArrayEquals(history.FieldsHash, currentModifiedExceptionCloneForHashCheckingOnly.GetCryptoHash(hashFields)))
                                {
                                    record.RecurrenceData.ModifiedOccurrences.Remove(currentModifiedExceptionRealOriginalDateTime);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void UpdateDeleteExceptionsData(OLRecordId id, SortedSet<DateTime> deletedOccurrences)
        {
            using (OLRecurrenceExceptionDatabasePersistence exceptionHistoryPersistenceDatabase = new OLRecurrenceExceptionDatabasePersistence())
            {
                foreach (DateTime exceptionOriginalStartTime in deletedOccurrences)
                {
                    // Deleted occurrences are stored with no name, no hash and no modification
                    // time, keyed only by master id and the local date of the original start.
                    OutlookHistoryItem historyRecord = new OutlookHistoryItem(id, null, null, null, exceptionOriginalStartTime.ToLocalTime().Date);

                    // Update the history table
                    exceptionHistoryPersistenceDatabase.InsertOrUpdateItem(historyRecord);
                }
            }
        }

        private void UpdateModifyExceptionsData(OLRecordId id, IDictionary<DateTime, IOLEvent> modifiedOccurrences)
        {
            using (OLRecurrenceExceptionDatabasePersistence exceptionHistoryPersistenceDatabase = new OLRecurrenceExceptionDatabasePersistence())
            {
                foreach (KeyValuePair<DateTime, IOLEvent> modifiedException in modifiedOccurrences)
                {
                    OLEvent exceptionFieldsHashCalculation = new OLEvent();
                    exceptionFieldsHashCalculation.CopyFieldsFrom(modifiedException.Value, hashFields);
                    // Truncating StartDate and zeroing Sensitivity on the clone means time-of-day
                    // and sensitivity differences do not change the stored hash.
                    exceptionFieldsHashCalculation.StartDate = exceptionFieldsHashCalculation.StartDate.Date;
                    exceptionFieldsHashCalculation.Sensitivity = 0;
                    OutlookHistoryItem historyRecord = new OutlookHistoryItem(id, modifiedException.Value.DisplayName, exceptionFieldsHashCalculation.GetCryptoHash(hashFields), modifiedException.Value.LastModified, modifiedException.Key.Date);

                    // Update the history table
                    exceptionHistoryPersistenceDatabase.InsertOrUpdateItem(historyRecord);
                }
            }
        }

        /// <summary>
        /// Unlike UpdateHistoryItems, an exception on any record propagates and stops the rest of
        /// the batch.
        /// </summary>
        private void UpdateHistoryItemsForCreatesAndUpdatesInOutlookWithoutTimeStamp(IList<IOLRecord> itemsToUpdate)
        {
            // Iterate through current changed items
            foreach (IOLRecord record in itemsToUpdate)
            {
                // Make sure the entity type in the history database matches. We shouldnt be adding new history items with mismatched types.
                if (record.EntityType != this.outlookEntityType)
                {
                    throw new ArgumentOutOfRangeException(String.Format(CultureInfo.InvariantCulture, Resources.EntityTypeDoesNotMatch, this.outlookEntityType, record.EntityType));
                }

                OutlookHistoryItem historyItem = null;

                if (record.EntityType == OLEntityType.Event)
                {
                    byte[] fieldsHash = null;
                    byte[] criticalChangeHash = null;
                    OLEvent newEvent = record as OLEvent;

                    if (newEvent != null && newEvent.EventType == Tellerix.Common.EventType.PatternMaster)
                    {
                        OutlookHistoryItem oldHistory = this.historyCache.GetRecordById(newEvent.Id);

                        if (oldHistory != null)
                        {
                            // The hashes are computed on a copy that carries the end kind, end
                            // date and occurrence limit previously stored in history. The stored
                            // hashes therefore reflect those stored end settings, not the incoming
                            // ones.
                            OLEvent oldEvent = new OLEvent(record.Id);
                            oldEvent.CopyFrom(newEvent);

                            if (oldHistory.RecurrenceEndKind != null)
                            {
                                oldEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind = oldHistory.RecurrenceEndKind.Value;
                            }
                            if (oldHistory.RecurrenceEndDateOnly != null)
                            {
                                oldEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly = oldHistory.RecurrenceEndDateOnly.Value;
                            }
                            if (oldHistory.RecurrenceOccurrences != null)
                            {
                                oldEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndAfterOccurrences = oldHistory.RecurrenceOccurrences.Value;
                            }

                            fieldsHash = oldEvent.GetCryptoHash(hashFields);
                            criticalChangeHash = oldEvent.GetCryptoHash(OLEventRecurrenceData.RecurrenceCriticalChangeFields);

                            // A critical change invalidates every stored exception for the series,
                            // so they are all purged and will be rebuilt from the current data.
                            if (!IterableDataHelper.ArrayEquals(criticalChangeHash, oldHistory.CriticalChangeHash))
                            {
                                logger.DebugFormat("Event series {0} has undergone a critical change since it was last seen.", newEvent.Id);

                                using (var groomingDB = new OLRecurrenceExceptionDatabasePersistence())
                                {
                                    groomingDB.DeleteItemsByMasterId(newEvent.Id);
                                }
                            }
                        }
                        else
                        {
                            fieldsHash = record.GetCryptoHash(hashFields);
                            // On first sync, even the critical change hash is uninitialized.
                            criticalChangeHash = record.GetCryptoHash(OLEventRecurrenceData.RecurrenceCriticalChangeFields);
                        }

                        // The recurrence blob hash is left null here. The next
                        // DetectUpdatedRecords call therefore takes the pattern-changed branch for
                        // this series and runs ProcessExceptions.
                        historyItem = new OutlookHistoryItem(record.Id, record.DisplayName, fieldsHash, record.LastModified, null, null, criticalChangeHash,
                            null, null, null, null,
                            (newEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind == OLPatternEndKind.EndByDate) ?
                            newEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly :
                            null,
                            null);

                        if (newEvent.RecurrenceData != null && newEvent.RecurrenceData.HasExceptions)
                        {
                            if (newEvent.RecurrenceData.DeletedOccurrences.Count > 0)
                            {
                                // Update the deleted exceptions to history table
                                this.UpdateDeleteExceptionsData(newEvent.Id, newEvent.RecurrenceData.DeletedOccurrences);
                            }

                            if (newEvent.RecurrenceData.ModifiedOccurrences.Count > 0)
                            {
                                // Update the modified exceptions to history table
                                this.UpdateModifyExceptionsData(newEvent.Id, newEvent.RecurrenceData.ModifiedOccurrences);
                            }
                        }
                    }
                    else
                    {
                        historyItem = new OutlookHistoryItem(record.Id, record.DisplayName, record.GetCryptoHash(hashFields), record.LastModified);
                    }
                }
                else
                {
                    historyItem = new OutlookHistoryItem(record.Id, record.DisplayName, record.GetCryptoHash(hashFields), record.LastModified);
                }
                this.historyCache.UpdateFieldHashOrInsertItem(historyItem);
            }
        }

        /// <summary>
        /// Re-reads the candidate updates in full and keeps only those with a real change. Records
        /// whose content did not change have their history refreshed instead, so the same
        /// LastModified difference is not raised again.
        /// </summary>
        private IList<IOLRecord> DetectUpdatedRecords(OLSyncFolderConfiguration folder, List<OLRecordId> idList, IDictionary<OLRecordId, OutlookHistoryItem> itemsHistoryState,
            List<IOLRecord> itemsCompleteRecords, IList<Pair<IOLRecord, Exception>> erroredItems)
        {
            List<IOLRecord> updatedData = new List<IOLRecord>();
            if (idList.Count > 0)
            {
                List<IOLRecord> retrieveRecordsList = new List<IOLRecord>();
                RetrieveRecords(folder, idList, itemsCompleteRecords, erroredItems, retrieveRecordsList);

                for (int i = 0; i < retrieveRecordsList.Count; i++)
                {
                    IOLRecord record = retrieveRecordsList[i];

                    try
                    {
                        OutlookHistoryItem historicItem;
                        itemsHistoryState.TryGetValue(record.Id, out historicItem);
                        ErrorCheck.Assert(historicItem != null, "No history record found");

                        // A record is assumed unchanged unless one of the checks below finds a
                        // difference.
                        bool bDontSendToPP = true;

                        if (!IterableDataHelper.ArrayEquals(historicItem.FieldsHash, record.GetCryptoHash(hashFields)))
                        {
                            bDontSendToPP = false;
                        }

                        if (record.EntityType == OLEntityType.Event)
                        {
                            OLEvent eventRecord = record as OLEvent;

                            if (eventRecord != null && eventRecord.EventType == Tellerix.Common.EventType.PatternMaster)
                            {
                                // Unsupported recurring series are skipped entirely. They are
                                // neither reported nor written to history.
                                if (!IsSyncableRecurringEvent(eventRecord))
                                {
                                    // In case we find non supported recurring event we ignore
                                    continue;
                                }

                                // A missing or different blob hash means the pattern may have
                                // changed. Exceptions are purged only if LastModified also moved
                                // and the critical fields changed.
                                if (historicItem.RecurrenceBlobHash == null ||
                                    !IterableDataHelper.ArrayEquals(historicItem.RecurrenceBlobHash, record.GetCryptoHashForField(record.GetString("APPOINTMENTRECUR"))))
                                {
                                    if (record.LastModified != historicItem.LastModifiedTime)
                                    {
                                        byte[] criticalChangeHash = eventRecord.GetCryptoHash(OLEventRecurrenceData.RecurrenceCriticalChangeFields);
                                        if (!IterableDataHelper.ArrayEquals(historicItem.CriticalChangeHash, criticalChangeHash))
                                        {
                                            logger.DebugFormat("OLEvent series {0} has undergone a critical change since it was last seen.", eventRecord.Id);
                                            using (var groomingDB = new OLRecurrenceExceptionDatabasePersistence())
                                            {
                                                groomingDB.DeleteItemsByMasterId(eventRecord.Id);
                                            }
                                            bDontSendToPP = false;
                                        }
                                    }

                                    // This prunes deleted and modified occurrences that are
                                    // already in exception history. Whatever remains is a real
                                    // exception change.
                                    ProcessExceptions(eventRecord);

                                    if (eventRecord.RecurrenceData.ModifiedOccurrences.Count > 0 || eventRecord.RecurrenceData.DeletedOccurrences.Count > 0)
                                    {
                                        // The recurrence pattern did not change but we need to send the record because of a change in real exceptions
                                        bDontSendToPP = false;
                                    }
                                }
                                else
                                {
                                    if (historicItem.NextSyncDate.HasValue)
                                    {
                                        // An unchanged series is still sent once its stored
                                        // NextSyncDate is today or earlier, measured in local
                                        // dates. For example, a NextSyncDate equal to today
                                        // triggers the auto-extension.
                                        if (historicItem.NextSyncDate.Value <= DateTime.Today.Date)
                                        {
                                            logger.DebugFormat("OLEvent series {0} will be auto extended in this sync.", record.DisplayName);
                                            bDontSendToPP = false;
                                        }
                                    }
                                }
                            }
                        }

                        if (bDontSendToPP == true)
                        {
                            // For normal records, the history item must be updated.
                            // however for recurring events, the history record only gets updated at the time of PP sync
							// and not training
                            bool bSkipHistoryUpdate = false;

                            if (record.EntityType == OLEntityType.Event)
                            {
                                OLEvent eventRecord = record as OLEvent;

                                if (eventRecord != null && eventRecord.EventType == Tellerix.Common.EventType.PatternMaster)
                                {
                                    // Recurring parents keep their old history here, so they are
                                    // checked again on every pass until they are acknowledged.
                                    bSkipHistoryUpdate = true;
                                }
                            }

                            if (bSkipHistoryUpdate == false)
                            {
                                UpdateHistoryItems(new List<IOLRecord>(1) { record });
                            }

                            logger.DebugFormat("[Update] Item {0} is ignored because hash is not changed", record.DisplayName ?? record.Id.ToString());
                        }
                        else
                        {
                            updatedData.Add(record);
                        }
                    }
                    catch (ArgumentException ae)
                    {
                        // Only ArgumentException is turned into a per-record error. Any other
                        // exception leaves the loop and fails the whole GetChangedData call.
                        erroredItems.Add(new Pair<IOLRecord, Exception>(record, ae));
                        string record_info = string.Empty;
                        if (record != null) record_info = (string.IsNullOrEmpty(record.DisplayName) ? string.Empty : record.DisplayName) + "," + (record.EntryId == null ? string.Empty : record.EntryId.ToString());
                        logger.Error("Error processing an OL Record for sync to TELLERIX (record: " + record_info + ")", ae);
                    }
                }
            }
            return updatedData;
        }

        /// <summary>
        /// Helper class to sort and compare OLRecords.
        /// </summary>
        private class OLRecordComparer : IComparer<OLRecordId>
        {
            /// <summary>
            /// Nulls sort first. Ids are compared by their string form, ignoring case, so ids that
            /// differ only in case are treated as the same item. Sort and BinarySearch must use
            /// this same comparer.
            /// </summary>
            public int Compare(OLRecordId x, OLRecordId y)
            {
                if (Object.ReferenceEquals(x, y))
                {
                    return 0;
                }

                if (x == null)
                {
                    return -1;
                }
                else if (y == null)
                {
                    return 1;
                }
                else
                {
                    return StringComparer.OrdinalIgnoreCase.Compare(x.ToString(), y.ToString());
                }
            }
        }

        /// <summary>
        /// idsList and itemsAddFull are filled in step by GetChangedData, so index i refers to the
        /// same item in both. Retrieved records are appended to retrieveRecordsList.
        /// </summary>
        private void RetrieveRecords(OLSyncFolderConfiguration folder, List<OLRecordId> idsList, List<IOLRecord> itemsAddFull,
            IList<Pair<IOLRecord, Exception>> erroredItems, List<IOLRecord> retrieveRecordsList)
        {
            ErrorCheck.NotNull(retrieveRecordsList, "List for pushing retrieves is null");
            ErrorCheck.NotNull(erroredItems, "List for pushing errored records is null");

            if (idsList.Count > 0)
            {
                try
                {
                    // The whole batch is read in one call first. Only if that call fails is each
                    // item read on its own, so a single bad item cannot fail the batch.
                    IList<IOLRecord> newData = session.Retrieve(folder.FolderId, folder.StoreId, outlookEntityType, idsList, fields);
                    ErrorCheck.Assert(newData != null, "OLSession Returned Null from Retrieve");
                    foreach (IOLRecord record in newData)
                    {
                        retrieveRecordsList.Add(record);
                    }
                }
                catch (OLSessionException)
                {
                    for (int i = 0; i < itemsAddFull.Count; i++)
                    {
                        CheckCanceled();
                        try
                        {
                            IOLRecord retrievedRecord = session.Retrieve(folder.FolderId, folder.StoreId, outlookEntityType, itemsAddFull[i].Id, fields);
                            retrieveRecordsList.Add(retrievedRecord);
                        }
                        catch (OLSessionException ex)
                        {
                            // Create a minimum properties record out of the history item
                            IOLRecord recordWithIdOnly = OLRecordFactory.Create(idsList[i], this.outlookEntityType);

                            // Get the display name stored in Outlook
                            string recordDisplayName = itemsAddFull[i].OutlookDisplayName;
                            if (recordDisplayName != null)
                            {
                                recordWithIdOnly.OutlookDisplayName = recordDisplayName;
                            }

                            erroredItems.Add(new Pair<IOLRecord, Exception>(recordWithIdOnly, ex));
                            // If the retry fails for one item, don't want to fail the whole batch.  Log the error
                            // and towards the resultData and move on.
                        }
                    }
                }
            }
        }

        private IList<IOLRecord> DetectDeletedRecords(bool checkActualDeletes, IEnumerable<IOLSyncFolderConfiguration> folders, IDictionary<OLRecordId, OutlookHistoryItem> outlookHistoryState,
            List<OLRecordId> folderItemsFound, List<Pair<IOLRecord, Exception>> erroredItems)
        {
            OLRecordComparer comparer = new OLRecordComparer();

            // Sorting once lets each history id be checked with a binary search. For n found items
            // and m history rows this costs O(n log n + m log n).
            folderItemsFound.Sort(comparer);

            IDictionary<OLRecordId, OutlookHistoryItem> candidateDeletes = new Dictionary<OLRecordId, OutlookHistoryItem>();
            foreach (KeyValuePair<OLRecordId, OutlookHistoryItem> historyItem in outlookHistoryState)
            {
                if (folderItemsFound.BinarySearch(historyItem.Key, comparer) < 0)
                {
                    candidateDeletes.Add(historyItem);
                }
            }
            CheckCanceled();

            // When enabled, each candidate is re-read from every folder. Any candidate that still
            // exists and passes the filter is removed from the delete list.
            if (checkActualDeletes)
            {
                foreach (IOLSyncFolderConfiguration folder in folders)
                {
                    EliminateDeleteCandidatesThatExistInFolder(folder, candidateDeletes, erroredItems);
                }
            }

            List<IOLRecord> deletedData = new List<IOLRecord>();
            //  Construct OLRecord objects with just the Id set for the deleted items.
            foreach (KeyValuePair<OLRecordId, OutlookHistoryItem> historyItem in candidateDeletes)
            {
                IOLRecord record = OLRecordFactory.Create(historyItem.Key, outlookEntityType);
                if (historyItem.Value.OutlookDisplayName != null)
                {
                    record.OutlookDisplayName = historyItem.Value.OutlookDisplayName;
                }
                // If delete candidate is a recurring event, we need to add that data in OLEvent.
                // (to be used during round trip syncs for deleting the exceptions.)
                if (EntityType == OLEntityType.Event && (historyItem.Value.RecurrenceBlobHash != null))
                {
                    // This flag lets AcknowledgeChangedData and RemoveHistoryItems purge the
                    // series' exception history when the delete is acknowledged.
                    record.SetBoolean("ISRECURRING", true);
                }
                deletedData.Add(record);
            }
            return deletedData;
        }

        private void EliminateDeleteCandidateThatExistsInFolder(IDictionary<OLRecordId, OutlookHistoryItem> candidateDeletes, OLRecordId entryId)
        {
            // Because the history row is removed as well, the next GetChangedData finds no history
            // for this id and reports the item as a create.
            candidateDeletes.Remove(entryId);
            // Since the item wasn't deleted, remove it from the history cache.
            this.historyCache.RemoveItem(entryId);
        }
        
        /// <summary>
        /// Applies the selective sync filter to the given record.
        /// </summary>
        /// <param name="record">record to apply the selective sync filter.</param>
        /// <returns>true if the record needs to be ignored.</returns>
        private bool ApplySelectiveSyncFilter(IOLRecord record)
        {
            // A null record counts as filtered out.
            if (record == null)
            {
                return true;
            }

            // Need to filter on the syncCategory name
            if (this.syncCategory != null && this.syncCategory.IsDefined)
            {
                string categoryName = null;
                try
                {
                    categoryName = record.Categories;
                }
                catch (PropertyNotSetException)
                {
                    // do nothing and move on
                }

                // The category test is a case-sensitive substring match. For example, a category
                // list "Work, Clients" matches a sync category "Work". A record with no categories
                // is never filtered by category, not even under SyncOnly.
                if (this.syncMethod == SyncMethod.AllButMarkedToNotSync && categoryName != null && categoryName.Contains(this.syncCategory.Name))
                {
                    return true;
                }
                else if (this.syncMethod == SyncMethod.NoneButMarkedToSync && categoryName != null && !categoryName.Contains(this.syncCategory.Name))
                {
                    return true;
                }
            }

            bool isPrivate = record.IsPrivate;
            // The private check runs after the category check, so a private record is dropped even
            // when it matches the sync category.
            if (!this.syncPrivate)
            {
                if (isPrivate)
                {
                    return true;
                }
            }

            return false;
        }

        private void EliminateDeleteCandidatesThatExistInFolder(IOLSyncFolderConfiguration folder,
            IDictionary<OLRecordId, OutlookHistoryItem> candidateDeletes, List<Pair<IOLRecord, Exception>> erroredItems)
        {
            ErrorCheck.NotNull(candidateDeletes, "Candidate delete list is null.");
            if (candidateDeletes.Count == 0)
            {
                return;
            }

            IList<string> requiredFields = OLRecord.GetStandardFieldNames();

            // The ids are copied to a list first, because candidateDeletes is modified while the
            // retrieved records are processed.
            List<OLRecordId> folderItemsToBeEliminated = new List<OLRecordId>();
            // The ID list to query the folder on
            foreach (KeyValuePair<OLRecordId, OutlookHistoryItem> candidateDelete in candidateDeletes)
            {
                folderItemsToBeEliminated.Add(candidateDelete.Key);
            }

            try
            {
                IList<IOLRecord> newData = session.Retrieve(folder.FolderId, folder.StoreId, outlookEntityType, folderItemsToBeEliminated, requiredFields);
                ErrorCheck.Assert(newData != null, "OLSession Returned Null from Retrieve");
                foreach (IOLRecord record in newData)
                {
                    // A record that still exists but is filtered out stays a delete candidate,
                    // which matches the way filtered items are treated in GetChangedData.
                    if (!this.ApplySelectiveSyncFilter(record))
                    {
                        EliminateDeleteCandidateThatExistsInFolder(candidateDeletes, record.Id);
                    }
                }
            }
            catch (OLSessionException)
            {
                foreach (OLRecordId itemId in folderItemsToBeEliminated)
                {
                    CheckCanceled();
                    try
                    {
                        IOLRecord record = session.Retrieve(folder.FolderId, folder.StoreId, this.outlookEntityType, itemId, requiredFields);
                        
                        if (!this.ApplySelectiveSyncFilter(record))
                        {
                            EliminateDeleteCandidateThatExistsInFolder(candidateDeletes, record.Id);
                        }
                    }
                    catch (OLSessionException ex)
                    {
                        // A candidate that cannot be read is reported as errored and is taken out
                        // of the delete list. Its history row is removed as well.
                        OutlookHistoryItem historyInfo = candidateDeletes[itemId];

                        // Create a minimum properties record out of the history item
                        IOLRecord fakedOLRecord = OLRecordFactory.Create(itemId, this.outlookEntityType);

                        // Get the display name stored in OutlookHistory
                        if (historyInfo.OutlookDisplayName != null)
                        {
                            fakedOLRecord.OutlookDisplayName = historyInfo.OutlookDisplayName;
                        }

                        erroredItems.Add(new Pair<IOLRecord, Exception>(fakedOLRecord, ex));
                        // We need to remove any errored items from the list of deleted items to be returned.
                        EliminateDeleteCandidateThatExistsInFolder(candidateDeletes, itemId);
                    }
                }
            }
        }

        private static void HandleException(Exception ex)
        {
            // Outlook connector design guideline does not allow the connector to convert or wrap any recognized exceptions, 
            // hence we simply rethrow such an exception
            if (ex is OperationCanceledException)
            {
                throw ex;
            }

            // OLSessionException and OLSyncConnectorException fall through without being thrown
            // here, so the caller's own rethrow raises them unchanged. Every other type is
            // wrapped.
            if (!(ex is OLSessionException || ex is OLSyncConnectorException))
            {
                // Use default OLSyncConnectorException
                throw new OLSyncConnectorException(ex.Message, ex);
            }
        }

        #endregion Private Helper Methods of GetChangedData

        #endregion

    }
}
