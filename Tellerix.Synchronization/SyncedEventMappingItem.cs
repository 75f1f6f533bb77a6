/*
 * Extends the base mapping record for events with one stored field, the start date and time of an
 * Outlook recurrence pattern. SetFields fills it only when the Outlook event is a pattern master,
 * reading the event's recurrence start value. For any other event the field keeps whatever value
 * it had.
 */
using System;
using Tellerix.Common;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Util.Common;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class represents a mapping between a salesforce record and an Outlook record.
    /// </summary>
    internal class SyncedEventMappingItem : SyncedMappingItem
    {
        public const string FieldsOutlookPatternStartDateTimeColumn = "OutlookPatternStartDateTime";

        public SyncedEventMappingItem()
            : this(null, null)
        {
        }

        public SyncedEventMappingItem(TellerixRecordId tellerixId, OLRecordId id)
            : base(
                DatabaseRecordType.SyncedEventMapping,
                tellerixId,
                id)
        {
        }

        public SyncedEventMappingItem(
            TellerixRecordId tellerixId,
            OLRecordId id,
            string tellerixDisplayName,
            string outlookDisplayName)
            : base(
                DatabaseRecordType.SyncedEventMapping,
                tellerixId,
                id,
                tellerixDisplayName,
                outlookDisplayName)
        {
        }

        public DateTime? OutlookPatternStartDateTime
        {
            get
            {
                return GetDateTime(SyncedEventMappingItem.FieldsOutlookPatternStartDateTimeColumn);
            }

            set
            {
                // Only non-null values can be assigned: value.Value throws
                // InvalidOperationException when value is null.
                SetDateTime(SyncedEventMappingItem.FieldsOutlookPatternStartDateTimeColumn, value.Value);
            }
        }

        public override void SetFields(IOLRecord outlookRecord, ITellerixRecord tellerixRecord)
        {
            // This is a direct cast, so a record that is not an event throws InvalidCastException
            // instead of yielding null.
            IOLEvent _event = (IOLEvent)outlookRecord;
            if (_event.EventType == EventType.PatternMaster)
            {
                OutlookPatternStartDateTime = _event.GetDateTime("RECURRENCESTARTDATETIME").Value;
            }
        }
    }
}
