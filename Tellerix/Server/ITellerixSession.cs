/*
 * Contract for one connection to the server: logon and logoff, metadata lookups, record
 * retrieve/create/update/delete, SOQL query and SOSL search, offline data sync with
 * acknowledgement, record matching and batched commands. Most calls have a pair of events whose
 * argument types name the request and its returned data, so listeners can observe each round trip.
 * Session-wide values such as SessionId, ServerUrl, UserId and UserName sit beside a per-session
 * metadata cache reached through Cache. LogOn takes an ITellerixLogOnConfiguration, and LoggedOn
 * reports whether a logon is in effect.
 */
using System;
using System.Collections.Generic;
using Tellerix.Common.Configuration;
using Tellerix.Configuration.Server;
using Tellerix.Server.ClientSync;
using Tellerix.Server.Partner;
using Tellerix.Util.Common;
using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Server
{
	public interface ITellerixSession : IDisposable
	{
        #region interface implementation to raise events, and store session wide state

        /// <summary>
        /// The logon and logoff pairs share one argument type across both events. Retrieve, create,
        /// update and delete instead give their second event a separate Returned argument type.
        /// </summary>
        event EventHandler<TellerixSessionLogOnEventArgs> LoggingOnEvent;

        event EventHandler<TellerixSessionLogOnEventArgs> LoggedOnEvent;

        event EventHandler<TellerixSessionLogOffEventArgs> LoggingOffEvent;

        event EventHandler<TellerixSessionLogOffEventArgs> LoggedOffEvent;

        event EventHandler<TellerixSessionMetadataQueriedEventArgs> MetadataQueriedEvent;

        event EventHandler<TellerixSessionMetadataReturnedEventArgs> MetadataReturnedEvent;

        event EventHandler<TellerixSessionRetrieveEventArgs> RetrievingEvent;

        event EventHandler<TellerixSessionRetrieveReturnedEventArgs> RetrievedEvent;

        event EventHandler<TellerixSessionCreateEventArgs> CreatingEvent;

        event EventHandler<TellerixSessionCreateReturnedEventArgs> CreatedEvent;

        event EventHandler<TellerixSessionUpdateEventArgs> UpdatingEvent;

        event EventHandler<TellerixSessionUpdateReturnedEventArgs> UpdatedEvent;

        event EventHandler<TellerixSessionDeleteEventArgs> DeletingEvent;

        event EventHandler<TellerixSessionDeleteReturnedEventArgs> DeletedEvent;

        /// <summary>
        /// Query and search likewise reuse one argument type for both events of their pairs.
        /// </summary>
        event EventHandler<TellerixSessionQueryEventArgs> QueringEvent;

        event EventHandler<TellerixSessionQueryEventArgs> QueriedEvent;

        event EventHandler<TellerixSessionSearchEventArgs> SearchingEvent;

        event EventHandler<TellerixSessionSearchEventArgs> SearchedEvent;

		  /// <summary>
		  /// Takes plain EventArgs, so this event carries no data; its counterpart
		  /// DescribeMobileReturnedEvent has a typed argument.
		  /// </summary>
		  event EventHandler<EventArgs> DoingDescribeMobileCallEvent;

		  event EventHandler<TellerixSessionDescribeMobileReturnedEventArgs> DescribeMobileReturnedEvent;

		  event EventHandler<TellerixSessionSyncOfflineDataEventArgs> SyncOfflineDataEvent;

        /// <summary>
        /// The returned-args type is generic over the result. This event carries
        /// TellerixSyncOfflineDataResult, the type SyncOfflineData returns, while the raw event
        /// carries Partner.SyncOfflineDataResult, the type RawSyncOfflineData returns.
        /// </summary>
        event EventHandler<TellerixSessionSyncOfflineDataReturnedEventArgs<TellerixSyncOfflineDataResult>> SyncOfflineDataReturnedEvent;

        /// <summary>
        /// The raw pair reuses the request argument type of the non-raw pair; only the returned
        /// type differs.
        /// </summary>
        event EventHandler<TellerixSessionSyncOfflineDataEventArgs> RawSyncOfflineDataEvent;

        event EventHandler<TellerixSessionSyncOfflineDataReturnedEventArgs<Partner.SyncOfflineDataResult>> RawSyncOfflineDataReturnedEvent;

        /// <summary>
        /// Has no returned counterpart, in line with AckSyncOfflineData returning void.
        /// </summary>
        event EventHandler<TellerixSessionAckSyncOfflineDataEventArgs> AckSyncOfflineDataEvent;

		  event EventHandler<TellerixSessionApplyingLandanorCommandEventArgs> ApplyingLandanorCommandEvent;

		  event EventHandler<TellerixSessionAppliedLandanorCommandEventArgs> AppliedLandanorCommandEvent;

		  event EventHandler<TellerixSessionEventMatchEventArgs> EventMatchEvent;

		  event EventHandler<TellerixSessionEventMatchReturnedEventArgs> EventMatchReturnedEvent;

        #endregion

        #region interface implementation to get/set properties of session

        bool EnableCompression { get; set; }

        /// <summary>
        ///   http timeout interval in milli-seconds.
        /// </summary>
		  [SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep the name same as the server-side configuration name.")]
        int HTTPTimeout { get; set; }

        bool LoggedOn { get; }

        /// <summary>
        /// Gets the instance of ITellerixSessionCache associated with the the current session.
        /// </summary>
        ITellerixSessionCache Cache { get; }

		  #region logon return data property block

		  string SessionId { get; }

        Uri ServerUrl { get; }

		  string UserId { get; }

		  string UserName { get; }
		  
		  #endregion
		  #endregion

        DateTime GetServerTimestamp();
        
        Uri GetInstanceUrl();

        /// <summary>
        /// Has the same signature as ITellerixSessionCache.GetSObjectMetadata; Cache exposes that
        /// per-session store.
        /// </summary>
        SObjectMetadata GetSObjectMetadata(TellerixEntityType type);
        DescribeMobileData GetDescribeMobileData();
        

        #region interface implementation of normal function calls

        #region connection management methods

        /// <summary>
        /// Logs on to the server using the specified configuration
        /// </summary>
			  void LogOn(ITellerixLogOnConfiguration logOnConfiguration);

			  void LogOff();

        void Abort();

        #endregion

        #region CUD methods

        /// <summary>
        /// Both overloads take the field names to fetch, one entity type and the ids; the second
        /// also takes queryAll.
        /// </summary>
        IList<ITellerixRecord> Retrieve(ICollection<string> fieldNames, TellerixEntityType entityType, ICollection<TellerixRecordId> ids);
        IList<ITellerixRecord> Retrieve(ICollection<string> fieldNames, TellerixEntityType entityType, ICollection<TellerixRecordId> ids, bool queryAll);

		  /// <summary>
		  /// Create, Update and Delete each come in a batch form that returns an IList of
		  /// TellerixCudResult and a single-record form that returns one TellerixCudResult.
		  /// </summary>
		  IList<TellerixCudResult> Create(IEnumerable<ITellerixRecord> records);

		  TellerixCudResult Create(ITellerixRecord record);
				
		  /// <summary>
		  /// The Update and Delete overloads that take TellerixSessionUpdateOptions pass extra
		  /// options; the shorter overloads omit them.
		  /// </summary>
		  [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "Update is the right name")]
		  IList<TellerixCudResult> Update(IEnumerable<ITellerixRecord> records, TellerixSessionUpdateOptions updateOptions);

		  [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "Update is the right name")]
		  TellerixCudResult Update(ITellerixRecord record, TellerixSessionUpdateOptions updateOptions );

		  [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "Update is the right name")]
		  IList<TellerixCudResult> Update(IEnumerable<ITellerixRecord> records);

		  [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "Update is the right name")]
		  TellerixCudResult Update(ITellerixRecord record);

		  IList<TellerixCudResult> Delete(IEnumerable<ITellerixRecord> records);
		  IList<TellerixCudResult> Delete(IEnumerable<ITellerixRecord> records, TellerixSessionUpdateOptions updateOptions);

		  /// <summary>
		  /// Delete also accepts bare record ids, so a caller does not need record objects to
		  /// delete.
		  /// </summary>
		  IList<TellerixCudResult> Delete(ICollection<TellerixRecordId> recordIds);
		  IList<TellerixCudResult> Delete(ICollection<TellerixRecordId> recordIds, TellerixSessionUpdateOptions updateOptions);

        TellerixCudResult Delete(ITellerixRecord record);
		  
		  TellerixCudResult Delete(TellerixRecordId recordId);
		  
		  
		  #endregion

        #region Offline data sync CUD methods

        /// <summary>
        /// The five-argument overloads add syncEntities. SyncOfflineData returns the wrapped
        /// TellerixSyncOfflineDataResult, while RawSyncOfflineData returns the Partner type.
        /// </summary>
        TellerixSyncOfflineDataResult SyncOfflineData(bool reset, string syncStateId, bool fullIncrementalSync, bool manuallyInitiatedSync);

        TellerixSyncOfflineDataResult SyncOfflineData(bool reset, string syncStateId, bool fullIncrementalSync, bool manuallyInitiatedSync, string[] syncEntities);

        Tellerix.Server.Partner.SyncOfflineDataResult RawSyncOfflineData(bool reset, string syncStateId, bool fullIncrementalSync, bool manuallyInitiatedSync);

        Tellerix.Server.Partner.SyncOfflineDataResult RawSyncOfflineData(bool reset, string syncStateId, bool fullIncrementalSync, bool manuallyInitiatedSync, string[] syncEntities);

        void AckSyncOfflineData(string token, string syncStateId);

		  #endregion

		  #region query using SOQL

        /// <summary>
        /// Query returns a collection of ITellerixRecord. QueryMore returns the raw
        /// Partner.QueryResult and takes a queryLocatorField name alongside the query string.
        /// </summary>
        IQueryResultCollection<ITellerixRecord> Query(string queryString);

        Tellerix.Server.Partner.QueryResult QueryMore(string queryString, string queryLocatorField);

		  #endregion

		  #region search using SOSL

		  [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "Need to be searchString , same as TELLERIX API")]
		  IList<ITellerixRecord> Search(string searchString);

		  #endregion

		  #region find match

		  /// <summary>
		  /// T appears only in the return type, so the compiler cannot infer it and every call must
		  /// name it. matchPrivate is true when omitted.
		  /// </summary>
		  [SuppressMessage("Microsoft.Design", "CA1004", Justification = "we do require explicit type parameter 'T' in all calls")]
        T[] Match<T>(ICollection<ITellerixRecord> records, bool matchPrivate = true);

        /// <summary>
        /// Differs from the overload above only by the matchHint DateTime.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "we do require explicit type parameter 'T' in all calls")]
        T[] Match<T>(ICollection<ITellerixRecord> records, DateTime matchHint, bool matchPrivate = true);

        #endregion

        #region New Match methods for Tellerix Sync, featuring support for Association Queue
        /// <summary>
        /// Returns the list of resulting matched Ids along with the newly associated parent ID.
        /// </summary>
        /// <param name="records">List of records</param>
        /// <param name="associationQueueParentIds">array of parent ids that were updated by another user</param>
		  Tellerix.Server.ClientSync.LandanorMatchResult[] Match(ICollection<ITellerixRecord> records, string[] associationQueueParentIds);
			#endregion

		  /// <summary>
		  /// Takes commands for one TellerixOlEntityType and returns TellerixCommandResult entries,
		  /// each of which can nest DetailCommandResults.
		  /// </summary>
		  TellerixCommandResult[] LandanorCommand(ICollection<TellerixCommand> tellerixCommands, TellerixOlEntityType entityType);
		  
		  /// <summary>
		  /// The relogon path in WebServiceHelper calls GetUserInfo on the session right after
		  /// LogOn.
		  /// </summary>
		  GetUserInfoResult GetUserInfo();

		  /// <summary>
		  /// tellerixRegion is passed by ref, so the call may replace the caller's value.
		  /// </summary>
		  string GetUserTimeZoneIdentifier(ref string tellerixRegion);
		  #endregion
	}
}
