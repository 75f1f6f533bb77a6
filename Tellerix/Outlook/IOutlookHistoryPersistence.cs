/*
 * Declares internal storage for OutlookHistoryItem entries keyed by OLRecordId and scoped to one
 * entity type, with insert-or-update, lookup, removal, bulk read, clear and count.
 */
namespace Tellerix.Outlook {
    using System;
    using System.Collections.Generic;

    internal interface IOutlookHistoryPersistence : IDisposable {
        OLEntityType EntityType { get; }

        void UpdateFieldHashOrInsertItem(OutlookHistoryItem item);

        void UpdateOrInsertItem(OutlookHistoryItem item);

        OutlookHistoryItem GetRecordById(OLRecordId id);

        bool RemoveItem(OLRecordId recordId);

        IDictionary<OLRecordId, OutlookHistoryItem> GetAllItems();

        void DeleteAllItems();

        int Count { get;}
    }
}
