/*
 * Keeps sync history rows keyed by record id in a per-entity-type table of the SQLite database
 * from DatabaseFactory, mapping each row to a TellerixHistoryItem. The constructor creates the
 * table if missing. Writes build SQL around the table name and pass values as parameters through
 * Execute; reads go through Query, which fills a dictionary keyed by record id. Both helpers lock
 * per instance around the database call and refuse to run after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using log4net;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;
using Tellerix.Util.DB;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Server {
    /// <summary>
    /// Server-side sync history of one entity type, one SQLite table per type (TellerixHistoryCONTACT,
    /// TellerixHistoryEVENT, ...). A row is acknowledged when its AckTimestamp equals its LastModified
    /// and ForceUpdate is not set.
    /// </summary>
    public sealed class TellerixHistoryDatabasePersistence : IDisposable {
        /// <summary>
        /// Query reads columns by their position in this list, and the INSERT in UpdateOrInsertItem
        /// gives its values in the same order, so a new column goes at the end and both places
        /// change with it.
        /// </summary>
        private const string Columns = "TellerixId,TellerixDisplayName,FieldsHash,LastModified,AckTimestamp,ForceUpdate,Source,CriticalChangeHash,TellerixEndDate";

        private readonly TellerixEntityType entityType;
        /// <summary>
        /// Built from the entity type's string form and put into SQL text unquoted, so it must be a
        /// plain identifier.
        /// </summary>
        private readonly string tableName;
        private readonly ILog logger = LoggerFactory.GetLogger(LoggerType.TellerixHistory);
        /// <summary>
        /// Serializes database calls made through this instance only; other instances for the same
        /// table use their own lock.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Dispose only sets this flag; no connection is held, and later calls throw
        /// ObjectDisposedException.
        /// </summary>
        private bool disposed;

        public TellerixHistoryDatabasePersistence(TellerixEntityType entityType) {
            ErrorCheck.NotNull(entityType, "entityType");
            this.entityType = entityType;
            tableName = "TellerixHistory" + entityType;
            CreateTable();
        }

        public TellerixEntityType EntityType {
            get { return entityType; }
        }

        public void Dispose() {
            disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Writes the whole item (INSERT OR REPLACE). A null Source keeps the source stored before.
        /// </summary>
        public void UpdateOrInsertItem(TellerixHistoryItem item) {
            ErrorCheck.NotNull(item, "item");
            if (logger.IsDebugEnabled) {
                logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Inserting into TELLERIX History: {1}", entityType, item);
            }
            // INSERT OR REPLACE swaps the whole row, so every column is written from the item. The
            // COALESCE subquery runs before the old row is removed: with Source null in the item
            // and 2 stored, the new row keeps 2.
            Execute(string.Format(CultureInfo.InvariantCulture,
                "INSERT OR REPLACE INTO {0} ({1}) VALUES(@id,@name,@hash,@modified,@ack,@force,COALESCE(@source,(SELECT Source FROM {0} WHERE TellerixId=@id)),@critical,@end)",
                tableName, Columns),
                "@id", item.Id.ToString(), "@name", item.DisplayName, "@hash", item.FieldsHash,
                "@modified", ToUtc(item.LastModifiedTime), "@ack", ToUtc(item.AckedSystemModstamp),
                "@force", item.ForceUpdate ? 1 : 0, "@source", item.Source.HasValue ? (object)(int)item.Source.Value : null,
                "@critical", item.CriticalChangeHash, "@end", item.TellerixEndDate);
        }

        /// <summary>
        /// Changes only the fields hash of a known item, keeping its timestamps; inserts an unknown item
        /// without timestamps.
        /// </summary>
        public void UpdateFieldHashOrInsertItem(TellerixHistoryItem item) {
            ErrorCheck.NotNull(item, "item");
            // Execute returns the affected row count; 0 means the id has no row yet.
            if (Execute(string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET FieldsHash=@hash WHERE TellerixId=@id", tableName),
                    "@hash", item.FieldsHash, "@id", item.Id.ToString()) == 0) {
                // The new row leaves LastModified, AckTimestamp, CriticalChangeHash and
                // TellerixEndDate NULL and sets ForceUpdate to 0.
                Execute(string.Format(CultureInfo.InvariantCulture, "INSERT INTO {0} (TellerixId,TellerixDisplayName,FieldsHash,ForceUpdate,Source) VALUES(@id,@name,@hash,0,@source)", tableName),
                    "@id", item.Id.ToString(), "@name", item.DisplayName, "@hash", item.FieldsHash,
                    "@source", item.Source.HasValue ? (object)(int)item.Source.Value : null);
            }
        }

        /// <summary>
        /// Marks the version last read as acknowledged and clears the force-update flag.
        /// </summary>
        public void AckItem(TellerixRecordId recordId) {
            ErrorCheck.NotNull(recordId, "recordId");
            // Copying within one statement acknowledges exactly the stored version; a NULL
            // LastModified gives a NULL AckTimestamp, and an unknown id changes nothing.
            Execute(string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET AckTimestamp=LastModified, ForceUpdate=0 WHERE TellerixId=@id", tableName),
                "@id", recordId.ToString());
        }

        public void SetForceUpdate(TellerixRecordId recordId, bool forceUpdate) {
            ErrorCheck.NotNull(recordId, "recordId");
            Execute(string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET ForceUpdate=@force WHERE TellerixId=@id", tableName),
                "@force", forceUpdate ? 1 : 0, "@id", recordId.ToString());
        }

        /// <summary>
        /// Returns true if a row was deleted.
        /// </summary>
        public bool RemoveItem(TellerixRecordId recordId) {
            ErrorCheck.NotNull(recordId, "recordId");
            logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Deleting TELLERIX history item: {1}", entityType, recordId);
            // A count above 0 means the row existed; deleting an unknown id returns false.
            return Execute(string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0} WHERE TellerixId=@id", tableName), "@id", recordId.ToString()) > 0;
        }

        public void DeleteAllItems() {
            logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Deleting TELLERIX history", entityType);
            Execute("DELETE FROM " + tableName);
        }

        /// <summary>
        /// Returns null when the id has no row.
        /// </summary>
        public TellerixHistoryItem GetItem(TellerixRecordId recordId) {
            ErrorCheck.NotNull(recordId, "recordId");
            TellerixHistoryItem item;
            // TellerixId is the primary key, so the WHERE clause reads at most one row; an empty
            // result makes TryGetValue fail and null is returned.
            return Query("WHERE TellerixId=@id", recordId.ToString()).TryGetValue(recordId, out item) ? item : null;
        }

        public IDictionary<TellerixRecordId, TellerixHistoryItem> GetAllItems() {
            return Query(null, null);
        }

        public IDictionary<TellerixRecordId, TellerixHistoryItem> GetNonAckedItems() {
            // This reads every row and filters in memory by the item's Acked property; ids are
            // unique because Query keys its dictionary by them.
            return Query(null, null).Values.Where(i => !i.Acked).ToDictionary(i => i.Id);
        }

        private IDictionary<TellerixRecordId, TellerixHistoryItem> Query(string where, string id) {
            CheckObjectDisposed();
            var results = new Dictionary<TellerixRecordId, TellerixHistoryItem>();
            Database db = DatabaseFactory.GetDatabase();
            using (DbCommand command = db.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1} {2}", Columns, tableName, where))) {
                if (id != null) {
                    db.AddInParameter(command, "@id", DbType.String);
                    command.Parameters[0].Value = id;
                }
                // The lock covers the whole read loop, so a write through this instance can't run
                // while rows are being read.
                lock (locker)
                using (IDataReader reader = db.ExecuteReader(command)) {
                    while (reader.Read()) {
                        var recordId = new TellerixRecordId(reader.GetString(0));
                        // Maps columns by position: 1 name, 2 fields hash, 7 critical-change hash,
                        // 8 end date, 3 last modified, 4 ack timestamp, in the order the item
                        // constructor takes them.
                        var item = new TellerixHistoryItem(recordId, reader.IsDBNull(1) ? null : reader.GetString(1), ReadBytes(reader, 2), ReadBytes(reader, 7),
                            reader.IsDBNull(8) ? (DateTime?)null : reader.GetDateTime(8), ReadUtc(reader, 3), ReadUtc(reader, 4)) {
                            ForceUpdate = !reader.IsDBNull(5) && Convert.ToInt32(reader.GetValue(5), CultureInfo.InvariantCulture) != 0,
                            Source = reader.IsDBNull(6) ? (Source?)null : (Source)Convert.ToInt32(reader.GetValue(6), CultureInfo.InvariantCulture)
                        };
                        results[recordId] = item;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Runs one statement with its values as parameters (name, value pairs; null is stored as NULL).
        /// </summary>
        private int Execute(string sql, params object[] parameters) {
            CheckObjectDisposed();
            Database db = DatabaseFactory.GetDatabase();
            using (DbCommand command = db.GetSqlStringCommand(sql)) {
                // parameters holds name, value pairs: i steps by 2 and parameter i/2 gets value
                // i+1, e.g. i = 2 fills parameter 1 from parameters[3].
                for (int i = 0; i < parameters.Length; i += 2) {
                    object value = parameters[i + 1];
                    // DbType follows the runtime type of the value; null and any type not listed,
                    // such as a string, become DbType.String.
                    db.AddInParameter(command, (string)parameters[i], value is byte[] ? DbType.Binary : value is int ? DbType.Int32 : value is DateTime ? DbType.DateTime : DbType.String);
                    command.Parameters[i / 2].Value = value ?? DBNull.Value;
                }
                lock (locker) {
                    return db.ExecuteNonQuery(command);
                }
            }
        }

        private static object ToUtc(DateTime? value) {
            return value.HasValue ? (object)value.Value.ToUniversalTimeNotCached() : null;
        }

        private static DateTime? ReadUtc(IDataReader reader, int i) {
            // SpecifyKind only labels the stored value as Utc without shifting it, matching the
            // values written through ToUtc.
            return reader.IsDBNull(i) ? (DateTime?)null : DateTime.SpecifyKind(reader.GetDateTime(i), DateTimeKind.Utc);
        }

        private static byte[] ReadBytes(IDataReader reader, int i) {
            return reader.IsDBNull(i) ? null : (byte[])reader.GetValue(i);
        }

        private void CreateTable() {
            SQLiteDatabase db = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            ErrorCheck.Assert(db != null, "Database can't be null after cast.");
            if (db.TableExists(tableName)) {
                return;
            }
            Execute(string.Format(CultureInfo.InvariantCulture,
                "CREATE TABLE IF NOT EXISTS {0} (TellerixId TEXT primary key NOT NULL, TellerixDisplayName TEXT, FieldsHash BLOB, LastModified DATE, AckTimestamp DATE, ForceUpdate INT, Source INT, CriticalChangeHash BLOB, TellerixEndDate DATE)",
                tableName));
        }

        private void CheckObjectDisposed() {
            if (disposed) throw new ObjectDisposedException("TellerixHistoryDatabasePersistence");
        }
    }
}
