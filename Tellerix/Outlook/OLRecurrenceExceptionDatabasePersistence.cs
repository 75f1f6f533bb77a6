/*
 * Stores exception records for recurring events in a SQLite table with one row per series id and
 * original occurrence date. The constructor creates the table if it is missing and then prepares
 * four reusable parameterised commands. Each public method gets the shared database from
 * DatabaseFactory, fills a command's parameters while holding a lock on that command, and executes
 * it. Reads rebuild OutlookHistoryItem objects column by column and write them to the debug log.
 * Once Dispose has run, the insert, read and delete methods throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Transactions;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;
using Tellerix.Util.DB;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Outlook
{
    public sealed class OLRecurrenceExceptionDatabasePersistence : IDisposable
    {
/// <summary>
/// Constants of table structure
/// </summary>
        public const string RecurrenceEventIdColumn = "RecurrenceEventId";
        /// <summary>
        /// Together with RecurrenceEventIdColumn this column forms the primary key, so a series
        /// holds at most one row per original occurrence date.
        /// </summary>
        public const string ActivityDateTimeOriginalColumn = "ActivityDateTimeOriginal";
        public const string DisplayNameColumn = "OutlookDisplayName";
        public const string FieldsHashColumn = "FieldsHash";
        public const string LastModifiedTimeColumn = "LastModified";
        /// <summary>
        /// Table and column names are formatted into the SQL text because identifiers cannot be
        /// passed as command parameters.
        /// </summary>
        private const string TableName = "OutlookRecurrenceException";
        
        private readonly log4net.ILog logger;
        
        private bool disposed;

        /// <summary>
        /// These commands are built once and reused, so their parameter values are shared state
        /// between callers; each method locks the command it uses.
        /// </summary>
        private DbCommand insertOrUpdateCommand;
        private DbCommand getRecordsByMasterIdCommand;
        private DbCommand deleteRecordsForMasterIdCommand;
        private DbCommand deleteAllCommand;

        /// <summary>
        /// Constructor - no transaction
        /// </summary>
        public OLRecurrenceExceptionDatabasePersistence()
        {
            this.logger = LoggerFactory.GetLogger(LoggerType.DatabasePersistence);

            CreateTable();

            CreateCommands();
        }

        /// <summary>
        /// Inserts or updates given item.
        /// </summary>
        public void InsertOrUpdateItem(OutlookHistoryItem item)
        {
            ErrorCheck.NotNull(item, "item");

            CheckObjectDisposed();

            Database db = DatabaseFactory.GetDatabase();
            // The lock keeps one caller's parameter values from being overwritten by another
            // caller between assignment and execution.
            lock (insertOrUpdateCommand)
            {
                // Parameter indexes follow the order in which CreateCommands adds @p1 to @p5;
                // reordering those calls changes what is stored in each column.
                insertOrUpdateCommand.Parameters[0].Value = item.Id;
                insertOrUpdateCommand.Parameters[1].Value = item.ActivityDateTimeOriginal;
                // The cast to object lets a null value fall back to DBNull.Value, so the column
                // stores NULL.
                insertOrUpdateCommand.Parameters[2].Value = item.OutlookDisplayName ?? (object)DBNull.Value;
                insertOrUpdateCommand.Parameters[3].Value = item.FieldsHash ?? (object)DBNull.Value;
                // The last-modified time is stored in universal time, and GetItemsByMasterId reads
                // it back without converting it again.
                insertOrUpdateCommand.Parameters[4].Value = item.LastModifiedTime.HasValue ?
                        DateTimeHelper.ToUniversalTimeNotCached(item.LastModifiedTime.Value) :
                        (object)DBNull.Value;
                // INSERT OR REPLACE replaces the whole row with the same key, so optional fields
                // that are null in the item become NULL in the row.
                db.ExecuteNonQuery(insertOrUpdateCommand);
            }
        }

        /// <summary>
        /// Get all records (RecurrenceId, LastModifiedDate) for a particular RecurringEventId from Database
        /// </summary>
        public IList<OutlookHistoryItem> GetItemsByMasterId(OLRecordId id)
        {
            CheckObjectDisposed();

            IList<OutlookHistoryItem> records = new List<OutlookHistoryItem>();

            Database db = DatabaseFactory.GetDatabase();

            lock (getRecordsByMasterIdCommand)
            {
                getRecordsByMasterIdCommand.Parameters[0].Value = id;

                using (IDataReader reader = db.ExecuteReader(getRecordsByMasterIdCommand))
                {
                    while (reader.Read())
                    {
                        // Column ordinals follow the SELECT list: 0 id, 1 original date, 2 display
                        // name, 3 hash, 4 last modified.
                        OLRecordId recordId = new OLRecordId(reader.GetString(0));
                        OutlookHistoryItem olItem = new OutlookHistoryItem(recordId);

                        // Each nullable column is checked with IsDBNull first, so NULL leaves the
                        // item's property at its default value.
                        if (!reader.IsDBNull(1))
                        {
                            olItem.ActivityDateTimeOriginal = reader.GetDateTime(1);
                        }

                        if (!reader.IsDBNull(2))
                        {
                            olItem.OutlookDisplayName = reader.GetString(2);
                        }

                        if (!reader.IsDBNull(3))
                        {
                            // GetBytes requires that we give it a buffer to copy memory into, so we need to
                            // determine how big to make the buffer. To do that we first call GetBytes() with
                            // a null buffer (there is no way to do this without making the null cast implicit)
                            // to determine how long the blob is.
                            long bufferLength = reader.GetBytes(3, 0, null, 0, 0);
                            byte[] hashBuffer = new byte[bufferLength];
                            // The second GetBytes call copies the whole blob; for a 16-byte hash
                            // the first call returns 16 and this call must also return 16.
                            ErrorCheck.Assert(reader.GetBytes(3, 0, hashBuffer, 0, hashBuffer.Length) == bufferLength, "Failed to read hash from DB");
                            olItem.FieldsHash = hashBuffer;
                        }

                        if (!reader.IsDBNull(4))
                        {
                            olItem.LastModifiedTime = reader.GetDateTime(4);
                        }

                        records.Add(olItem);
                    }
                }
            }

            // Logging runs after the reader is closed and the lock is released.
            DumpHistory(records);

            return records;
        }
        #region Database Table & Commands

        private void CreateTable()
        {
            // Table creation needs the SQLite implementation; any other database makes the cast
            // return null and the assert fails.
            SQLiteDatabase db = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            ErrorCheck.Assert(db != null, "Database can't be null after cast.");

            // check if table already exists
            if (db.TableExists(TableName))
            {
                // do nothing
                return;
            }

            // The composite primary key on series id and original date is what lets the insert
            // command replace existing rows.
            string sql = string.Format(CultureInfo.InvariantCulture,
                "CREATE TABLE IF NOT EXISTS {0} ({1} TEXT NOT NULL, {2} DATE NOT NULL, {3} TEXT, {4} BLOB, {5} DATE, PRIMARY KEY ({1}, {2}))",
                TableName, RecurrenceEventIdColumn, ActivityDateTimeOriginalColumn, DisplayNameColumn, FieldsHashColumn, LastModifiedTimeColumn);

            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                db.ExecuteNonQuery(cmd);
            }
        }

        private void CreateCommands()
        {
            // When called from the constructor the flag is still false, so this check only matters
            // if the method is called again later.
            CheckObjectDisposed();

            Database db = DatabaseFactory.GetDatabase();

            // RecurrenceEventIdColumn fills both {0} and {6}: once in the select list and once in
            // the WHERE clause.
            getRecordsByMasterIdCommand = db.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "SELECT {0},{1},{2},{3},{4} FROM {5} WHERE {6} = @p1", RecurrenceEventIdColumn, ActivityDateTimeOriginalColumn, DisplayNameColumn, FieldsHashColumn, LastModifiedTimeColumn, TableName, RecurrenceEventIdColumn));
            db.AddInParameter(getRecordsByMasterIdCommand, "@p1", DbType.String);

            insertOrUpdateCommand = db.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "INSERT OR REPLACE INTO {0} ({1},{2},{3},{4},{5}) VALUES(@p1,@p2,@p3,@p4,@p5)", TableName, RecurrenceEventIdColumn, ActivityDateTimeOriginalColumn, DisplayNameColumn, FieldsHashColumn, LastModifiedTimeColumn));
            db.AddInParameter(insertOrUpdateCommand, "@p1", DbType.String);
            db.AddInParameter(insertOrUpdateCommand, "@p2", DbType.Date);
            db.AddInParameter(insertOrUpdateCommand, "@p3", DbType.String);
            db.AddInParameter(insertOrUpdateCommand, "@p4", DbType.Binary);
            db.AddInParameter(insertOrUpdateCommand, "@p5", DbType.Date);

            // Removes every exception row of one series, for any original date.
            deleteRecordsForMasterIdCommand = db.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0} WHERE {1} = @p1", TableName, RecurrenceEventIdColumn));
            db.AddInParameter(deleteRecordsForMasterIdCommand, "@p1", DbType.String);

            // Has no parameters, so DeleteAllItems only needs the lock to serialise execution.
            deleteAllCommand = db.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0}", TableName));
        }

        #endregion

        #region Deleting from Database

        /// <summary>
        /// Delete all records with RecurrenceId belonging to a particular RecurrenceEventId
        /// </summary>
        public void DeleteItemsByMasterId(OLRecordId id)
        {
            CheckObjectDisposed();

            logger.DebugFormat(CultureInfo.InvariantCulture, "Deleting exception records for id: {0}", id);
            Database db = DatabaseFactory.GetDatabase();

            lock (deleteRecordsForMasterIdCommand)
            {
                deleteRecordsForMasterIdCommand.Parameters[0].Value = id;
                db.ExecuteNonQuery(deleteRecordsForMasterIdCommand);
            }
        }

        /// <summary>
        /// Deletes all records from recurrence exception table
        /// </summary>
        public void DeleteAllItems()
        {
            CheckObjectDisposed();

            logger.DebugFormat(CultureInfo.InvariantCulture, "Deleting recurrence exceptions table");
            Database db = DatabaseFactory.GetDatabase();

            lock (deleteAllCommand)
            {
                db.ExecuteNonQuery(deleteAllCommand);
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Each command is set to null after disposal, so a second Dispose call skips it.
            if (this.getRecordsByMasterIdCommand != null)
            {
                this.getRecordsByMasterIdCommand.Dispose();
                this.getRecordsByMasterIdCommand = null;
            }

            if (this.insertOrUpdateCommand != null)
            {
                this.insertOrUpdateCommand.Dispose();
                this.insertOrUpdateCommand = null;
            }

            if (this.deleteRecordsForMasterIdCommand != null)
            {
                this.deleteRecordsForMasterIdCommand.Dispose();
                this.deleteRecordsForMasterIdCommand = null;
            }

            // With the flag set, the data methods throw ObjectDisposedException before they reach
            // the nulled command fields.
            this.disposed = true;
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Check whether underlying system class is disposed. It's normally caused by programming error.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("OLRecurrenceExceptionDatabasePersistence");
            }
        }

        /// <summary>
        /// Runs only when debug logging is enabled. An empty list logs a note and then the header;
        /// otherwise one line is logged per non-null record.
        /// </summary>
        private void DumpHistory(IList<OutlookHistoryItem> records)
        {
            ErrorCheck.NotNull(records, "records");

            if (logger.IsDebugEnabled)
            {
                if (records.Count == 0)
                {
                    logger.Debug("No exceptions associated with this record");
                }

                logger.Debug("RecurrenceId, ActivityDateTimeOriginal, DisplayName");
                foreach (OutlookHistoryItem record in records)
                {
                    if (record != null)
                    {
                        logger.Debug(this.LogString(record));
                    }
                }
            }
        }

        private string LogString(OutlookHistoryItem item)
        {
            // The hash and last-modified fields are left out; a null display name prints as an
            // empty field.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", 
                item.Id, 
                item.ActivityDateTimeOriginal, 
                item.OutlookDisplayName ?? string.Empty);
        }
    }
}
