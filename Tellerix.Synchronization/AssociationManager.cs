 /*
  * Links Tellerix contacts to accounts using the Outlook CompanyName field, after a sync pass has
  * stored its changes. AssociateTellerixCreates hands every created contact to
  * AssociateContactCompanyNameField. AssociateTellerixUpdates first filters updated contacts
  * against MatchResults and the stored mapping items. The shared routine builds one
  * TellerixAccount per non-blank company name and sends them all in a single tellerixSession.Match
  * call; each result either stamps an AccountId on the Tellerix contact or stores an association
  * queue item keyed by the contact id. The two Apply methods later check those queue items and the
  * update-conflict lists to decide which AccountId or CompanyName goes out. MatchResults must be
  * set before AssociateTellerixUpdates runs, because it is read without a null check; Dispose
  * releases the queue store this instance owns.
  */
 using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using log4net;
using Tellerix.Common.Configuration;
using Tellerix.Configuration.Server;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Server.ClientSync;
using Tellerix.Util.Common;
using Tellerix.Synchronization.Properties;

namespace Tellerix.Synchronization
{
    public class AssociationManager : IDisposable
    {
        /// <summary>
        /// Holds the contacts whose association succeeded. AssociateContactCompanyNameField adds
        /// each Tellerix contact together with its Outlook contact, so both lists grow in step and
        /// the same index refers to the same contact.
        /// </summary>
        internal class AssociationResults
        {
            private IList<IOLRecord> outlookChangedRecords;
            private IList<ITellerixRecord> tellerixChangedRecords;

            /// <summary>
            /// The lists start empty rather than null, so callers can Add to them and count them
            /// straight away.
            /// </summary>
            internal AssociationResults()
            {
                tellerixChangedRecords = new List<ITellerixRecord>();
                outlookChangedRecords = new List<IOLRecord>();
            }

            public IList<IOLRecord> OutlookChangedRecords
            {
                get
                {
                    return outlookChangedRecords;
                }
                set
                {
                    outlookChangedRecords = value;
                }
            }

            public IList<ITellerixRecord> TellerixChangedRecords
            {
                get
                {
                    return tellerixChangedRecords;
                }
                set
                {
                    tellerixChangedRecords = value;
                }
            }

        }

        [SuppressMessage("Microsoft.Performance", "CA1823", Justification = "part of the design")]
        private readonly TellerixOlEntityType syncEntityType;
        [SuppressMessage("Microsoft.Performance", "CA1823", Justification = "part of the design")]
        private readonly SyncDirection syncDirection;
        private readonly ITellerixSession tellerixSession;
        /// <summary>
        /// Set by the caller through the MatchResults property. AssociateTellerixUpdates reads its
        /// MatchList and MobileMarkedRecordIsPersonAccountList.
        /// </summary>
        private MatchResults matchResults;
        private ILog logger;
        /// <summary>
        /// Looked up by Tellerix contact id to get the CompanyName and AccountId stored at the last
        /// sync, when the conflict lists do not settle the outcome.
        /// </summary>
        private SyncedMappingItemPersistence mappingPersistence;
        /// <summary>
        /// Created and owned by this instance and released in Dispose(bool). It holds the queue
        /// items written when Match returns an association queue item id instead of an account id,
        /// and it is looked up by parent contact id.
        /// </summary>
        private TellerixAssociationQueueReplicationPersistence associationQueuePersistence = new TellerixAssociationQueueReplicationPersistence();

        /// <summary>
        /// Set by Dispose(bool) and tested by CheckObjectDisposed.
        /// </summary>
        private bool disposed = false;

        internal AssociationManager(
            TellerixOlEntityType syncEntityType,
            SyncDirection syncDirection,
            ITellerixSession tellerixSession,
            ILog logger,
            SyncedMappingItemPersistence mappingPersistence)
        {
            this.syncEntityType = syncEntityType;
            this.syncDirection = syncDirection;
            this.tellerixSession = tellerixSession;
            this.mappingPersistence = mappingPersistence;
            this.logger = logger;
        }

        internal MatchResults MatchResults
        {
            get
            {
                return matchResults;
            }

            set
            {
                matchResults = value;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        
        #endregion

        #region Implementation Entry Point
        /// <summary>
        /// Creates are always associated; updates are filtered first in AssociateTellerixUpdates.
        /// </summary>
        internal AssociationResults AssociateTellerixCreates(IList<IOLRecord> successfulCreatesFromOutlook
            , IList<ITellerixRecord> successfulCreatesInTellerix, IDictionary<OLRecordId, SyncedMappingItem> mappedIdList)
        {
            // mappedIdList must contain every Outlook contact whose CompanyName is not blank,
            // because the shared routine indexes it directly and throws KeyNotFoundException on a
            // missing id.
            return AssociateContactCompanyNameField(successfulCreatesFromOutlook, successfulCreatesInTellerix, mappedIdList);
        }

        //parameters are lists of Created/Updated/Deleted records that were successfully persisted on the destination
        //which is being associated.
        //successfulChangesFromOutlook - list of olrecords containing 'link' information
        //successfulChangesInTellerix - list of sfdcrecords that need updating based on the links - NOTE: these are no persisted in TELLERIX
        //This method should make the 'link' in the data appropriately on the tellerix recordsList
        internal AssociationResults AssociateTellerixUpdates(IList<IOLRecord> successfulUpdatesFromOutlook
            , IList<ITellerixRecord> successfulUpdatesInTellerix, Dictionary<OLRecordId, SyncedMappingItem> mappedIdList)
        {
            IList<IOLRecord> recordsToAssociate = new List<IOLRecord>();
            // Holds the keys of MatchResults.MatchList as id strings, for the membership test in
            // the filter below.
            List<string> salesforceIdList = new List<string>();

            foreach (var idPairs in matchResults.MatchList)
            {
                salesforceIdList.Add(idPairs.Key.Id.ToString());
            }

            // Built only when a contact marked as a person account needs its Tellerix record.
            Dictionary<string, ITellerixRecord> tellerixRecordDictionary = null;
            // The foreach cast requires every record to be an IOLContact; any other record type
            // throws InvalidCastException.
            foreach (IOLContact record in successfulUpdatesFromOutlook)
            {
                // A contact whose CompanyName IsNull has nothing to associate, so it is skipped.
                if (record.CompanyName.IsNull())
                    continue;
 
                SyncedMappingItem mappedItem = null;
                // A contact without a mapping item has no last-synced state to compare against, so
                // it is skipped as well.
                if(!mappedIdList.TryGetValue(record.Id, out mappedItem))
                    continue;

                // The filter below reads mappedContactItem without a null check, so mapping items
                // for contacts are expected to be SyncedContactMappingItem.
                SyncedContactMappingItem mappedContactItem = mappedItem as SyncedContactMappingItem;

                bool isPersonAccount = false;
                // if not in the list its not modified in mobile and the IsPersonAccount field would be set to false.
                // Get the value from the last time if not modified in mobile

                bool isMarked = true;
                // A hit means mobile marked the person-account flag during this pass: isMarked
                // stays true and forces association unless the flag is true. A miss falls back to
                // the flag stored at the last sync and clears isMarked.
                if (!this.MatchResults.MobileMarkedRecordIsPersonAccountList.TryGetValue(mappedItem.SalesforceId, out isPersonAccount))
                {
                    isMarked = false;
                    isPersonAccount = mappedContactItem.IsPersonAccount;
                }
                else
                {
                    // For a contact marked as a person account, the matching Tellerix contact in
                    // this batch gets IsPersonAccount set to true. Because isPersonAccount is then
                    // true, the filter below leaves the contact out of association.
                    if (isPersonAccount)
                    {
                        // do the association all over again if the account was marked as personal
                        // So that the Contact Name can be added to the Account

                        if (tellerixRecordDictionary == null)
                        {
                            // Keyed by Tellerix id string. Add throws if
                            // successfulUpdatesInTellerix holds the same id twice.
                            tellerixRecordDictionary = new Dictionary<string, ITellerixRecord>();
                            foreach (ITellerixRecord record_ in successfulUpdatesInTellerix)
                            {
                                tellerixRecordDictionary.Add(record_.Id.ToString(), record_);
                            }
                        }

                        // Throws KeyNotFoundException if the contact is not among the successful
                        // Tellerix updates.
                        TellerixContact tellerixContact = tellerixRecordDictionary[mappedItem.SalesforceId.ToString()] as TellerixContact;
                        tellerixContact.IsPersonAccount = true;
                    }
                }

                // do not associate if the contact is a Person Account
                if (!isPersonAccount && (isMarked || mappedContactItem.CompanyName == null ||
                    !(record.CompanyName.Equals(mappedContactItem.CompanyName)) ||
                    salesforceIdList.Contains(record.Id.ToString())))
                {
                    // A contact is added only when it is not a person account and at least one of
                    // these holds: it was marked this pass, no company name is stored for it, its
                    // company name differs from the stored one, or its id is in salesforceIdList.
                    // Example: stored "Acme", Outlook "Acme Ltd", not marked, not a person
                    // account: the names differ, so the contact is associated.
                    recordsToAssociate.Add(record);
                }
            }

            // Only the filtered contacts are sent to Match, but every successful Tellerix update
            // is passed so each contact can still be found by its id.
            return AssociateContactCompanyNameField(recordsToAssociate, successfulUpdatesInTellerix, mappedIdList);
        }


        /// <summary>
        /// Decides for each outgoing Tellerix contact whether its AccountId is reset from conflict
        /// or mapping data. This happens when a queue item exists for the contact. It also happens
        /// when the contact is in an Outlook-update/Tellerix-update conflict and the Outlook
        /// company name is empty or differs from the mapped one.
        /// </summary>
        internal void ApplyUpdatesToTellerixCheckAccountId(IList<ITellerixRecord> tellerixRecords, ConflictRecords conflicts)
        {
            // Indexes the Tellerix side (Second) of the conflict pairs by id string. Add throws if
            // the same id appears twice.
            Dictionary<string, ITellerixContact> conflictTellerixRecords = new Dictionary<string, ITellerixContact>(conflicts.OutlookUpdateTellerixUpdateConflictsList.Count);
            foreach (ITellerixRecord record in conflicts.OutlookUpdateTellerixUpdateConflictsList.Second)
            {
                conflictTellerixRecords.Add(record.Id.ToString(), record as TellerixContact);
            }

            foreach (ITellerixRecord tellerixRecord in tellerixRecords)
            {
                // A queue item for this contact forces the account id to be applied without
                // further checks.
                bool makeAssociationQueueCall = (null != associationQueuePersistence.GetItemByParentId(tellerixRecord.Id)) ;
                SyncedContactMappingItem mappedContactRecord = null;

                //check if CompanyName in Outlook was updated
                if (false == makeAssociationQueueCall)
                {
                    IOLRecord conflictOutlookRecord = null;
                    ITellerixContact conflictTellerixRecord = null;
                    
                    //lookup tellerixRecord in conflict list to get corresponding updated data
                    if (conflictTellerixRecords.TryGetValue(tellerixRecord.Id.ToString(), out conflictTellerixRecord)
                        && conflicts.OutlookUpdateTellerixUpdateConflictsList.TryGetBySecond(conflictTellerixRecord, out conflictOutlookRecord))
                    {
                        // Cast without a null check, so the Outlook side of a conflict is expected
                        // to be a contact.
                        IOLContact conflictOutlookContact = conflictOutlookRecord as IOLContact;

                        //empty or previously non-existent company name handling
                        if (String.IsNullOrEmpty(conflictOutlookContact.CompanyName))
                        {
                            // An empty Outlook company name counts as a change.
                            makeAssociationQueueCall = true;
                        }
                        else
                        {
                            //check if anything changed by comparing CompanyName values from the mapping table
                            mappedContactRecord = mappingPersistence.GetItem(tellerixRecord.Id) as SyncedContactMappingItem;
                            // The mapping item fetched here is reused below. It is dereferenced,
                            // so a mapping must exist for the contact.
                            if (!conflictOutlookContact.CompanyName.Equals(mappedContactRecord.CompanyName))
                            {
                                makeAssociationQueueCall = true;
                            }
                        }
                    }
                }

                if (makeAssociationQueueCall)
                {
                    ITellerixContact conflictTellerixContact = null;
                    TellerixRecordId accountId = null;
                    
                    // The account id from the conflict's Tellerix side wins; otherwise the id
                    // stored in the mapping is used.
                    if (conflictTellerixRecords.TryGetValue(tellerixRecord.Id.ToString(), out conflictTellerixContact))
                    {
                        accountId = conflictTellerixContact.AccountId;
                    }
                    else
                    {
                        // Fetch the mapping item only if the company-name check above did not
                        // already load it.
                        if (mappedContactRecord == null)
                        {
                            mappedContactRecord = mappingPersistence.GetItem(tellerixRecord.Id) as SyncedContactMappingItem;
                        }
                        accountId = mappedContactRecord.AccountId;
                    }

                    TellerixContact tellerixContact = tellerixRecord as TellerixContact;

                    // A null account id removes the link. ACCOUNTID is marked for removal only
                    // while the outgoing contact still carries a value, so a field that is already
                    // empty is left alone.
                    if(accountId.IsNull())
                    {
                        //set field accountId to be removed, because we want to un-associate this contact from the account.
                        if (tellerixContact.AccountId.IsNotNull())
                        {
                            tellerixContact.SetFieldToBeRemoved("ACCOUNTID");
                        }
                    }
                    else
                    {
                        tellerixContact.AccountId = accountId;
                    }
                }//if (makeAssociationQueueCall)
            }//foreach (ITellerixRecord tellerixRecord in tellerixRecords)
         }//ApplyUpdatesToTellerixCheckAccountId

        /// <summary>
        /// Works like ApplyUpdatesToTellerixCheckAccountId, but for Outlook. For each contact with
        /// a queue item, CompanyName is taken from the Outlook side (First) of a conflict when
        /// there is one, and otherwise from the mapping item.
        /// </summary>
        internal void ApplyUpdateToOutlookCheckAQI(List<IOLRecord> outlookRecords, ConflictRecords conflicts, Dictionary<OLRecordId, SyncedMappingItem> updateInOutlookMappedIdList)
        {
            Dictionary<string, IOLContact> conflictOutlookRecords = new Dictionary<string, IOLContact>(conflicts.OutlookUpdateTellerixUpdateConflictsList.Count);
            foreach (IOLRecord record in conflicts.OutlookUpdateTellerixUpdateConflictsList.First)
            {
                conflictOutlookRecords.Add(record.Id.ToString(), record as OLContact);
            }

            foreach (IOLRecord outlookRecord in outlookRecords)
            {
                // The indexer throws KeyNotFoundException when an Outlook record has no entry in
                // updateInOutlookMappedIdList.
                SyncedContactMappingItem mappedContactRecord = updateInOutlookMappedIdList[outlookRecord.Id] as SyncedContactMappingItem;
                // Only contacts with a queue item are adjusted; all others keep the values already
                // converted.
                if (null != associationQueuePersistence.GetItemByParentId(mappedContactRecord.SalesforceId)) //check if should make AQI effected call
                {
                    IOLContact conflictOutlookContact = null;
                    string companyName = null;

                    //lookup outlookRecord in conflict list for updated data
                    if (conflictOutlookRecords.TryGetValue(outlookRecord.Id.ToString(), out conflictOutlookContact))
                    {
                        companyName = conflictOutlookContact.CompanyName;
                    }
                    else
                    {
                        companyName = mappedContactRecord.CompanyName;
                    }

                    OLContact oLContact = outlookRecord as OLContact;
                    
                    //because of a bug in Outlook we need to mark companyName as deleted if its value is null instead of setting it to null
                    if (companyName.IsNull())
                    {
                        // A null company name is expressed by marking COMPANYNAME for removal, and
                        // only when the record currently has a value.
                        if (oLContact.CompanyName.IsNotNull())
                        {
                            //mark field CompanyName as 'to be removed'
                            oLContact.SetFieldToBeRemoved("COMPANYNAME");
                        }
                    }
                    else
                    {
                        //set companyName value
                        oLContact.CompanyName = companyName;
                    }
                }//if (null != associationQueuePersistence.GetItemByParentId(mappedContactRecord.SalesforceId))
            }//foreach (IOLRecord outlookRecord in outlookRecords)
        }//ApplyUpdateToOutlookCheckAQI

        /// <summary>
        /// With bothTypes true, the queue store is released and set to null, so a second Dispose
        /// skips it. The disposed flag is set in either case.
        /// </summary>
        protected virtual void Dispose(bool bothTypes)
        {
            if (bothTypes)
            {
                if (null != associationQueuePersistence)
                {
                    associationQueuePersistence.Dispose();
                    associationQueuePersistence = null;
                }
            }
            disposed = true;
        }

        protected void CheckObjectDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException("AssociationManager");
        }

        /// <summary>
        /// Builds three parallel lists indexed alike: the accounts to match, the contact ids and
        /// the Outlook contacts. The Match results are then read by index, so result i is handled
        /// as the answer for entry i of all three lists.
        /// </summary>
        private AssociationResults AssociateContactCompanyNameField(IList<IOLRecord> successfulChangesFromOutlook,
                                                                   IList<ITellerixRecord> successfulChangesInTellerix,
                                                                   IDictionary<OLRecordId, SyncedMappingItem> mappedIdList)
        {
            AssociationResults associationResults = new AssociationResults();

            //association fields
            List<string> salesforceIdsWithUpdatedCompanyField = new List<string>();

            //make association server call
            IList<ITellerixRecord> tellerixAccountListToUpdate = new List<ITellerixRecord>();
            List<IOLRecord> olContactList = new List<IOLRecord>();
            // create a bunch of Accounts from the Company Name field on Contact
            foreach (IOLContact currentContact in successfulChangesFromOutlook)
            {
                // A blank or whitespace-only company name adds no account and no Match entry.
                if (!(string.IsNullOrWhiteSpace(currentContact.CompanyName)))
                {
                    TellerixRecordId recordId = mappedIdList[currentContact.Id].SalesforceId;
                    TellerixAccount currentAccount = new TellerixAccount();
                    currentAccount.AccountName = currentContact.CompanyName;
                    tellerixAccountListToUpdate.Add(currentAccount);
                    salesforceIdsWithUpdatedCompanyField.Add(recordId.ToString());
                    olContactList.Add(currentContact);

                    // Any existing queue item for this contact is dropped before the new Match
                    // request. The result handling below may add a fresh one.
                    TellerixAssociationQueueItem associationQueueItem = associationQueuePersistence.GetItemByParentId(recordId);
                    if (null != associationQueueItem)
                    {
                        associationQueuePersistence.RemoveItem(associationQueueItem.Id);
                    }
                }
            }

            // When no contact qualifies there is no server call, and the results come back empty.
            if (salesforceIdsWithUpdatedCompanyField.Count > 0)
            {
                // Add throws on a duplicate Tellerix id.
                Dictionary<string, ITellerixRecord> tellerixRecordDictionary = new Dictionary<string, ITellerixRecord>();
                foreach (ITellerixRecord record in successfulChangesInTellerix)
                {
                    tellerixRecordDictionary.Add(record.Id.ToString(), record);
                }

                //performing server call to associate Account with a Contact
                LandanorMatchResult[] accountAssociationResultArray =
                    tellerixSession.Match(tellerixAccountListToUpdate, salesforceIdsWithUpdatedCompanyField.ToArray());
                for (int i = 0; i < accountAssociationResultArray.Length; i++)
                {
                    LandanorMatchResult matchResult = accountAssociationResultArray[i];
                    // A failure is only logged, with the first error message if there is one. The
                    // contact is left unchanged and is not added to the results.
                    if (!matchResult.success)
                    {
                        string errorDescription = (matchResult.errors.Length > 0) ? matchResult.errors[0].message : string.Empty;
                        logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.AccountAssociationError, (tellerixAccountListToUpdate[i] as ITellerixAccount).AccountName, errorDescription);
                    }
                    else if ((!string.IsNullOrEmpty(matchResult.id)))
                    {
                        // Direct indexer, so this throws if the contact is not among
                        // successfulChangesInTellerix.
                        ITellerixContact tellerixContact = tellerixRecordDictionary[salesforceIdsWithUpdatedCompanyField[i]] as ITellerixContact;
                        tellerixContact.AccountId = new TellerixRecordId(matchResult.id);
                        associationResults.TellerixChangedRecords.Add(tellerixContact);
                        associationResults.OutlookChangedRecords.Add(olContactList[i]);                        
                    }
                    else if (!string.IsNullOrEmpty(matchResult.associationQueueItemId)) // Insert/Update a AQI purpose
                    {
                        // No account id but a queue item id: it is stored locally with the company
                        // name, the session user as owner, the contact as parent and a UtcNow
                        // SystemModstamp. Later calls to the Apply methods find it by parent id.
                        TellerixAssociationQueueItem onDemandItem = new TellerixAssociationQueueItem(new TellerixRecordId(matchResult.associationQueueItemId));
                        onDemandItem.AssociationData = (tellerixAccountListToUpdate[i] as TellerixAccount).AccountName;
                        onDemandItem.Owner = new TellerixRecordId(tellerixSession.UserId);
                        onDemandItem.Parent = new TellerixRecordId(salesforceIdsWithUpdatedCompanyField[i]);
                        onDemandItem.SetDateTime("SystemModstamp", DateTime.UtcNow);
                        associationQueuePersistence.UpdateOrInsertItem(onDemandItem);
                    }
                }
            }

            // Contains only contacts whose Match returned an account id.
            return associationResults;
        }
        #endregion
    }
}
