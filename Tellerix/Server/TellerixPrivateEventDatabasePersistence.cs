/*
 * Stores private events in a local SQLite table with two text columns, a primary-key record id and
 * a nullable display name, and reads them back as TellerixEvent objects keyed by id. The
 * constructor creates the table if it is missing and prepares one reusable parameterized command
 * per operation. Each operation checks for disposal, then locks its command while setting
 * parameters and running it. Reads go through QueryRecords and are logged row by row when debug
 * logging is on. After Dispose releases the commands, any further operation throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using log4net;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;
using Tellerix.Util.DB;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Server {
    public sealed class TellerixPrivateEventDatabasePersistence : IDisposable {
        /// <summary>
        /// The table and column names are shared by CreateTable and every statement in
        /// CreateCommands, so changing one constant changes all the SQL together.
        /// </summary>
        private const string DisplayNameColumn = "TellerixDisplayName";
        private const string RecordIdColumn = "TellerixId";
        private const string TableName = "TellerixPrivateEvent";

        private readonly ILog logger;

        private DbCommand deleteCommand;
        private DbCommand deleteAllCommand;
        private DbCommand getAllCommand;
        private DbCommand getSingleRecordCommand;
        private DbCommand insertOrUpdateCommand;
        /// <summary>
        /// Set only by Dispose and read by CheckObjectDisposed.
        /// </summary>
        private bool disposed;

        public TellerixPrivateEventDatabasePersistence() {
            logger = LoggerFactory.GetLogger(LoggerType.TellerixHistory);

            CreateTable();
            CreateCommands();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes each prepared command and nulls its field, so a second Dispose skips the
        /// commands that were already released.
        /// </summary>
        public void Dispose() {
            if (getSingleRecordCommand != null) {
                getSingleRecordCommand.Dispose();
                getSingleRecordCommand = null;
            }
            if (getAllCommand != null) {
                getAllCommand.Dispose();
                getAllCommand = null;
            }
            if (insertOrUpdateCommand != null) {
                insertOrUpdateCommand.Dispose();
                insertOrUpdateCommand = null;
            }
            if (deleteCommand != null) {
                deleteCommand.Dispose();
                deleteCommand = null;
            }
            if (deleteAllCommand != null) {
                deleteAllCommand.Dispose();
                deleteAllCommand = null;
            }

            disposed = true;
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        ///     Updates the specified record. If it does not exit, then it is inserted.
        /// </summary>
        /// <param name="item">The item.</param>
        public void UpdateOrInsertItem(ITellerixRecord item) {
            ErrorCheck.NotNull(item, "item");
            CheckObjectDisposed();
            if (logger.IsDebugEnabled) {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Inserting into Salesforce Private Events: {0}", item);
            }
            Database db = DatabaseFactory.GetDatabase();

            // All callers share one command object, so the lock stops one caller's parameter
            // values from being overwritten by another's before the command runs.
            lock (insertOrUpdateCommand) {
                insertOrUpdateCommand.Parameters["@id"].Value = item.Id;
                // A null display name is stored as SQL NULL, which QueryRecords reads back as a
                // null DisplayName.
                insertOrUpdateCommand.Parameters["@name"].Value = item.DisplayName ?? (object)DBNull.Value;
                db.ExecuteNonQuery(insertOrUpdateCommand);
            }
        }

        /// <summary>
        ///     Retrieves the specified item.
        /// </summary>
        /// <param name="id">The id of the item to retrieve.</param>
        /// <returns>
        ///     The item that was retrieved, or null if no item exists with the specified id.
        /// </returns>
        public TellerixRecord GetItem(TellerixRecordId id) {
            CheckObjectDisposed();

            IDictionary<TellerixRecordId, TellerixRecord> eventMap;
            lock (getSingleRecordCommand) {
                // Parameter 0 is the @p1 placeholder in the WHERE clause built in CreateCommands.
                getSingleRecordCommand.Parameters[0].Value = id;
                eventMap = QueryRecords(getSingleRecordCommand);
            }

            // Logging happens outside the lock, on the dictionary that has already been built.
            DumpPrivateEvents(eventMap.Values, "GetSingleRecord");

            TellerixRecord item;
            // At most one row can match because the id column is the primary key. An empty result
            // returns null.
            bool result = eventMap.TryGetValue(id, out item);
            return result ? item : null;
        }

        public IDictionary<TellerixRecordId, TellerixRecord> GetAllItems() {
            CheckObjectDisposed();

            IDictionary<TellerixRecordId, TellerixRecord> eventMap;
            lock (getAllCommand) {
                eventMap = QueryRecords(getAllCommand);
            }

            DumpPrivateEvents(eventMap.Values, "GetAllItems");

            return eventMap;
        }

        /// <summary>
        ///     Deletes the specified item
        /// </summary>
        /// <param name="recordId">The id of the item to delete.</param>
        /// <returns>true if the item was deleted, otherwise false.</returns>
        public bool RemoveItem(TellerixRecordId recordId) {
            ErrorCheck.NotNull(recordId, "recordId");
            CheckObjectDisposed();
            if (logger.IsInfoEnabled) {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Deleting Salesforce private Item: {0}", recordId);
            }
            Database db = DatabaseFactory.GetDatabase();

            lock (deleteCommand) {
                deleteCommand.Parameters[0].Value = recordId;
                // Returns true only when a row was deleted. An id with no row returns false.
                return db.ExecuteNonQuery(deleteCommand) > 0;
            }
        }

        /// <summary>
        ///     Deletes all items.
        /// </summary>
        public void DeleteAllItems() {
            CheckObjectDisposed();
            logger.DebugFormat(CultureInfo.InvariantCulture, "Deleting Salesforce private events");
            Database db = DatabaseFactory.GetDatabase();

            lock (deleteAllCommand) {
                db.ExecuteNonQuery(deleteAllCommand);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Whole body wrapped in using")]
        private static IDictionary<TellerixRecordId, TellerixRecord> QueryRecords(DbCommand command) {
            ErrorCheck.NotNull(command, "command");

            // results.Add would throw on a repeated id, but the primary key keeps ids unique in
            // the table.
            IDictionary<TellerixRecordId, TellerixRecord> results = new Dictionary<TellerixRecordId, TellerixRecord>();

            Database db = DatabaseFactory.GetDatabase();
            using (IDataReader reader = db.ExecuteReader(command)) {
                while (reader.Read()) {
                    // Column 0 is the id and column 1 the display name, matching the SELECT column
                    // order of both read commands.
                    TellerixRecordId id = new TellerixRecordId(reader.GetString(0));
                    string displayName = null;
                    if (!reader.IsDBNull(1)) {
                        displayName = reader.GetString(1);
                    }
                    TellerixEvent item = new TellerixEvent(id) { DisplayName = displayName };
                    results.Add(id, item);
                }
            }

            return results;
        }

        /// <summary>
        ///     Creates the table to persist the private events.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private static void CreateTable() {
            // This method needs the database to be a SQLiteDatabase for TableExists. The assert
            // checks the cast before the first use.
            SQLiteDatabase db = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            ErrorCheck.Assert(db != null, "Database can't be null after cast.");

            // The early return skips building a command when the table exists. The IF NOT EXISTS
            // clause in the statement would also make a repeated create do nothing.
            if (db.TableExists(TableName))
                return;

            // With the constants above this builds CREATE TABLE IF NOT EXISTS TellerixPrivateEvent
            // (TellerixId TEXT primary key NOT NULL, TellerixDisplayName TEXT).
            string tableCreate = string.Format(CultureInfo.InvariantCulture, "CREATE TABLE IF NOT EXISTS {0} ({1} TEXT primary key NOT NULL, {2} TEXT)", TableName, RecordIdColumn, DisplayNameColumn);
            DbCommand createCommand = db.GetSqlStringCommand(tableCreate);

            using (createCommand) {
                db.ExecuteNonQuery(createCommand);
            }
        }

        /// <summary>
        ///     Debugging function to dump out the private events.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="commandName">Name of the command that generated these.</param>
        private void DumpPrivateEvents(ICollection<TellerixRecord> values, string commandName) {
            ErrorCheck.NotNull(values, "values");
            if (logger.IsDebugEnabled) {
                logger.DebugFormat("Logging TELLERIX private events for {0}", commandName);
                // An empty collection logs a single line saying so and skips the header row.
                if (values.Count == 0) {
                    logger.Debug("TELLERIX Private events table is empty");
                    return;
                }

                // Writes a header line, then one line per non-null record using its ToString.
                logger.Debug("EntryId,DisplayName");
                foreach (TellerixRecord record in values) {
                    if (record != null) {
                        logger.Debug(record.ToString());
                    }
                }
            }
        }

        /// <summary>
        ///     Creates all the commands that could be used.
        /// </summary>
        private void CreateCommands() {
            // This runs from the constructor, while disposed is still false, so the check does not
            // throw here.
            CheckObjectDisposed();
            Database db = DatabaseFactory.GetDatabase();

            //select a single private event from local DB
            string selectByIdCommandText = string.Format(CultureInfo.InvariantCulture, "SELECT {0},{1} FROM {2} WHERE {0} = @p1", RecordIdColumn, DisplayNameColumn, TableName);
            // Builds SELECT TellerixId,TellerixDisplayName FROM TellerixPrivateEvent WHERE
            // TellerixId = @p1. GetItem sets its one parameter by index.
            getSingleRecordCommand = db.GetSqlStringCommand(selectByIdCommandText);
            db.AddInParameter(getSingleRecordCommand, "@p1", DbType.String);

            //select all the private event from local DB
            string selectAllCommandText = string.Format(CultureInfo.InvariantCulture, "SELECT {0},{1} FROM {2}", RecordIdColumn, DisplayNameColumn, TableName);
            getAllCommand = db.GetSqlStringCommand(selectAllCommandText);

            //insert or update the private event in local DB
            string insertCommandText = string.Format(CultureInfo.InvariantCulture, "INSERT OR REPLACE INTO {0} ({1},{2}) VALUES(@id,@name)", TableName, RecordIdColumn, DisplayNameColumn);
            // Because TellerixId is the primary key, INSERT OR REPLACE overwrites the existing row
            // for a repeated id instead of failing. That is what makes the method an
            // update-or-insert.
            insertOrUpdateCommand = db.GetSqlStringCommand(insertCommandText);
            db.AddInParameter(insertOrUpdateCommand, "@id", DbType.String);
            db.AddInParameter(insertOrUpdateCommand, "@name", DbType.String);

            //delete the private event in local DB
            string deleteCommandText = string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0} WHERE {1}=@p1", TableName, RecordIdColumn);
            // RemoveItem sets this command's only parameter by index 0.
            deleteCommand = db.GetSqlStringCommand(deleteCommandText);
            db.AddInParameter(deleteCommand, "@p1", DbType.String);

            //delete all the private event in local DB
            string deleteAllCommandText = string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0}", TableName);
            // It has no parameters, so DeleteAllItems runs it as prepared and clears every row.
            deleteAllCommand = db.GetSqlStringCommand(deleteAllCommandText);
        }
        
        private void CheckObjectDisposed() {
            // The class name is passed as the disposed object's name in the exception.
            if (disposed) throw new ObjectDisposedException("TellerixPrivateEventDatabasePersistence");
        }
    }
}
