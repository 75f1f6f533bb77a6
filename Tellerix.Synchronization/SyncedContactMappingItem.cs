/*
 * Extends the base mapping record for contacts with three stored fields: the person-account flag,
 * the company name and the account id. The properties read and write these through the base
 * record's typed field accessors, keyed by the public name constants.
 * SyncedContactMappingPersistence also uses those constants as column names. SetFields copies the
 * three values from a matched Outlook contact and server contact, and ToString appends company and
 * account id to the base text.
 */
using System.Globalization;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Util.Common;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class represents a mapping between a salesforce record and an Outlook record.
    /// </summary>
    public class SyncedContactMappingItem : SyncedMappingItem
    {
        /// <summary>
        /// These names are the field keys here and the column names in
        /// SyncedContactMappingPersistence's table and query, so renaming one changes both.
        /// </summary>
        public const string IsPersonAccountField = "IsPersonAccount";
        public const string CompanyNameField = "CompanyName";
        public const string AccountIdField = "AccountId";
        
        /// <summary>
        /// Both ids are null, and the base constructor sets an id field only when IsNotNull holds,
        /// so the item starts with both id fields unset.
        /// </summary>
        public SyncedContactMappingItem()
            : this(null, null)
        {
        }

        public SyncedContactMappingItem(TellerixRecordId tellerixId, OLRecordId entryId)
            : base(
            DatabaseRecordType.SyncedContactMapping,
            tellerixId,
            entryId)
        {
        }

        public SyncedContactMappingItem(
            TellerixRecordId tellerixId,
            OLRecordId entryId,
            string tellerixDisplayName,
            string outlookDisplayName)
            : base(
                DatabaseRecordType.SyncedContactMapping,
                tellerixId,
                entryId,
                tellerixDisplayName,
                outlookDisplayName)
        {
        }

        public bool IsPersonAccount
        {
            get
            {
                // A missing stored value reads as false, so an item whose flag was never set
                // reports not a person account.
                bool? res = GetBoolean(SyncedContactMappingItem.IsPersonAccountField);
                return !res.HasValue ? false : res.Value;
            }

            set
            {
                SetBoolean(SyncedContactMappingItem.IsPersonAccountField, value);
            }
        }

        public string CompanyName
        {
            get
            {
                return GetString(SyncedContactMappingItem.CompanyNameField);
            }

            set
            {
                // A null company name is stored as an empty string rather than null.
                SetString(SyncedContactMappingItem.CompanyNameField, value ?? string.Empty);
            }
        }

        public TellerixRecordId AccountId
        {
            get
            {
                return GetFieldAsTellerixRecordId(SyncedContactMappingItem.AccountIdField);
            }

            set
            {
                SetFieldAsTellerixRecordId(SyncedContactMappingItem.AccountIdField, value);
            }
        }

        public override string ToString()
        {
            // The company name and account id follow the base text, separated by commas, and a
            // null account id is written as an empty part.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0},{1},{2}",
                base.ToString(),
                this.CompanyName ?? string.Empty,
                this.AccountId == null ? string.Empty : this.AccountId.ToString());
        }

        public override void SetFields(IOLRecord outlookRecord, ITellerixRecord tellerixRecord)
        {
            // Callers must pass an Outlook contact and a server contact, because the as casts give
            // null for any other record type.
            IOLContact _contact = outlookRecord as IOLContact;
            ITellerixContact _tellerixContact = tellerixRecord as ITellerixContact;
            CompanyName = _contact.CompanyName;
            AccountId = _tellerixContact.AccountId;
            IsPersonAccount = _tellerixContact.IsPersonAccount;
        }
    }
}
