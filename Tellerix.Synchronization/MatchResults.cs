using System.Collections.Generic;
using Tellerix.Common;
using Tellerix.Outlook;
using Tellerix.Server;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Holds the outcome of one matching run, read by the sync steps that follow.
    /// </summary>
    public class MatchResults
    {
        #region Fields & Constructors

        /// <summary>
        /// Contains the list of successfully matched pairs of records.
        /// </summary>
        private readonly IDictionary<IOLRecord, ITellerixRecord> matchList;

        /// <summary>
        /// Contains the list of Salesforce record IDs that should be marked with MobileSyncAdapter
        /// RecordStatus immediately.
        /// </summary>
        private readonly IList<TellerixRecordId> mobileMarkedRecordList;

        /// <summary>
        /// Contains the list of isPersonAccount flags for Salesforce record IDs marked above.
        /// This is needed for two steps mapping in person account org because isPersonAccount
        /// can't be written with contact at this point, but should be updated locally in case
        /// of unexpected errors.
        /// </summary>
        private readonly IDictionary<TellerixRecordId, bool> mobileMarkedRecordIsPersonAccountList;

        /// <summary>
        /// Contains the list of outlook records that should be ignored by all sync algorithms.
        /// Outlook record is mapped to corresponding salesforce record.
        /// </summary>
        private readonly IDictionary<IOLRecord, TellerixRecordId> ignoreOutlookRecordsList;

        /// <summary>
        /// Contains a pair of an outlook record and multiple tellerix matches. The tellerix record which
        /// should be first inserted to salesforce is also part of the list.
        /// </summary>
        private readonly IDictionary<IOLRecord, ITellerixRecord> multipleOutlookMatchList;

        /// <summary>
        /// Contains a pair of a salesforce record and multiple outlook matches. The outlook record
        /// which should be first inserted to outlook is also part of the list.
        /// </summary>
        private readonly IDictionary<TellerixRecordId, IOLRecord> multipleTellerixMatchList;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public MatchResults()
        {
            // Initialize the matchList
            this.matchList = new Dictionary<IOLRecord, ITellerixRecord>();
            this.ignoreOutlookRecordsList = new Dictionary<IOLRecord, TellerixRecordId>();
            this.mobileMarkedRecordList = new List<TellerixRecordId>();
            this.mobileMarkedRecordIsPersonAccountList = new Dictionary<TellerixRecordId, bool>();
            this.multipleOutlookMatchList = new Dictionary<IOLRecord, ITellerixRecord>();
            this.multipleTellerixMatchList = new Dictionary<TellerixRecordId, IOLRecord>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the complete list, containing pairs of Outlook record and Tellerix record for matched records
        /// </summary>
        public IDictionary<IOLRecord, ITellerixRecord> MatchList
        {
            get { return this.matchList; }
        }

        /// <summary>
        /// Contains the list of Salesforce record IDs that should be marked with MobileSyncAdapter
        /// RecordStatus immediately.
        /// </summary>
        public IList<TellerixRecordId> MobileMarkedRecordList
        {
            get { return this.mobileMarkedRecordList; }
        }

        /// <summary>
        /// Contains the list of isPersonAccount flags for Salesforce record IDs marked above.
        /// This is needed for two steps mapping in person account org because isPersonAccount
        /// can't be written with contact at this point, but should be updated locally in case
        /// of unexpected errors.
        /// </summary>
        public IDictionary<TellerixRecordId, bool> MobileMarkedRecordIsPersonAccountList
        {
            get { return this.mobileMarkedRecordIsPersonAccountList; }
        }

        /// <summary>
        /// Contains the list of outlook records that shouldn be ignored by all sync algorithms.
        /// </summary>
        public IDictionary<IOLRecord, TellerixRecordId> IgnoreOutlookRecordsList
        {
            get { return this.ignoreOutlookRecordsList; }
        }

        public IDictionary<IOLRecord, ITellerixRecord> MultipleOutlookMatchList
        {
            get { return this.multipleOutlookMatchList; }
        }

        public IDictionary<TellerixRecordId, IOLRecord> MultipleTellerixMatchList
        {
            get { return this.multipleTellerixMatchList; }
        }

        #endregion

        /// <summary>
        /// Merge the results of another MatchResults into this result set
        /// </summary>
        /// <param name="resultList"></param>
        public void Merge(MatchResults resultList)
        {
            // Merge the matchList
            foreach (KeyValuePair<IOLRecord, ITellerixRecord> tellerixRecord in resultList.MatchList)
            {
                this.MatchList.Add(tellerixRecord);
            }

            foreach (KeyValuePair<TellerixRecordId, bool> personAccountPair in resultList.MobileMarkedRecordIsPersonAccountList)
            {
                this.MobileMarkedRecordIsPersonAccountList.Add(personAccountPair);
            }

            // The list allows duplicates, so an id in both sets is added twice.
            foreach (var id in resultList.MobileMarkedRecordList)
            {
                this.MobileMarkedRecordList.Add(id);
            }

            // Merge the multipleRecordList
            foreach (KeyValuePair<IOLRecord, ITellerixRecord> tellerixRecord in resultList.MultipleOutlookMatchList)
            {
                this.MultipleOutlookMatchList.Add(tellerixRecord);
            }

            foreach (KeyValuePair<TellerixRecordId, IOLRecord> outlookRecord in resultList.MultipleTellerixMatchList)
            {
                this.MultipleTellerixMatchList.Add(outlookRecord);
            }

            // Merge the ignoreOutlookRecordsList
            foreach (KeyValuePair<IOLRecord, TellerixRecordId> outlookRecord in resultList.IgnoreOutlookRecordsList)
            {
                this.IgnoreOutlookRecordsList.Add(outlookRecord);
            }
        }
    }
}
