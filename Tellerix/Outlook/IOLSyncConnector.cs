/*
 * Defines the contract for a disposable, cancelable connector serving one Outlook entity type:
 * reading changed records from configured folders, acknowledging them, and keeping a per-record
 * history that can be updated, pruned or reset.
 */
namespace Tellerix.Outlook {
    using System.Collections.Generic;
    using Tellerix.Configuration.Client;
    using Tellerix.Common;
    using System;
    using Tellerix.Util.Common;

    public interface IOLSyncConnector : IDisposable, ICancelableOperation {
        OLEntityType EntityType { get;}

        ChangedDataResult<IOLRecord> GetChangedData(IEnumerable<IOLSyncFolderConfiguration> folders, string filter, bool checkActualDeletes);

        void AcknowledgeChangedData(IList<IOLRecord> createdItems, IList<IOLRecord> updatedItems,  IList<IOLRecord> deletedItems);

        void UpdateRecordsHistoryForCreatesAndUpdatesInOutlook(IList<IOLRecord> createdUpdatedItems);

        void ResetHistory();

        void RemoveHistoryItems(IList<OLRecordId> itemsToDelete);

        void HandleRoundTripExceptions(List<IOLRecord> records);
    }
}
