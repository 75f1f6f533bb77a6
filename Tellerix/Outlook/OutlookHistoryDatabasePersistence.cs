/*
 * Keeps a history table per Outlook entity type in a SQLite database, with one row per record id.
 * Each row holds a display name, a fields hash and a last-modified time, and Event rows also hold
 * recurrence hashes, dates and counts. The constructor creates the table if it is missing, then
 * builds eight reusable parameterised commands. The data methods and Count check for disposal,
 * rebind a cached command's parameters by index, and run it through the database from
 * DatabaseFactory while holding that command's lock. Reads go through QueryRecords, which turns
 * rows into OutlookHistoryItem objects keyed by record id. After Dispose, those members throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;
using Tellerix.Util.DB;
using Tellerix.Util.DB.SqlLite;
using log4net;
using System.Transactions;
using Tellerix.Configuration;

namespace Tellerix.Outlook
{
#pragma warning disable 1591

    /// <summary>
    /// Implements IOutlookHistoryPersistence over one table per OLEntityType. The Event table and
    /// its statements carry eight extra recurrence columns; other types use only the four base
    /// columns.
    /// </summary>
    internal sealed class OutlookHistoryDatabasePersistence : IOutlookHistoryPersistence
    {
        /// <summary>
        /// These names are formatted into the CREATE, SELECT, INSERT and UPDATE texts. QueryRecords
        /// reads by ordinal, so the SELECT order must match its reads: id, display name, fields
        /// hash, last modified, then the Event-only columns.
        /// </summary>
        public const string DisplayNameColumn = "OutlookDisplayName";
        public const string RecordIdColumn = "EntryId";
        public const string FieldsHashColumn = "FieldsHash";
        public const string LastModifiedTimeColumn = "LastModified";
        /// <summary>
        /// This constant and the seven below name columns that only the Event table has.
        /// </summary>
        public const string RecurrenceBlobHashColumn = "RecurrenceBlobHash";
        public const string RecurrenceCriticalChangeHashColumn = "RecurrenceCriticalChangeHash";
        public const string RecurrenceNextSyncDateColumn = "RecurrenceNextSyncDate";
        public const string RecurrenceOccurencesSyncedColumn = "RecurrenceOccurencesSynced";
        public const string RecurrenceEndKind = "RecurrenceEndKind";
        public const string RecurrenceEndDateOnly = "RecurrenceEndDateOnly";
        public const string RecurrenceEndDateOnlyInTellerix = "RecurrenceEndDateOnlyInTellerix";
        public const string RecurrenceOccurencesColumn = "RecurrenceOccurences";

        /// <summary>
        /// Built from the enum member name, so OLEntityType.Event gives OutlookHistoryEvent. It is
        /// formatted directly into every SQL text.
        /// </summary>
        private readonly string tableName;
        private readonly ILog logger;

        /// <summary>
        /// Each command is created once in CreateCommands and reused on every call. Its parameter
        /// values are overwritten per call, so each command also serves as its own lock object.
        /// Those locks serialise callers of the same command only; calls that use different
        /// commands are not ordered against each other.
        /// </summary>
        private DbCommand getCommand;
        private DbCommand getSingleRecordCommand;
        private DbCommand updateFieldHashCommand;
        private DbCommand insertOrUpdateCommand;
        private DbCommand insertWithoutTimestampCommand;
        private DbCommand deleteCommand;
        private DbCommand deleteAllCommand;
        private DbCommand countCommand;

        // Whether this instance has been disposed or not.
        private bool disposed;

        // type of outlook entity: contact, appointment or a task.
        private readonly OLEntityType entityType;

        // return the tentity type.
        public OLEntityType EntityType { get { return entityType; } }

        /// <summary>
        /// The order matters: the table must exist before any command built by CreateCommands is
        /// executed. For an OLEntityType value with no named member, Enum.GetName returns null and
        /// the table name becomes just OutlookHistory.
        /// </summary>
        public OutlookHistoryDatabasePersistence(OLEntityType entityType)
        {
            this.entityType = entityType;

            tableName =
                string.Format(CultureInfo.InvariantCulture, "OutlookHistory{0}",
                              Enum.GetName(typeof(OLEntityType), entityType));
            logger = LoggerFactory.GetLogger(LoggerType.OutlookHistory);

            CreateTable();
            CreateCommands();
        }

        /// <summary>
        /// Disposes each cached command and clears its field; the null checks make a second call
        /// harmless. Setting disposed makes later data calls throw in CheckObjectDisposed before
        /// they reach a cleared command, whose lock statement would otherwise throw on null.
        /// </summary>
        public void Dispose()
        {
            if (getCommand != null)
            {
                getCommand.Dispose();
                getCommand = null;
            }

            if (getSingleRecordCommand != null)
            {
                getSingleRecordCommand.Dispose();
                getSingleRecordCommand = null;
            }

            if (insertOrUpdateCommand != null)
            {
                insertOrUpdateCommand.Dispose();
                insertOrUpdateCommand = null;
            }

            if (insertWithoutTimestampCommand != null)
            {
                insertWithoutTimestampCommand.Dispose();
                insertWithoutTimestampCommand = null;
            }

            if (updateFieldHashCommand != null)
            {
                updateFieldHashCommand.Dispose();
                updateFieldHashCommand = null;
            }

            if (deleteCommand != null)
            {
                deleteCommand.Dispose();
                deleteCommand = null;
            }

            if (deleteAllCommand != null)
            {
                deleteAllCommand.Dispose();
                deleteAllCommand = null;
            }

            if (countCommand != null)
            {
                countCommand.Dispose();
                countCommand = null;
            }

            disposed = true;
            GC.SuppressFinalize(this);
        }

        public void UpdateOrInsertItem(OutlookHistoryItem item)
        {
            ErrorCheck.NotNull(item, "item");

            CheckObjectDisposed();

            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat(CultureInfo.InvariantCulture,
                    "[{0}] Inserting into Outlook History: {1}",
                    entityType,
                    item.ToString());
            }

            // Fetched on each call from DatabaseFactory, the same source CreateCommands used to
            // build the commands.
            Database db = DatabaseFactory.GetDatabase();

            // Ensure access to only one thread for DML.
            lock (insertOrUpdateCommand)
            {
                insertOrUpdateCommand.Parameters[0].Value = item.Id; // ID
                // A null reference becomes DBNull, so the column stores NULL instead of the
                // parameter carrying a null value.
                insertOrUpdateCommand.Parameters[1].Value = (object)item.OutlookDisplayName ?? DBNull.Value; // display name
                insertOrUpdateCommand.Parameters[2].Value = (object)item.FieldsHash ?? DBNull.Value; // fields hash
                // The last-modified time is converted to UTC before storage. QueryRecords marks
                // the value it reads back as DateTimeKind.Utc to match.
                insertOrUpdateCommand.Parameters[3].Value = item.LastModifiedTime.HasValue
                                                                ? (object)
                                                                    DateTimeHelper.ToUniversalTimeNotCached(
                                                                        item.LastModifiedTime.Value)
                                                                : DBNull.Value;

                // Indexes 4 to 11 bind @p5 to @p12, which only the Event command declares. For
                // other types these parameters do not exist, and indexing them would throw.
                if (EntityType == OLEntityType.Event)
                {
                    insertOrUpdateCommand.Parameters[4].Value = (object)item.RecurrenceBlobHash ?? DBNull.Value;
                    insertOrUpdateCommand.Parameters[5].Value = (object)item.CriticalChangeHash ?? DBNull.Value;
                    insertOrUpdateCommand.Parameters[6].Value = item.NextSyncDate.HasValue
                                                                    ? (object)item.NextSyncDate.Value
                                                                    : DBNull.Value;
                    insertOrUpdateCommand.Parameters[7].Value = item.OccurrencesSynced.HasValue
                                                                    ? (object)item.OccurrencesSynced.Value
                                                                    : DBNull.Value;
                    insertOrUpdateCommand.Parameters[8].Value = item.RecurrenceEndKind.HasValue
                                                                    ? (object)item.RecurrenceEndKind.Value
                                                                    : DBNull.Value;
                    insertOrUpdateCommand.Parameters[9].Value = item.RecurrenceEndDateOnly.HasValue
                                                                    ? (object)item.RecurrenceEndDateOnly.Value
                                                                    : DBNull.Value;
                    insertOrUpdateCommand.Parameters[10].Value = item.RecurrenceEndDateOnlyInTellerix.HasValue
                                                                    ? (object)item.RecurrenceEndDateOnlyInTellerix.Value
                                                                    : DBNull.Value;
                    insertOrUpdateCommand.Parameters[11].Value = item.RecurrenceOccurrences.HasValue
                                                                    ? (object)item.RecurrenceOccurrences.Value
                                                                    : DBNull.Value;
                }

                db.ExecuteNonQuery(insertOrUpdateCommand);
            }
        }

        /// <summary>
        /// Updates only the hashes (plus recurrence hashes and the Tellerix end date for
        /// appointments) of an existing row, keeping its last-modified time. If the row is missing,
        /// inserts it without a timestamp, so LastModified stays NULL.
        /// </summary>
        public void UpdateFieldHashOrInsertItem(OutlookHistoryItem item)
        {
            ErrorCheck.NotNull(item, "item");

            CheckObjectDisposed();

            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat(CultureInfo.InvariantCulture,
                    "[{0}] Inserting into Outlook History: {1}",
                    entityType,
                    item.ToString());
            }

            Database db = DatabaseFactory.GetDatabase();

            // The existence check and the write that follows share one ambient TransactionScope.
            // Complete runs only after the write returns, so an exception disposes the scope
            // without completing it.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                bool exists = false;
                // The lookup holds getSingleRecordCommand's lock only for the read; the write then
                // takes a different command's lock.
                lock (getSingleRecordCommand)
                {
                    getSingleRecordCommand.Parameters[0].Value = item.Id;
                    using (IDataReader datareader = db.ExecuteReader(getSingleRecordCommand))
                    {
                        // Read returns true when at least one row matches. No column is read,
                        // because only the row's presence decides the path.
                        exists = datareader.Read();
                    }
                }

                if (exists)
                {
                    // Ensure access to only one thread for DML.
                    lock (updateFieldHashCommand)
                    {
                        // Index 0 is @p1, the new fields hash. Index 1 is @p2, the EntryId in the
                        // WHERE clause. Indexes follow the order the parameters were added, not
                        // their position in the SQL text.
                        updateFieldHashCommand.Parameters[0].Value = item.FieldsHash;
                        updateFieldHashCommand.Parameters[1].Value = (object)item.Id ?? DBNull.Value;

                        if (EntityType == OLEntityType.Event)
                        {
                            // Indexes 2 to 4 map to @p3 to @p5, which are the recurrence hash, the
                            // critical-change hash and the Tellerix end date.
                            updateFieldHashCommand.Parameters[2].Value = (object)item.RecurrenceBlobHash ??
                                                                         DBNull.Value;
                            updateFieldHashCommand.Parameters[3].Value = (object)item.CriticalChangeHash ?? DBNull.Value;
                            updateFieldHashCommand.Parameters[4].Value = item.RecurrenceEndDateOnlyInTellerix.HasValue
                                                                             ? (object)
                                                                               item.RecurrenceEndDateOnlyInTellerix.Value
                                                                             : DBNull.Value;
                        }

                        db.ExecuteNonQuery(updateFieldHashCommand);
                    }
                }
                else
                {
                    // This is a plain INSERT, so if a row with the same EntryId exists at this
                    // point, the statement fails on the primary key. LastModified is not in the
                    // column list and stays NULL. For events, the next-sync, synced-count,
                    // end-kind and occurrence columns also stay NULL, while both end-date columns
                    // are written.
                    lock (insertWithoutTimestampCommand)
                    {
                        insertWithoutTimestampCommand.Parameters[0].Value = item.Id; // ID
                        insertWithoutTimestampCommand.Parameters[1].Value =
                            (object)item.OutlookDisplayName ?? DBNull.Value; // display name
                        insertWithoutTimestampCommand.Parameters[2].Value = (object)item.FieldsHash ?? DBNull.Value;
                        // fields hash

                        if (EntityType == OLEntityType.Event)
                        {
                            // Indexes 3 to 6 bind @p4 to @p7, in the order they were added in
                            // CreateCommands.
                            insertWithoutTimestampCommand.Parameters[3].Value = (object)item.RecurrenceBlobHash ??
                                                                                DBNull.Value;
                            insertWithoutTimestampCommand.Parameters[4].Value =
                                (object)item.CriticalChangeHash ?? DBNull.Value;
                            insertWithoutTimestampCommand.Parameters[5].Value = item.RecurrenceEndDateOnly.HasValue
                                                                                    ? (object)item.RecurrenceEndDateOnly.Value
                                                                                    : DBNull.Value;
                            insertWithoutTimestampCommand.Parameters[6].Value = item.RecurrenceEndDateOnlyInTellerix.HasValue
                                                                                    ? (object)
                                                                                      item.RecurrenceEndDateOnlyInTellerix
                                                                                          .Value
                                                                                    : DBNull.Value;
                        }
                        db.ExecuteNonQuery(insertWithoutTimestampCommand);
                    }
                }

                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Returns true when the DELETE affected at least one row, and false when no row had that
        /// id.
        /// </summary>
        public bool RemoveItem(OLRecordId recordId)
        {
            ErrorCheck.NotNull(recordId, "recordId");

            CheckObjectDisposed();

            if (logger.IsInfoEnabled)
            {
                logger.DebugFormat(CultureInfo.InvariantCulture,
                    "[{0}] Deleting Outlook history Item: {1}",
                    entityType,
                    recordId);
            }

            Database db = DatabaseFactory.GetDatabase();

            // Ensure access to only one thread for DML.
            lock (deleteCommand)
            {
                // The OLRecordId object itself is assigned as the value of the String parameter
                // @p1.
                deleteCommand.Parameters[0].Value = recordId;
                return (db.ExecuteNonQuery(deleteCommand) > 0);
            }
        }

        /// <summary>
        /// Reads every row into a new dictionary keyed by record id; an empty table gives an empty
        /// dictionary. The lock is released before the debug dump, so logging does not hold up
        /// other callers of getCommand.
        /// </summary>
        public IDictionary<OLRecordId, OutlookHistoryItem> GetAllItems()
        {
            CheckObjectDisposed();

            Dictionary<OLRecordId, OutlookHistoryItem> records = null;

            // Ensure access to only one thread for DML.
            lock (getCommand)
            {
                records = QueryRecords(getCommand);
            }
            if (records != null)
            {
                DumpHistory(records.Values);
            }
            return records;
        }

        /// <summary>
        /// Binds the id to the WHERE parameter, reuses QueryRecords, and looks the id up in the
        /// resulting dictionary. Returns null when no row matches. The lookup depends on OLRecordId
        /// equality, because the key in the dictionary is a new OLRecordId built from the stored
        /// string.
        /// </summary>
        public OutlookHistoryItem GetRecordById(OLRecordId id)
        {
            CheckObjectDisposed();

            Dictionary<OLRecordId, OutlookHistoryItem> records = null;
            OutlookHistoryItem item = null;

            // Ensure access to only one thread for DML.
            lock (getSingleRecordCommand)
            {
                getSingleRecordCommand.Parameters[0].Value = id;
                records = QueryRecords(getSingleRecordCommand);
            }

            if (records != null && records.TryGetValue(id, out item)) return item;

            return null;
        }

        /// <summary>
        /// Removes every row but keeps the table, so the cached commands stay usable afterwards.
        /// </summary>
        public void DeleteAllItems()
        {
            CheckObjectDisposed();

            logger.DebugFormat("[{0}] Deleting Outlook history", entityType);

            Database db = DatabaseFactory.GetDatabase();

            // Ensure access to only one thread for DML.
            lock (deleteAllCommand)
            {
                db.ExecuteNonQuery(deleteAllCommand);
            }
        }

        /// <summary>
        /// Counts rows with SELECT COUNT(EntryId); because EntryId is NOT NULL, this equals the
        /// number of rows. Convert.ChangeType turns whatever numeric type the provider returns into
        /// int, and throws OverflowException for a value above int.MaxValue.
        /// </summary>
        public int Count
        {
            get
            {
                CheckObjectDisposed();

                Database db = DatabaseFactory.GetDatabase();

                object val;
                int result;

                // Ensure access to only one thread for DML.
                lock (countCommand)
                {
                    val = db.ExecuteScalar(countCommand);
                    result = (int)Convert.ChangeType(val, typeof(int), CultureInfo.InvariantCulture);
                }

                return result;
            }
        }

        /// <summary>
        /// Maps each row to an OutlookHistoryItem by column ordinal. A NULL column leaves the
        /// matching property unset. Both callers hold the command's lock while this runs.
        /// Dictionary.Add throws on a repeated id, but EntryId is the primary key, so one query
        /// returns each id only once.
        /// </summary>
        private Dictionary<OLRecordId, OutlookHistoryItem> QueryRecords(DbCommand command)
        {
            ErrorCheck.NotNull(command, "command");

            Dictionary<OLRecordId, OutlookHistoryItem> resultDictionary = new Dictionary<OLRecordId, OutlookHistoryItem>();

            Database db = DatabaseFactory.GetDatabase();
            using (IDataReader datareader = db.ExecuteReader(command))
            {
                while (datareader.Read())
                {
                    // Ordinal 0 is EntryId, declared NOT NULL, so GetString is called without a
                    // null check.
                    OLRecordId id = new OLRecordId(datareader.GetString(0));
                    OutlookHistoryItem item = new OutlookHistoryItem(id);
                    if (!datareader.IsDBNull(1))
                    {
                        item.OutlookDisplayName = datareader.GetString(1);
                    }
                    if (!datareader.IsDBNull(2))
                    {
                        // Called with a null buffer, GetBytes returns the field's length, which
                        // sizes the array. The second call copies the bytes, and the assert checks
                        // that the full length arrived. For example, a 20-byte blob gives size 20,
                        // and the copy must also return 20.
                        long size = datareader.GetBytes(2, 0, null, 0, 0);
                        byte[] blob = new byte[size];
                        ErrorCheck.Assert(datareader.GetBytes(2, 0, blob, 0, blob.Length) == size, "Failed to read hash from DB");
                        item.FieldsHash = blob;
                    }
                    if (!datareader.IsDBNull(3))
                    {
                        // Values are stored as UTC (see UpdateOrInsertItem), so the kind is set to
                        // Utc without converting the value.
                        item.LastModifiedTime = DateTime.SpecifyKind(datareader.GetDateTime(3), DateTimeKind.Utc);
                    }

                    // Ordinals 4 to 11 exist only in the Event SELECT. For other types the reader
                    // has only four columns, and these reads must not run.
                    if (EntityType == OLEntityType.Event)
                    {
                        if (!datareader.IsDBNull(4))
                        {
                            long size = datareader.GetBytes(4, 0, null, 0, 0);
                            byte[] blob = new byte[size];
                            ErrorCheck.Assert(datareader.GetBytes(4, 0, blob, 0, blob.Length) == size, "Failed to read recurrence hash from DB");
                            item.RecurrenceBlobHash = blob;
                        }
                        if (!datareader.IsDBNull(5))
                        {
                            long size = datareader.GetBytes(5, 0, null, 0, 0);
                            byte[] blob = new byte[size];
                            ErrorCheck.Assert(datareader.GetBytes(5, 0, blob, 0, blob.Length) == size, "Failed to read recurrence hash from DB");
                            item.CriticalChangeHash = blob;
                        }
                        if (!datareader.IsDBNull(6))
                        {
                            // Unlike LastModified, the remaining dates keep whatever kind the
                            // reader returns; no UTC marking is applied.
                            item.NextSyncDate = datareader.GetDateTime(6);
                        }
                        if (!datareader.IsDBNull(7))
                        {
                            item.OccurrencesSynced = datareader.GetInt32(7);
                        }
                        if (!datareader.IsDBNull(8))
                        {
                            // The stored integer is cast directly to OLPatternEndKind, so a value
                            // with no named member still passes.
                            item.RecurrenceEndKind = (OLPatternEndKind)datareader.GetInt32(8);
                        }
                        if (!datareader.IsDBNull(9))
                        {
                            item.RecurrenceEndDateOnly = datareader.GetDateTime(9);
                        }
                        if (!datareader.IsDBNull(10))
                        {
                            item.RecurrenceEndDateOnlyInTellerix = datareader.GetDateTime(10);
                        }
                        if (!datareader.IsDBNull(11))
                        {
                            item.RecurrenceOccurrences = datareader.GetInt32(11);
                        }
                    }
                    resultDictionary.Add(id, item);
                } // end of while loop
            }
            return resultDictionary;
        }

        /// <summary>
        /// Needs the factory's database to be an SQLiteDatabase, because it calls TableExists; the
        /// assert stops any other database type. If the table already exists, the method returns
        /// without touching it, so an existing table keeps the columns it was created with.
        /// </summary>
        private void CreateTable()
        {
            SQLiteDatabase database = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            ErrorCheck.Assert(database != null, "Database can't be null after cast.");

            if (database.TableExists(tableName))
            {
                return;
            }

            string createCommandText = null;
            // The Event table has twelve columns, and the other tables have the four base columns.
            // Dates are declared DATE and hashes BLOB. EntryId is the TEXT primary key that INSERT
            // OR REPLACE matches on.
            if (EntityType == OLEntityType.Event)
            {
                createCommandText =
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "CREATE TABLE IF NOT EXISTS {0} ({1} TEXT primary key NOT NULL,{2} TEXT,{3} BLOB,{4} DATE,{5} BLOB,{6} BLOB,{7} DATE, {8} INT,{9} INT, {10} DATE, {11} DATE, {12} INT)",
                        tableName,
                        RecordIdColumn,
                        DisplayNameColumn,
                        FieldsHashColumn,
                        LastModifiedTimeColumn,
                        RecurrenceBlobHashColumn,
                        RecurrenceCriticalChangeHashColumn,
                        RecurrenceNextSyncDateColumn,
                        RecurrenceOccurencesSyncedColumn,
                        RecurrenceEndKind,
                        RecurrenceEndDateOnly,
                        RecurrenceEndDateOnlyInTellerix,
                        RecurrenceOccurencesColumn);
            }
            else
            {
                createCommandText =
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "CREATE TABLE IF NOT EXISTS {0} ({1} TEXT primary key NOT NULL, {2} TEXT,{3} BLOB,{4} DATE)",
                        tableName,
                        RecordIdColumn,
                        DisplayNameColumn,
                        FieldsHashColumn,
                        LastModifiedTimeColumn);
            }

            using (DbCommand createCommand = database.GetSqlStringCommand(createCommandText))
            {
                database.ExecuteNonQuery(createCommand);
            }
        }

        /// <summary>
        /// Logs only when debug logging is on. It writes a header line and then one line per
        /// non-null item. An empty collection logs the empty notice followed by the header alone.
        /// </summary>
        private void DumpHistory(Dictionary<OLRecordId, OutlookHistoryItem>.ValueCollection values)
        {
            ErrorCheck.NotNull(values, "values");

            if (logger.IsDebugEnabled)
            {
                if (values.Count == 0)
                {
                    logger.Debug("History is empty");
                }

                logger.Debug("EntryId,DisplayName");
                foreach (OutlookHistoryItem item in values)
                {
                    if (item != null)
                    {
                        logger.Debug(item.ToString());
                    }
                }
            }
        }

        private void CreateCommands()
        {
            CheckObjectDisposed();

            Database db = DatabaseFactory.GetDatabase();

            if (EntityType == OLEntityType.Event)
            {
                getCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "SELECT {0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11} FROM {12}",
                            RecordIdColumn,
                            DisplayNameColumn,
                            FieldsHashColumn,
                            LastModifiedTimeColumn,
                            RecurrenceBlobHashColumn,
                            RecurrenceCriticalChangeHashColumn,
                            RecurrenceNextSyncDateColumn,
                            RecurrenceOccurencesSyncedColumn,
                            RecurrenceEndKind,
                            RecurrenceEndDateOnly,
                            RecurrenceEndDateOnlyInTellerix,
                            RecurrenceOccurencesColumn,
                            tableName));
            }
            else
            {
                getCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "SELECT {0},{1},{2},{3} FROM {4}",
                            RecordIdColumn,
                            DisplayNameColumn,
                            FieldsHashColumn,
                            LastModifiedTimeColumn,
                            tableName));
            }

            if (EntityType == OLEntityType.Event)
            {
                // The column order here must match the getCommand SELECT, because QueryRecords
                // reads both by the same ordinals.
                getSingleRecordCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "SELECT {0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11} FROM {12} WHERE EntryId = @p1",
                            RecordIdColumn,
                            DisplayNameColumn,
                            FieldsHashColumn,
                            LastModifiedTimeColumn,
                            RecurrenceBlobHashColumn,
                            RecurrenceCriticalChangeHashColumn,
                            RecurrenceNextSyncDateColumn,
                            RecurrenceOccurencesSyncedColumn,
                            RecurrenceEndKind,
                            RecurrenceEndDateOnly,
                            RecurrenceEndDateOnlyInTellerix,
                            RecurrenceOccurencesColumn,
                            tableName));
            }
            else
            {
                getSingleRecordCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "SELECT {0},{1},{2},{3} FROM {4} WHERE EntryId = @p1",
                            RecordIdColumn,
                            DisplayNameColumn,
                            FieldsHashColumn,
                            LastModifiedTimeColumn,
                            tableName));
            }

            // Both variants filter on the literal EntryId, which is the value of RecordIdColumn.
            db.AddInParameter(getSingleRecordCommand, "@p1", DbType.String);

            if (EntityType == OLEntityType.Event)
            {
                // The SQL text names @p2 last, but @p2 is added second, right after @p1. That puts
                // the EntryId at index 1 when UpdateFieldHashOrInsertItem binds by position.
                updateFieldHashCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "UPDATE {0} set {1}=@p1, {2}=@p3, {3}=@p4, {4}=@p5 where {5}=@p2",
                            tableName,
                            FieldsHashColumn,
                            RecurrenceBlobHashColumn,
                            RecurrenceCriticalChangeHashColumn,
                            RecurrenceEndDateOnlyInTellerix,
                            RecordIdColumn));
            }
            else
            {
                updateFieldHashCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "UPDATE {0} set {1}=@p1 where {2}=@p2",
                            tableName,
                            FieldsHashColumn,
                            RecordIdColumn));
            }

            db.AddInParameter(updateFieldHashCommand, "@p1", DbType.Binary);
            db.AddInParameter(updateFieldHashCommand, "@p2", DbType.String);

            if (entityType == OLEntityType.Event)
            {
                db.AddInParameter(updateFieldHashCommand, "@p3", DbType.Binary);
                // In the Event text, @p4 sets the critical-change hash and @p5 the Tellerix end
                // date.
                db.AddInParameter(updateFieldHashCommand, "@p4", DbType.Binary);
                db.AddInParameter(updateFieldHashCommand, "@p5", DbType.DateTime);
            }

            if (EntityType == OLEntityType.Event)
            {
                // INSERT OR REPLACE on the EntryId primary key lets this one statement serve both
                // insert and full-row update.
                insertOrUpdateCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "INSERT OR REPLACE INTO {0} ({1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}) VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12)",
                            tableName,
                            RecordIdColumn,
                            DisplayNameColumn,
                            FieldsHashColumn,
                            LastModifiedTimeColumn,
                            RecurrenceBlobHashColumn,
                            RecurrenceCriticalChangeHashColumn,
                            RecurrenceNextSyncDateColumn,
                            RecurrenceOccurencesSyncedColumn,
                            RecurrenceEndKind,
                            RecurrenceEndDateOnly,
                            RecurrenceEndDateOnlyInTellerix,
                            RecurrenceOccurencesColumn));
            }
            else
            {
                insertOrUpdateCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "INSERT OR REPLACE INTO {0} ({1},{2},{3},{4}) VALUES(@p1,@p2,@p3,@p4)",
                            tableName,
                            RecordIdColumn,
                            DisplayNameColumn,
                            FieldsHashColumn,
                            LastModifiedTimeColumn));
            }

            db.AddInParameter(insertOrUpdateCommand, "@p1", DbType.String);
            db.AddInParameter(insertOrUpdateCommand, "@p2", DbType.String);
            db.AddInParameter(insertOrUpdateCommand, "@p3", DbType.Binary);
            db.AddInParameter(insertOrUpdateCommand, "@p4", DbType.DateTime);

            if (entityType == OLEntityType.Event)
            {
                db.AddInParameter(insertOrUpdateCommand, "@p5", DbType.Binary);
                db.AddInParameter(insertOrUpdateCommand, "@p6", DbType.Binary);
                // next Sync Date is date only
                db.AddInParameter(insertOrUpdateCommand, "@p7", DbType.DateTime);
                db.AddInParameter(insertOrUpdateCommand, "@p8", DbType.Int32);
                db.AddInParameter(insertOrUpdateCommand, "@p9", DbType.Int32);
                // end date is date only
                db.AddInParameter(insertOrUpdateCommand, "@p10", DbType.DateTime);
                db.AddInParameter(insertOrUpdateCommand, "@p11", DbType.DateTime);
                db.AddInParameter(insertOrUpdateCommand, "@p12", DbType.Int32);
            }

            // The timestamp-free insert lists neither LastModified nor the next-sync,
            // synced-count, end-kind and occurrence columns, so those columns get NULL.
            if (EntityType == OLEntityType.Event)
            {
                insertWithoutTimestampCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "INSERT INTO {0} ({1},{2},{3},{4},{5},{6},{7}) VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7)",
                            tableName,
                            RecordIdColumn,
                            DisplayNameColumn,
                            FieldsHashColumn,
                            RecurrenceBlobHashColumn,
                            RecurrenceCriticalChangeHashColumn,
                            RecurrenceEndDateOnly,
                            RecurrenceEndDateOnlyInTellerix));
            }
            else
            {
                insertWithoutTimestampCommand =
                    db.GetSqlStringCommand(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "INSERT INTO {0} ({1},{2},{3}) VALUES(@p1,@p2,@p3)",
                            tableName,
                            RecordIdColumn,
                            DisplayNameColumn,
                            FieldsHashColumn));
            }

            db.AddInParameter(insertWithoutTimestampCommand, "@p1", DbType.String);
            db.AddInParameter(insertWithoutTimestampCommand, "@p2", DbType.String);
            db.AddInParameter(insertWithoutTimestampCommand, "@p3", DbType.Binary);

            if (entityType == OLEntityType.Event)
            {
                db.AddInParameter(insertWithoutTimestampCommand, "@p4", DbType.Binary);
                db.AddInParameter(insertWithoutTimestampCommand, "@p5", DbType.Binary);
                // Both end-date parameters are DbType.Date here, while insertOrUpdateCommand binds
                // the same columns as DbType.DateTime.
                db.AddInParameter(insertWithoutTimestampCommand, "@p6", DbType.Date);
                db.AddInParameter(insertWithoutTimestampCommand, "@p7", DbType.Date);
            }

            // Binds one String parameter, @p1, matched against EntryId; RemoveItem reads the
            // affected-row count.
            deleteCommand =
                db.GetSqlStringCommand(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "DELETE FROM {0} WHERE {1}=@p1",
                        tableName,
                        RecordIdColumn
                ));

            db.AddInParameter(deleteCommand, "@p1", DbType.String);

            deleteAllCommand =
                db.GetSqlStringCommand(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "DELETE FROM {0}",
                        tableName
                ));

            // Counts non-NULL EntryId values; the Count property converts the scalar to int.
            countCommand =
                    db.GetSqlStringCommand(
                        string.Format(CultureInfo.InvariantCulture,
                        "SELECT COUNT ({0}) FROM {1}",
                        RecordIdColumn,
                        tableName));
        }

        /// <summary>
        /// Throws <see cref="ObjectDisposedException"/> when this instance has been disposed.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("OutlookHistoryDatabasePersistence");
            }
        }
    }

#pragma warning restore 1591
}
