/*
 * Pairs Outlook contacts with server contacts and records the outcome in a MatchResults. In
 * two-way sync, Outlook contacts whose e-mail no other Outlook contact shares go in one batch to
 * the server's Match call, and each returned id is paired with its contact unless that id is
 * already mapped or already claimed in the batch. Contacts without e-mail, with a shared e-mail,
 * or left unpaired go to the ignore list, which is then matched client-side against the server
 * records not yet claimed. Client-side matching buckets Outlook contacts by hashed e-mail or names
 * and confirms each candidate field by field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Tellerix.Common;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Server;
using Tellerix.Server.ClientSync;
using Tellerix.Common.Configuration;
using Tellerix.Synchronization.Properties;
using Tellerix.Util.Common;
using Tellerix.Outlook;
using log4net;

namespace Tellerix.Synchronization
{
    public class ContactRecordMatcher : RecordMatcher
    {
        /// <summary>
        /// Fixes the entity type to Contact for the base matcher; RecordMatcherFactory builds it
        /// for TellerixOlEntityType.Contact.
        /// </summary>
        internal ContactRecordMatcher(SyncDirection syncDirection, ITellerixSession tellerixSession, IOLSession outlookSession, IList<IOLSyncFolderConfiguration> syncFolders, SyncedMappingItemPersistence mappingPersistence, ILog logger)
                                    : base(TellerixOlEntityType.Contact, syncDirection, tellerixSession, outlookSession, syncFolders, mappingPersistence, logger)
        {
        }

        /// <summary>
        /// Runs two passes: a server-side Match on Outlook contacts with a unique e-mail, then a
        /// client-side match of everything left in IgnoreOutlookRecordsList against server records
        /// the first pass did not claim. The returned MatchList holds pairs from both passes, and
        /// IgnoreOutlookRecordsList keeps only the Outlook contacts that neither pass paired.
        /// </summary>
        protected override MatchResults MatchSyncBothWays(MatchParameters matchParameters)
        {
            // we match server-side first and then client-side only if needed
            MatchResults resultList = new MatchResults();
            // With no Outlook records the result is empty even when server records were passed, so
            // nothing is marked or retrieved from the server.
            if (matchParameters.OutlookRecords.Count == 0)
            {
                // nothing to match                
                return resultList;
            }

            List<ITellerixRecord> emailOnlySalesForceRecordsToMatch = new List<ITellerixRecord>();
            // indices to emailOnlyOutlookRecordsToMatch should match emailOnlySalesForceRecordsToMatch
            // (this allows direct mapping from one to the other).
            List<IOLRecord> emailOnlyOutlookRecordsToMatch = new List<IOLRecord>();

            Dictionary<string, IOLContact> emailHashMap = new Dictionary<string, IOLContact>();
            foreach (IOLContact outlookRecord in matchParameters.OutlookRecords)
            {
                var email = TrimEmailAddress(outlookRecord.Email);
                if (string.IsNullOrEmpty(email))
                {
                    // A null id means no server record is known for this Outlook contact; the
                    // client-side pass may still pair it later.
                    resultList.IgnoreOutlookRecordsList.Add(outlookRecord, null);
                    continue;
                }

                if (!emailHashMap.ContainsKey(email))
                {
                    emailHashMap[email] = outlookRecord;
                }
                else
                {
                    // if we have multiple records with the same email, we can't match them
                    resultList.IgnoreOutlookRecordsList.Add(outlookRecord, null);
                    // first occurrence was already added as a possible match, but the second one broke the match...
                    // so we need to sync that first record as if it didn't have email.
                    IOLContact alreadySeenDuplicate = emailHashMap[email];
                    // The null check keeps the first contact from being added again when a third
                    // contact with the same e-mail arrives, which Dictionary.Add would reject by
                    // throwing.
                    if (alreadySeenDuplicate != null)
                    {
                        Logger.DebugFormat("Contacts matching: duplicate Outlook e-mail address found [{0}].", email);
                        resultList.IgnoreOutlookRecordsList.Add(alreadySeenDuplicate, null);
                        emailHashMap[email] = null; // replace contact with dummy, used for filtering of duplicates
                    }
                }
            }

            Dictionary<string, string> duplicateEmailAddressesInOutlookRecords = new Dictionary<string, string>();
            foreach (var kv in emailHashMap)
            {
                var outlookRecord = kv.Value;

                // we're not interested in duplicate emails we've marked for ignore
                if (outlookRecord == null)
                {
                    // E-mails shared by several Outlook contacts are handed to the client-side
                    // pass, which then keys those contacts by e-mail plus first and last name
                    // instead of by e-mail alone.
                    duplicateEmailAddressesInOutlookRecords.Add(kv.Key, string.Empty);
                    continue;
                }


                // Each probe is a new server contact carrying only the Outlook e-mail as typed,
                // untrimmed; the normalized form serves only as the dictionary key. Probe and
                // Outlook record are appended together, so their positions in the two lists stay
                // equal.
                var tellerixRecord = TellerixRecordFactory.Create(TellerixEntityType.Contact) as TellerixContact;
                tellerixRecord.Email = outlookRecord.Email;
                emailOnlySalesForceRecordsToMatch.Add(tellerixRecord);
                emailOnlyOutlookRecordsToMatch.Add(outlookRecord);
            }

            // retrieve records already mapped in this sf org
            IDictionary<TellerixRecordId, TellerixRecordId> alreadyMappedSfRecords = MappingPersistence.GetAllMappedTellerixIds();

            // Holds the server ids claimed during this call; together with the persisted mappings,
            // it keeps the server-side pass from pairing one server id with two Outlook contacts.
            var alreadySeenSfRecords = new Dictionary<TellerixRecordId, TellerixRecordId>();

            // Limitation: here will be contacts # server-side matched, even if they don't belong to the
            // set to be matched. If salesforce contained too many duplicates for a particular outlook
            // record, then it might happen that some contact from salesforce that wasn't included into
            // the set will be the one matched.
            if (emailOnlySalesForceRecordsToMatch.Count > 0)
            {
                // Indexes the server records in the current sync set by id, so a match can reuse
                // the full record instead of a stub; a repeated id keeps the last record.
                Dictionary<TellerixRecordId, ITellerixRecord> fullSfRecordMap = new Dictionary<TellerixRecordId, ITellerixRecord>();
                foreach (ITellerixRecord contact in matchParameters.TellerixRecords)
                {
                    fullSfRecordMap[contact.Id] = contact;
                }

                // first off, lets just match email only records server side
                var matchResults = TellerixSession.Match<LandanorMatchResult>(emailOnlySalesForceRecordsToMatch, true);

                // A null batch result returns at once, before the client-side pass, so the result
                // holds only the ignore list built so far (contacts without e-mail or with a
                // shared e-mail) and no matches.
                if (matchResults == null)
                {
                    return resultList;
                }

                // Results are taken by position: result i belongs to
                // emailOnlyOutlookRecordsToMatch[i], so Match must return one result per probe, in
                // the order the probes were sent.
                for (int i = 0; i < matchResults.Length; i++)
                {
                    var result = matchResults[i];
                    // A failed probe is logged with its first error message, or an empty one, and
                    // its Outlook contact goes to the ignore list so the client-side pass can
                    // still try it.
                    if (!result.success)
                    {
                        var msg = string.Format(CultureInfo.InvariantCulture, Resources.LandanorMatchError,
                            this.SyncEntityType,
                            result.errors.Length > 0 ? result.errors[0].message : string.Empty);
                        Logger.Error(msg);
                        resultList.IgnoreOutlookRecordsList.Add(emailOnlyOutlookRecordsToMatch[i], null);
                        continue;
                    }

                    // Success with no id means the server found no matching contact; the Outlook
                    // record waits for the client-side pass with a null id.
                    if (string.IsNullOrEmpty(result.id))
                    {
                        resultList.IgnoreOutlookRecordsList.Add(emailOnlyOutlookRecordsToMatch[i], null);
                        continue;
                    }

                    var outlookRecord = emailOnlyOutlookRecordsToMatch[i] as OLContact;
                    var tellerixRecordId = new TellerixRecordId(result.id);

                    // is this SF ID mapped to some other outlook record?
                    if (alreadyMappedSfRecords.ContainsKey(tellerixRecordId)
                        || alreadySeenSfRecords.ContainsKey(tellerixRecordId))
                    {
                        // this outlook record will remain unmatched
                        resultList.IgnoreOutlookRecordsList.Add(outlookRecord, tellerixRecordId);
                        // The conflicting id is stored with the ignored Outlook record. An id
                        // rejected because it is already persisted is not added to
                        // alreadySeenSfRecords, so that server record, if it is in the sync set,
                        // stays open for client-side matching.
                        continue;
                    }

                    // Claims the id before anything else, so a later result with the same id is
                    // rejected. Example: Outlook contacts with e-mails P and Q both return id 7; P
                    // is paired with 7, and Q goes to the ignore list carrying 7.
                    alreadySeenSfRecords[tellerixRecordId] = tellerixRecordId;

                    // this is an exact mapping between SF record and Outlook record
                    ITellerixRecord tellerixRecord;
                    // The matched server record is outside the current sync set. Its id is added
                    // to MobileMarkedRecordList, and a contact holding only that id takes its
                    // place in MatchList.
                    if (!fullSfRecordMap.TryGetValue(tellerixRecordId, out tellerixRecord))
                    {
                        // the item is not being synced, we need to retrieve it
                        var currentId = new TellerixRecordId(result.id);
                        resultList.MobileMarkedRecordList.Add(currentId);
                        tellerixRecord = TellerixRecordFactory.Create(TellerixEntityType.Contact);
                        tellerixRecord.Id = currentId;
                    }

                    resultList.MatchList[outlookRecord] = tellerixRecord;
                }

                // check person account flag ( so we can see in debug log if some match errors are related to that )
                if (resultList.MobileMarkedRecordList.Count > 0)
                {
                    // We don't always get this information when retrieving in sync session from SF org (e.g. B2C)
                    // and reading this flag can't fail mapping process so we'll just use it for log.
                    if (ContactSyncEngine.IsB2IOrg(TellerixSession, TellerixOlEntityType.Contact))
                    {
                        // Reads only ISPERSONACCOUNT for the ids matched outside the sync set;
                        // entry i of the returned list is taken to belong to
                        // MobileMarkedRecordList[i].
                        var openedTellerixRecords = TellerixSession.Retrieve(new string[] { "ISPERSONACCOUNT" },
                            TellerixEntityType.Contact, resultList.MobileMarkedRecordList);

                        for (int i = 0; i < openedTellerixRecords.Count; ++i)
                        {
                            var openedTellerixRecord = openedTellerixRecords[i];
                            bool isPersonAccount = false;

                            if (openedTellerixRecord == null)
                            {
                                // Guard against missing person account flag for detecting some mapping case later
                                string id = resultList.MobileMarkedRecordList[i].ToString();
                                if (Logger.IsWarnEnabled)
                                    Logger.WarnFormat("Salesforce contact could not be retrieved: {0}", id);

                                // A contact that could not be retrieved is recorded as a person
                                // account rather than left without an entry.
                                isPersonAccount = true;
                            }
                            else
                            {
                                isPersonAccount = ((TellerixContact)openedTellerixRecord).IsPersonAccount;
                            }

                            resultList.MobileMarkedRecordIsPersonAccountList[resultList.MobileMarkedRecordList[i]] = isPersonAccount;
                        }
                    }
                }
            }

            // Undetermined records are those in the sync set that the server-side pass did not
            // claim, including ones whose id was rejected as already persisted. When no probe was
            // sent, all server records are undetermined.
            IList<ITellerixRecord> undeterminedSfRecords = new List<ITellerixRecord>();

            // any other records are undetermined, m,atch them the "expensive" way
            foreach (ITellerixRecord tellerixRecord in matchParameters.TellerixRecords)
            {
                if (!alreadySeenSfRecords.ContainsKey(tellerixRecord.Id))
                {
                    undeterminedSfRecords.Add(tellerixRecord);
                }
            }

            // we'll match them client-side with names, etc.
            MatchResults otherResults = MatchClientSide(new MatchParameters(
                new List<IOLRecord>(resultList.IgnoreOutlookRecordsList.Keys),
                undeterminedSfRecords), duplicateEmailAddressesInOutlookRecords);

            // Client-side pairs move from the ignore list to MatchList. MatchList.Add cannot meet
            // an existing key here, because the client-side input came only from ignore-list keys
            // and the server-side pass never puts a matched record there. The duplicate set from
            // the first pass is reused, so e-mails shared across the whole Outlook input, not just
            // the ignored subset, are keyed with names.
            foreach (var match in otherResults.MatchList)
            {
                resultList.MatchList.Add(match.Key, match.Value);
                resultList.IgnoreOutlookRecordsList.Remove(match.Key);
            }

            return resultList;
        }

        /// <summary>
        /// First finds which normalized e-mails occur more than once among the given Outlook
        /// records, then delegates to the static overload. Example: "a@x", " A@X " and "b@y"
        /// normalize to A@X, A@X and B@Y, so only A@X counts as a duplicate.
        /// </summary>
        protected override MatchResults MatchClientSide(MatchParameters matchParameters)
        {
            Dictionary<string, string> duplicateEmailAddresses = new Dictionary<string, string>();
            Dictionary<string, string> emailAddressesInOutlookRecords = new Dictionary<string, string>();

            foreach (IOLContact olr in matchParameters.OutlookRecords)
            {
                string email = TrimEmailAddress(olr.Email);
                if (!string.IsNullOrEmpty(email))
                {
                    if (!emailAddressesInOutlookRecords.ContainsKey(email))
                    {
                        emailAddressesInOutlookRecords[email] = string.Empty; // some irrelevant data
                    }
                    else
                    {
                        // here we have duplicate email addresses
                        if (!duplicateEmailAddresses.ContainsKey(email))
                            duplicateEmailAddresses[email] = string.Empty; // some irrelevant data
                    }
                }
            }

            return MatchClientSide(matchParameters, duplicateEmailAddresses);
        }

        /// <summary>
        /// Matches Outlook and Salesforce Contacts client-side.
        /// Doesn't sync same Salesforce entries for multiple outlook records
        /// </summary>
        private static MatchResults MatchClientSide(MatchParameters matchParameters,
                                                    IDictionary<string, string> duplicateEmailAddressesInOutlookRecords)
        {
            // Each Outlook record and each server record takes part in at most one pair. Unpaired
            // records are not added to the ignore list, so the result holds only MatchList
            // entries.
            MatchResults matchResults = new MatchResults();

            if (matchParameters.TellerixRecords.Count == 0 || matchParameters.OutlookRecords.Count == 0)
            {
                // nothing to match                
                return matchResults;
            }

            // Outlook contacts are bucketed three ways: a unique e-mail is keyed by the e-mail
            // alone, a shared e-mail by e-mail plus first and last name, and a missing e-mail by
            // names only. Keys are hash codes of concatenated strings, so a bucket only holds
            // candidates, and each candidate is checked again field by field before it is
            // accepted.
            Dictionary<int, List<IOLContact>> outlookRecMapByFirstLastNameWithEmail = new Dictionary<int, List<IOLContact>>();
            Dictionary<int, List<IOLContact>> outlookRecMapByFirstLastNameWithDuplicateEmail = new Dictionary<int, List<IOLContact>>();
            Dictionary<int, List<IOLContact>> outlookRecMapByFirstLastNameWithoutEmail = new Dictionary<int, List<IOLContact>>();
            Dictionary<OLRecordId, string> alreadyMatchedOutlookEntryIds = new Dictionary<OLRecordId, string>();

            foreach (IOLRecord olr in matchParameters.OutlookRecords)
            {
                IOLContact olrContact = (IOLContact)olr;
                string email = TrimEmailAddress(olrContact.Email);
                if (!string.IsNullOrEmpty(email))
                {
                    if (!duplicateEmailAddressesInOutlookRecords.ContainsKey(email))
                    {
                        AddPairToMatchDictionary(outlookRecMapByFirstLastNameWithEmail,
                                                 GetHashCodeForContactMatching(email, string.Empty, string.Empty),
                                                 olrContact);
                    }
                    else
                    {
                        AddPairToMatchDictionary(outlookRecMapByFirstLastNameWithDuplicateEmail,
                                                    GetHashCodeForContactMatching(email, olrContact.FirstName, olrContact.LastName),
                                                    olrContact);
                    }
                }
                else
                {
                    AddPairToMatchDictionary(outlookRecMapByFirstLastNameWithoutEmail,
                                                GetHashCodeForContactMatching(string.Empty, olrContact.FirstName, olrContact.LastName),
                                                olrContact);
                }
            }

            // One persistence manager serves the whole loop and is disposed after it; it is read
            // only for account names in MatchContactFields.
            using (TellerixAccountPersistenceManager accountReplicationPersistance = new TellerixAccountPersistenceManager())
            {
                // Counts the Outlook records still free, so the loop stops once every one has been
                // paired, even if server records remain.
                int unmatchedContactsToBeMatched = matchParameters.OutlookRecords.Count;

                // Server records are processed in list order, and each takes the first free
                // candidate, so an earlier server record wins a contested Outlook contact.
                for (int i = 0; i < matchParameters.TellerixRecords.Count && unmatchedContactsToBeMatched > 0; ++i)
                {
                    var tellerixRecord = matchParameters.TellerixRecords[i];
                    var tellerixContact = tellerixRecord as ITellerixContact;
                    List<IOLContact> olrToMatch = null;
                    IOLContact matchCandidate = null;

                    // A server contact with an e-mail is compared only with Outlook contacts that
                    // have an e-mail; one without an e-mail is compared only with Outlook contacts
                    // that have none.
                    var tellerixContactEmail = TrimEmailAddress(tellerixContact.Email);

                    // gah! emails matching/field matching is made uber complicated due to e-mail semantics.
                    // the general idea here is to match entries primarily by email if available, then to fields
                    // if entries have duplicate email address.

                    if (!string.IsNullOrEmpty(tellerixContactEmail))
                    {
                        if (!duplicateEmailAddressesInOutlookRecords.ContainsKey(tellerixContactEmail))
                        {
                            // no duplicate emails among contacts with email - easy case, just match by e-mail
                            var key = GetHashCodeForContactMatching(tellerixContactEmail, string.Empty, string.Empty);
                            // The e-mail is compared again because different e-mails can hash to
                            // the same key; Outlook records already paired are skipped.
                            if (outlookRecMapByFirstLastNameWithEmail.TryGetValue(key, out olrToMatch))
                            {
                                foreach (var olr in olrToMatch)
                                {
                                    if (alreadyMatchedOutlookEntryIds.ContainsKey(olr.Id))
                                    {
                                        continue;
                                    }

                                    var outlookEmail = TrimEmailAddress(olr.Email);
                                    if (!string.IsNullOrEmpty(outlookEmail)
                                        && IfFieldValuesMatch(outlookEmail, tellerixContactEmail))
                                    {
                                        matchCandidate = olr;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For a shared e-mail the key adds the server contact's names, and
                            // MatchContactFields then checks e-mail, names and company.
                            var dupEmailWithNameHashKey = GetHashCodeForContactMatching(tellerixContactEmail, tellerixContact.FirstName, tellerixContact.LastName);
                            if (outlookRecMapByFirstLastNameWithDuplicateEmail.TryGetValue(dupEmailWithNameHashKey, out olrToMatch))
                            {
                                // we've got duplicate email AND name, this is the compliated part, needs more attentionm details, etc.
                                matchCandidate = MatchContactFields(accountReplicationPersistance, olrToMatch, alreadyMatchedOutlookEntryIds, tellerixContact, tellerixContactEmail);
                            }
                        }
                    }
                    else
                    {
                        // no email in salesforce contact, match by field
                        var noEmailKey = GetHashCodeForContactMatching(string.Empty, tellerixContact.FirstName, tellerixContact.LastName);
                        if (outlookRecMapByFirstLastNameWithoutEmail.TryGetValue(noEmailKey, out olrToMatch))
                        {
                            // An empty e-mail tells MatchContactFields to skip the e-mail check
                            // and compare only names and company.
                            matchCandidate = MatchContactFields(accountReplicationPersistance, olrToMatch, alreadyMatchedOutlookEntryIds, tellerixContact, string.Empty);
                        }
                    }

                    if (matchCandidate != null)
                    {
                        // Marking the Outlook id keeps any later server record from claiming the
                        // same contact.
                        alreadyMatchedOutlookEntryIds[matchCandidate.Id] = string.Empty;
                        matchResults.MatchList.Add(new KeyValuePair<IOLRecord, ITellerixRecord>(matchCandidate, tellerixRecord));
                        --unmatchedContactsToBeMatched;
                    }
                }
            }

            return matchResults;
        }

        /// <summary>
        /// Walks the candidates in bucket order and skips ones already paired. It returns the first
        /// candidate whose e-mail (when salesforceEmail is given), first name, last name and
        /// company all fit, or null if none does.
        /// </summary>
        private static IOLContact MatchContactFields(TellerixAccountPersistenceManager accountReplicationPersistance,
                                                     List<IOLContact> potentialOutlookContactMatches,
                                                     IDictionary<OLRecordId, string> alreadyMatchedOutlookEntryIds,
                                                     ITellerixContact tellerixContact,
                                                     string salesforceEmail)
        {
            // The account name is looked up at most once per call, on the first candidate whose
            // names match; it stays null when the server contact has no account id.
            string targetCompany = null;
            bool targetCompanySet = false;

            foreach (IOLContact olrContact in potentialOutlookContactMatches)
            {
                if (alreadyMatchedOutlookEntryIds.ContainsKey(olrContact.Id))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(salesforceEmail))
                {
                    string outlookEmail = TrimEmailAddress(olrContact.Email);

                    if (string.IsNullOrEmpty(outlookEmail)
                        || (!IfFieldValuesMatch(outlookEmail, salesforceEmail)))
                    {
                        continue;
                    }
                }

                // Match if First and Last names are same
                if (IfFieldValuesMatch(olrContact.FirstName, tellerixContact.FirstName)
                    && IfFieldValuesMatch(olrContact.LastName, tellerixContact.LastName))
                {
                    if (!targetCompanySet)
                    {
                        // retrieve company name only if needed
                        targetCompanySet = true;

                        if (tellerixContact.AccountId.IsNotNull())
                        {
                            ITellerixAccount matchedAccountFromSalesforce =
                                accountReplicationPersistance.GetItem(tellerixContact.AccountId);

                            // ErrorCheck.Assert checks that the account is already in local
                            // storage before its name is read.
                            Util.Common.ErrorCheck.Assert(
                                null != matchedAccountFromSalesforce,
                                string.Format(CultureInfo.InvariantCulture,
                                "Account- {0} should have been in storage by now: was syncOfflineData called?",
                                tellerixContact.AccountId)
                            );

                            // A blank account name becomes an empty string, so it can still be
                            // compared with an Outlook company.
                            targetCompany = string.IsNullOrEmpty(matchedAccountFromSalesforce.AccountName)
                                ? string.Empty
                                : matchedAccountFromSalesforce.AccountName;
                        }
                    }

                    // A person-account contact accepts an Outlook contact with no company;
                    // otherwise the Outlook company must match the account name. Example: account
                    // "Acme" with Outlook company "Acme" passes, and a person account with an
                    // empty Outlook company passes whatever the account name is.
                    if ((tellerixContact.IsPersonAccount && string.IsNullOrEmpty(olrContact.CompanyName))
                        || IfFieldValuesMatch(olrContact.CompanyName, targetCompany))
                    {
                        // this is a match...
                        return olrContact;
                    }
                }
            }

            // no matches
            return null;
        }

        private static string TrimEmailAddress(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }

            return email.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Uber-primitive hash function just for matching contacts not exactly by e-mail
        /// </summary>
        private static int GetHashCodeForContactMatching(string email, string firstName, string lastName)
        {
            // Concatenates the non-empty parts with no separator, trimming the names but not the
            // e-mail, which callers pass already normalized. Example: ("", " Ann", "Lee ") gives
            // "AnnLee".
            var key = string.Empty;
            if (!string.IsNullOrEmpty(email))
            {
                key += email;
            }

            if (!string.IsNullOrEmpty(firstName))
            {
                key += firstName.Trim();
            }

            if (!string.IsNullOrEmpty(lastName))
            {
                key += lastName.Trim();
            }

            // Upper-casing makes the key ignore case, so "AnnLee" and "annlee" share a bucket; the
            // hash is stored only in local dictionaries within one call.
            return key.ToUpperInvariant().GetHashCode();
        }

        private static void AddPairToMatchDictionary(
            IDictionary<int, List<IOLContact>> lookup,
            int hashCode,
            IOLContact outlookContact
        )
        {
            List<IOLContact> value = null;

            // Gets or creates the bucket list for the key, then appends, so contacts with equal
            // keys keep their input order and the earlier one is tried first.
            if (!lookup.TryGetValue(hashCode, out value))
            {
                value = new List<IOLContact>();

                lookup.Add(hashCode, value);
            }

            value.Add(outlookContact);
        }
    }
}
