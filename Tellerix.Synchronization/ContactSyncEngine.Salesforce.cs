namespace Tellerix.Synchronization
    {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Transactions;
    using log4net;

    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Configuration.Client;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Synchronization.Properties;
    using Tellerix.Server;
    using Tellerix.Util.Common;

    public partial class ContactSyncEngine
        {
        #region SyncEngine

        /// <summary>
        /// Passes the match results to the association manager and applies the Outlook changes to Salesforce.
        /// </summary>
        /// <param name="createsFromOutlook">The creates from outlook.</param>
        /// <param name="updatesFromOutlook">The updates from outlook.</param>
        /// <param name="deletesFromOutlook">The deletes from outlook.</param>
        /// <param name="conflicts">The conflicts.</param>
        /// <param name="matchResults">The match results.</param>
        /// <param name="changeWatermark">The change watermark.</param>
        protected override void ApplyChangesToTellerix(
            IList<IOLRecord> createsFromOutlook,
            IList<IOLRecord> updatesFromOutlook,
            IList<IOLRecord> deletesFromOutlook,
            ConflictRecords conflicts,
            MatchResults matchResults,
            DateTime? changeWatermark)
            {
            // The association manager reads these match results while the base class applies the
            // changes, so it must be set before the base call.
            AssociationManager.MatchResults = matchResults;
            base.ApplyChangesToTellerix(
                createsFromOutlook,
                updatesFromOutlook,
                deletesFromOutlook,
                conflicts,
                matchResults,
                changeWatermark);
            }

        /// <summary>
        /// Apply conflict changes, successful creates and failed creates in Outlook. 
        /// Thus it only has to map conflict records, update Sync Connector's Tellerix to Outlook record id map, and return the conflict list.
        /// </summary>
        /// <param name="createsFromOutlook">The creates from outlook.</param>
        /// <param name="createsToTellerixCudResults">The creates to TELLERIX cud results.</param>
        /// <param name="createsToTellerix">The creates to TELLERIX.</param>
        /// <returns>The Outlook records returned from the analysis of the results</returns>
        protected override IList<IOLRecord> ApplyCreatesToTellerixPostprocess(IList<IOLRecord> createsFromOutlook, IList<TellerixCudResult> createsToTellerixCudResults, IList<ITellerixRecord> createsToTellerix)
            {
            IList<ITellerixRecord> successfulUpdatedRecords = FilterSuccessfulTellerixCudRecords(createsToTellerix, createsToTellerixCudResults);
            IList<IOLRecord> conflictItemsFromOutlookUpdateResults = null;
            IDictionary<OLRecordId, SyncedMappingItem> entityIdMappingItems = null;
            IList<IOLRecord> recreateItems = AnalyzeTellerixCudResults(null, createsToTellerixCudResults, successfulUpdatedRecords, createsFromOutlook, out conflictItemsFromOutlookUpdateResults, out entityIdMappingItems, OperationType.Create);
            // Creates can never ask for a recreate, so any recreate item returned here means the
            // analysis misclassified a result.
            ErrorCheck.Assert((recreateItems.Count == 0), "AnalyzeTellerixCudResults returned recreate list for delete salesforce records.");

            // store mappings, acknowledge conflicts and recreates and update Tellerix history, all in one transaction:
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                // Mappings, Outlook acknowledgement and Tellerix history are written in one
                // transaction scope, so if any step throws before Complete, none of them is kept.
                StoreRecordMappings(entityIdMappingItems);

                // for creates, Outlook conflict items should be empty, but just in case, call ack since this deletes the changes 
                OutlookConnector.AcknowledgeChangedData(conflictItemsFromOutlookUpdateResults, new List<IOLRecord>(), new List<IOLRecord>());

                // History is only recorded when syncing both ways; one-way sync has no Tellerix
                // change tracking to update.
                if (this.BidirectionSync)
                    {
                    TellerixConnector.UpdateRecordsHistory(successfulUpdatedRecords, Source.Outlook);
                    }

                // Without Complete the scope rolls back on dispose and the stored mappings are
                // lost.
                ts.Complete();
                }

            // An empty result list means nothing was mapped back to Outlook, so there is nothing
            // to associate and every create is reported as failed.
            if (conflictItemsFromOutlookUpdateResults.Count == 0)
                {
                FireAppliedSalesforceChangesEvent(0, 0, 0, createsFromOutlook.Count);
                return conflictItemsFromOutlookUpdateResults;
                }

            // Associate Outlook records with 'lookup' type fields with new Ids of the created Tellerix records.	
            if (successfulUpdatedRecords.Count > 0)
                {
                // Lookup fields can only be filled once the related records exist in Salesforce,
                // so association runs after the creates and their mappings are stored.
                AssociationManager.AssociationResults associationResults = this.AssociationManager.AssociateTellerixCreates(
                                                                                                                        conflictItemsFromOutlookUpdateResults,
                                                                                                                        successfulUpdatedRecords,
                                                                                                                        entityIdMappingItems);
                if (associationResults.TellerixChangedRecords.Count > 0)
                    {
                    // Update the Tellerix records with 'lookup' fields associated with new Ids of related records that are created from Outlook.
                    IList<TellerixCudResult> updateTellerixResults = TellerixSession.Update(associationResults.TellerixChangedRecords);

                    // Only records the second update accepted get their history written; failed
                    // ones are left for the next sync.
                    IList<ITellerixRecord> successfulUpdatedChangedRecords = FilterSuccessfulTellerixCudRecords(associationResults.TellerixChangedRecords, updateTellerixResults);

                    IList<IOLRecord> updateOutlookTmpResults = null;
                    IDictionary<OLRecordId, SyncedMappingItem> updateOutlookEntityIdMap = null;
                    // The returned recreate list and the Outlook conflict list are dropped here;
                    // only the id mappings of this follow-up update are stored.
                    AnalyzeTellerixCudResults(
                        associationResults.TellerixChangedRecords,
                        updateTellerixResults,
                        successfulUpdatedChangedRecords,
                        associationResults.OutlookChangedRecords,
                        out updateOutlookTmpResults,
                        out updateOutlookEntityIdMap,
                        OperationType.Update);

                    // This second scope is separate from the first, so a failure here leaves the
                    // create mappings already committed.
                    using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                        {
                        StoreRecordMappings(updateOutlookEntityIdMap);

                        if (this.BidirectionSync)
                            {
                            TellerixConnector.UpdateRecordsHistory(successfulUpdatedChangedRecords, Source.Outlook);
                            }

                        ts.Complete();
                        }
                    }
                }

            // Reported as successful creates and failures; for example, 10 creates with 8 results
            // gives 8 created and 2 failed.
            FireAppliedSalesforceChangesEvent(conflictItemsFromOutlookUpdateResults.Count, 0, 0,
                (createsFromOutlook.Count - conflictItemsFromOutlookUpdateResults.Count));
            return conflictItemsFromOutlookUpdateResults;
            }

        /// <summary>
        /// Apply updates to tellerix postprocess.
        /// </summary>
        /// <param name="conflicts">The conflicts.</param>
        /// <param name="updatesToTellerixCudResults">The updates to TELLERIX cud results.</param>
        /// <param name="updatesToTellerix">The updates to TELLERIX.</param>
        /// <param name="updatedItems">The updated items.</param>
        /// <param name="recreateItemsFromConflict">The recreate items from conflict.</param>
        /// <returns>The conflict list, including the results of the recreates</returns>
        protected override IList<IOLRecord> ApplyUpdatesToTellerixPostprocess(
            ConflictRecords conflicts,
            IList<TellerixCudResult> updatesToTellerixCudResults,
            IList<ITellerixRecord> updatesToTellerix,
            IList<IOLRecord> updatedItems,
            IList<IOLRecord> recreateItemsFromConflict)
            {
            IList<IOLRecord> conflictItemsFromOutlookUpdateResults = null;
            IList<ITellerixRecord> successfulUpdatedRecords = FilterSuccessfulTellerixCudRecords(updatesToTellerix, updatesToTellerixCudResults);

            IDictionary<OLRecordId, SyncedMappingItem> entityIdMappingItems = null;
            IList<IOLRecord> syncRecreateItems = AnalyzeTellerixCudResults(
                                                 updatesToTellerix,
                                                 updatesToTellerixCudResults,
                                                 successfulUpdatedRecords,
                                                 updatedItems,
                                                 out conflictItemsFromOutlookUpdateResults,
                                                 out entityIdMappingItems,
                                                 OperationType.Update);

            // Recreates from conflict handling join the recreates found by the analysis, so both
            // go through a single create pass.
            if (recreateItemsFromConflict != null)
                {
                foreach (IOLRecord item in recreateItemsFromConflict)
                    {
                    syncRecreateItems.Add(item);
                    }
                }

            // The create results are appended to the update results, so the returned list and the
            // final count cover both.
            if (syncRecreateItems.Count > 0)
                {
                // Records to recreate are created in Salesforce and the results are added to the conflict list.
                IList<IOLRecord> recreates = ApplyCreatesToTellerix(syncRecreateItems);
                foreach (IOLRecord record in recreates)
                    {
                    conflictItemsFromOutlookUpdateResults.Add(record);
                    }
                }

            // Conflict detection.
            IList<ITellerixRecord> tellerixAckConflicts = new List<ITellerixRecord>();
            IList<ITellerixRecord> tellerixAckRetries = new List<ITellerixRecord>();

            // Tellerix conflicts are acknowledged only when Outlook wins; otherwise the Tellerix
            // side keeps its change for the next download.
            if (((ITellerixServerSyncEntityConfiguration)this.SyncEntityConfig).ConflictResolutionType == ConflictResolutionType.ClientWins)
                {
                // this only deals with records where both records are in conflict and Outlook record ovewrote the conflicted Tellerix record	
                conflicts.FindTellerixRecordsInConflictInOutlookUpdateResults(conflictItemsFromOutlookUpdateResults, out tellerixAckConflicts, out tellerixAckRetries);
                }

            // Synced mappings of the Outlook records as they were before the mappings are stored.
            Dictionary<OLRecordId, SyncedMappingItem> syncedContacts = new Dictionary<OLRecordId, SyncedMappingItem>();

            // store mappings, acknowledge conflicts and recreates and update Tellerix history, all in one transaction:
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                // The old mappings have to be read before StoreRecordMappings overwrites them,
                // because update association compares against the previous state.
                if (this.AssociationManager != null)
                    {
                    foreach (KeyValuePair<OLRecordId, SyncedMappingItem> eIdMappingItem in entityIdMappingItems)
                        {
                        SyncedMappingItem mappingItem = this.MappingPersistence.GetItem(eIdMappingItem.Key);
                        // Add throws if a key repeats, so the entity id map must hold each Outlook
                        // id only once.
                        syncedContacts.Add(eIdMappingItem.Key, mappingItem);
                        }
                    }

                StoreRecordMappings(entityIdMappingItems);

                OutlookConnector.AcknowledgeChangedData(
                    new List<IOLRecord>(),	// creates acknowledged via the Tellerix->Outlook map
                    conflictItemsFromOutlookUpdateResults,
                    new List<IOLRecord>());	// deletes acknowledged via the Tellerix records

                if (this.BidirectionSync)
                    {
                    // Acknowledging is skipped when there is nothing to acknowledge, avoiding an
                    // empty connector call.
                    if ((tellerixAckConflicts.Count > 0) || (tellerixAckRetries.Count > 0))
                        {
                        TellerixConnector.AcknowledgeChangedData(
                            new List<ITellerixRecord>(),    // updated items acknowledged when Sync Connector records info about Tellerix update
                            tellerixAckConflicts,
                            tellerixAckRetries);
                        }

                    TellerixConnector.UpdateRecordsHistory(successfulUpdatedRecords, Source.Outlook);
                    }

                ts.Complete();
                }

            // Association runs after the first transaction commits, so the updated mappings are
            // already stored when lookups are resolved.
            if (successfulUpdatedRecords.Count > 0)
                {
                // Associate Outlook records with 'lookup' type fields with the Ids of the updated Tellerix records.	
                AssociationManager.AssociationResults associationResults = this.AssociationManager.AssociateTellerixUpdates(
                                                                                                                            conflictItemsFromOutlookUpdateResults,
                                                                                                                            successfulUpdatedRecords,
                                                                                                                            syncedContacts);
                if (associationResults.TellerixChangedRecords.Count > 0)
                    {
                    // Update the Tellerix records with 'lookup' fields associated with new Ids of related records that are created from Outlook.
                    IList<TellerixCudResult> updateTellerixResults = TellerixSession.Update(associationResults.TellerixChangedRecords);

                    IList<ITellerixRecord> successfulUpdatedChangedRecords = FilterSuccessfulTellerixCudRecords(associationResults.TellerixChangedRecords, updateTellerixResults);

                    IList<IOLRecord> updateOutlookTmpResults = null;
                    IDictionary<OLRecordId, SyncedMappingItem> updateOutlookEntityIdMap = null;
                    AnalyzeTellerixCudResults(
                        associationResults.TellerixChangedRecords,
                        updateTellerixResults,
                        successfulUpdatedChangedRecords,
                        associationResults.OutlookChangedRecords,
                        out updateOutlookTmpResults,
                        out updateOutlookEntityIdMap,
                        OperationType.Update);

                    // A failure in this follow-up update rolls back only its own mappings, not the
                    // committed main update.
                    using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                        {
                        StoreRecordMappings(updateOutlookEntityIdMap);

                        if (this.BidirectionSync)
                            {
                            TellerixConnector.UpdateRecordsHistory(successfulUpdatedChangedRecords, Source.Outlook);
                            }

                        ts.Complete();
                        }
                    }
                }

            // A create that came from a recreate adds to the result count but not to updatedItems,
            // so the failure count here can drop below zero.
            FireAppliedSalesforceChangesEvent(0, conflictItemsFromOutlookUpdateResults.Count,
                0, (updatedItems.Count - conflictItemsFromOutlookUpdateResults.Count));
            return conflictItemsFromOutlookUpdateResults;
            }

        /// <summary>
        /// Apply deletes from Outlook to tellerix.
        /// </summary>
        /// <param name="deletedItemsList">The deleted items list.</param>
        /// <param name="conflicts">The conflicts.</param>
        /// <param name="changeWatermark">The change watermark.</param>
        /// <returns>The result of the delete postprocessing</returns>
        protected override IList<IOLRecord> ApplyDeletesToTellerix(
            IList<IOLRecord> deletedItemsList,
            ConflictRecords conflicts,
            DateTime? changeWatermark)
            {
            IList<IOLRecord> skippedItemsFromSyncConnector;
            // Skipped items are passed on to postprocessing so they are still acknowledged even
            // when nothing is sent to Salesforce.
            IList<TellerixRecordId> tellerixDeletesToTellerix = ApplyDeletesToTellerixPreprocess(deletedItemsList, conflicts, out skippedItemsFromSyncConnector);

            IList<TellerixCudResult> tellerixUpdateTellerixResults = null;
            if (tellerixDeletesToTellerix.Count > 0)
                {
                // On an org with person accounts, a contact that is a person account cannot be
                // deleted directly; its Account is deleted instead.
                if (IsB2IOrg(TellerixSession, SyncEntityType))
                    {
                    // On B2I org, deleting a person account contact deletes its Salesforce Account
                    tellerixUpdateTellerixResults = this.ApplyDeletesToTellerixForB2IOrg(tellerixDeletesToTellerix, changeWatermark);
                    }
                else
                    {
                    tellerixUpdateTellerixResults = this.ApplyDeletesToTellerixCommon(
                                                    tellerixDeletesToTellerix,
                                                    changeWatermark);
                    }
                }

            // Postprocessing is called even when there were no deletes, in which case the results
            // are null.
            return ApplyDeletesToTellerixPostprocess(tellerixDeletesToTellerix, conflicts, skippedItemsFromSyncConnector, tellerixUpdateTellerixResults);
            }

        /// <summary>Get the ContactRecordConverter to use.</summary>
        /// <param name="tellerixSession"></param>
        /// <param name="syncEntityConfig"></param>
        /// <returns>ContactRecordConverter object</returns>
        private static ContactRecordConverter GetContactRecordConverter(
            ITellerixSession tellerixSession,
            ITellerixSyncEntityConfiguration syncEntityConfig)
            {
            ErrorCheck.NotNull(tellerixSession, "tellerixSession");
            ErrorCheck.NotNull(syncEntityConfig, "syncEntityConfig");

            // The converter must know whether the org has person accounts because the field set
            // differs between the two kinds of org.
            bool isB2I = IsB2IOrg(
                tellerixSession,
                ((ITellerixServerSyncEntityConfiguration)syncEntityConfig).SyncEntityType);

            return new ContactRecordConverter(
                    ((ITellerixServerSyncEntityConfiguration)syncEntityConfig).GetFieldMappings(),
                    isB2I);
            }

        /// <summary>
        /// Deletes the records in Salesforce in one call. When Salesforce wins conflicts and a watermark is given,
        /// only records modified before the watermark are deleted.
        /// </summary>
        /// <param name="tellerixDeletesToTellerix">The Tellerix deletes to Tellerix.</param>
        /// <param name="changeWatermark">The change watermark.</param>
        /// <returns>The list of results</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "tellerix", Justification = "The intent is clear")]
        private IList<TellerixCudResult> ApplyDeletesToTellerixCommon(
            IList<TellerixRecordId> tellerixDeletesToTellerix,
            DateTime? changeWatermark)
            {
            IList<TellerixCudResult> tellerixCudResults;
            // With Salesforce winning conflicts, a record edited in Salesforce after the watermark
            // is kept rather than deleted.
            if (changeWatermark.HasValue && (((ITellerixServerSyncEntityConfiguration)this.SyncEntityConfig).ConflictResolutionType == ConflictResolutionType.TELLERIXWins))
                {
                TellerixSessionUpdateOptions options = new TellerixSessionUpdateOptions();
                options.ModifiedBefore = changeWatermark.Value;
                tellerixCudResults = TellerixSession.Delete(tellerixDeletesToTellerix, options);
                }
            else
                {
                tellerixCudResults = TellerixSession.Delete(tellerixDeletesToTellerix);
                }

            return tellerixCudResults;
            }

        /// <summary>
        /// Deletes records on a B2I org. For a person account the associated Account record is deleted instead of the Contact.
        /// </summary>
        /// <param name="tellerixDeletesToTellerix">List of records to be deleted on Salesforce</param>
        /// <param name="changeWatermark">The change watermark.</param>
        /// <returns>The list of results</returns>
        private IList<TellerixCudResult> ApplyDeletesToTellerixForB2IOrg(
            IList<TellerixRecordId> tellerixDeletesToTellerix,
            DateTime? changeWatermark)
            {
            IList<TellerixRecordId> recordsToDelete = new List<TellerixRecordId>();
            SyncedContactMappingItem ti;
            foreach (TellerixRecordId sId in tellerixDeletesToTellerix)
                {
                // The mapping is read before deleting, because after the delete the person
                // account's Account id could no longer be looked up.
                ti = (SyncedContactMappingItem)MappingPersistence.GetItem(sId);

                if (ti == null)
                    {
                    ErrorCheck.Assert(false, string.Format(CultureInfo.InvariantCulture, Tellerix.Synchronization.Properties.Resources.NoMappingRecordFoundForDelete, sId.ToString(), this.SyncEntityType));
                    }

                // A person account with no Account id falls back to deleting the contact id
                // itself.
                if (ti.IsPersonAccount && ti.AccountId != null && !String.IsNullOrEmpty(ti.AccountId.ToString()))
                    {
                    //PersonAccount, need to get the Account, not the contact
                    recordsToDelete.Add(ti.AccountId);
                    }
                else
                    {
                    recordsToDelete.Add(sId);
                    }
                }

            // Results are expected to come back in the same order as the request, because the loop
            // below pairs them by index.
            IList<TellerixCudResult> tellerixUpdateRecordResults = ApplyDeletesToTellerixCommon(recordsToDelete, changeWatermark);

            // Restore the original record ids on results whose id was replaced by the person account's Account id.
            for (int idx = 0; idx < tellerixUpdateRecordResults.Count; idx++)
                {
                TellerixCudResult res = tellerixUpdateRecordResults[idx];
                // A result whose id differs from the requested contact id is one where the Account
                // id replaced it; the contact id is put back so postprocessing can match it to its
                // mapping.
                if (tellerixUpdateRecordResults[idx].Id != null && tellerixUpdateRecordResults[idx].Id != tellerixDeletesToTellerix[idx])
                    {
                    // Map the Error object
                    IList<Exception> errors = res.GetErrors();
                    Exception[] e = new Exception[errors.Count];
                    for (int errIdx = 0; errIdx < errors.Count; errIdx++)
                        {
                        e[errIdx] = errors[errIdx];
                        }

                    // The result is rebuilt with the same operation, success flag and errors,
                    // changing only the id.
                    tellerixUpdateRecordResults[idx] = new TellerixCudResult(res.OperationType, res.Success, tellerixDeletesToTellerix[idx], e);
                    }
                }

            return tellerixUpdateRecordResults;
            }
        #endregion SyncEngine
        }
    }
