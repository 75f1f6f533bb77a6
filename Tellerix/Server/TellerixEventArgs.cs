#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using Tellerix.Server.ClientSync;
using Tellerix.Util.Common;

namespace Tellerix.Server
{
    /// <summary>
    /// Event arguments for the ackSyncOfflineData event of the TellerixSession object.
    /// </summary>
    public class TellerixSessionAckSyncOfflineDataEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are required by the constructor, so neither getter returns null.
        /// </summary>
        private string token;
        private string syncStateId;

        /// <summary>
        /// Constructor for TellerixSessionAckSyncOfflineDataEventArgs
        /// </summary>
        public TellerixSessionAckSyncOfflineDataEventArgs(string token, string syncStateId)
        {
            // Null is rejected here, but an empty string is still accepted.
            ErrorCheck.NotNull(token, "token");
            ErrorCheck.NotNull(syncStateId, "syncStateId");

            this.token = token;
            this.syncStateId = syncStateId;
        }

        /// <summary>
        /// Backup token for fetching data.
        /// </summary>
        public string Token
        {
            get { return token; }
        }

        /// <summary>
        /// For other operations that sync data.
        /// </summary>
        public string SyncStateId
        {
            get { return syncStateId; }
        }
    }

   /// <summary>
    /// EventArgs for the 'describeMobileReturned' event of TellerixSession
    /// </summary>
    public class TellerixSessionDescribeMobileReturnedEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly and non-null once the constructor has run.
        /// </summary>
        private readonly DescribeMobileData describeMobileData;

        /// <summary>
        /// Constructor for TellerixSessionDescribeMobileReturnedEventArgs
        /// </summary>
        public TellerixSessionDescribeMobileReturnedEventArgs(DescribeMobileData describeMobileData)
        {
            ErrorCheck.NotNull(describeMobileData, "describeMobileData");
            this.describeMobileData = describeMobileData;
        }

        /// <summary>
        /// The returned describe mobile data
        /// </summary>
        public DescribeMobileData DescribeMobileData
        {
            get { return describeMobileData; }
        }
    }

    /// <summary>
    /// EventArgs for TellerixSession match event.
    /// </summary>
    public class TellerixSessionMatchEventArgs : EventArgs
    {
        // input parameters
        private ICollection<ITellerixRecord> records;
        /// <summary>
        /// The array is stored by reference, so later changes by the caller are visible through the
        /// getter.
        /// </summary>
        private string[] associationQueueParentIds;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="records">Objects to match</param>
        /// <param name="associationQueueParentIds">The list of associated Queue parent Ids, that the given objects may be
        /// associated with.</param>
        public TellerixSessionMatchEventArgs(ICollection<ITellerixRecord> records, string[] associationQueueParentIds)
        {
            // Empty collections are allowed; only null is rejected.
            ErrorCheck.NotNull(records, "records");
            ErrorCheck.NotNull(associationQueueParentIds, "associationQueueParentIds");
            this.records = records;
            this.associationQueueParentIds = associationQueueParentIds;
        }

        /// <summary>
        /// Objects to match
        /// </summary>
        public ICollection<ITellerixRecord> Records
        {
            get { return records; }
        }

        /// <summary>
        /// The list of associated Queue parent Ids, that the given objects may be
        /// associated with.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819", Justification = "This matches the landanorMatch parameter type.")]
        public string[] AssociationQueueParentIds
        {
            get { return associationQueueParentIds; }
        }
    }

    /// <summary>
    /// EventArgs for match return event
    /// </summary>
    public class TellerixSessionMatchReturnedEventArgs : EventArgs
    {
        // input parameters
        private LandanorMatchResult[] matchResults;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="matchResults">Results of the match</param>
        public TellerixSessionMatchReturnedEventArgs(LandanorMatchResult[] matchResults)
        {
            // An empty result array is allowed.
            ErrorCheck.NotNull(matchResults, "matchResults");
            this.matchResults = matchResults;
        }

        /// <summary>
        /// The result
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819", Justification = "This matches the landanorMatch return type.")]
        public LandanorMatchResult[] MatchResults
        {
            get { return matchResults; }
        }
    }

    /// <summary>
    /// A Tellerix search event
    /// </summary>
    public class TellerixSessionSearchEventArgs : EventArgs
    {
        private readonly string searchString;

        /// <summary>
        /// Initializes the event arguments
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720", Justification="Need to be searchString , same as TELLERIX API")]
        public TellerixSessionSearchEventArgs(string searchString)
        {
            // Null is rejected while an empty search string is accepted.
            ErrorCheck.NotNull(searchString, "searchString");
            this.searchString = searchString;
        }

        /// <summary>
        /// returns the search string
        /// </summary>
        public string SearchString
        {
            get { return searchString; }
        }
    }

    /// <summary>
    /// A Tellerix query event
    /// </summary>
    public class TellerixSessionQueryEventArgs : EventArgs
    {
        private readonly string queryString;
        private readonly bool queryMoreCall;

        /// <summary>
        /// Initializes the event arguments
        /// </summary>
        public TellerixSessionQueryEventArgs(string queryString, bool queryMoreCall)
        {
            // Null is rejected while an empty query string is accepted.
            ErrorCheck.NotNull(queryString, "queryString");
            this.queryString = queryString;
            // A true value marks a follow-up page of an earlier query rather than a new query.
            this.queryMoreCall = queryMoreCall;
        }

        /// <summary>
        /// returns the query string
        /// </summary>
        public string QueryString
        {
            get{ return queryString; }
        }

        /// <summary>
        /// returns whether this call is for a querymore
        /// </summary>
        public bool QueryMoreCall
        {
            get { return queryMoreCall; }
        }
    }

    /// <summary>
    /// genric event arg for the create event
    /// </summary>
    public class TellerixSessionCreateEventArgs : EventArgs
    {
        private readonly IEnumerable<ITellerixRecord> records;

        /// <summary>
        /// initializes the event arguments
        /// </summary>
        public TellerixSessionCreateEventArgs(IEnumerable<ITellerixRecord> records)
        {
            // The sequence is stored without enumerating it, so a lazy source is read again by
            // each consumer.
            ErrorCheck.NotNull(records, "records");
            this.records = records;
        }

        /// <summary>
        /// returns the passed in records for create
        /// </summary>
        public IEnumerable<ITellerixRecord> Records
        {
            get { return records; }
        }
    }


    /// <summary>
    /// genric event arg for the create reutnred event
    /// </summary>
    public class TellerixSessionCreateReturnedEventArgs : EventArgs
    {
        private readonly IList<TellerixCudResult> createResults;
        private readonly IEnumerable<ITellerixRecord> records;

        /// <summary>
        /// initializes the event arguments
        /// </summary>
        public TellerixSessionCreateReturnedEventArgs(IList<TellerixCudResult> createResults, IEnumerable<ITellerixRecord> records)
        {
            // Results and records are not checked to have the same count or order.
            ErrorCheck.NotNull(createResults, "createResults");
            ErrorCheck.NotNull(records, "records");
            this.createResults = createResults;
            this.records = records;
        }

        /// <summary>
        /// returns the result for create
        /// </summary>
        public IList<TellerixCudResult> Results
        {
            get { return createResults; }
        }

        /// <summary>
        /// returns the passed in records with Ids populated now in the create results
        /// </summary>
        public IEnumerable<ITellerixRecord> Records
        {
            get { return records; }
        }

    }

    /// <summary>
    /// Event arg for the delete event
    /// </summary>
    public class TellerixSessionDeleteEventArgs : EventArgs
    {
        private readonly ICollection<TellerixRecordId> ids;

        /// <summary>
        /// initializes the event arguments
        /// </summary>
        public TellerixSessionDeleteEventArgs(ICollection<TellerixRecordId> ids)
        {
            // An empty collection is accepted, unlike in the retrieve arguments.
            ErrorCheck.NotNull(ids, "ids");
            this.ids = ids;
        }

        /// <summary>
        /// gets the ids passed into the delete
        /// </summary>
        public ICollection<TellerixRecordId> Ids
        {
            get { return ids; }
        }
    }

    /// <summary>
    /// event arg for the delete returned event
    /// </summary>
    public class TellerixSessionDeleteReturnedEventArgs : EventArgs
    {
        private readonly IList<TellerixCudResult> deleteResults;

        /// <summary>
        /// initializes the event arguments
        /// </summary>
        public TellerixSessionDeleteReturnedEventArgs(IList<TellerixCudResult> deleteResults)
        {
            // Only null is rejected; an empty list is allowed.
            ErrorCheck.NotNull(deleteResults, "deleteResults");
            this.deleteResults = deleteResults;
        }

        /// <summary>
        /// returns teh result for the delete operation
        /// </summary>
        public IList<TellerixCudResult> DeleteResults
        {
            get { return deleteResults; }
        }
    }
    /// <summary>
    /// event arg for metadata operations.
    /// </summary>
    public class TellerixSessionMetadataReturnedEventArgs : EventArgs
    {
        private readonly IEnumerable<SObjectMetadata> metadata;

        /// <summary>
        /// initalizesi the event arguments
        /// </summary>
        public TellerixSessionMetadataReturnedEventArgs(IEnumerable<SObjectMetadata> metadata)
        {
            // Stored as given; the sequence is not enumerated or copied.
            ErrorCheck.NotNull(metadata, "metadata");
            this.metadata = metadata;
        }

        /// <summary>
        /// gets the metadata requested
        /// </summary>
        public IEnumerable<SObjectMetadata> Metadata
        {
            get { return metadata; }
        }
    }
    /// <summary>
    /// Event arg for the queried metadata event.
    /// </summary>
    public class TellerixSessionMetadataQueriedEventArgs : EventArgs
    {
        private readonly IEnumerable<TellerixEntityType> recordTypesQueried;

        /// <summary>
        /// constructor for this event 
        /// </summary>
        public TellerixSessionMetadataQueriedEventArgs(IEnumerable<TellerixEntityType> recordTypesQueried)
        {
            // Only null is rejected.
            ErrorCheck.NotNull(recordTypesQueried, "recordTypesQueried");
            this.recordTypesQueried = recordTypesQueried;
        }

        /// <summary>
        /// returns the entity types passed into the queirmetadata api
        /// </summary>
        public IEnumerable<TellerixEntityType> RecordTypesQueried
        {
            get { return recordTypesQueried; }
        }
    }
    /// <summary>
    /// Wrapper around the data passed in on a retrive
    /// </summary>
    public class TellerixSessionRetrieveEventArgs : EventArgs
    {
        private readonly ICollection<string> fieldNames;
        private readonly TellerixEntityType entityType;
        private readonly ICollection<TellerixRecordId> ids;

        /// <summary>
        /// initializes the data passed to a retrive
        /// </summary>
        public TellerixSessionRetrieveEventArgs(ICollection<string> fieldNames, TellerixEntityType entityType, ICollection<TellerixRecordId> ids)
        {
            // A retrieve needs at least one field and at least one id, so empty collections fail
            // here, not just null ones.
            ErrorCheck.NotNull(fieldNames, "fieldNames");
            ErrorCheck.Assert(fieldNames.Count > 0, "No field names specified for Retrieve");
            ErrorCheck.NotNull(entityType, "entityType");
            ErrorCheck.NotNull(ids, "ids");
            ErrorCheck.Assert(ids.Count > 0, "No record ids specified for Retrieve");
            this.fieldNames = fieldNames;
            this.entityType = entityType;
            this.ids = ids;
        }

        /// <summary>
        /// list of fields that are specified for return
        /// </summary>
        public ICollection<string> FieldNames
        {
            get { return fieldNames; }
        }

        /// <summary>
        /// Entity type of records that need to be retrived.
        /// </summary>
        public TellerixEntityType EntityType
        {
            get { return entityType; }
        }

        /// <summary>
        /// List of IDs of records to be retrived.
        /// </summary>
        public ICollection<TellerixRecordId> Ids
        {
            get { return ids; }
        }
    }

    /// <summary>
    /// EventArgs for the ITellerixSession's RetrieveReturned Event
    /// </summary>
    public class TellerixSessionRetrieveReturnedEventArgs : EventArgs
    {
        private readonly IList<ITellerixRecord> retrieveResults;

        /// <summary>
        /// initializes 
        /// </summary>
        public TellerixSessionRetrieveReturnedEventArgs(IList<ITellerixRecord> retrieveResults)
        {
            // The list is stored as given and can still be changed by the holder.
            ErrorCheck.NotNull(retrieveResults, "retrieveResults");
            this.retrieveResults = retrieveResults;
        }

        /// <summary>
        /// Result of the retrieve passed back to the server through the pump
        /// </summary>
        public IList<ITellerixRecord> RetrieveResults
        {
            get { return retrieveResults; }
        }
    }

    /// <summary>
    /// Event arguments for the syncOfflineData event of the TellerixSession object.
    /// </summary>
    public class TellerixSessionSyncOfflineDataEventArgs : EventArgs
    {
        private bool reset;
        private string syncStateId;
        private bool syncFull;

        /// <summary>
        /// Constructor for TellerixSessionSyncOfflineDataEventArgs
        /// </summary>
        public TellerixSessionSyncOfflineDataEventArgs(bool reset, string syncStateId, bool syncFull)
        {
            // syncStateId is required even when reset or syncFull is set.
            ErrorCheck.NotNull(syncStateId, "syncStateId");
            this.reset = reset;
            this.syncStateId = syncStateId;
            this.syncFull = syncFull;
        }

        /// <summary>
        /// Creates clean slate syncOfflineData if this flag was set to true. No subsequent xSync calls needed for creates.
        /// </summary>
        public bool Reset
        {
            get { return reset; }
        }

        /// <summary>
        /// For other operations that sync data.
        /// </summary>
        public string SyncStateId
        {
            get { return syncStateId; }
        }

        /// <summary>
        /// Do a full fetch from master irrespective of the contents of cache. Default value is false.
        /// </summary>
        public bool SyncFull
        {
            get { return syncFull; }
        }
    }
    
    /// <summary>
    /// Event arguments for the syncOfflineDataReturned event of the TellerixSession object.
    /// </summary>
    public class TellerixSessionSyncOfflineDataReturnedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Generic so the same arguments can carry the result type of either service interface.
        /// </summary>
        private T syncOfflineDataResult;

        /// <summary>
        /// Constructor for TellerixSessionSyncOfflineDataReturnedEventArgs
        /// </summary>
        public TellerixSessionSyncOfflineDataReturnedEventArgs(T result)
        {
            // For a value-type T the null check never fires, because the value is boxed.
            ErrorCheck.NotNull(result, "result");
            this.syncOfflineDataResult = result;
        }

        /// <summary>
        /// Result of the syncOfflineData passed back to the server through the pump
        /// </summary>
        public T SyncOfflineDataResult
        {
            get { return this.syncOfflineDataResult; }
        }
    }

    /// <summary>
    /// Event arg for the update event.
    /// </summary>
    public class TellerixSessionUpdateEventArgs : EventArgs
    {
        private readonly IEnumerable<ITellerixRecord> records;

        /// <summary>
        /// initializes the event arguments
        /// </summary>
        public TellerixSessionUpdateEventArgs(IEnumerable<ITellerixRecord> records)
        {
            // Only null is rejected; the records are not enumerated here.
            ErrorCheck.NotNull(records, "records");
            this.records = records;
        }

        /// <summary>
        /// Returns the list of records passed into the update
        /// </summary>
        public IEnumerable<ITellerixRecord> Records
        {
            get { return records; }
        }
    }

    /// <summary>
    /// Event arg for the update returned event.
    /// </summary>
    public class TellerixSessionUpdateReturnedEventArgs : EventArgs
    {
        private readonly IList<TellerixCudResult> updateResults;
        private readonly IEnumerable<ITellerixRecord> records;

        /// <summary>
        /// initializes the event arguments
        /// </summary>
        public TellerixSessionUpdateReturnedEventArgs(IList<TellerixCudResult> updateResults, IEnumerable<ITellerixRecord> records)
        {
            // Results and records are not checked to line up.
            ErrorCheck.NotNull(updateResults, "updateResults");
            ErrorCheck.NotNull(records, "records");
            this.updateResults = updateResults;
            this.records = records;
        }

        /// <summary>
        /// returns the update result
        /// </summary>
        public IList<TellerixCudResult> Results
        {
            get { return updateResults; }
        }

        /// <summary>
        /// returns the updated records
        /// </summary>
        public IEnumerable<ITellerixRecord> Records
        {
            get { return records; }
        }
    }
}
