#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Tellerix.Common;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Util.Common;
using log4net;

#endregion Using Directives

namespace Tellerix.Synchronization {
    // LandanorCommandSyncEngine is a SyncEngine that communicates with Salesforce using LandanorCommand
    public class LandanorCommandSyncEngine : SyncEngine {
        /// ------------------------------------------------------------------
        /// <name>LandanorCommandSyncEngine</name>
        /// <summary>
        ///     Create a new LandanorCommandSyncEngine.
        /// </summary>
        /// ------------------------------------------------------------------
        public LandanorCommandSyncEngine(IOLSession outlookSession, ITellerixSession tellerixSession,
                                    ITellerixSyncEntityConfiguration syncEntityConfig, IList<IOLSyncFolderConfiguration> syncFolders,
                                    FieldMappingRecordConverter fieldMappingRecordConverter)
            : base(outlookSession, tellerixSession, syncEntityConfig, syncFolders, fieldMappingRecordConverter) {
        }

        ///<summary>
        ///	This method iterate through the delayed delete list and applies to Salesforce if exists
        ///</summary>
        public override void ApplyDelayedDeletesToTellerix() {
            if (DelayedDeletes.Count > 0) {
                var tellerixCommands = new List<TellerixCommand>();

                IList<IOLRecord> outlookRecordsToDelete;
                IList<TellerixRecordId> tellerixRecordIdsToDelete =
                    ApplyDeletesToTellerixPreprocess(DelayedDeletes, DelayedDeleteConflicts, out outlookRecordsToDelete);

                // Add Tellerix Deletes.
                AddDeleteCommands(tellerixCommands, tellerixRecordIdsToDelete, DelayedDeletesChangeWatermark);

                // The results come back in the same order as the commands, and this batch holds
                // only deletes, so the delete results start at index 0.
                TellerixCommandResult[] tellerixCommandResults = TellerixSession.LandanorCommand(tellerixCommands, SyncEntityType);

                // Cache the records that just updated the mapping changed data
                if (tellerixRecordIdsToDelete.Count > 0) {
                    // The delete postprocess step runs only when ids were sent. With no ids there
                    // would be no results to match back.
                    ApplyDeletesToTellerixPostprocess(tellerixRecordIdsToDelete, DelayedDeleteConflicts, outlookRecordsToDelete,
                                                  ExtractTellerixCommandCudResults(tellerixCommandResults, 0, tellerixRecordIdsToDelete.Count));
                }

                // The held-back deletes are cleared once the batch has been sent, whether or not
                // each delete succeeded, so they are never sent twice.
                ClearDelayedDeletes();
            }
        }

        #region Applies local changes to Salesforce

        /// ------------------------------------------------------------------
        /// <name>ApplyCreatesToTellerix</name>
        /// <summary>
        ///     On salesforce site, for the given changes from outlook, we build up 
        ///     a list of TellerixCommand to perform the create in Salesforce
        /// </summary>
        /// <param name="createsFromOutlook">one or more items</param>
        /// <returns> the items that where successfully created in Salesforce</returns>
        /// ------------------------------------------------------------------
        protected override IList<IOLRecord> ApplyCreatesToTellerix(IList<IOLRecord> createsFromOutlook) {
            IList<ITellerixRecord> tellerixRecordsToCreate = ApplyCreatesToTellerixPreprocess(createsFromOutlook);
            RemoveUnconvertedRecords(ref createsFromOutlook, ref tellerixRecordsToCreate);
            // When nothing is left to create after preprocessing, no server call is made and an
            // empty list is returned.
            if (tellerixRecordsToCreate.Count == 0) {
                return new List<IOLRecord>();
            }

            var tellerixCommands = new List<TellerixCommand>();

            // Add Tellerix Create/Update.
            AddCreateUpdateCommands(tellerixCommands, tellerixRecordsToCreate, TellerixCommandType.Create,
                                    null);

            TellerixCommandResult[] tellerixCommandResults = TellerixSession.LandanorCommand(tellerixCommands, SyncEntityType);

            // Cache the records that just updated the mapping changed data
            return ApplyCreatesToTellerixPostprocess(createsFromOutlook,
                                                 ExtractTellerixCommandCudResults(tellerixCommandResults, 0, tellerixRecordsToCreate.Count),
                                                 tellerixRecordsToCreate);
        }
        #endregion Applies local chanages to Saleforce

        #region Applies local changes to Saleforce

        /// ------------------------------------------------------------------
        /// <name>ApplyChangesToTellerix</name>
        /// <summary>
        ///     Apply changes in Outlook to Saleforce 
        /// </summary>
        /// <param name="createsFromOutlook">Outlook items to create on Salesforce</param>
        /// <param name="updatesFromOutlook">Outlook items to update on Salesforce</param>
        /// <param name="deletesFromOutlook">Outlook items to delete on Salesforce</param>
        /// <param name="conflicts">The property stores the Arbitraging Conflict Records</param>
        /// <param name="matchResults">The matching results.</param>
        /// ------------------------------------------------------------------
        protected override void ApplyChangesToTellerix(IList<IOLRecord> createsFromOutlook,
                                                   IList<IOLRecord> updatesFromOutlook,
                                                   IList<IOLRecord> deletesFromOutlook,
                                                   ConflictRecords conflicts,
                                                   MatchResults matchResults, DateTime? changeWatermark) {
            // Start 'Apply changes' transaction
            Logger.InfoFormat(CultureInfo.InvariantCulture,
                              "[{0}] Applying changes to Salesforce: {1} creates, {2} updates, {3} deletes",
                              SyncEntityType, createsFromOutlook.Count, updatesFromOutlook.Count, deletesFromOutlook.Count);

            // The return happens before any list is changed or any command is built, so an empty
            // sync sends nothing.
            int totalChangesFromOutlook = createsFromOutlook.Count + updatesFromOutlook.Count + deletesFromOutlook.Count;
            if (totalChangesFromOutlook == 0) {
                return;
            }

            var tellerixCommands = new List<TellerixCommand>();

            IList<IOLRecord> updateResultList = null;
            IList<ITellerixRecord> recordsToApply = null;

            if (updatesFromOutlook.Count > 0) {
                IList<IOLRecord> createRecordsFromConflict = null;
                recordsToApply = ApplyUpdatesToTellerixPreprocess(updatesFromOutlook,
                                                              conflicts,
                                                              out updateResultList,
                                                              out createRecordsFromConflict);

                // Add Tellerix Create/Update.
                AddCreateUpdateCommands(tellerixCommands, recordsToApply, TellerixCommandType.Update, changeWatermark);

                // Records that a conflict turns back into creates are appended to the caller's
                // create list. This happens before the create step below, so they go out in the
                // same batch and are counted in its offsets.
                if (createRecordsFromConflict != null) {
                    foreach (IOLRecord record in createRecordsFromConflict) {
                        createsFromOutlook.Add(record);
                    }
                }
            }
            else {
                // An empty list instead of null keeps the later Count checks and result offsets at
                // zero when there are no updates.
                recordsToApply = new List<ITellerixRecord>();
            }


            IList<ITellerixRecord> tellerixRecordsToCreate = null;
            if (createsFromOutlook.Count > 0) {
                tellerixRecordsToCreate = ApplyCreatesToTellerixPreprocess(createsFromOutlook);
                RemoveUnconvertedRecords(ref createsFromOutlook, ref tellerixRecordsToCreate);

                // Add Tellerix Create/Update.
                AddCreateUpdateCommands(tellerixCommands, tellerixRecordsToCreate, TellerixCommandType.Create,
                                        null);
            }
            else {
                // An empty list keeps the create count at zero for the delete offset when nothing
                // is created.
                tellerixRecordsToCreate = new List<ITellerixRecord>();
            }

            IList<IOLRecord> outlookRecordsToDelete = null;
            IList<TellerixRecordId> tellerixRecordIdsToDelete = null;
            if (deletesFromOutlook.Count > 0) {
                // Deletes are sent at once only when they are not a mass delete. Otherwise they
                // are held back for the delayed-delete path.
                if (!IsMassDelete(deletesFromOutlook)) {
                    tellerixRecordIdsToDelete = ApplyDeletesToTellerixPreprocess(deletesFromOutlook, conflicts,
                                                                         out outlookRecordsToDelete);
                    // Add Tellerix Deletes.
                    AddDeleteCommands(tellerixCommands, tellerixRecordIdsToDelete, changeWatermark);
                }
                else {
                    // For a mass delete, preprocessing runs only to work out which Outlook records
                    // are affected. No delete commands are added, so these records take no slots
                    // in the result array.
                    ApplyDeletesToTellerixPreprocess(deletesFromOutlook, conflicts, out outlookRecordsToDelete);

                    SyncErrors.AddSuspiciousDeletes(outlookRecordsToDelete);
                    // Suspicious deletes are reported and held back with a copy of the current
                    // conflicts. ApplyDelayedDeletesToTellerix can send them later with the
                    // conflicts as they stood now.
                    DelayedDeletes.AddRange(outlookRecordsToDelete);
                    DelayedDeleteConflicts = new ConflictRecords(conflicts);
                    DelayedDeletesChangeWatermark = changeWatermark;
                    tellerixRecordIdsToDelete = new List<TellerixRecordId>();
                }
            }
            else {
                // An empty list makes the delete postprocess step skip when there are no deletes.
                tellerixRecordIdsToDelete = new List<TellerixRecordId>();
            }

            //
            // Apply changes to Saleforce...
            //
            if (tellerixCommands.Count == 0) {
                // No commands can remain even with local changes, for example when every delete
                // was held back as a mass delete. Nothing is sent then, and no postprocess step
                // runs.
                return;
            }

            // Commands were added as all updates, then all creates, then all deletes. The result
            // offsets below depend on that order. With 3 updates, 2 creates and 4 deletes, the
            // update results are at 0..2, the creates at 3..4 and the deletes at 5..8.
            TellerixCommandResult[] tellerixCommandResults = TellerixSession.LandanorCommand(tellerixCommands, SyncEntityType);
            if (tellerixCommandResults == null || tellerixCommandResults.Length == 0) {
                // With no results, no postprocess step runs, so no mapping is stored and no local
                // change is acknowledged in this pass.
                return;
            }

            if (recordsToApply.Count > 0) {
                // Cache the records that were just created/updated and the record mapping
                ApplyUpdatesToTellerixPostprocess(conflicts,
                                              ExtractTellerixCommandCudResults(tellerixCommandResults, 0, recordsToApply.Count),
                                              recordsToApply, updateResultList, null);
            }

            // The create results start right after the update results, so the offset is the number
            // of update commands.
            if (tellerixRecordsToCreate.Count > 0) {
                // Cache the records that were just created/updated and the record mapping
                ApplyCreatesToTellerixPostprocess(createsFromOutlook,
                                              ExtractTellerixCommandCudResults(tellerixCommandResults, recordsToApply.Count,
                                                                           tellerixRecordsToCreate.Count),
                                              tellerixRecordsToCreate);
            }

            if (tellerixRecordIdsToDelete.Count > 0) {
                ApplyDeletesToTellerixPostprocess(tellerixRecordIdsToDelete, conflicts, outlookRecordsToDelete,
                                              ExtractTellerixCommandCudResults(tellerixCommandResults,
                                                                           tellerixRecordsToCreate.Count + recordsToApply.Count,
                                                                           tellerixRecordIdsToDelete.Count));
            }
        }
        #endregion

        #region Applying Sync Results to Outlook

        // If successful, acknowledges the creation of the items in Saleforce.
        protected override IList<IOLRecord> ApplyCreatesToTellerixPostprocess(
            IList<IOLRecord> createsFromOutlook,
            IList<TellerixCudResult> createsToTellerixCudResults, IList<ITellerixRecord> createsToTellerix) {
            // Filter out the create commands that did not succeed.
            // In COP conflcit model, even if records to create/update to Salesforce did not succeed because of conflicts
            // with local records, we still want to create them locally in Outlook.  Here is the reason:
            //    Outlook Delete on A, and Update from Salesforce record A, we now want to restore A in Outlook.
            IList<ITellerixRecord> successfulRecordsToCreateList = FilterSuccessfulTellerixCudRecords(createsToTellerix,
                                                                                               createsToTellerixCudResults);

            IList<IOLRecord> olRecordsNotMatched;
            IDictionary<OLRecordId, SyncedMappingItem> mappingCache;
            IList<IOLRecord> createRecordsFromConflict = AnalyzeTellerixCudResults(null, createsToTellerixCudResults,
                                                                               successfulRecordsToCreateList,
                                                                               createsFromOutlook,
                                                                               out olRecordsNotMatched, out mappingCache,
                                                                               OperationType.Create);
            // Only the create path is expected to produce no recreate list. A non-empty list here
            // fails the assertion.
            ErrorCheck.Assert(createRecordsFromConflict.Count == 0,
                              "AnalyzeTellerixCudResults returned recreate list for delete Salesforce records.");

            // Storing mappings, acknowledging Outlook data and saving history commit or roll back
            // together. TimeSpan.MaxValue gives the scope no practical timeout.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue)) {
                StoreRecordMappings(mappingCache);

                // No create/update/delete from conflict.
                OutlookConnector.AcknowledgeChangedData(olRecordsNotMatched,
                                                        new List<IOLRecord>(),
                                                        new List<IOLRecord>());

                if (BidirectionSync) {
                    // Save the last synchronized information in OL/TELLERIX.
                    TellerixConnector.UpdateRecordsHistory(successfulRecordsToCreateList, Source.Outlook);
                }

                scope.Complete();
            }

            // When nothing matched, the method returns before the UI event, so no progress counts
            // are sent.
            if (olRecordsNotMatched.Count == 0) {
                return olRecordsNotMatched;
            }

            // Updates the UI...
            FireAppliedSalesforceChangesEvent(olRecordsNotMatched.Count, 0, 0,
                                              createsFromOutlook.Count - olRecordsNotMatched.Count);

            return olRecordsNotMatched;
        }

        // Submits the changes to Outlook and acknowledges the changes in TELLERIX.
        protected override IList<IOLRecord> ApplyUpdatesToTellerixPostprocess(ConflictRecords conflicts,
                                                                          IList<TellerixCudResult> updatesToTellerixCudResults,
                                                                          IList<ITellerixRecord> updatesToTellerix,
                                                                          IList<IOLRecord> updatedItems,
                                                                          IList<IOLRecord> recreateItemsFromConflict) {
            IList<IOLRecord> olRecordsMatched;

            // Filter out the update commands that did not succeed.
            IList<ITellerixRecord> successfulTellerixCudRecords = FilterSuccessfulTellerixCudRecords(updatesToTellerix,
                                                                                         updatesToTellerixCudResults);

            IDictionary<OLRecordId, SyncedMappingItem> mappingCache;
            IList<IOLRecord> createRecordsFromConflict = AnalyzeTellerixCudResults(updatesToTellerix, updatesToTellerixCudResults,
                                                                               successfulTellerixCudRecords, updatedItems,
                                                                               out olRecordsMatched, out mappingCache,
                                                                               OperationType.Update);

            // Be careful, for COP Conflict Model, some Outlook records won't get updated at
            // Salesforce side due to some conflicts.  We want to create/update them in Outlook
            // in order to make sure they are consistent in both side.  
            if (recreateItemsFromConflict != null) {
                foreach (IOLRecord record in recreateItemsFromConflict) {
                    createRecordsFromConflict.Add(record);
                }
            }

            if (createRecordsFromConflict.Count > 0) {
                // Conflict records are created through a separate server call, and the records it
                // matches are added to the matched list. Those records are then acknowledged and
                // counted with the updates below.
                IList<IOLRecord> matched = ApplyCreatesToTellerix(createRecordsFromConflict);
                foreach (IOLRecord record in matched) {
                    olRecordsMatched.Add(record);
                }
            }

            // Arbitrating conflicts
            IList<ITellerixRecord> tellerixRecordsConflictWon = new List<ITellerixRecord>();
            IList<ITellerixRecord> tellerixRecordsConflictLost = new List<ITellerixRecord>();
            // Only the COP model arbitrates won and lost records. Under other models both lists
            // stay empty, and the Tellerix acknowledgement below is skipped.
            if (SyncEntityConfig.ConflictResolutionType == ConflictResolutionType.ClientWins) {
                conflicts.FindTellerixRecordsInConflictInOutlookUpdateResults(olRecordsMatched,
                                                                          out tellerixRecordsConflictWon,
                                                                          out tellerixRecordsConflictLost);
            }

            // Mapping storage, acknowledgement on both sides and history are committed as one
            // unit, the same as on the create path.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue)) {
                // Cache the record mapping
                StoreRecordMappings(mappingCache);

                OutlookConnector.AcknowledgeChangedData(new List<IOLRecord>(), olRecordsMatched,
                                                        new List<IOLRecord>());

                if (BidirectionSync) {
                    // Acknowledge conflict records from Outlook
                    if (tellerixRecordsConflictWon.Count > 0 || tellerixRecordsConflictLost.Count > 0) {
                        // Won and lost conflict records are acknowledged only when at least one
                        // exists, and only for bidirectional sync.
                        TellerixConnector.AcknowledgeChangedData(new List<ITellerixRecord>(),
                                                             tellerixRecordsConflictWon, tellerixRecordsConflictLost);
                    }

                    // Save the last synchronized information in OL/TELLERIX.
                    TellerixConnector.UpdateRecordsHistory(successfulTellerixCudRecords, Source.Outlook);
                }
                scope.Complete();
            }

            // Updates the UI...
            FireAppliedSalesforceChangesEvent(0, olRecordsMatched.Count, 0,
                                              updatedItems.Count - olRecordsMatched.Count);

            return olRecordsMatched;
        }
        #endregion Apply to Outlook

        #region Utility Methods

        /// ------------------------------------------------------------------
        /// <name>AddCreateUpdateCommands</name>
        /// <summary>
        ///     Add Create or Update commands to the TellerixCommand
        /// </summary>
        /// <param name="commands">The TellerixCommands to be added</param>
        /// <param name="changesToTellerix">Salesforce data changes</param>
        /// <param name="commandType">Indicates whether its a create or update command</param>
        /// <param name="changeWatermark">If set, change watermark time for TELLERIX command</param>
        /// ------------------------------------------------------------------
        protected void AddCreateUpdateCommands(IList<TellerixCommand> commands, IList<ITellerixRecord> changesToTellerix,
                                               TellerixCommandType commandType, DateTime? changeWatermark) {
            foreach (ITellerixRecord tellerixRecord in changesToTellerix) {
                TellerixCommand cmd = new TellerixCommand();
                // The command is added before its fields are set. Because the list holds the same
                // object, the values set afterwards still appear in the batch.
                commands.Add(cmd);

                cmd.CommandType = commandType;
                cmd.Record = tellerixRecord;

                // Cop ConflictMode doesn't care if the record has been changed or not
                if (changeWatermark != null && SyncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins) {
                    cmd.IfModifiedBefore = changeWatermark;
                }
            }
        }

        /// ------------------------------------------------------------------
        /// <name>AddDeleteCommands</name>
        /// <summary>
        ///     Add Delete commands to the TellerixCommand
        /// </summary>
        /// <param name="tellerixCommands">The TellerixCommands to be added</param>
        /// <param name="deletesToTellerix">Salesforce Records ID to be deleted</param>
        /// <param name="changeWatermark">If set, change watermark time for TELLERIX command</param>
        /// ------------------------------------------------------------------
        protected void AddDeleteCommands(IList<TellerixCommand> tellerixCommands, IList<TellerixRecordId> deletesToTellerix,
                                         DateTime? changeWatermark) {
            foreach (TellerixRecordId id in deletesToTellerix) {
                TellerixCommand cmd = new TellerixCommand();
                cmd.CommandType = TellerixCommandType.Delete;
                // A delete command carries only the record id and the entity type, built from the
                // sync entity type of this engine.
                cmd.Record = TellerixRecordFactory.Create(id, TellerixEntityType.Create(SyncEntityType));
                tellerixCommands.Add(cmd);

                // Cop ConflictMode doesn't care if the record has been changed or not
                if (changeWatermark != null && SyncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins) {
                    cmd.IfModifiedBefore = changeWatermark;
                }
            }
        }

        /// ------------------------------------------------------------------
        /// <name>ExtractTellerixCommandCudResults</name>
        /// <summary>
        ///   Returns the results corresponding to the input records from the CUD results
        /// </summary>
        /// <param name="tellerixCommandResults">Tellerix Command results</param>
        /// <param name="startIndex">Start position in TellerixCommandResults array list</param>
        /// <param name="count">The number to be copied</param>   
        /// ------------------------------------------------------------------
        private static IList<TellerixCudResult> ExtractTellerixCommandCudResults(TellerixCommandResult[] tellerixCommandResults,
                                                                         int startIndex, int count) {
            // The caller must make startIndex + count fit within the results array, or the copy
            // throws. A count of zero returns an empty array.
            TellerixCudResult[] records = new TellerixCudResult[count];

            int index = 0;
            // Each result is copied by position, so the Nth record of a group pairs with the Nth
            // result of its slice.
            for (int i = startIndex; i < startIndex + count; i++) {
                records[index++] = tellerixCommandResults[i].Result;
            }

            return records;
        }
        #endregion Utility Methods
    }
}
