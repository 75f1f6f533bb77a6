 /*
  * Converts contacts between Outlook and Tellerix through field mappings, adding contact-specific
  * rules on top of the base converter. The Outlook CompanyName is never copied to Tellerix. In the
  * other direction, the Tellerix ACCOUNTID field becomes the Outlook CompanyName through a name
  * lookup in a local account store, and ISPERSONACCOUNT is not copied at all. When isB2IOrg is
  * set, converted contacts get IsPersonAccount false, and updates restore the flag from the
  * mapping. The instance owns the account store and releases it on Dispose.
  */
 using System;
using System.Collections.Generic;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Util.Common;
using Tellerix.Common;
using Tellerix.Configuration.Server;

namespace Tellerix.Synchronization
{
    /// <remarks>
    /// ContactConverter class provides Converter functionality for FieldMapping Based Contact Converter. 
    /// </remarks>
    public class ContactRecordConverter : FieldMappingRecordConverter, IDisposable
    {
        #region members

        /// <summary>
        /// Local account store read by LookupExistingAccountNameById. It is created in the
        /// constructor and released in Dispose.
        /// </summary>
        private TellerixAccountPersistenceManager accountReplicationPersistance;
        /// <summary>
        /// Stays false unless the two-argument constructor sets it.
        /// </summary>
        private bool isB2IOrg;
        #endregion

        public ContactRecordConverter(IEnumerable<FieldMapping> fieldMappings)
            : base  (OutlookEntityMapping.GetOutlookEntityType(
                                        Common.Configuration.TellerixOlEntityType.Contact),  
                              TellerixEntityMapping.GetTellerixEntityType(
                                        Common.Configuration.TellerixOlEntityType.Contact),  
                              fieldMappings)
        {            
            accountReplicationPersistance = new TellerixAccountPersistenceManager();
        }

        /// <summary>
        /// Chains to the first constructor, so the account store is created in both cases.
        /// </summary>
        public ContactRecordConverter(IEnumerable<FieldMapping> fieldMappings, bool isB2IOrg)
            : this(fieldMappings)
        {
            this.isB2IOrg = isB2IOrg;
        }
        public override ITellerixRecord ConvertToTellerixRecord(IOLRecord outlookRecord)
        {
            ITellerixContact convertedTellerixContact = base.ConvertToTellerixRecord(outlookRecord) as ITellerixContact;

            // Enforce that all new contacts in a B2I Org are individuals(not person accounts)
            if (isB2IOrg)
            {
                convertedTellerixContact.IsPersonAccount = false;
            }

            return convertedTellerixContact;
        }

        public override void UpdateSalesforceRecordFromRecordMapping(ITellerixRecord record, SyncedMappingItem recordMapping)
        {
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(recordMapping, "recordMapping");

            base.UpdateSalesforceRecordFromRecordMapping(record, recordMapping);

            SyncedContactMappingItem contactMapping = recordMapping as SyncedContactMappingItem;

            TellerixContact tellerixContact = record as TellerixContact;
            // AccountId is restored from the mapping only when one was stored; a null mapping
            // value leaves the record's current AccountId untouched.
            if (contactMapping.AccountId != null)
            {
                tellerixContact.AccountId = contactMapping.AccountId;
            }

            if (isB2IOrg)
            {
                // In B2I orgs, the person-account flag from the last sync is copied back onto the
                // update.
                tellerixContact.IsPersonAccount = contactMapping.IsPersonAccount;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing false, nothing is released.
            if (!disposing)
                return;

            accountReplicationPersistance.Dispose();
        }

        protected override void CopyFieldOutlookToTellerix(IFieldValueStore sourceRecord, IFieldValueStore destinationRecord, FieldMapping fieldMapping)
        {
            ErrorCheck.NotNull(sourceRecord, "sourceRecord");
            ErrorCheck.NotNull(destinationRecord, "destinationRecord");
            ErrorCheck.NotNull(fieldMapping, "fieldMapping");


            string sourceFieldName = fieldMapping.clientName;

             // we need to ensure that we don't set the companyname field as it is a read only field 
            switch (sourceFieldName.ToUpperInvariant())
            {
                // CompanyName is never copied to Tellerix directly; the account link is set
                // separately through account association.
                case "COMPANYNAME":
                    break;

                default:
                    base.CopyFieldOutlookToTellerix(sourceRecord, destinationRecord, fieldMapping);
                    break;
            }
        }

        protected override void CopyFieldTellerixToOutlook(IFieldValueStore sourceRecord, IFieldValueStore destinationRecord, FieldMapping fieldMapping)
        {
            ErrorCheck.NotNull(sourceRecord, "sourceRecord");
            ErrorCheck.NotNull(destinationRecord, "destinationRecord");
            ErrorCheck.NotNull(fieldMapping, "fieldMapping");

            TellerixContact tellerixContact;
            OLContact olContact;

            string targetFieldName = fieldMapping.name;

            // The switch keys on the Tellerix-side field name, upper-cased so that letter case in
            // the mapping does not matter.
            switch (targetFieldName.ToUpperInvariant())
            {
                // Do not copy this field as it has no outlook equivalent
                case "ISPERSONACCOUNT":
                    break;

                // Copy the account name to the company name field
                case "ACCOUNTID":
                    tellerixContact = sourceRecord as TellerixContact;
                    olContact = destinationRecord as OLContact;
                    ErrorCheck.Assert(tellerixContact != null, "ContactRecordConverter got non Contact Record for TELLERIX");
                    ErrorCheck.Assert(olContact != null, "ContactRecordConverter got non Contact Record for Putlook");

                    // A null AccountId gives an empty CompanyName, not a removal mark.
                    olContact.CompanyName = (null != tellerixContact.AccountId) ? LookupExistingAccountNameById(tellerixContact.AccountId) : String.Empty;

                    break;

                default:
                    base.CopyFieldTellerixToOutlook(sourceRecord, destinationRecord, fieldMapping);
                    break;
            }
        }

        /// <summary>
        /// Returns an empty string when the account is missing from the local store or has no name,
        /// so an unknown account clears the Outlook company name.
        /// </summary>
        private string LookupExistingAccountNameById(TellerixRecordId accountId)
        {
            ITellerixAccount account = accountReplicationPersistance.GetItem(accountId);

            if (account != null && string.IsNullOrEmpty(account.AccountName) == false)
            {
                return account.AccountName;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
