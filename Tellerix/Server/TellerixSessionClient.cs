/*
 * Wraps three SOAP service clients (partner, sync API command, ClientSync) in one session object
 * that logs on and then passes reads, writes, queries, offline sync, matching and command batches
 * to them. LogOn must succeed first: it sets each client's URL and session header and sets
 * LoggedOn. Every server call goes through Call, which refuses to run on a disposed or logged-off
 * session and hands failures to TellerixSessionExceptionHelper before rethrowing. Most public
 * operations raise a "before" event, make the call, convert the answer into Tellerix types and
 * raise an "after" event with it. Batch writes convert each record first, send only the ones that
 * converted, and map the server's answers back to the original positions by index.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security;
using log4net;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Configuration.Server;
using Tellerix.Server.Partner;
using Tellerix.Util.Common;

namespace Tellerix.Server
{
    /// <summary>
    /// The connection to the CRM server through its partner, sync API ("Command") and
    /// "ClientSync" services. LogOn takes a refresh token (OAuth token request on the host of the
    /// server URL) or a user name and password; the services are then addressed on the instance
    /// the server names.
    /// </summary>
    public class TellerixSession : ITellerixSession
    {
        /// <summary>
        /// Both paths are absolute, so combining them with the instance URL replaces any path that
        /// URL had.
        /// </summary>
        private const string CommandPath = "/services/Soap/class/syncapi/Command";
        private const string ClientSyncPath = "/services/Soap/class/ClientSync";

        private static readonly ILog logger = LoggerFactory.GetLogger(LoggerType.TellerixSession);

        /// <summary>
        /// The three service clients live as long as the session; LogOn sets their URLs and session
        /// headers, and EnableCompression, HTTPTimeout, Abort and Dispose act on all three.
        /// </summary>
        private readonly PartnerService partner = new PartnerService();
        private readonly SyncApi.CommandService command = new SyncApi.CommandService();
        private readonly ClientSync.ClientSyncService clientSync = new ClientSync.ClientSyncService();
        private readonly ITellerixSessionCache cache;
        /// <summary>
        /// Filled by GetUserInfo; GetUserTimeZoneIdentifier reuses it and calls the server only
        /// while it is still null.
        /// </summary>
        private GetUserInfoResult userInfo;
        /// <summary>
        /// Scheme, host and port of the endpoint chosen at logon, and the base of the command and
        /// ClientSync URLs; null until LogOn succeeds.
        /// </summary>
        private Uri instanceUrl;

        public TellerixSession()
        {
            // The cache takes this session, so it is built here and not in a field initializer,
            // which cannot refer to this.
            cache = new TellerixSessionCache(this);
            MakeHttpPostRequest = OAuthHelper.MakeHttpPostRequest;
        }

        #region events

        public event EventHandler<TellerixSessionLogOnEventArgs> LoggingOnEvent;
        public event EventHandler<TellerixSessionLogOnEventArgs> LoggedOnEvent;
        public event EventHandler<TellerixSessionLogOffEventArgs> LoggingOffEvent;
        public event EventHandler<TellerixSessionLogOffEventArgs> LoggedOffEvent;
        public event EventHandler<TellerixSessionMetadataQueriedEventArgs> MetadataQueriedEvent;
        public event EventHandler<TellerixSessionMetadataReturnedEventArgs> MetadataReturnedEvent;
        public event EventHandler<TellerixSessionRetrieveEventArgs> RetrievingEvent;
        public event EventHandler<TellerixSessionRetrieveReturnedEventArgs> RetrievedEvent;
        public event EventHandler<TellerixSessionCreateEventArgs> CreatingEvent;
        public event EventHandler<TellerixSessionCreateReturnedEventArgs> CreatedEvent;
        public event EventHandler<TellerixSessionUpdateEventArgs> UpdatingEvent;
        public event EventHandler<TellerixSessionUpdateReturnedEventArgs> UpdatedEvent;
        public event EventHandler<TellerixSessionDeleteEventArgs> DeletingEvent;
        public event EventHandler<TellerixSessionDeleteReturnedEventArgs> DeletedEvent;
        public event EventHandler<TellerixSessionQueryEventArgs> QueringEvent;
        public event EventHandler<TellerixSessionQueryEventArgs> QueriedEvent;
        public event EventHandler<TellerixSessionSearchEventArgs> SearchingEvent;
        public event EventHandler<TellerixSessionSearchEventArgs> SearchedEvent;
        public event EventHandler<EventArgs> DoingDescribeMobileCallEvent;
        public event EventHandler<TellerixSessionDescribeMobileReturnedEventArgs> DescribeMobileReturnedEvent;
        public event EventHandler<TellerixSessionSyncOfflineDataEventArgs> SyncOfflineDataEvent;
        public event EventHandler<TellerixSessionSyncOfflineDataReturnedEventArgs<TellerixSyncOfflineDataResult>> SyncOfflineDataReturnedEvent;
        public event EventHandler<TellerixSessionSyncOfflineDataEventArgs> RawSyncOfflineDataEvent;
        public event EventHandler<TellerixSessionSyncOfflineDataReturnedEventArgs<SyncOfflineDataResult>> RawSyncOfflineDataReturnedEvent;
        public event EventHandler<TellerixSessionAckSyncOfflineDataEventArgs> AckSyncOfflineDataEvent;
        public event EventHandler<TellerixSessionApplyingLandanorCommandEventArgs> ApplyingLandanorCommandEvent;
        public event EventHandler<TellerixSessionAppliedLandanorCommandEventArgs> AppliedLandanorCommandEvent;
        public event EventHandler<TellerixSessionEventMatchEventArgs> EventMatchEvent;
        public event EventHandler<TellerixSessionEventMatchReturnedEventArgs> EventMatchReturnedEvent;

        #endregion

        #region properties

        /// <summary>
        /// Sends the OAuth token request; replaceable for another transport.
        /// </summary>
        public MakeHttpPostRequestMethod MakeHttpPostRequest { get; set; }

        public bool EnableCompression
        {
            // Reads only the partner client's flag; the three clients stay equal as long as they
            // are changed only through this setter.
            get { return partner.EnableDecompression; }
            set { partner.EnableDecompression = command.EnableDecompression = clientSync.EnableDecompression = value; }
        }

        public int HTTPTimeout
        {
            // Like EnableCompression, the getter reads the partner client and the setter writes
            // all three.
            get { return partner.Timeout; }
            set { partner.Timeout = command.Timeout = clientSync.Timeout = value; }
        }

        /// <summary>
        /// Set only by LogOn, after the services are configured; Call checks it before every server
        /// call.
        /// </summary>
        public bool LoggedOn { get; private set; }

        public bool IsDisposed { get; private set; }

        public ITellerixSessionCache Cache
        {
            get { return cache; }
        }

        /// <summary>
        /// The partner login's session id or, with a refresh token, the OAuth access token.
        /// </summary>
        public string SessionId { get; private set; }

        /// <summary>
        /// The endpoint chosen at logon, not the URL the caller passed in.
        /// </summary>
        public Uri ServerUrl { get; private set; }

        public string UserId { get; private set; }

        public string UserName { get; private set; }

        /// <summary>
        /// Exposes, inside the assembly, the same command client that LogOn configures.
        /// </summary>
        internal SyncApi.CommandService SyncApiCommandSession
        {
            get { return command; }
        }

        #endregion

        #region connection

        public void LogOn(ITellerixLogOnConfiguration logOnConfiguration)
        {
            ErrorCheck.NotNull(logOnConfiguration, "logOnConfiguration");
            // The public overload always passes retry false, so every direct logon registers its
            // data with WebServiceHelper.
            LogOn(logOnConfiguration.UserName, logOnConfiguration.UserPassword, logOnConfiguration.UserOAuthRefreshToken,
                  logOnConfiguration.ClientId, logOnConfiguration.ServerUrl, false);
        }

        /// <summary>
        /// A refresh token wins over the password. WebServiceHelper calls this again with the same
        /// data (retry true) when the server no longer knows the session.
        /// </summary>
        internal void LogOn(string userName, SecureString userPassword, SecureString userOAuthRefreshToken, string clientId, Uri serverUrl, bool retry)
        {
            CheckDisposed();
            ErrorCheck.NotNull(serverUrl, "serverUrl");
            // Raised outside the try, so an exception from a handler leaves LoggedOn as it was and
            // never reaches HandleException.
            Raise(LoggingOnEvent, new TellerixSessionLogOnEventArgs(serverUrl));
            try
            {
                Uri endpoint;
                // An empty refresh token counts as absent and falls through to the password logon.
                if (userOAuthRefreshToken != null && userOAuthRefreshToken.Length > 0)
                {
                    string refreshToken = SecureStringHelper.ToDecryptedString(userOAuthRefreshToken);
                    NameValueCollection args = new NameValueCollection
                    {
                        { "grant_type", "refresh_token" },
                        { "client_id", clientId },
                        { "refresh_token", refreshToken },
                        { "format", "json" }
                    };
                    // The token request goes to the host of the given server URL, with its path
                    // replaced by OAuthHelper.TokenPath and any query dropped.
                    Uri tokenUri = new UriBuilder(serverUrl) { Path = OAuthHelper.TokenPath, Query = string.Empty }.Uri;
                    OAuthResult oauth = MakeHttpPostRequest(tokenUri, args, refreshToken);
                    if (!oauth.Success)
                    {
                        // The message joins the error code and description as "code: description",
                        // and the exception carries INVALID_LOGIN.
                        throw new TellerixServerOAuthException(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", oauth.ErrorCode, oauth.ErrorDescription), ExceptionCode.INVALID_LOGIN);
                    }
                    // The OAuth access token serves as the session id in every service header set
                    // below.
                    SessionId = oauth.AccessToken;
                    // Keeps the path of the given server URL but takes scheme and host from the
                    // instance the token response names, so the partner service is addressed on
                    // that instance.
                    endpoint = new UriBuilder(oauth.InstanceUrl) { Path = serverUrl.AbsolutePath }.Uri;
                }
                else
                {
                    // The password logon goes to the given URL with no session header; a header
                    // left from an earlier logon is cleared first.
                    partner.Url = serverUrl.ToString();
                    partner.SessionHeaderValue = null;
                    // A null password is sent as null rather than decrypted.
                    LoginResult login = partner.login(userName, userPassword == null ? null : SecureStringHelper.ToDecryptedString(userPassword));
                    SessionId = login.sessionId;
                    endpoint = new Uri(login.serverUrl);
                }
                ServerUrl = endpoint;
                // GetLeftPart(Authority) keeps only scheme, host and port; GetInstanceUrl returns
                // this base.
                instanceUrl = new Uri(endpoint.GetLeftPart(UriPartial.Authority));
                // After logon the partner client moves from the logon URL to the endpoint the
                // server named.
                partner.Url = endpoint.ToString();
                command.Url = new Uri(instanceUrl, CommandPath).ToString();
                clientSync.Url = new Uri(instanceUrl, ClientSyncPath).ToString();
                // Each client needs its own header type; all three carry the same session id.
                partner.SessionHeaderValue = new SessionHeader { sessionId = SessionId };
                command.SessionHeaderValue = new SyncApi.SessionHeader { sessionId = SessionId };
                clientSync.SessionHeaderValue = new ClientSync.SessionHeader { sessionId = SessionId };
                if (!retry)
                {
                    // On a retry the helper passes in its own copies, which it still holds.
                    WebServiceHelper.SetSessionRetryData(this, new object[] { partner, command, clientSync }, userName, userPassword, userOAuthRefreshToken, clientId, serverUrl);
                }
                // Set before GetUserInfo because that call goes through Call, which throws while
                // LoggedOn is false.
                LoggedOn = true;
                // Fills UserId and UserName, which the log line below already uses.
                GetUserInfo();
                logger.InfoFormat(CultureInfo.InvariantCulture, "Logged on to {0} as {1}{2}", endpoint, UserName, retry ? " (retry)" : string.Empty);
            }
            catch (Exception ex)
            {
                // Any failure, including one from GetUserInfo after the services were set up,
                // leaves the session marked as logged off.
                LoggedOn = false;
                TellerixSessionExceptionHelper.HandleException(ex);
                // throw; rethrows the same exception with its stack trace, after HandleException
                // has seen it.
                throw;
            }
            // Raised only after the try succeeded, so an exception from a handler here does not
            // reset LoggedOn.
            Raise(LoggedOnEvent, new TellerixSessionLogOnEventArgs(ServerUrl));
        }

        public void LogOff()
        {
            // Logging off a session that is not logged on does nothing and raises no events.
            if (!LoggedOn)
            {
                return;
            }
            Raise(LoggingOffEvent, new TellerixSessionLogOffEventArgs());
            // Call needs a delegate that returns a value, so the void logout returns a dummy 0. If
            // logout throws, LoggedOn stays true and LoggedOffEvent is not raised.
            Call(() => { partner.logout(); return 0; });
            LoggedOn = false;
            Raise(LoggedOffEvent, new TellerixSessionLogOffEventArgs());
        }

        public void Abort()
        {
            // Cancels requests in progress on all three clients and marks the session logged off,
            // without calling logout or raising the log-off events.
            partner.Abort();
            command.Abort();
            clientSync.Abort();
            LoggedOn = false;
        }

        public GetUserInfoResult GetUserInfo()
        {
            // Goes through Call, so it needs a logged-on session; each call also refreshes the
            // cached userInfo.
            userInfo = Call(() => partner.getUserInfo());
            UserId = userInfo.userId;
            UserName = userInfo.userName;
            return userInfo;
        }

        /// <summary>
        /// Sets the region to the user's time zone id (e.g. Europe/Berlin) and returns
        /// "(GMT+01:00) name (region)" with the zone's current offset.
        /// </summary>
        public string GetUserTimeZoneIdentifier(ref string tellerixRegion)
        {
            // A user with no time zone is treated as "UTC".
            tellerixRegion = (userInfo ?? GetUserInfo()).userTimeZone ?? "UTC";
            TimeZoneInfo zone;
            try
            {
                // An id the system does not know falls back to UTC below, while tellerixRegion
                // keeps the server's id.
                zone = TimeZoneInfo.FindSystemTimeZoneById(tellerixRegion);
            }
            catch (TimeZoneNotFoundException)
            {
                zone = TimeZoneInfo.Utc;
            }
            DateTime now = DateTime.UtcNow;
            // The offset is taken at the current instant, so it follows daylight saving time.
            TimeSpan offset = zone.GetUtcOffset(now);
            // The hh\:mm custom format prints the offset without its sign, so the sign is added
            // separately: an offset of minus five hours gives "(GMT-05:00)" and zero gives
            // "(GMT+00:00)".
            return string.Format(CultureInfo.InvariantCulture, "(GMT{0}{1:hh\\:mm}) {2} ({3})", offset < TimeSpan.Zero ? "-" : "+", offset,
                                 zone.IsDaylightSavingTime(now) ? zone.DaylightName : zone.StandardName, tellerixRegion);
        }

        public DateTime GetServerTimestamp()
        {
            // Returns only the timestamp field of the server's answer.
            return Call(() => partner.getServerTimestamp()).timestamp;
        }

        public Uri GetInstanceUrl()
        {
            // Null until the first successful LogOn.
            return instanceUrl;
        }

        public SObjectMetadata GetSObjectMetadata(TellerixEntityType type)
        {
            ErrorCheck.NotNull(type, "type");
            Raise(MetadataQueriedEvent, new TellerixSessionMetadataQueriedEventArgs(new[] { type }));
            // Asks for the one type and wraps each description the server returns.
            List<SObjectMetadata> metadata = Call(() => partner.describeSObjects(new[] { type.ToString() })).Select(d => new SObjectMetadata(d)).ToList();
            Raise(MetadataReturnedEvent, new TellerixSessionMetadataReturnedEventArgs(metadata));
            // Returns null when no returned description has the requested name.
            return metadata.FirstOrDefault(m => m.Name == type);
        }

        public DescribeMobileData GetDescribeMobileData()
        {
            Raise(DoingDescribeMobileCallEvent, EventArgs.Empty);
            DescribeMobileData data = new DescribeMobileData(Call(() => partner.describeMobile()));
            Raise(DescribeMobileReturnedEvent, new TellerixSessionDescribeMobileReturnedEventArgs(data));
            return data;
        }

        #endregion

        #region retrieve, create, update, delete

        /// <summary>
        /// Defaults to the plain retrieve call, which leaves out archived records.
        /// </summary>
        public IList<ITellerixRecord> Retrieve(ICollection<string> fieldNames, TellerixEntityType entityType, ICollection<TellerixRecordId> ids)
        {
            return Retrieve(fieldNames, entityType, ids, false);
        }

        /// <summary>
        /// One entry per id in the same order, null where the server has no such record;
        /// queryAll also returns archived records, but not deleted ones.
        /// </summary>
        public IList<ITellerixRecord> Retrieve(ICollection<string> fieldNames, TellerixEntityType entityType, ICollection<TellerixRecordId> ids, bool queryAll)
        {
            Raise(RetrievingEvent, new TellerixSessionRetrieveEventArgs(fieldNames, entityType, ids));
            // Ids are compared as strings in both branches below.
            string[] idTexts = ids.Select(id => id.ToString()).ToArray();
            List<ITellerixRecord> records;
            if (queryAll)
            {
                // Id is taken out of the field list because the SELECT already starts with it:
                // fields "Id" and "Subject" give "SELECT Id, Subject FROM ...". The ids are quoted
                // and joined as 'a','b'.
                string soql = string.Format(CultureInfo.InvariantCulture, "SELECT Id, {0} FROM {1} WHERE Id IN ('{2}') AND IsDeleted = false",
                    string.Join(", ", fieldNames.Where(f => !string.Equals(f, "Id", StringComparison.OrdinalIgnoreCase))), entityType, string.Join("','", idTexts));
                // Enumerating the collection fetches every further page; the records are then
                // keyed by their id text.
                Dictionary<string, ITellerixRecord> found = new QueryResultCollection(this, Call(() => partner.queryAll(soql)), soql).ToDictionary(r => r.Id.ToString());
                // Rebuilds the caller's order: an id the query did not return gives null, and a
                // repeated id gives the same record twice.
                records = idTexts.Select(id => found.ContainsKey(id) ? found[id] : null).ToList();
            }
            else
            {
                // A null answer is treated as an empty array, so every entry becomes null.
                sObject[] result = Call(() => partner.retrieve(string.Join(",", fieldNames), entityType.ToString(), idTexts)) ?? new sObject[0];
                // Pairs answers with ids by position: entry i of the answer belongs to id i, and a
                // missing or null entry gives null.
                records = idTexts.Select((id, i) => i < result.Length && result[i] != null ? result[i].GetAsTellerixRecord(this, true) : null).ToList();
            }
            Raise(RetrievedEvent, new TellerixSessionRetrieveReturnedEventArgs(records));
            return records;
        }

        public IList<TellerixCudResult> Create(IEnumerable<ITellerixRecord> records)
        {
            // Materialized once so the events and Save see the same records in the same order.
            List<ITellerixRecord> list = records.ToList();
            Raise(CreatingEvent, new TellerixSessionCreateEventArgs(list));
            IList<TellerixCudResult> results = Save(list, OperationType.Create, s => partner.create(s));
            Raise(CreatedEvent, new TellerixSessionCreateReturnedEventArgs(results, list));
            return results;
        }

        public TellerixCudResult Create(ITellerixRecord record)
        {
            // Takes the only result of a one-record batch.
            return Create(new[] { record })[0];
        }

        public IList<TellerixCudResult> Update(IEnumerable<ITellerixRecord> records, TellerixSessionUpdateOptions updateOptions)
        {
            List<ITellerixRecord> list = records.ToList();
            // Null options become default options, whose ModifiedSince and ModifiedBefore are
            // passed to the server unchanged.
            updateOptions = updateOptions ?? new TellerixSessionUpdateOptions();
            Raise(UpdatingEvent, new TellerixSessionUpdateEventArgs(list));
            IList<TellerixCudResult> results = Save(list, OperationType.Update, s => partner.update(s, updateOptions.ModifiedSince, updateOptions.ModifiedBefore));
            Raise(UpdatedEvent, new TellerixSessionUpdateReturnedEventArgs(results, list));
            return results;
        }

        public TellerixCudResult Update(ITellerixRecord record, TellerixSessionUpdateOptions updateOptions)
        {
            return Update(new[] { record }, updateOptions)[0];
        }

        public IList<TellerixCudResult> Update(IEnumerable<ITellerixRecord> records)
        {
            return Update(records, null);
        }

        public TellerixCudResult Update(ITellerixRecord record)
        {
            return Update(new[] { record }, null)[0];
        }

        public IList<TellerixCudResult> Delete(IEnumerable<ITellerixRecord> records)
        {
            return Delete(records, null);
        }

        public IList<TellerixCudResult> Delete(IEnumerable<ITellerixRecord> records, TellerixSessionUpdateOptions updateOptions)
        {
            // Deletes by id only; the records' other fields are not sent.
            return Delete(records.Select(r => r.Id).ToList(), updateOptions);
        }

        public IList<TellerixCudResult> Delete(ICollection<TellerixRecordId> recordIds)
        {
            return Delete(recordIds, null);
        }

        public IList<TellerixCudResult> Delete(ICollection<TellerixRecordId> recordIds, TellerixSessionUpdateOptions updateOptions)
        {
            ErrorCheck.NotNull(recordIds, "recordIds");
            updateOptions = updateOptions ?? new TellerixSessionUpdateOptions();
            Raise(DeletingEvent, new TellerixSessionDeleteEventArgs(recordIds));
            List<TellerixRecordId> ids = recordIds.ToList();
            // An empty id list makes no server call and yields an empty result list, while both
            // events are still raised.
            DeleteResult[] deleted = ids.Count == 0 ? new DeleteResult[0]
                : Call(() => partner.delete(ids.Select(id => id.ToString()).ToArray(), updateOptions.ModifiedSince, updateOptions.ModifiedBefore));
            // Results are paired with ids by index; when the server leaves a result's id empty,
            // the requested id at the same position is used. Each server error becomes a
            // TellerixServerDeleteException.
            IList<TellerixCudResult> results = deleted.Select((d, i) => CudResult(OperationType.Delete, d.success, d.id ?? ids[i].ToString(),
                (d.errors ?? new Error[0]).Select(e => (Exception)new TellerixServerDeleteException(e.message, e.statusCode, e.fields)))).ToList();
            Raise(DeletedEvent, new TellerixSessionDeleteReturnedEventArgs(results));
            return results;
        }

        public TellerixCudResult Delete(ITellerixRecord record)
        {
            return Delete(new[] { record }, null)[0];
        }

        public TellerixCudResult Delete(TellerixRecordId recordId)
        {
            return Delete(new[] { recordId }, null)[0];
        }

        /// <summary>
        /// Converts each record and sends the ones that convert; a record that does not convert
        /// gets a failed result carrying the conversion error, in its place.
        /// </summary>
        private IList<TellerixCudResult> Save(IList<ITellerixRecord> records, OperationType operationType, Func<sObject[], SaveResult[]> send)
        {
            // One slot per input record; sent[k] holds the input index of the k-th sObject, so the
            // server's answers can be put back in the caller's order.
            TellerixCudResult[] results = new TellerixCudResult[records.Count];
            List<int> sent = new List<int>();
            List<sObject> sObjects = new List<sObject>();
            for (int i = 0; i < records.Count; i++)
            {
                try
                {
                    // Only TellerixSessionException is caught; any other conversion exception ends
                    // the whole batch before anything is sent.
                    sObjects.Add(records[i].GetAsSObject(this, true, operationType));
                    sent.Add(i);
                }
                catch (TellerixSessionException ex)
                {
                    // The conversion error becomes the failed result's error, which meets
                    // TellerixCudResult's rule that a failure carries an error.
                    results[i] = new TellerixCudResult(operationType, false, records[i].Id, ex);
                }
            }
            // When no record converted, the server is not called.
            SaveResult[] saved = sObjects.Count == 0 ? new SaveResult[0] : Call(() => send(sObjects.ToArray()));
            // Example: three records where the second fails to convert give sent = [0, 2];
            // saved[0] fills results[0], saved[1] fills results[2], and results[1] keeps the
            // conversion error.
            for (int i = 0; i < saved.Length; i++)
            {
                SaveResult s = saved[i];
                ITellerixRecord record = records[sent[i]];
                // The id is the server's if it sent one, otherwise the record's own id, or null
                // for a record without one.
                results[sent[i]] = CudResult(operationType, s.success, s.id ?? (record.Id == null ? null : record.Id.ToString()),
                    (s.errors ?? new Error[0]).Select(e => (Exception)new TellerixServerCreateUpdateException(e.message, e.statusCode, e.fields)));
            }
            return results;
        }

        private static TellerixCudResult CudResult(OperationType operationType, bool success, string id, IEnumerable<Exception> errors)
        {
            // A failure the server reports with no errors gets one generic
            // TellerixServerException, and a success drops any errors, so the TellerixCudResult
            // constructor's check passes in both cases. An empty or null id becomes a null record
            // id.
            Exception[] errorArray = success ? new Exception[0] : errors.DefaultIfEmpty(new TellerixServerException("The server reported a failure without an error.")).ToArray();
            return new TellerixCudResult(operationType, success, string.IsNullOrEmpty(id) ? null : new TellerixRecordId(id), errorArray);
        }

        #endregion

        #region offline data sync

        public TellerixSyncOfflineDataResult SyncOfflineData(bool reset, string syncStateId, bool fullIncrementalSync, bool manuallyInitiatedSync)
        {
            // Null syncEntities is passed through to the server unchanged.
            return SyncOfflineData(reset, syncStateId, fullIncrementalSync, manuallyInitiatedSync, null);
        }

        public TellerixSyncOfflineDataResult SyncOfflineData(bool reset, string syncStateId, bool fullIncrementalSync, bool manuallyInitiatedSync, string[] syncEntities)
        {
            Raise(SyncOfflineDataEvent, new TellerixSessionSyncOfflineDataEventArgs(reset, syncStateId, fullIncrementalSync));
            // The server's answer is wrapped together with this session.
            TellerixSyncOfflineDataResult result = new TellerixSyncOfflineDataResult(
                Call(() => partner.syncOfflineData(reset, syncStateId, fullIncrementalSync, manuallyInitiatedSync, syncEntities)), this);
            Raise(SyncOfflineDataReturnedEvent, new TellerixSessionSyncOfflineDataReturnedEventArgs<TellerixSyncOfflineDataResult>(result));
            return result;
        }

        public SyncOfflineDataResult RawSyncOfflineData(bool reset, string syncStateId, bool fullIncrementalSync, bool manuallyInitiatedSync)
        {
            return RawSyncOfflineData(reset, syncStateId, fullIncrementalSync, manuallyInitiatedSync, null);
        }

        public SyncOfflineDataResult RawSyncOfflineData(bool reset, string syncStateId, bool fullIncrementalSync, bool manuallyInitiatedSync, string[] syncEntities)
        {
            Raise(RawSyncOfflineDataEvent, new TellerixSessionSyncOfflineDataEventArgs(reset, syncStateId, fullIncrementalSync));
            // Same server call as SyncOfflineData, but the answer is returned unconverted and the
            // pair of raw events is raised instead.
            SyncOfflineDataResult result = Call(() => partner.syncOfflineData(reset, syncStateId, fullIncrementalSync, manuallyInitiatedSync, syncEntities));
            Raise(RawSyncOfflineDataReturnedEvent, new TellerixSessionSyncOfflineDataReturnedEventArgs<SyncOfflineDataResult>(result));
            return result;
        }

        public void AckSyncOfflineData(string token, string syncStateId)
        {
            Raise(AckSyncOfflineDataEvent, new TellerixSessionAckSyncOfflineDataEventArgs(token, syncStateId));
            // A dummy return value, because Call needs a result.
            Call(() => { partner.ackSyncOfflineData(token, syncStateId); return 0; });
        }

        #endregion

        #region query, search, match, commands

        public IQueryResultCollection<ITellerixRecord> Query(string queryString)
        {
            Raise(QueringEvent, new TellerixSessionQueryEventArgs(queryString, false));
            QueryResult result = Call(() => partner.query(queryString));
            Raise(QueriedEvent, new TellerixSessionQueryEventArgs(queryString, false));
            // The collection keeps this session and the query string so that it can fetch further
            // pages when enumerated.
            return new QueryResultCollection(this, result, queryString);
        }

        public QueryResult QueryMore(string queryString, string queryLocatorField)
        {
            Raise(QueringEvent, new TellerixSessionQueryEventArgs(queryString, true));
            // Only the locator goes to the server; queryString is used just for the events.
            QueryResult result = Call(() => partner.queryMore(queryLocatorField));
            Raise(QueriedEvent, new TellerixSessionQueryEventArgs(queryString, true));
            return result;
        }

        /// <summary>
        /// The server offers no text search.
        /// </summary>
        public IList<ITellerixRecord> Search(string searchString)
        {
            throw new NotSupportedException("The server offers no search.");
        }

        public T[] Match<T>(ICollection<ITellerixRecord> records, bool matchPrivate = true)
        {
            // DateTime.MinValue stands in for the hint when the caller gives none.
            return Match<T>(records, DateTime.MinValue, matchPrivate);
        }

        /// <summary>
        /// T is ClientSync.LandanorMatchResult (contacts, matched by the ClientSync service) or
        /// Match.MatchResult (events, or tasks modified after matchHint).
        /// </summary>
        public T[] Match<T>(ICollection<ITellerixRecord> records, DateTime matchHint, bool matchPrivate = true)
        {
            ErrorCheck.NotNull(records, "records");
            // An empty collection returns an empty array before any event is raised.
            if (records.Count == 0)
            {
                return new T[0];
            }
            Raise(EventMatchEvent, new TellerixSessionEventMatchEventArgs(records));
            object[] results;
            // The requested result type selects the ClientSync path first; otherwise the first
            // record's type decides, so a mixed collection is handled as the type of its first
            // record.
            if (typeof(T) == typeof(ClientSync.LandanorMatchResult))
            {
                results = Match(records, new string[0]);
            }
            else if (records.First().Type == TellerixEntityType.Task)
            {
                results = new Match(this).MatchTaskRecords(records, matchHint);
            }
            else
            {
                results = new Match(this).MatchRecords(records, matchPrivate);
            }
            Raise(EventMatchReturnedEvent, new TellerixSessionEventMatchReturnedEventArgs(results));
            // Cast through object; in the ClientSync branch the array's runtime type is
            // LandanorMatchResult[], which array covariance let the code store as object[].
            return (T[])(object)results;
        }

        public ClientSync.LandanorMatchResult[] Match(ICollection<ITellerixRecord> records, string[] associationQueueParentIds)
        {
            ErrorCheck.NotNull(records, "records");
            // Records are converted with the second argument false and as ClientSync sObjects,
            // unlike Save and the command path, which pass true.
            ClientSync.sObject[] sObjects = records.Select(r => (ClientSync.sObject)r.GetAsSObject(this, false, OperationType.Update, typeof(ClientSync.sObject))).ToArray();
            // Null parent ids are sent as an empty array.
            return Call(() => clientSync.match(sObjects, associationQueueParentIds ?? new string[0]));
        }

        /// <summary>
        /// Sends the commands in one call; the results are in the order of the commands. A
        /// recurring event carries its modified and deleted occurrences as detail commands.
        /// </summary>
        public TellerixCommandResult[] LandanorCommand(ICollection<TellerixCommand> tellerixCommands, TellerixOlEntityType entityType)
        {
            ErrorCheck.NotNull(tellerixCommands, "tellerixCommands");
            if (tellerixCommands.Count == 0)
            {
                return new TellerixCommandResult[0];
            }
            Raise(ApplyingLandanorCommandEvent, new TellerixSessionApplyingLandanorCommandEventArgs(tellerixCommands));
            // Copied so that commands can be addressed by index; results and sent follow the same
            // scheme as in Save.
            List<TellerixCommand> commands = tellerixCommands.ToList();
            TellerixCommandResult[] results = new TellerixCommandResult[commands.Count];
            List<int> sent = new List<int>();
            List<SyncApi.BaseCommand> baseCommands = new List<SyncApi.BaseCommand>();
            for (int i = 0; i < commands.Count; i++)
            {
                try
                {
                    baseCommands.Add(ToBaseCommand(commands[i]));
                    sent.Add(i);
                }
                catch (TellerixSessionException ex)
                {
                    // A command whose record does not convert gets a failed result holding the
                    // conversion error in its own slot.
                    results[i] = new TellerixCommandResult(new TellerixCudResult(ToOperationType(commands[i].CommandType), false, commands[i].Record.Id, ex));
                }
            }
            // When no command converted, the server is not called.
            SyncApi.CommandDMLResult[] dml = baseCommands.Count == 0 ? new SyncApi.CommandDMLResult[0] : Call(() => command.command(baseCommands.ToArray()));
            for (int i = 0; i < dml.Length; i++)
            {
                // Example: commands A, B and C with B failing to convert give sent = [0, 2];
                // dml[0] goes to A's slot and dml[1] to C's.
                results[sent[i]] = ToCommandResult(dml[i]);
            }
            // entityType is used only in this log line.
            logger.DebugFormat(CultureInfo.InvariantCulture, "Applied {0} {1} commands", commands.Count, entityType);
            Raise(AppliedLandanorCommandEvent, new TellerixSessionAppliedLandanorCommandEventArgs(tellerixCommands, results));
            return results;
        }

        private SyncApi.BaseCommand ToBaseCommand(TellerixCommand tellerixCommand)
        {
            ITellerixRecord record = tellerixCommand.Record;
            // With XmlSerializer, a field is sent only when its matching Specified flag is true,
            // so each value set here is paired with its flag.
            SyncApi.BaseCommand baseCommand = new SyncApi.BaseCommand { commandType = ToCommandType(tellerixCommand.CommandType), commandTypeSpecified = true };
            if (tellerixCommand.IfModifiedBefore.HasValue)
            {
                // The command's IfModifiedBefore time goes into the server's
                // ifModifiedSinceDateTime field, with its Specified flag set so that it is sent.
                baseCommand.ifModifiedSinceDateTime = tellerixCommand.IfModifiedBefore;
                baseCommand.ifModifiedSinceDateTimeSpecified = true;
            }
            if (tellerixCommand.CommandType == TellerixCommandType.Delete)
            {
                // A delete sends only the record's type and id, with no field conversion.
                baseCommand.primarySObject = new SyncApi.sObject { type = record.Type.ToString(), Id = record.Id.ToString() };
                return baseCommand;
            }
            baseCommand.primarySObject = ToCommandSObject(record, ToOperationType(tellerixCommand.CommandType));
            ITellerixEvent tellerixEvent = record as ITellerixEvent;
            // Only events with recurrence exceptions get detail commands.
            if (tellerixEvent != null && tellerixEvent.RecurrenceData.HasExceptions)
            {
                // Each modified occurrence becomes an UPDATE_CMD detail keyed by its original
                // instance time, with its fields converted as for a create; each deleted
                // occurrence becomes a DELETE_CMD with no sObject. Modified occurrences come
                // before deleted ones.
                baseCommand.detailCommands = tellerixEvent.RecurrenceData.ModifiedOccurrences
                    .Select(o => DetailCommand(SyncApi.CommandTypeEnum.UPDATE_CMD, o.Key, ToCommandSObject(o.Value, OperationType.Create)))
                    .Concat(tellerixEvent.RecurrenceData.DeletedOccurrences.Select(o => DetailCommand(SyncApi.CommandTypeEnum.DELETE_CMD, o.Key, null)))
                    .ToArray();
            }
            return baseCommand;
        }

        private SyncApi.sObject ToCommandSObject(ITellerixRecord record, OperationType operationType)
        {
            return (SyncApi.sObject)record.GetAsSObject(this, true, operationType, typeof(SyncApi.sObject));
        }

        private static SyncApi.BaseCommand DetailCommand(SyncApi.CommandTypeEnum commandType, DateTime originalInstance, SyncApi.sObject sObject)
        {
            return new SyncApi.BaseCommand
            {
                commandType = commandType,
                commandTypeSpecified = true,
                originalInstanceDateTime = originalInstance,
                originalInstanceDateTimeSpecified = true,
                primarySObject = sObject
            };
        }

        private static TellerixCommandResult ToCommandResult(SyncApi.CommandDMLResult dmlResult)
        {
            SyncApi.CommandSaveResult saved = dmlResult.saveResult;
            // MATCH_CMD and UPDATE_CMD both map to Update.
            OperationType operationType = saved.commandType == SyncApi.CommandTypeEnum.CREATE_CMD ? OperationType.Create
                : saved.commandType == SyncApi.CommandTypeEnum.DELETE_CMD ? OperationType.Delete : OperationType.Update;
            // A missing status code becomes UNKNOWN_EXCEPTION; deletes get
            // TellerixServerDeleteException and all other commands
            // TellerixServerCreateUpdateException.
            IEnumerable<Exception> errors = (saved.errors ?? new SyncApi.CommandError[0]).Select(e => operationType == OperationType.Delete
                ? (Exception)new TellerixServerDeleteException(e.message, e.statusCode ?? SyncApi.StatusCode.UNKNOWN_EXCEPTION, e.fields)
                : new TellerixServerCreateUpdateException(e.message, e.statusCode ?? SyncApi.StatusCode.UNKNOWN_EXCEPTION, e.fields));
            // success is nullable here, so only an explicit true counts as success. Detail results
            // are converted recursively in the same way and keep their order; a null list stays
            // null.
            return new TellerixCommandResult(CudResult(operationType, saved.success == true, saved.id, errors))
            {
                DetailCommandResults = dmlResult.detailCommandResults == null ? null : dmlResult.detailCommandResults.Select(ToCommandResult).ToArray()
            };
        }

        private static OperationType ToOperationType(TellerixCommandType commandType)
        {
            // Match and any type other than Create or Delete map to Update.
            return commandType == TellerixCommandType.Create ? OperationType.Create
                : commandType == TellerixCommandType.Delete ? OperationType.Delete : OperationType.Update;
        }

        private static SyncApi.CommandTypeEnum ToCommandType(TellerixCommandType commandType)
        {
            // Any command type other than Create, Delete or Match is sent as UPDATE_CMD.
            switch (commandType)
            {
                case TellerixCommandType.Create:
                    return SyncApi.CommandTypeEnum.CREATE_CMD;
                case TellerixCommandType.Delete:
                    return SyncApi.CommandTypeEnum.DELETE_CMD;
                case TellerixCommandType.Match:
                    return SyncApi.CommandTypeEnum.MATCH_CMD;
                default:
                    return SyncApi.CommandTypeEnum.UPDATE_CMD;
            }
        }

        #endregion

        /// <summary>
        /// SOQL literal of a date ("2011-03-05") or, with the time, of the UTC date and time
        /// ("2011-03-05T08:00:00Z").
        /// </summary>
        public static string FormatSalesforceDateTime(DateTime dateTime, bool includeTime)
        {
            if (!includeTime)
            {
                // The date part is taken as it is, without converting to UTC.
                return dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            // Local and Unspecified values are converted by ToUniversalTime, which treats
            // Unspecified as local: a local 09:00 in a zone one hour ahead of UTC prints as 08:00
            // with Z.
            DateTime utc = dateTime.Kind == DateTimeKind.Utc ? dateTime : dateTime.ToUniversalTime();
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            // A second Dispose does nothing.
            if (IsDisposed)
            {
                return;
            }
            // Set first, so every later LogOn or Call throws ObjectDisposedException.
            IsDisposed = true;
            LoggedOn = false;
            // Removes what LogOn registered with WebServiceHelper for this session.
            WebServiceHelper.RemoveSessionRetryData(this);
            partner.Dispose();
            command.Dispose();
            clientSync.Dispose();
            GC.SuppressFinalize(this);
        }

        private T Call<T>(Func<T> call)
        {
            // Disposal is checked before logon state, so a disposed session reports
            // ObjectDisposedException and not the logon error.
            CheckDisposed();
            if (!LoggedOn)
            {
                throw new TellerixSessionException("The session is not logged on.");
            }
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                // The helper sees every failure of a server call before it is rethrown unchanged.
                TellerixSessionExceptionHelper.HandleException(ex);
                throw;
            }
        }

        private void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("TellerixSession");
            }
        }

        private void Raise<TArgs>(EventHandler<TArgs> handler, TArgs args) where TArgs : EventArgs
        {
            // Handlers run synchronously on the calling thread, and an exception from one
            // propagates to the caller of the operation.
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
