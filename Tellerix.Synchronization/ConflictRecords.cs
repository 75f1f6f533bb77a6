using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using log4net;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Server;
using Tellerix.Synchronization.Properties;
using Tellerix.Util.Common;
using Tellerix.Outlook;


namespace Tellerix.Synchronization
{
    /// <summary>
    /// Detect and store (find, create, remove, serialize, deserialize)
    /// for sets of records that are in conflict, e.g. outlook has a record
    /// that has been updated, but the tellerix server has also deleted that record.
    /// </summary>
    public class ConflictRecords : IDisposable
    {
        /// <summary>
        /// For logging related informations
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// For sync mapping of item between salesforce and outlook
        /// </summary>
        private readonly SyncedMappingItemPersistence mappingPersistence;

        /// <summary>
        /// The outlook update and tellerix update conflict hashtable, e.g.
        /// outlook has an updated version of the record that also had a conflicting
        /// update on tellerix.
        ///
        /// This list is indexed on outlook record (as needed for record resolution)
        /// and can be searched on tellerix record.
        /// </summary>
        private readonly BIDirectionDictionary<IOLRecord, ITellerixRecord> outlookUpdateTellerixUpdateConflictsList;

        /// <summary>
        /// The outlook update and tellerix delete conflict hashtable,
        /// outlook has an updated record but the tellerix server has the same
        /// record sitting in conflict.
        ///
        /// This list is indexed on outlook record (as needed for record resolution)
        /// and can be searched on tellerix record.
        /// </summary>
        private readonly BIDirectionDictionary<IOLRecord, ITellerixRecord> outlookUpdateTellerixDeleteConflictsList;

        /// <summary>
        /// The outlook delete and tellerix update conflict hashtable,
        /// outlook has an deleted record but the tellerix server has the same
        /// record sitting in conflict.
        ///
        /// This list is indexed on outlook record (as needed for record resolution)
        /// and can be searched on tellerix record.
        /// </summary>
        private readonly BIDirectionDictionary<IOLRecord, ITellerixRecord> outlookDeleteTellerixUpdateConflictsList;

        /// <summary>
        /// The outlook delete and tellerix delete conflict hashtable,
        /// outlook has an deleted record and tellerix server has also deleted
        /// the record
        ///
        /// This list is indexed on outlook record (as needed for record resolution)
        /// and can be searched on tellerix record.
        /// </summary>
        private readonly BIDirectionDictionary<IOLRecord, ITellerixRecord> outlookDeleteTellerixDeleteConflictsList;

        /// <summary>
        /// TELLERIX object type
        /// </summary>
        private readonly TellerixOlEntityType entityType;

        /// <summary>
        /// Initializes a new ConflictRecords from a TellerixOlEntityType only.
        /// </summary>
        /// <param name="entityType">TELLERIX Object type</param>
        public ConflictRecords(TellerixOlEntityType entityType)
        {
            logger = LoggerFactory.GetLogger(LoggerType.SyncEngine);

            this.entityType = entityType;
            // The mapping store is chosen by entity type and links Outlook ids to CRM ids;
            // conflict detection depends on it.
            mappingPersistence = DatabasePersistenceFactory.Create(
                SyncedMappingItem.DatabaseRecordTypeForSyncEntityType(entityType))
                 as SyncedMappingItemPersistence;

            outlookUpdateTellerixUpdateConflictsList =
                new BIDirectionDictionary<IOLRecord, ITellerixRecord>();

            outlookUpdateTellerixDeleteConflictsList =
                new BIDirectionDictionary<IOLRecord, ITellerixRecord>();

            outlookDeleteTellerixUpdateConflictsList =
                new BIDirectionDictionary<IOLRecord, ITellerixRecord>();

            outlookDeleteTellerixDeleteConflictsList =
                new BIDirectionDictionary<IOLRecord, ITellerixRecord>();
        }

        /// <summary>
        /// Initializes a new ConflictRecords with lists to compare.
        /// </summary>
        /// <param name="entityType">TELLERIX entitytype for which we are detecting conflicts</param>
        /// <param name="outlookUpdateList">Outlook's updated item list</param>
        /// <param name="outlookDeleteList">Outlook's deleted item list</param>
        /// <param name="tellerixUpdateList">TELLERIX's updated item list</param>
        /// <param name="tellerixDeleteList">TELLERIX's current deleted item list</param>
        public ConflictRecords(
            TellerixOlEntityType entityType,
            IList<IOLRecord> outlookUpdateList,
            IList<IOLRecord> outlookDeleteList,
            IList<ITellerixRecord> tellerixUpdateList,
            IList<ITellerixRecord> tellerixDeleteList)
        {
            logger = LoggerFactory.GetLogger(LoggerType.SyncEngine);
            this.entityType = entityType;
            mappingPersistence = DatabasePersistenceFactory.Create(
                SyncedMappingItem.DatabaseRecordTypeForSyncEntityType(entityType))
                 as SyncedMappingItemPersistence;
            outlookUpdateTellerixUpdateConflictsList =
                new BIDirectionDictionary<IOLRecord, ITellerixRecord>();

            outlookUpdateTellerixDeleteConflictsList =
                new BIDirectionDictionary<IOLRecord, ITellerixRecord>();

            outlookDeleteTellerixUpdateConflictsList =
                new BIDirectionDictionary<IOLRecord, ITellerixRecord>();

            outlookDeleteTellerixDeleteConflictsList =
                new BIDirectionDictionary<IOLRecord, ITellerixRecord>();

            // Detection runs in the constructor, so the four lists are filled as soon as the
            // object exists.
            DetectConflicts(
                outlookUpdateList,
                outlookDeleteList,
                tellerixUpdateList,
                tellerixDeleteList);
        }

        /// <summary>
        /// Initializes a new ConflictRecords with lists to compare.
        /// </summary>
        /// <param name="conflictRecords">
        /// Use the past conflict records only for details
        /// </param>
        /// <remarks>Deserialization copy constructor</remarks>
        public ConflictRecords(ConflictRecords conflictRecords)
        {
            logger = LoggerFactory.GetLogger(LoggerType.SyncEngine);
            // The entity type is read from the source object to open a new mapping store, but
            // this.entityType itself is not set here.
            mappingPersistence =  DatabasePersistenceFactory.Create(
                SyncedMappingItem
                    .DatabaseRecordTypeForSyncEntityType(
                    conflictRecords.entityType))
                 as SyncedMappingItemPersistence;
            // The four dictionaries are shared with the source object, not copied, so clearing or
            // filling them in either object changes both.
            outlookUpdateTellerixUpdateConflictsList
                = conflictRecords.outlookUpdateTellerixUpdateConflictsList;

            outlookUpdateTellerixDeleteConflictsList
                = conflictRecords.outlookUpdateTellerixDeleteConflictsList;

            outlookDeleteTellerixUpdateConflictsList
                = conflictRecords.outlookDeleteTellerixUpdateConflictsList;
            
            outlookDeleteTellerixDeleteConflictsList
                = conflictRecords.outlookDeleteTellerixDeleteConflictsList;
        }

        /// <summary>
        /// Gets the list of outlook records that have been updated 
        /// locally and have also been updated on the tellerix server.
        /// </summary>
        public BIDirectionDictionary<IOLRecord, ITellerixRecord> OutlookUpdateTellerixUpdateConflictsList
        {
            get { return outlookUpdateTellerixUpdateConflictsList; }
        }

        /// <summary>
        /// Gets the list of outlook records that have been updated 
        /// locally and have been deleted on the tellerix server.
        /// </summary>
        public BIDirectionDictionary<IOLRecord, ITellerixRecord> OutlookUpdateTellerixDeleteConflictsList
        {
            get { return outlookUpdateTellerixDeleteConflictsList; }
        }

        /// <summary>
        /// Gets the list of outlook records that have been deleted
        /// locally and have been updated on the tellerix server.
        /// </summary>
        public BIDirectionDictionary<IOLRecord, ITellerixRecord> OutlookDeleteTellerixUpdateConflictsList
        {
            get { return outlookDeleteTellerixUpdateConflictsList; }
        }

        /// <summary>
        /// Gets the list of outlook records that have been deleted
        /// locally and have also been deleted on the tellerix server.
        /// </summary>
        public BIDirectionDictionary<IOLRecord, ITellerixRecord> OutlookDeleteTellerixDeleteConflictsList
        {
            get { return outlookDeleteTellerixDeleteConflictsList; }
        }

        /// <summary>
        /// Update the conflict lists.
        /// </summary>
        /// <param name="outlookUpdateList">List of updated outlook records</param>
        /// <param name="outlookDeleteList">List of deleted outlook records</param>
        /// <param name="tellerixUpdateList">List of updated tellerix records</param>
        /// <param name="tellerixDeleteList">List of deleted tellerix records</param>
        public void DetectConflicts(
            IList<IOLRecord> outlookUpdateList,
            IList<IOLRecord> outlookDeleteList,
            IList<ITellerixRecord> tellerixUpdateList,
            IList<ITellerixRecord> tellerixDeleteList)
        {
            //the easy part, clear the lists here
            outlookDeleteTellerixDeleteConflictsList.Clear();
            // All four lists are cleared first, so each call replaces the result of the previous
            // detection.
            outlookDeleteTellerixUpdateConflictsList.Clear();
            outlookUpdateTellerixDeleteConflictsList.Clear();
            outlookUpdateTellerixUpdateConflictsList.Clear();

            //convert the lists to dictionaries keyed by sfdcid
            Dictionary<TellerixRecordId, IOLRecord> tellerixIdToOutlookRecord =
                new Dictionary<TellerixRecordId, IOLRecord>();

            //build a dictionary of outlook records based on tellerix id
            GetTellerixIdToOutlookRecordMappings(outlookUpdateList,
                                             tellerixIdToOutlookRecord);

            //build a dictionary of outlook records based on tellerix id
            GetTellerixIdToOutlookRecordMappings(outlookDeleteList,
                                             tellerixIdToOutlookRecord);

            //go through our tellerix update list, looking for conflicts
            foreach (ITellerixRecord tellerixRecord in tellerixUpdateList)
            {
                // Only CRM records whose id maps to a changed Outlook record are conflicts; all
                // others are left out.
                IOLRecord outlookRecord = null;
                if (tellerixIdToOutlookRecord.TryGetValue(tellerixRecord.Id,
                                                      out outlookRecord))
                {
                    // The map holds both updated and deleted Outlook records, so membership in the
                    // update list decides between update/update and delete/update.
                    if (outlookUpdateList.Contains(outlookRecord))
                    {
                        //outlook update versus tellerix update is the only
                        //case where there IS a real conflict
                        outlookUpdateTellerixUpdateConflictsList.Add(
                            outlookRecord, tellerixRecord);

                        logger.InfoFormat(
                            Tellerix.Synchronization.Properties.Resources.ConflictUpdateUpdate,
                            outlookRecord.DisplayName, 
                            outlookRecord.Id.ToString(), 
                            tellerixRecord.Id.ToString()
                            );
                    }
                    else
                    {
                        //it's in conflict, but not a true conflict, since
                        //we will actually want to update the tellerix server.
                        outlookDeleteTellerixUpdateConflictsList.Add(
                            outlookRecord, tellerixRecord);
                        logger.InfoFormat(
                            Tellerix.Synchronization.Properties.Resources.ConflictTellerixUpdateOutlookDelete,
                            outlookRecord.DisplayName, 
                            outlookRecord.Id.ToString(),
                            tellerixRecord.Id.ToString());
                    }
                }
            }

            // The same split is made for CRM deletions: Outlook update against delete, or delete
            // against delete.
            foreach (ITellerixRecord tellerixDelete in tellerixDeleteList)
            {
                IOLRecord outlookRecord = null;
                if (tellerixIdToOutlookRecord.TryGetValue(tellerixDelete.Id,
                                                      out outlookRecord))
                {
                    if (outlookUpdateList.Contains(outlookRecord))
                    {
                        //in conflict, but not a real one, since
                        //we are deleting outlook in the same run.
                        outlookUpdateTellerixDeleteConflictsList.Add(
                            outlookRecord, tellerixDelete);
                        logger.InfoFormat(
                            Tellerix.Synchronization.Properties.Resources.ConflictOutlookUpdateTellerixDelete,
                            outlookRecord.DisplayName, 
                            outlookRecord.Id.ToString(),
                            tellerixDelete.Id.ToString());
                    }
                    else
                    {
                        //in conflict, and nothing we can do about it.
                        //both records deleted, build a list here.
                        outlookDeleteTellerixDeleteConflictsList.Add(
                            outlookRecord, tellerixDelete);
                        logger.InfoFormat(
                            Tellerix.Synchronization.Properties.Resources.ConflictDeleteDelete,
                            outlookRecord.DisplayName, 
                            outlookRecord.Id.ToString(),
                            tellerixDelete.Id.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Given a list of tellerix records that have been successfully deleted, find all
        /// associated outlook records (both update and delete) that are now in conflict (but maybe
        /// only temporarily)
        /// </summary>
        /// <param name="successfulDeletes">List of tellerix records to look for</param>
        /// <param name="outlookUpdatesInConflict">List of outlook update records in conflict already</param>
        /// <param name="outlookDeletesInConflict">List of outlook deleted records in conflict already</param>
        public void FindOutlookRecordsInConflictInTellerixDeleteResults(
            IList<ITellerixRecord> successfulDeletes,
            out IList<IOLRecord> outlookUpdatesInConflict,
            out IList<IOLRecord> outlookDeletesInConflict)
        {
            // The out lists are always new and empty; a record with no conflict adds nothing.
            outlookUpdatesInConflict = new List<IOLRecord>();
            outlookDeletesInConflict = new List<IOLRecord>();

            foreach (ITellerixRecord tellerixDelete in successfulDeletes)
            {
                // One CRM record may appear in both output lists if it sits in both conflict
                // tables.
                IOLRecord outlookRecordUpdate = GetRecordInOutlookUpdateTellerixDeleteConflict(tellerixDelete);
                if (outlookRecordUpdate != null)
                {
                    outlookUpdatesInConflict.Add(outlookRecordUpdate);
                }

                IOLRecord outlookRecordDelete = GetRecordInOutlookDeleteTellerixDeleteConflict(tellerixDelete);
                if (outlookRecordDelete != null)
                {
                    outlookDeletesInConflict.Add(outlookRecordDelete);
                }
            }
        }

        /// <summary>
        /// Given a list of tellerix records that have been successfully updated, find all
        /// associated outlook records (both update and delete) that are now in conflict (but maybe
        /// only temporarily)
        /// </summary>
        /// <param name="successfulUpdates">List of tellerix records to look for</param>
        /// <param name="outlookUpdatesInConflict">List of outlook update records in conflict already</param>
        /// <param name="outlookDeletesInConflict">List of outlook deleted records in conflict already</param>
        public void FindOutlookRecordsInConflictInTellerixUpdateResults(
            IList<ITellerixRecord> successfulUpdates,
            out IList<IOLRecord> outlookUpdatesInConflict,
            out IList<IOLRecord> outlookDeletesInConflict)
        {
            outlookUpdatesInConflict = new List<IOLRecord>();
            outlookDeletesInConflict = new List<IOLRecord>();

            foreach (ITellerixRecord tellerixUpdate in successfulUpdates)
            {
                IOLRecord outlookRecordUpdate = GetRecordInOutlookUpdateTellerixUpdateConflict(tellerixUpdate);
                if (outlookRecordUpdate != null)
                {
                    outlookUpdatesInConflict.Add(outlookRecordUpdate);
                }

                IOLRecord outlookRecordDelete = GetRecordInOutlookDeleteTellerixUpdateConflict(tellerixUpdate);
                if (outlookRecordDelete != null)
                {
                    outlookDeletesInConflict.Add(outlookRecordDelete);
                }
            }
        }

        /// <summary>
        /// Given a list of outlook records that have been successfully deleted, find all
        /// associated tellerix records (both update and delete) that are now in conflict (but maybe
        /// only temporarily)
        /// </summary>
        /// <param name="successfulDeletes">List of outlook records to look for</param>
        /// <param name="tellerixUpdatesInConflict">List of tellerix update records in conflict already</param>
        /// <param name="tellerixDeletesInConflict">List of tellerix deleted records in conflict already</param>
        public void FindTellerixRecordsInConflictInOutlookDeleteResults(
            IList<IOLRecord> successfulDeletes,
            out IList<ITellerixRecord> tellerixUpdatesInConflict,
            out IList<ITellerixRecord> tellerixDeletesInConflict)
        {
            tellerixUpdatesInConflict = new List<ITellerixRecord>();
            tellerixDeletesInConflict = new List<ITellerixRecord>();

            foreach (IOLRecord outlookDelete in successfulDeletes)
            {
                ITellerixRecord tellerixRecordUpdate = GetRecordInOutlookDeleteTellerixUpdateConflict(outlookDelete);
                if (tellerixRecordUpdate != null)
                {
                    tellerixUpdatesInConflict.Add(tellerixRecordUpdate);
                }

                ITellerixRecord tellerixRecordDelete = GetRecordInOutlookDeleteTellerixDeleteConflict(outlookDelete);
                if (tellerixRecordDelete != null)
                {
                    tellerixDeletesInConflict.Add(tellerixRecordDelete);
                }
            }
        }

        /// <summary>
        /// Given a list of outlook records that have been successfully updated, find all
        /// associated tellerix records (both update and delete) that are now in conflict (but maybe
        /// only temporarily)
        /// </summary>
        /// <param name="successfulUpdates">List of outlook records to look for</param>
        /// <param name="tellerixUpdatesInConflict">List of tellerix update records in conflict already</param>
        /// <param name="tellerixDeletesInConflict">List of tellerix deleted records in conflict already</param>
        public void FindTellerixRecordsInConflictInOutlookUpdateResults(
            IList<IOLRecord> successfulUpdates,
            out IList<ITellerixRecord> tellerixUpdatesInConflict,
            out IList<ITellerixRecord> tellerixDeletesInConflict)
        {
            tellerixUpdatesInConflict = new List<ITellerixRecord>();
            tellerixDeletesInConflict = new List<ITellerixRecord>();

            foreach (IOLRecord outlookUpdate in successfulUpdates)
            {
                ITellerixRecord tellerixRecordUpdate = GetRecordInOutlookUpdateTellerixUpdateConflict(outlookUpdate);
                if (tellerixRecordUpdate != null)
                {
                    tellerixUpdatesInConflict.Add(tellerixRecordUpdate);
                }

                ITellerixRecord tellerixRecordDelete = GetRecordInOutlookUpdateTellerixDeleteConflict(outlookUpdate);
                if (tellerixRecordDelete != null)
                {
                    tellerixDeletesInConflict.Add(tellerixRecordDelete);
                }
            }
        }

        /// <summary>
        /// Given a list of tellerix delete record, return the subset of that list
        /// that does not exist in a tellerix-tellerix delete or tellerix-outlook delete list
        /// </summary>
        /// <param name="deletedItemsList">The original list we are comparing</param>
        /// <returns>The subset of that list that remains after removing the order lists</returns>
        public IList<ITellerixRecord> GetDeletedTellerixRecordsNotInConflict(IList<ITellerixRecord> deletedItemsList)
        {
            // Deleted CRM records that pair with any Outlook change are held back, so they are not
            // applied as plain deletions.
            IList<ITellerixRecord> retval = new List<ITellerixRecord>();
            foreach (ITellerixRecord deleteRecord in deletedItemsList)
            {
                if (GetRecordInOutlookUpdateTellerixDeleteConflict(deleteRecord) == null &&
                    GetRecordInOutlookDeleteTellerixDeleteConflict(deleteRecord) == null)
                {
                    retval.Add(deleteRecord);
                }
            }

            return retval;
        }

        /// <summary>
        /// Given a list of tellerix update record, return the subset of that list
        /// that does not exist in a outlook update-tellerix update or outlook delete-tellerix update list
        /// </summary>
        /// <param name="updatedItemsList">The original list we are comparing</param>
        /// <returns>The subset of that list that remains after removing the order lists</returns>
        public IList<ITellerixRecord> GetUpdatedTellerixRecordsNotInConflict(IList<ITellerixRecord> updatedItemsList)
        {
            IList<ITellerixRecord> retval = new List<ITellerixRecord>();
            foreach (ITellerixRecord updateRecord in updatedItemsList)
            {
                if (GetRecordInOutlookUpdateTellerixUpdateConflict(updateRecord) == null &&
                    GetRecordInOutlookDeleteTellerixUpdateConflict(updateRecord) == null)
                {
                    retval.Add(updateRecord);
                }
            }

            return retval;
        }

        /// <summary>
        /// Given a list of outlook delete record, return the subset of that list
        /// that does not exist in a outlook-tellerix delete or outlook-outlook delete list
        /// </summary>
        /// <param name="deletedItemsList">The original list we are comparing</param>
        /// <returns>The subset of that list that remains after removing the order lists</returns>
        public IList<IOLRecord> GetDeletedOutlookRecordsNotInConflict(IList<IOLRecord> deletedItemsList)
        {
            IList<IOLRecord> retval = new List<IOLRecord>();
            foreach (IOLRecord deleteRecord in deletedItemsList)
            {
                if (GetRecordInOutlookDeleteTellerixUpdateConflict(deleteRecord) == null &&
                    GetRecordInOutlookDeleteTellerixDeleteConflict(deleteRecord) == null)
                {
                    retval.Add(deleteRecord);
                }
            }

            return retval;
        }

        /// <summary>
        /// Given a list of outlook update record, return the subset of that list
        /// that does not exist in a outlook-tellerix delete or outlook-outlook delete list
        /// </summary>
        /// <param name="updatedItemsList">The original list we are comparing</param>
        /// <returns>The subset of that list that remains after removing the order lists</returns>
        public IList<IOLRecord> GetUpdatedOutlookRecordsNotInConflict(IList<IOLRecord> updatedItemsList)
        {
            IList<IOLRecord> retval = new List<IOLRecord>();
            foreach (IOLRecord updateRecord in updatedItemsList)
            {
                if (GetRecordInOutlookUpdateTellerixUpdateConflict(updateRecord) == null &&
                    GetRecordInOutlookUpdateTellerixDeleteConflict(updateRecord) == null)
                {
                    retval.Add(updateRecord);
                }
            }

            return retval;
        }

        /// <summary>
        /// Given a list of outlook update record, return the subset of that list
        /// that does not exist in a outlook-tellerix delete or outlook-outlook delete list
        /// </summary>
        /// <param name="updatedItemsList">The original list we are comparing</param>
        /// <param name="updateDeleteConflictItems">Records that were not returned due to list parameters</param>
        /// <returns>The subset of that list that remains after removing the order lists</returns>
        public IList<IOLRecord> GetUpdatedOutlookRecordsNotInDeleteConflict(IList<IOLRecord> updatedItemsList, out IList<IOLRecord> updateDeleteConflictItems)
        {
            // Only update/delete conflicts are split out here; update/update conflicts stay in the
            // returned list.
            IList<IOLRecord> retval = new List<IOLRecord>();
            updateDeleteConflictItems = new List<IOLRecord>();
            foreach (IOLRecord updateRecord in updatedItemsList)
            {
                if (GetRecordInOutlookUpdateTellerixDeleteConflict(updateRecord) != null)
                {
                    updateDeleteConflictItems.Add(updateRecord);
                }
                else
                {
                    retval.Add(updateRecord);
                }
            }

            return retval;
        }

        /// <summary>
        /// Given a specified tellerix record, look in the tellerix-tellerix delete conflict list
        /// to find the outlook record for it.
        /// </summary>
        /// <param name="tellerixRecord">Record to search the list for</param>
        /// <returns>Corresponding outlook record or null if none found</returns>
        public IOLRecord GetRecordInOutlookDeleteTellerixDeleteConflict(ITellerixRecord tellerixRecord)
        {
            IOLRecord retval = null;
            outlookDeleteTellerixDeleteConflictsList.TryGetBySecond(tellerixRecord,
                                                           out retval);
            return retval;
        }

        /// <summary>
        /// Dispose of any open resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of any open resources. This method is called by 
        /// the Dispose method.
        /// </summary>
        /// <param name="bothTypes">true when called from the Dispose method</param>
        protected virtual void Dispose(bool bothTypes)
        {
            // Disposing the mapping store also affects any copy made with the copy constructor,
            // because each opens its own store but shares the lists.
            mappingPersistence.Dispose();
        }

        /// <summary>
        /// Given a list of outlook records, generate a dictionary keyed on tellerix id
        /// that returns the associated outlook record
        /// </summary>
        /// <param name="outlookChangeList">List of outlook records to convert to a dictionary</param>
        /// <param name="tellerixIdToOutlookChanges">Dictionary containing the mapped records</param>
        private void GetTellerixIdToOutlookRecordMappings(IList<IOLRecord> outlookChangeList,
                                                                          IDictionary<TellerixRecordId, IOLRecord> tellerixIdToOutlookChanges)
        {
            //for each new and updates, find our synced item record from the
            //db
            foreach (IOLRecord updatedOutlookRecord in outlookChangeList)
            {
                // Every changed Outlook record is expected to have a mapping; when it has none,
                // the assert fires, and mappedRecord is still null at the Add that follows.
                SyncedMappingItem mappedRecord =
                    mappingPersistence.GetItem(updatedOutlookRecord.Id);
                if (mappedRecord == null)
                {
                    ErrorCheck.Assert(
                            false,
                            string.Format(CultureInfo.InvariantCulture,
                            Resources.NoMappingRecordFoundForUpdate, updatedOutlookRecord.Id.ToString()));
                }

                // Dictionary.Add throws when two changed Outlook records map to the same CRM id,
                // including a record that appears in both the update and delete lists.
                tellerixIdToOutlookChanges.Add(mappedRecord.SalesforceId,
                                           updatedOutlookRecord);
            }
        }

        /// <summary>
        /// Given a specified outlook record, look in the outlook-tellerix update conflict list
        /// to find the tellerix record for it.
        /// </summary>
        /// <param name="outlookRecord">Record to search the list for</param>
        /// <returns>Corresponding tellerix record or null if none found</returns>
        private ITellerixRecord GetRecordInOutlookUpdateTellerixUpdateConflict(IOLRecord outlookRecord)
        {
            ITellerixRecord retval = null;
            // The lookup returns null when the record is not in this list.
            outlookUpdateTellerixUpdateConflictsList.TryGetByFirst(outlookRecord,
                                                           out retval);
            return retval;
        }

        /// <summary>
        /// Given a specified tellerix record, look in the outlook-tellerix update conflict list
        /// to find the outlook record for it.
        /// </summary>
        /// <param name="tellerixRecord">Record to search the list for</param>
        /// <returns>Corresponding outlook record or null if none found</returns>
        private IOLRecord GetRecordInOutlookUpdateTellerixUpdateConflict(ITellerixRecord tellerixRecord)
        {
            IOLRecord retval = null;
            outlookUpdateTellerixUpdateConflictsList.TryGetBySecond(tellerixRecord,
                                                           out retval);
            return retval;
        }

        /// <summary>
        /// Given a specified outlook record, look in the outlook-tellerix delete conflict list
        /// to find the tellerix record for it.
        /// </summary>
        /// <param name="outlookRecord">Record to search the list for</param>
        /// <returns>Corresponding tellerix record or null if none found</returns>
        private ITellerixRecord GetRecordInOutlookUpdateTellerixDeleteConflict(IOLRecord outlookRecord)
        {
            ITellerixRecord retval = null;
            outlookUpdateTellerixDeleteConflictsList.TryGetByFirst(outlookRecord,
                                                               out retval);
            return retval;
        }

        /// <summary>
        /// Given a specified tellerix record, look in the outlook-tellerix delete conflict list
        /// to find the outlook record for it.
        /// </summary>
        /// <param name="tellerixRecord">Record to search the list for</param>
        /// <returns>Corresponding outlook record or null if none found</returns>
        private IOLRecord GetRecordInOutlookUpdateTellerixDeleteConflict(ITellerixRecord tellerixRecord)
        {
            IOLRecord retval = null;
            outlookUpdateTellerixDeleteConflictsList.TryGetBySecond(tellerixRecord,
                                                               out retval);
            return retval;
        }

        /// <summary>
        /// Given a specified outlook record, look in the tellerix-outlook delete conflict list
        /// to find the tellerix record for it.
        /// </summary>
        /// <param name="outlookRecord">Record to search the list for</param>
        /// <returns>Corresponding tellerix record or null if none found</returns>
        private ITellerixRecord GetRecordInOutlookDeleteTellerixUpdateConflict(IOLRecord outlookRecord)
        {
            ITellerixRecord retval = null;
            outlookDeleteTellerixUpdateConflictsList.TryGetByFirst(outlookRecord,
                                                               out retval);
            return retval;
        }

        /// <summary>
        /// Given a specified tellerix record, look in the tellerix-outlook delete conflict list
        /// to find the outlook record for it.
        /// </summary>
        /// <param name="tellerixRecord">Record to search the list for</param>
        /// <returns>Corresponding outlook record or null if none found</returns>
        private IOLRecord GetRecordInOutlookDeleteTellerixUpdateConflict(ITellerixRecord tellerixRecord)
        {
            IOLRecord retval = null;
            outlookDeleteTellerixUpdateConflictsList.TryGetBySecond(tellerixRecord,
                                                               out retval);
            return retval;
        }

        /// <summary>
        /// Given a specified outlook record, look in the tellerix-tellerix delete conflict list
        /// to find the tellerix record for it.
        /// </summary>
        /// <param name="outlookRecord">Record to search the list for</param>
        /// <returns>Corresponding tellerix record or null if none found</returns>
        private ITellerixRecord GetRecordInOutlookDeleteTellerixDeleteConflict(IOLRecord outlookRecord)
        {
            ITellerixRecord retval = null;
            outlookDeleteTellerixDeleteConflictsList.TryGetByFirst(outlookRecord,
                                                               out retval);
            return retval;
        }
    }
}
