using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Tellerix.Common;
using Tellerix.Configuration.Server;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Util.Common;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Part 3 of 3 of applying Outlook creates and updates to TELLERIX: mappings, acknowledgements,
    /// history and progress once the server has answered. The lists passed in are index-aligned: the
    /// n-th Outlook record was converted to the n-th TELLERIX record, which got the n-th result.
    /// </summary>
    public abstract partial class SyncEngine
    {
        /// <summary>
        /// Stores the mappings of the created records, acknowledges them in Outlook and (two-way sync)
        /// records them in the TELLERIX history.
        /// </summary>
        /// <returns>The Outlook records that were created in TELLERIX</returns>
        protected virtual IList<IOLRecord> ApplyCreatesToTellerixPostprocess(IList<IOLRecord> createsFromOutlook, IList<TellerixCudResult> createsToTellerixCudResults, IList<ITellerixRecord> createsToTellerix)
        {
            IList<ITellerixRecord> successfulTellerixRecords = FilterSuccessfulTellerixCudRecords(createsToTellerix, createsToTellerixCudResults);
            IList<IOLRecord> successfulOutlookRecords;
            IDictionary<OLRecordId, SyncedMappingItem> mappings;
            AnalyzeTellerixCudResults(null, createsToTellerixCudResults, successfulTellerixRecords, createsFromOutlook, out successfulOutlookRecords, out mappings, OperationType.Create);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
            {
                StoreRecordMappings(mappings);
                OutlookConnector.AcknowledgeChangedData(successfulOutlookRecords, new List<IOLRecord>(), new List<IOLRecord>());
                if (BidirectionSync)
                {
                    TellerixConnector.UpdateRecordsHistory(successfulTellerixRecords, Source.Outlook);
                }

                scope.Complete();
            }

            FireAppliedSalesforceChangesEvent(successfulOutlookRecords.Count, 0, 0, createsFromOutlook.Count - successfulOutlookRecords.Count);
            return successfulOutlookRecords;
        }

        /// <summary>
        /// Stores the mappings of the updated records, creates again the records that were deleted in
        /// TELLERIX meanwhile, acknowledges the updates in Outlook and (two-way sync) the TELLERIX records
        /// they overwrote, and records them in the TELLERIX history.
        /// </summary>
        /// <returns>The Outlook records that were applied to TELLERIX, recreates included</returns>
        protected virtual IList<IOLRecord> ApplyUpdatesToTellerixPostprocess(ConflictRecords conflicts, IList<TellerixCudResult> updatesToTellerixCudResults, IList<ITellerixRecord> updatesToTellerix, IList<IOLRecord> updatedItems, IList<IOLRecord> recreateItemsFromConflict)
        {
            IList<ITellerixRecord> successfulTellerixRecords = FilterSuccessfulTellerixCudRecords(updatesToTellerix, updatesToTellerixCudResults);
            IList<IOLRecord> successfulOutlookRecords;
            IDictionary<OLRecordId, SyncedMappingItem> mappings;
            IList<IOLRecord> recreates = AnalyzeTellerixCudResults(updatesToTellerix, updatesToTellerixCudResults, successfulTellerixRecords, updatedItems, out successfulOutlookRecords, out mappings, OperationType.Update);

            if (recreateItemsFromConflict != null)
            {
                recreates.AddRange(recreateItemsFromConflict);
            }

            if (recreates.Count > 0)
            {
                successfulOutlookRecords.AddRange(ApplyCreatesToTellerix(recreates));
            }

            IList<ITellerixRecord> overwritten = new List<ITellerixRecord>();
            IList<ITellerixRecord> deleted = new List<ITellerixRecord>();
            if (syncEntityConfig.ConflictResolutionType == ConflictResolutionType.ClientWins)
            {
                conflicts.FindTellerixRecordsInConflictInOutlookUpdateResults(successfulOutlookRecords, out overwritten, out deleted);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
            {
                StoreRecordMappings(mappings);
                OutlookConnector.AcknowledgeChangedData(new List<IOLRecord>(), successfulOutlookRecords, new List<IOLRecord>());
                if (BidirectionSync)
                {
                    if (overwritten.Count > 0 || deleted.Count > 0)
                    {
                        TellerixConnector.AcknowledgeChangedData(new List<ITellerixRecord>(), overwritten, deleted);
                    }

                    TellerixConnector.UpdateRecordsHistory(successfulTellerixRecords, Source.Outlook);
                }

                scope.Complete();
            }

            FireAppliedSalesforceChangesEvent(0, successfulOutlookRecords.Count, 0, Math.Max(0, updatedItems.Count - successfulOutlookRecords.Count));
            return successfulOutlookRecords;
        }

        /// <summary>
        /// Drops the Outlook records whose conversion failed (a null TELLERIX record; the error is
        /// already recorded) from both lists, so that the records, the commands sent and their results
        /// stay index-aligned.
        /// </summary>
        protected static void RemoveUnconvertedRecords(ref IList<IOLRecord> outlookRecords, ref IList<ITellerixRecord> tellerixRecords)
        {
            IList<ITellerixRecord> converted = tellerixRecords;
            outlookRecords = outlookRecords.Where((record, i) => converted[i] != null).ToList();
            tellerixRecords = converted.Where(record => record != null).ToList();
        }
    }
}
