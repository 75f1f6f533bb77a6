/*
 * Holds one stored link between a server record id and an Outlook record id, plus a display name
 * for each side, as fields of a database record. The constructors set each id only when one is
 * given and set both display names in every case. The properties read and write the same named
 * fields. DatabaseRecordTypeForSyncEntityType maps an entity type to its record type. SetFields
 * does nothing here; the contact and event subclasses override it to copy extra values from a
 * record pair.
 */
using System;
using System.Globalization;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Util.Common;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class represents a mapping between a salesforce record and an Outlook record.
    /// </summary>
    public class SyncedMappingItem : DatabaseRecord
    {
        /// <summary>
        /// These names are the field keys here and the column names in
        /// SyncedMappingItemPersistence, which builds its SELECT statements from TellerixIdField
        /// and OutlookIdField.
        /// </summary>
        public const string TellerixIdField = "TellerixId";
        public const string OutlookIdField = "EntryId";
        public const string TellerixDisplayNameField = "TellerixDisplayName";
        public const string OutlookDisplayNameField = "OutlookDisplayName";

        /// <summary>
        /// Display names default to empty strings rather than null.
        /// </summary>
        public SyncedMappingItem(
            DatabaseRecordType recordType,
            TellerixRecordId tellerixId,
            OLRecordId id)
            : this(recordType, tellerixId, id, string.Empty, string.Empty)
        {
        }

        public SyncedMappingItem(
            DatabaseRecordType recordType,
            TellerixRecordId tellerixId,
            OLRecordId id,
            string tellerixDisplayName,
            string outlookDisplayName)
            : base(recordType)
        {
            ErrorCheck.NotNull(recordType, "recordType");

            // A null id leaves the field unset instead of storing null; the parameterless subclass
            // constructors rely on this to create empty items.
            if (tellerixId.IsNotNull())
            {
                SetFieldAsTellerixRecordId(TellerixIdField, tellerixId);
            }

            if (id.IsNotNull())
            {
                SetFieldAsOLRecordId(OutlookIdField, id);
            }

            SetString(SyncedMappingItem.TellerixDisplayNameField, tellerixDisplayName);

            SetString(SyncedMappingItem.OutlookDisplayNameField, outlookDisplayName);
        }

        /// <summary>
        /// Backed by the TellerixId field, which SyncedMappingItemPersistence uses as the table's
        /// only primary key column.
        /// </summary>
        public TellerixRecordId SalesforceId
        {
            get
            {
                return GetFieldAsTellerixRecordId(TellerixIdField);
            }

            set
            {
                SetFieldAsTellerixRecordId(TellerixIdField, value);
            }
        }

        /// <summary>
        /// Backed by the EntryId field, which the persistence class matches in upper case when
        /// removing by Outlook id.
        /// </summary>
        public OLRecordId OutlookId
        {
            get
            {
                return GetFieldAsOLRecordId(OutlookIdField);
            }

            set
            {
                SetFieldAsOLRecordId(OutlookIdField, value);
            }
        }

        public string TellerixDisplayName
        {
            get
            {
                return GetString(SyncedMappingItem.TellerixDisplayNameField);
            }

            set
            {
                SetString(SyncedMappingItem.TellerixDisplayNameField, value);
            }
        }

        public string OutlookDisplayName
        {
            get
            {
                return GetString(SyncedMappingItem.OutlookDisplayNameField);
            }

            set
            {
                SetString(SyncedMappingItem.OutlookDisplayNameField, value);
            }
        }

        /// <summary>
        /// Example: Task gives SyncedTaskMapping. Any value other than contact, event or task
        /// throws NotSupportedException, matching the cases SyncEngineFactory.Create accepts.
        /// </summary>
        public static DatabaseRecordType DatabaseRecordTypeForSyncEntityType(TellerixOlEntityType entityType)
        {
            switch (entityType)
            {
                case TellerixOlEntityType.Contact:
                {
                    return DatabaseRecordType.SyncedContactMapping;
                }
            
                case TellerixOlEntityType.Event:
                {
                    return DatabaseRecordType.SyncedEventMapping;
                }
            
                case TellerixOlEntityType.Task:
                {
                    return DatabaseRecordType.SyncedTaskMapping;
                }
            
                default:
                {
                    throw new NotSupportedException("Unsupported sync entity type.");
                }
            }
        }

        /// <summary>
        /// Empty by default, so a task mapping, which does not override it, stores nothing beyond
        /// the ids and display names.
        /// </summary>
        public virtual void SetFields(IOLRecord outlookRecord, ITellerixRecord tellerixRecord)
        {
        }

        public override string ToString()
        {
            // string.Format writes null ids as empty text, and null display names are replaced
            // explicitly. A contact item gives text such as
            // [SyncedContactMapping]id1,id2,Name1,Name2.
            return string.Format(CultureInfo.InvariantCulture,
                                 "[{0}]{1},{2},{3},{4}",
                                 this.RecordType,
                                 this.SalesforceId,
                                 this.OutlookId,
                                 this.TellerixDisplayName ?? string.Empty,
                                 this.OutlookDisplayName ?? string.Empty);
        }
    }
}
