namespace Tellerix.Synchronization {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Properties;
    using Server;
    using Outlook;
    using Configuration.Server;
    using Configuration.Client;
    using Util.Common;
    using log4net;
    using System.Globalization;
    using Common.Configuration;

    /// <summary>
    /// Matches records between Outlook and server to check if each
    /// record has a matching counter part.
    /// </summary>
    public abstract class RecordMatcher
    {
        /// <summary>
        /// Match input parameters
        /// </summary>
        protected internal class MatchParameters
        {
            private readonly IList<IOLRecord> outlookRecords;
            private readonly IList<ITellerixRecord> tellerixRecords;

            /// <summary>
            /// Parameterize constructor
            /// </summary>
            /// <param name="outlookRecords">Outlook records to match</param>
            /// <param name="tellerixRecords">Salesforce records to match</param>
            public MatchParameters(IList<IOLRecord> outlookRecords, IList<ITellerixRecord> tellerixRecords)
            {
                // Neither list may be null; empty lists are accepted.
                ErrorCheck.NotNull(outlookRecords, "outlookRecords");
                ErrorCheck.NotNull(tellerixRecords, "tellerixRecords");

                this.outlookRecords = outlookRecords;
                this.tellerixRecords = tellerixRecords;
            }

            /// <summary>
            /// Gets Outlook records to match
            /// </summary>
            public IList<IOLRecord> OutlookRecords
            {
                get { return outlookRecords; }
            }

            /// <summary>
            /// Gets Salesforce records to match
            /// </summary>
            public IList<ITellerixRecord> TellerixRecords
            {
                get { return tellerixRecords; }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordMatcher"/> class
        /// </summary>
        /// <param name="syncEntityType">Sync entity type</param>
        /// <param name="syncDirection">Sync direction</param>
        /// <param name="tellerixSession">Tellerix session</param>
        /// <param name="outlookSession">Outlook session</param>
        /// <param name="syncFolders">Sync folders configuration</param>
        /// <param name="mappingPersistence">Used for matching deleted items</param>
        /// <param name="logger">Logging</param>
        internal RecordMatcher(
            TellerixOlEntityType syncEntityType,
            SyncDirection syncDirection,
            ITellerixSession tellerixSession,
            IOLSession outlookSession,
            IList<IOLSyncFolderConfiguration> syncFolders,
            SyncedMappingItemPersistence mappingPersistence,
            ILog logger)
        {
            SyncEntityType = syncEntityType;
            TellerixEntityType = TellerixEntityMapping.GetTellerixEntityType(syncEntityType);
            OutlookEntityType = OutlookEntityMapping.GetOutlookEntityType(syncEntityType);
            SyncDirection = syncDirection;
            TellerixSession = tellerixSession;
            OutlookSession = outlookSession;
            SyncFolders = syncFolders;
            MappingPersistence = mappingPersistence;
            Logger = logger;
        }

        /// <summary>
        /// Gets or sets filter string to use
        /// </summary>
        internal virtual string OutlookFilter { get; set; }

        /// <summary>
        /// Gets entity type of records to match
        /// </summary>
        protected TellerixOlEntityType SyncEntityType
        { 
            get; 
            private set; 
        }
        
        /// <summary>
        /// Gets TELLERIX entity type of records to match
        /// </summary>
        protected TellerixEntityType TellerixEntityType 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets Outlook entity type of records to match
        /// </summary>
        protected OLEntityType OutlookEntityType 
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets sync direction
        /// </summary>
        protected SyncDirection SyncDirection
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets Tellerix session 
        /// </summary>
        protected ITellerixSession TellerixSession
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets Outlook session
        /// </summary>
        protected IOLSession OutlookSession
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets persistence
        /// </summary>
        protected SyncedMappingItemPersistence MappingPersistence
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets logger
        /// </summary>
        protected ILog Logger
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets sync folders configuration
        /// </summary>
        protected IList<IOLSyncFolderConfiguration> SyncFolders
        {
            get;
            private set;
        }

        /// <summary>
        /// Matches two lists returning MatchResults as the result
        /// </summary>
        /// <param name="matchParameters">Match parameters</param>
        /// <returns>MatchResults as the results</returns>
        internal MatchResults Match(MatchParameters matchParameters)
        {
            // Each direction goes to its own matcher. Outlook-to-server and both-ways throw unless
            // a subclass overrides them, and server-to-Outlook ends in MatchClientSide, which also
            // throws unless overridden.
            switch (SyncDirection)
            {
                case SyncDirection.Export:
                   return MatchOutlookToSalesforce(matchParameters);

                case SyncDirection.Import:
                   // Only the server records are passed on here. The Outlook side is queried again
                   // from the sync folders using OutlookFilter.
                   return MatchSalesforceToOutlookOnly(matchParameters.TellerixRecords, OutlookFilter);

                case SyncDirection.Sync:
                   return MatchSyncBothWays(matchParameters);

                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, Resources.SyncEngineDoesNotSupportSelectedSyncDirectionForEntity, SyncDirection, SyncEntityType));
            }
        }

        /// <summary>
        /// Compare field values are equal
        /// </summary>
        protected static bool IfFieldValuesMatch(string value1, string value2)
        {
            // Null and empty count as equal. Otherwise both values must be non-empty and equal
            // after trimming, ignoring case, so " Abc" matches "abc" but "" never matches " ".
            if (string.IsNullOrEmpty(value1) && string.IsNullOrEmpty(value2))
            {
                return true;
            }
            else if (!string.IsNullOrEmpty(value1) && !string.IsNullOrEmpty(value2) &&
                string.Equals(value1.Trim(), value2.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Match for one way sync from salesforce to outlook only
        /// </summary>
        protected MatchResults MatchSalesforceToOutlookOnly(IList<ITellerixRecord> tellerixRecords)
        {
            return MatchSalesforceToOutlookOnly(tellerixRecords, null /*outlookFilter*/);
        }

        /// <summary>
        /// Match for one way sync from salesforce to outlook only
        /// </summary>
        protected MatchResults MatchSalesforceToOutlookOnly(IList<ITellerixRecord> tellerixRecords, string outlookFilter)
        {
            // With no server records there is nothing to match, so Outlook is not queried at all.
            if (tellerixRecords.Count == 0)
            {
                return new MatchResults();
            }
            
            List<IOLRecord> outlookRecords = new List<IOLRecord>();

            // Already mapped items - remove from list
            IList<OLRecordId> allMappedOutlookIds = MappingPersistence.GetAllMappedOutlookIds();

            // Get outlook items from all sync folders
            foreach (IOLSyncFolderConfiguration iter in this.SyncFolders)
            {
                OLSyncFolderConfiguration configuration = (OLSyncFolderConfiguration)iter;
                IList<IOLRecord> olRecords = OutlookSession.QueryFolderWithType(configuration.FolderId, configuration.StoreId, OutlookEntityType, null, outlookFilter);

                // Outlook items already mapped to server records are dropped so they are not
                // matched a second time. Each mapped id removes at most the first item with that
                // id, and the break is needed because the list was just changed inside its own
                // foreach.
                foreach (OLRecordId id in allMappedOutlookIds)
                {
                    foreach (IOLRecord olRecord in olRecords)
                    {
                        // This compares ids with ==, so the result depends on how OLRecordId
                        // defines equality.
                        if (olRecord.Id == id)
                        {
                            olRecords.Remove(olRecord);
                            break;
                        }
                    }
                }

                // Results from all folders are combined into one list; an item found in two
                // folders appears twice.
                outlookRecords.AddRange(olRecords);
            }

            MatchParameters matchParameters = new MatchParameters(outlookRecords, tellerixRecords);
            return MatchClientSide(matchParameters);
        }

        /// <summary>
        /// Match for sync from client side + salesforce only
        /// </summary>
        protected virtual MatchResults MatchClientSide(MatchParameters matchParameters)
        {
            throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, Resources.SyncEngineDoesNotSupportSelectedSyncDirectionForEntity, SyncDirection, SyncEntityType));
        }

        /// <summary>
        /// Match for one way sync from outlook to salesforce
        /// </summary>
        protected virtual MatchResults MatchOutlookToSalesforce(MatchParameters matchParameters)
        {
            throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, Resources.SyncEngineDoesNotSupportSelectedSyncDirectionForEntity, SyncDirection, SyncEntityType));
        }

        /// <summary>
        /// Match for two way sync
        /// </summary>
        protected virtual MatchResults MatchSyncBothWays(MatchParameters matchParameters)
        {
            throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, Resources.SyncEngineDoesNotSupportSelectedSyncDirectionForEntity, SyncDirection, SyncEntityType));
        }
    }
}
