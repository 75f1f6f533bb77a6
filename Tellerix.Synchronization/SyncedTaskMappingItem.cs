/*
 * Represents a task mapping, which stores only the base fields (two ids and two display names)
 * under the task mapping record type. It does not override SetFields, so the base's empty version
 * applies.
 */
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Util.Common;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class represents a mapping between a salesforce record and an Outlook record.
    /// </summary>
    internal class SyncedTaskMappingItem : SyncedMappingItem
    {
        /// <summary>
        /// Passes null for both ids, so both id fields stay unset until assigned.
        /// </summary>
        public SyncedTaskMappingItem()
            : this(null, null)
        {
        }

        public SyncedTaskMappingItem(TellerixRecordId tellerixId, OLRecordId outlookId)
            : base(
            DatabaseRecordType.SyncedTaskMapping,
            tellerixId,
            outlookId)
        {
        }

        public SyncedTaskMappingItem(
            TellerixRecordId tellerixId,
            OLRecordId outlookId,
            string tellerixDisplayName,
            string outlookDisplayName)
            : base(
                DatabaseRecordType.SyncedTaskMapping,
                tellerixId,
                outlookId,
                tellerixDisplayName,
                outlookDisplayName)
        {
        }
    }
}
