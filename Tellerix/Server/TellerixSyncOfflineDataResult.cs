using System;
using System.Collections.Generic;
using Tellerix.Server.Partner;
using Tellerix.Util.Common;
using SyncOfflineDataResult = Tellerix.Server.Partner.SyncOfflineDataResult;
using ExceptionAnalyzer = Tellerix.Util.Common.ExceptionAnalyzer;

namespace Tellerix.Server
{
    /// <summary>The SOAP Api refers to this as a syncOfflineDataResult.</summary>
    public class TellerixSyncOfflineDataResult
    {
        private const string QueryString = "syncOfflineData";

        /// <summary>
        /// Timestamps and the token are read from the wrapped result on each access. Deletes is
        /// copied once here, so later changes to result.removed are not reflected.
        /// </summary>
        public TellerixSyncOfflineDataResult(SyncOfflineDataResult result, ITellerixSession session)
        {
            ErrorCheck.NotNull(result, "result");
            ErrorCheck.NotNull(session, "session");

            syncOfflineDataResult = result;

            // The updates array is passed on unchanged, together with the query label.
            createsUpdates = new QueryResultCollection(session, result.updates, QueryString);

            // A null removed array becomes an empty list, so Deletes is never null.
            if (result.removed != null)
            {
                this.deletes = new List<TellerixRecordId>(result.removed.Length);
                foreach (var recordId in result.removed)
                {
                    this.deletes.Add(new TellerixRecordId(recordId));
                }
            }
            else
            {
                this.deletes = new List<TellerixRecordId>(0);
            }
        }

        /// <summary>The time at which the last configuration change happened.</summary>
        /// If this value is greater than the date the client last synchronized its mobile store, it should do a full sync
        /// on the mobile store to avoid possible inconsistencies between the client and the server.
        public DateTime LastConfigChange
        {
            get { return syncOfflineDataResult.lastConfigChange; }

        }

        /// <summary>The time at which the last full query was performed.</summary>
        /// This is the time in UTC that was captured on the Salesforce.com servers when the last full query was run.
        /// It is always greater than or equal to the LastQuery time.
        /// Use this timestamp as the LastQuery value on subsequent calls to fetch changes more efficiently.
        public DateTime LastFullQuery
        {
            get  { return syncOfflineDataResult.lastFullQuery; }

        }

        /// <summary>The time at which the last query was performed.</summary>
        /// This is the time in UTC that was captured on the Salesforce.com servers when the last query was run.
        /// It is always greater than or equal to the SyncOfflineDataRequest's last query time and
        /// less than or equal to the LastFullQuery time.
        /// Use this timestamp as the LastQuery value on subsequent calls to fetch changes more efficiently.
        public DateTime LastQuery
        {
            get { return syncOfflineDataResult.lastQuery; }

        }

        /// <summary>The time at which the last reset was performed.</summary>
        /// This is the time in UTC that was captured on the Salesforce.com servers when the last client reset was made.
        /// A reset is any change to the device's configuration for instance a change in membership to a stage pool.
        /// Membership is used to determine which data appears on a device.
        public DateTime LastReset
        {
            get { return syncOfflineDataResult.lastReset; }

        }

        /// <summary>Deletes on the server that require deletes on the client.</summary>
        public ICollection<TellerixRecordId> Deletes
        {
            // Returns the internal list itself, so a caller's additions or removals change this
            // result.
            get { return this.deletes; }
        }

        /// <summary>The time at which this snapshot of data was taken on the Salesforce.com servers.</summary>
        /// A client device should use this value to determine if it needs to sync itself with Salesforce.com.
        public DateTime Timestamp
        {
            get { return syncOfflineDataResult.timestamp; }

        }

        /// <summary>Provides a continuation token for calls to SyncOfflineData until complete is true.</summary>
        /// If the client has not finished synchronizing with Salesforce.com, Complete is false and the client should continue calling SyncOfflineData.
        /// You can use this token in conjunction with the other fields in your request to continue synchronizing client devices with Salesforce.com.
        public string Token
        {
            get { return syncOfflineDataResult.token; }

        }

        /// <summary>The creates or updates on the server that require creates or updates on the client.</summary>
        public IQueryResultCollection<ITellerixRecord> CreatesUpdates
        {
            get { return createsUpdates; }
            
        }

        /// <summary>
        /// Never filled from the server result. It stays false until a caller sets it.
        /// </summary>
        public bool Reset { get; set; }

        private readonly SyncOfflineDataResult syncOfflineDataResult;
        private readonly IQueryResultCollection<ITellerixRecord> createsUpdates;
        private readonly IList<TellerixRecordId> deletes;
    }
}
