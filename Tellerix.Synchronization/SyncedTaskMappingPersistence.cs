using System.Collections.ObjectModel;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class provides an interface for interacting with the synced task mapping database table.
    /// </summary>
    public sealed class SyncedTaskMappingPersistence : SyncedMappingItemPersistence
    {
        // database table fields
        static private Collection<DatabaseTableField> fields = new Collection<DatabaseTableField>();

        /// <summary>
        /// Static constructor.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810", Justification = "easier to understand code")]
        static SyncedTaskMappingPersistence()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SyncedTaskMappingPersistence()
            : base(
                DatabaseRecordType.SyncedTaskMapping,
                fields)
        {
        }
    }
}
