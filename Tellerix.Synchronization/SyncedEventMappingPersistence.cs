using System;
using System.Collections.ObjectModel;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class provides an interface for interacting with the synced event mapping database table.
    /// </summary>
    public sealed class SyncedEventMappingPersistence : SyncedMappingItemPersistence
    {
        // database table fields
        static private Collection<DatabaseTableField> fields = new Collection<DatabaseTableField>();

        /// <summary>
        /// Static constructor.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810", Justification = "easier to understand code: consistent with related contact class")]
        static SyncedEventMappingPersistence()
        {
            // The one extra column an event mapping table adds to the common fields.
            fields.Add(new DatabaseTableField(SyncedEventMappingItem.FieldsOutlookPatternStartDateTimeColumn,typeof(System.DateTime), false, true, false));
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SyncedEventMappingPersistence()
            : base(
                DatabaseRecordType.SyncedEventMapping,
                fields)
        {
        }
    }
}
