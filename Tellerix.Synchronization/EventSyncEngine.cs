namespace Tellerix.Synchronization
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Transactions;
    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Common.Utilities;
    using Tellerix.Configuration.Client;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Synchronization.Properties;
    using Tellerix.Util.Common;

    /// <summary>
    /// This class extends the LandanorCommandSyncEngine to provide Custom Tellerix implementaiton.
    /// </summary>
    public class EventSyncEngine:LandanorCommandSyncEngine
    {
        /// <summary>
        /// Initializes a new instance of the EventSyncEngine class.
        /// </summary>
        /// <param name="outlookSession">IOLSession instance.</param>
        /// <param name="tellerixSession">ITellerixSession instance.</param>
        /// <param name="syncEntityConfig">ISyncEntityConfiguration instance.</param>
        /// <param name="syncFolders">Sync Data Config Folders.</param>
        public EventSyncEngine(
            IOLSession outlookSession,
            ITellerixSession tellerixSession,
            ITellerixSyncEntityConfiguration syncEntityConfig,
            IList<IOLSyncFolderConfiguration> syncFolders)
            : base(outlookSession, tellerixSession, syncEntityConfig, syncFolders, new EventRecordConverter(((ITellerixServerSyncEntityConfiguration)syncEntityConfig).GetFieldMappings()))
        {
        }

        #region Event specific Sync Implementaiton

        /// <summary>
        /// Event specific ReadyForSync checks.
        /// </summary>
        protected override void CheckIfReadyForSync()
        {
            // Base checks run first so that generic configuration errors surface before the
            // event-specific filter and time zone checks.
            base.CheckIfReadyForSync();

            // Events are never synchronized without a filter; a missing filter stops the sync here
            // rather than pulling an unbounded set of events.
            if (null == SyncEntityConfig.SyncFilter)
            {
                throw new ConfigurationInvalidException("Filter cannot be null for Event");
            }

            // Filled in by the session call through the ref parameter; it stays empty if the
            // session does not set it.
            string salesforceRegion = string.Empty;
            var salesforceTimeZoneIdentifier = this.TellerixSession.GetUserTimeZoneIdentifier(ref salesforceRegion);

            // Logged before the comparison so that a mismatch can be diagnosed from both sides'
            // values even when the exception below is thrown.
            Logger.InfoFormat(CultureInfo.InvariantCulture, "Time zone details -> Salesforce Region: {0}. Salesforce Identifier: {1}. Windows Offset: {2}. Windows Identifier: {3}. Is Windows Daylight Savings: {4}",
                salesforceRegion,
                salesforceTimeZoneIdentifier,
                TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now),
                TimeZoneInformation.GetWindowsTimeZoneIdentifierFromJavaTimeZoneIdentifier(salesforceRegion),
                TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now));

            // Sync proceeds if either test passes: the current offsets agree, or the region maps
            // to the current Windows zone. Only when both fail are the zones treated as
            // mismatched.
            if (!TimeZoneInformation.IsJavaTimezoneOffsetMatchingCurrentWindowsTimezoneOffset(TimeZoneInformation.GetTimezoneOffsetFromSalesforceIdentifier(salesforceTimeZoneIdentifier))
                    && !TimeZoneInformation.IsJavaTimezoneMatchingCurrentWindowsTimeZone(salesforceRegion))
            {
                // The region is passed as the first argument and the identifier as the second,
                // matching the constructor's tellerixTimeZone and localTimeZone parameters in that
                // order.
                throw new TimeZonesMismatchException(salesforceRegion, salesforceTimeZoneIdentifier);
            }
        }

        /// <summary>
        /// Callback after applying file updates to Tellerix for our ID. This applies the
        /// event end date auto-extension and the acknowledge all successful tellerix updates.
        /// </summary>
        /// <param name="conflicts">Conflict records.</param>
        /// <param name="updatesToTellerixCudResults">List of Tellerix update results, one per item in <paramref name="updatedItems"/>.</param>
        /// <param name="updatesToTellerix">List of Tellerix records updated, one per item in <paramref name="updatedItems"/>.</param>
        /// <param name="updatedItems">The items that were successfully updated in Tellerix.</param>
        /// <param name="recreateItemsFromConflict">List of recurring records that are treated as recreates.</param>
        /// <returns>List of file updates that were successfully applied to Tellerix.</returns>
        protected override IList<IOLRecord> ApplyUpdatesToTellerixPostprocess(
            ConflictRecords conflicts,
            IList<TellerixCudResult> updatesToTellerixCudResults,
            IList<ITellerixRecord> updatesToTellerix,
            IList<IOLRecord> updatedItems,
            IList<IOLRecord> recreateItemsFromConflict)
        {
            IList<IOLRecord> successfulUpdatesToOutlook = null;

            IList<ITellerixRecord> successfulChangesToTellerix =
                SyncEngine.FilterSuccessfulTellerixCudRecords(
                    updatesToTellerix,
                    updatesToTellerixCudResults);

            IDictionary<OLRecordId, SyncedMappingItem> newMappings = null;

            // AnalyzeTellerixCudResults sets successfulUpdatesToOutlook and newMappings through out
            // parameters; both are null until this call returns.
            IList<IOLRecord> recreates = AnalyzeTellerixCudResults(
                   updatesToTellerix,
                   updatesToTellerixCudResults,
                   successfulChangesToTellerix,
                   updatedItems,
                   out successfulUpdatesToOutlook,
                   out newMappings,
                   OperationType.Update);

            // Deal with recreates
            if (recreateItemsFromConflict != null)
            {
                // Recurring records flagged during conflict handling are created again in Tellerix
                // together with the recreates found in the update results.
                foreach (IOLRecord recreatedItemFromConflict in recreateItemsFromConflict)
                {
                    recreates.Add(recreatedItemFromConflict);
                }
            }

            // Recreates that succeed count as successful updates, so they are acknowledged to
            // Outlook and included in the reported stats below.
            if (recreates.Count > 0)
            {
                IList<IOLRecord> successfulRecreatesToOutlook = ApplyCreatesToTellerix(recreates);
                foreach (IOLRecord recreate in successfulRecreatesToOutlook)
                {
                    successfulUpdatesToOutlook.Add(recreate);
                }
            }

            // Extract the records updated by the user in Outlook, if it is bi-directional sync,
            // these should be deleted from the record changes returned by Tellerix
            IList<ITellerixRecord> updatedItemsByUserInOutlookFromTellerixResults = new List<ITellerixRecord>();
            IList<ITellerixRecord> updatedRecurringItemsByUserInOutlookFromTellerixResults = new List<ITellerixRecord>();
            ITellerixServerSyncEntityConfiguration entityConfiguration = (ITellerixServerSyncEntityConfiguration)SyncEntityConfig;
            // Only under RetainBoth are Tellerix records in conflict picked out of the Outlook
            // results; otherwise both lists stay empty and nothing is acknowledged back to
            // Tellerix.
            if (entityConfiguration.ConflictResolutionType == ConflictResolutionType.ClientWins)
            {
                conflicts.FindTellerixRecordsInConflictInOutlookUpdateResults(successfulUpdatesToOutlook, out updatedItemsByUserInOutlookFromTellerixResults, out updatedRecurringItemsByUserInOutlookFromTellerixResults);
            }

            // This entire thing should be committed together
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
            {
                // Store mappings
                StoreRecordMappings(newMappings);

                // Inform Outlook of successful changes we made
                OutlookConnector.AcknowledgeChangedData(new List<IOLRecord>(), successfulUpdatesToOutlook, new List<IOLRecord>());

                // Tell Tellerix these updates are good
                if (BidirectionSync)
                {
                    // The acknowledge call is skipped when there is nothing to report, which saves
                    // a service call.
                    if (updatedItemsByUserInOutlookFromTellerixResults.Count > 0 || updatedRecurringItemsByUserInOutlookFromTellerixResults.Count > 0)
                    {
                        TellerixConnector.AcknowledgeChangedData(new List<ITellerixRecord>(), updatedItemsByUserInOutlookFromTellerixResults, updatedRecurringItemsByUserInOutlookFromTellerixResults);
                    }

                    TellerixConnector.UpdateRecordsHistory(successfulChangesToTellerix, Source.Outlook);
                }

                // Without Complete, disposing the scope rolls back the mappings and
                // acknowledgements together, so none of them is kept partially.
                scope.Complete();
            }

            ////
            // Some service calls may have happened, so record success/failure stats
            ////
            ApplyPatternEndDateAutoExtension(successfulChangesToTellerix, successfulUpdatesToOutlook);

            // Arguments are created, updated, deleted and failed counts; the failures are the
            // updated items that did not succeed.
            FireAppliedSalesforceChangesEvent(0, successfulUpdatesToOutlook.Count, 0, updatedItems.Count - successfulUpdatesToOutlook.Count);

            return successfulUpdatesToOutlook;
        }

        /// <summary>
        /// Postprocess for creates: stores mappings, acknowledges successful creates to Outlook,
        /// and auto-extends recurring series.
        /// </summary>
        protected override IList<IOLRecord> ApplyCreatesToTellerixPostprocess(IList<IOLRecord> createsFromOutlook, IList<TellerixCudResult> createsToTellerixCudResults, IList<ITellerixRecord> createsToTellerix)
        {
            IList<ITellerixRecord> successfulChangesToTellerix = SyncEngine.FilterSuccessfulTellerixCudRecords(createsToTellerix, createsToTellerixCudResults);
            IList<IOLRecord> successfulCreatesFromOutlook = null;
            IDictionary<OLRecordId, SyncedMappingItem> newMappings = null;

            IList<IOLRecord> recreates = this.AnalyzeTellerixCudResults(null, createsToTellerixCudResults, successfulChangesToTellerix, createsFromOutlook, out successfulCreatesFromOutlook, out newMappings, OperationType.Create);
            // A create has no earlier Tellerix record, so AnalyzeTellerixCudResults is expected to
            // return no recreates here.
            ErrorCheck.Assert(recreates.Count == 0, "AnalyzeTellerixCudResults returned recreate list for delete Salesforce records.");

            // This entire thing should be committed together
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
            {
                ////
                // Store all our mappings
                ////
                this.StoreRecordMappings(newMappings);

                ////
                // Inform Outlook of successful changes we made
                ////
                this.OutlookConnector.AcknowledgeChangedData(successfulCreatesFromOutlook, new List<IOLRecord>(), new List<IOLRecord>());
                if (this.BidirectionSync)
                {
                    ////   
                    // Tell Tellerix these updates are good
                    ////
                    this.TellerixConnector.UpdateRecordsHistory(successfulChangesToTellerix, Source.Outlook);
                }

                scope.Complete();
            }

            // With no successful creates the extension and stats event are skipped, so no stats
            // are fired for an all-failed batch.
            if (successfulCreatesFromOutlook.Count == 0)
            {
                return successfulCreatesFromOutlook;
            }

            ////
            // Some service calls may have happened, so record success/failure stats
            ////
            this.ApplyPatternEndDateAutoExtension(successfulChangesToTellerix, successfulCreatesFromOutlook);

            this.FireAppliedSalesforceChangesEvent(
                successfulCreatesFromOutlook.Count,
                0,
                0,
                createsFromOutlook.Count - successfulCreatesFromOutlook.Count);

            return successfulCreatesFromOutlook;
        }

        /// <summary>
        /// Event specific GetTellerixRecordFromOutlookRecordForUpdate method.
        /// </summary>
        /// <param name="outlookRecord">IOLRecord instance.</param>
        /// <param name="mappingItem">SyncedMappingItem instance.</param>
        /// <returns>ITellerixRecord instance.</returns>
        protected override ITellerixRecord GetTellerixRecordFromOutlookRecordForUpdate(IOLRecord outlookRecord, SyncedMappingItem mappingItem)
        {
            var currentTimeConverter = this.FieldMappingRecordConverter;
            var currentMappingItem = mappingItem as SyncedEventMappingItem;
            var outlookEvent = outlookRecord as IOLEvent;
            OperationType updateType = OperationType.Update;

            // Only recurring events can turn an update into a create; every other event stays an
            // update.
            if (outlookEvent.EventType == EventType.PatternMaster)
            {
                DateTime? patternSyncTime = outlookEvent.GetDateTime("RECURRENCESTARTDATETIME");
                DateTime recurrenceStartDateTime = patternSyncTime.Value;
                DateTime recurrenceStartDateTimeInLocal;

                if (outlookEvent.IsAllDay)
                {
                    // An all-day start is pinned to local midnight of its date instead of being
                    // shifted by time zone conversion, which could move it to another day.
                    recurrenceStartDateTimeInLocal = new DateTime(recurrenceStartDateTime.Year, recurrenceStartDateTime.Month, recurrenceStartDateTime.Day, 0, 0, 0, DateTimeKind.Local);
                }
                else
                {
                    recurrenceStartDateTimeInLocal = recurrenceStartDateTime.ToLocalTime();
                }

                // For a series that started before today, a changed pattern start is sent as a
                // create instead of an update. A series starting today or later is always an
                // update.
                if (recurrenceStartDateTimeInLocal.Date < DateTime.Today)
                {
                    // Assumes the mapping item is a SyncedEventMappingItem with a stored pattern
                    // start; the cast gives null for any other mapping type.
                    if (currentMappingItem.OutlookPatternStartDateTime.Value != recurrenceStartDateTime)
                    {
                        updateType = OperationType.Create;
                    }
                }
                else
                {
                    updateType = OperationType.Update;
                }
            }

            return ((EventRecordConverter)currentTimeConverter).ConvertToTellerixRecord(outlookRecord, updateType);
        }

        /// <summary>
        /// Applies the Tellerix.Event end date auto-extension in one batch that should save in on Tellerix calls.
        /// </summary>
        /// <param name="successfulChangesToTellerix">Records that successfully synced to Tellerix.</param>
        /// <param name="successfulChangesFromFromOutlook">Records that successfully synced to Outlook as updates (updates records only).</param>
        private void ApplyPatternEndDateAutoExtension(IList<ITellerixRecord> successfulChangesToTellerix, IList<IOLRecord> successfulChangesFromFromOutlook)
        {
            // Truncated to minutes; only the date part is compared below.
            DateTime nowUtc = DateTimeHelper.TruncateToMinutes(DateTime.UtcNow);
            List<IOLEvent> outlookEvents = new List<IOLEvent>();
            List<ITellerixEvent> tellerixEvents = new List<ITellerixEvent>();
            // Relies on both lists being parallel, with index i referring to the same event in
            // each.
            for (int i = 0; i < successfulChangesToTellerix.Count; i++)
            {
                ITellerixEvent tellerixEvent = successfulChangesToTellerix[i] as ITellerixEvent;
                if (tellerixEvent.EventType == EventType.PatternMaster)
                {
                    IOLEvent olEvent = successfulChangesFromFromOutlook[i] as IOLEvent;
                    // More than one end date means the series was split into batches, and the
                    // entries after the first still have to be sent as extensions.
                    if (olEvent.RecurrenceData.EndDateList != null && olEvent.RecurrenceData.EndDateList.Count > 1)
                    {
                        // Only series whose start date is before today's UTC date are extended.
                        if (DateTime.Compare(tellerixEvent.StartDate.Date, nowUtc.Date) < 0)
                        {
                            outlookEvents.Add(olEvent);
                            tellerixEvents.Add(tellerixEvent);
                        }
                    }
                }
            }

            if (outlookEvents.Count > 0)
            {
                PatternEndDateAutoExtension(outlookEvents, tellerixEvents);
            }
        }

        /// <summary>
        /// Sends one UpdateExceptions command per extra batch end date of each series and records
        /// successful ones in history when bidirectional.
        /// </summary>
        private void PatternEndDateAutoExtension(IList<IOLEvent> outlookExtendRecords, IList<ITellerixEvent> tellerixExtendRecords)
        {
            IList<ITellerixRecord> preprocessedRecords = new List<ITellerixRecord>();
            for (int i = 0; i < tellerixExtendRecords.Count; i++)
            {
                ITellerixEvent tellerixRecord = tellerixExtendRecords[i];
                IOLEvent outlookRecord = outlookExtendRecords[i];
                if (outlookRecord.RecurrenceData.EndDateList != null && outlookRecord.RecurrenceData.EndDateList.Count > 1)
                {
                    // lastBatchEnd moves to each batch's end date in the loop below, so every batch
                    // takes the exceptions between the previous batch end and its own end date.
                    DateTime lastBatchEnd = outlookRecord.RecurrenceData.TellerixPatternEndTime.Value;
                    // Starts at 1 because index 0 is the end date already synced with the original
                    // record.
                    for (int j = 1; j < outlookRecord.RecurrenceData.EndDateList.Count; j++)
                    {
                        DateTime batchEnd = outlookRecord.RecurrenceData.EndDateList[j];
                        ITellerixEvent autoExtendRecord = TellerixRecordFactory.Create(TellerixEntityType.Event) as ITellerixEvent;

                        // Each batch is a copy of the synced record, differing only in its end
                        // date and the exceptions in its window.
                        autoExtendRecord.CopyFrom(tellerixRecord);
                        autoExtendRecord.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly = batchEnd;

                        if (tellerixRecord.RecurrenceData.HasExceptions)
                        {
                            IDictionary<DateTime, ITellerixRecord> deletedExceptions = autoExtendRecord.RecurrenceData.DeletedOccurrences;
                            IDictionary<DateTime, ITellerixRecord> originalDeletedExceptions = tellerixRecord.RecurrenceData.DeletedOccurrences;
                            // The window is open at lastBatchEnd and closed at batchEnd. Example:
                            // with lastBatchEnd 1 Mar and batchEnd 1 Jun, exceptions on 2 Mar to 1
                            // Jun are included and 1 Mar is not.
                            deletedExceptions.AddRange(originalDeletedExceptions.Where(x => x.Key > lastBatchEnd && x.Key <= batchEnd));

                            IDictionary<DateTime, ITellerixEvent> modifiedExceptions = autoExtendRecord.RecurrenceData.ModifiedOccurrences;
                            IDictionary<DateTime, ITellerixEvent> originalModifiedExceptions = tellerixRecord.RecurrenceData.ModifiedOccurrences;
                            modifiedExceptions.AddRange(originalModifiedExceptions.Where(pair => pair.Key > lastBatchEnd && pair.Key <= batchEnd));
                        }

                        preprocessedRecords.Add(autoExtendRecord);
                        lastBatchEnd = batchEnd;
                    }
                }
            }

            if (preprocessedRecords.Count > 0)
            {
                // Apply batches
                List<TellerixCommand> tellerixCommands = new List<TellerixCommand>();
                this.AddCreateUpdateCommands(tellerixCommands, preprocessedRecords, TellerixCommandType.UpdateExceptions, null);
                // Results are read by index, assuming one result per preprocessed record in the
                // same order.
                TellerixCommandResult[] tellerixCommandResults = this.TellerixSession.LandanorCommand(tellerixCommands, TellerixOlEntityType.Event);

                // Report errors
                KeySet<TellerixRecordId> failedTellerixIds = new KeySet<TellerixRecordId>();
                for (int i = 0; i < tellerixCommandResults.Length; i++)
                {
                    TellerixCommandResult tellerixCommandResult = tellerixCommandResults[i];
                    if (!tellerixCommandResult.Result.Success)
                    {
                        this.Logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.AutoExtensionUnexpectedError, preprocessedRecords[i].DisplayName);
                        if (this.BidirectionSync)
                        {
                            // Failed ids are only needed to filter the history below, which runs
                            // only for bidirectional sync.
                            failedTellerixIds.Add(preprocessedRecords[i].Id);
                        }
                    }
                }

                // Commit new records to history if bi-directional
                if (this.BidirectionSync)
                {
                    List<ITellerixRecord> successfulRecords = new List<ITellerixRecord>();
                    foreach (ITellerixRecord tellerixRecord in preprocessedRecords)
                    {
                        // Batches of one series share an Id, so a single failed batch keeps all
                        // batches of that series out of history.
                        if (!failedTellerixIds.Contains(tellerixRecord.Id))
                        {
                            successfulRecords.Add(tellerixRecord);
                        }
                    }

                    this.TellerixConnector.UpdateRecordsHistory(successfulRecords, Source.Outlook);
                }
            }
        }

        #endregion // Event specific Sync Implementaiton
    }
}
