using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Tellerix.Common;
using Tellerix.Common.Factories;
using Tellerix.Server;
using Tellerix.Util.Common;
using log4net;
using Tellerix.Util.DB;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class is an abstract class that is used to save a connection to a persistence layer for a particular Salesforce entity.
    /// It implements a default SQLite infrastructure.
    /// </summary>
    public abstract class TellerixReplicationPersistence : IDisposable
    {
        #region Fields / Constructors

        /// <summary>
        /// all Salesforce.com records have an "ID" column return for SOQL queries, so this is part of our "built-in" fields for the
        /// replication databases.
        /// </summary>
        private const string RecordIdColumn = "Id";

        /// <summary>
        /// Field level cache so we don't have to parse the columns all the time.  Effectively
        /// this is a map from the database field name to the column definition that it represents, for quick lookup.
        /// </summary>
        private readonly IDictionary<string, ReplicationField> columnsDictionary;

        /// <summary>
        /// Command to select all records from our table and return them.
        /// </summary>
        private DbCommand getAllCommand;

        /// <summary>
        /// Command that queries via primary key
        /// </summary>
        private DbCommand getRecordsByIdCommand;

        /// <summary>
        /// deletes based on the primary key
        /// </summary>
        private DbCommand deleteCommand;

        /// <summary>
        /// Deletes everything
        /// </summary>
        private DbCommand deleteAllCommand;

        /// <summary>
        /// Keeps track of if this object has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// This constructor will set other fields, create the table if it doesn't exist, prepare the commands and create
        /// the indexes.  It assume the implementor isn't duplicating common fields.  This
        /// constructor is protected and meant to be called by child classes with the proper column initializes based on the Salesforce
        /// entity type.  Example, you would define the columns yourself, but you likely already have the "enum" for this in Fields.cs,
        /// assuming you are accessing a Salesforce entity in the first place.  This constructor always creates the table or ensures
        /// it already exists.
        /// </summary>
        /// <param name="entityType">Same as the TellerixRecord type.</param>
        /// <param name="columns">Any extra columns you want past the "built in" ones.</param>
        protected TellerixReplicationPersistence(
            TellerixEntityType entityType,
            ICollection<ReplicationField> columns)
        {
            EntityType = entityType;
            TableName = string.Format(CultureInfo.InvariantCulture, "TellerixReplication{0}", entityType.ToString());
            Logger = LoggerFactory.GetLogger(LoggerType.TellerixReplication);

            // The dictionary ignores case, so two columns whose names differ only in case make Add
            // throw here, and reader column names are looked up without regard to case.
            columnsDictionary = new Dictionary<string, ReplicationField>(columns.Count + 1, StringComparer.OrdinalIgnoreCase);

            // Id is always added first, so it is the first value in Columns and in every generated
            // column list.
            columnsDictionary.Add(RecordIdColumn, new ReplicationField(RecordIdColumn, typeof(TellerixRecordId)));

            foreach (var column in columns)
            {
                // This comparison is case-sensitive while the dictionary is not, so a caller
                // column named "id" or "ID" is not skipped and makes Add throw a duplicate-key
                // exception.
                if (column.Name == RecordIdColumn)
                {
                    // trying to override the default with a new value, don't do it
                    continue;
                }

                // A duplicate name among the caller's columns throws ArgumentException, so the
                // table is never created.
                columnsDictionary.Add(column.Name, column);
            }

            // Columns is a live view of the dictionary values; CreateTable, CreateCommands and the
            // insert loop all enumerate it, so they must see the same order for the column list
            // and value list to match.
            Columns = columnsDictionary.Values;

            // The order matters: the table must exist before the index is created on it, and the
            // commands are built from the same Columns used to define the table.
            CreateTable();
            CreateCommands();
            CreateIndexes();
        }
        #endregion

        #region Properties

        /// <summary>
        /// These are the columns / fields that are persisted in this table, including the "built-in" Id column.
        /// </summary>
        public ICollection<ReplicationField> Columns { get; private set; }

        /// <summary>
        /// The Tellerix entity that is being persisted
        /// </summary>
        public TellerixEntityType EntityType { get; private set; }

        /// <summary>
        /// Name of the database table that this data layer persists this entity in.
        /// </summary>
        protected string TableName { get; private set; }

        /// <summary>
        /// Command that adds or updates a value to the database.
        /// </summary>
        protected DbCommand InsertOrUpdateCommand { get; private set; }

        /// <summary>
        /// Logging service.
        /// </summary>
        protected ILog Logger { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Inserts or updates a record.  This method is primarily meant to take the "batch" method of inserting
        /// when sorting incoming records from the Composite API and GetUpdated API / GetDeleted API.  It is considered
        /// a lighter weight version of a "Save Item" method (that doesn't exist), that just inserts values without checking
        /// for dependent records or other issues.
        /// </summary>
        /// <param name="item">An TellerixRecord of the type denoted by the child class.</param>
        public virtual void UpdateOrInsertItem(ITellerixRecord item)
        {
            ErrorCheck.NotNull(item, "item");
            // The id's string form must not be empty, because Id is the primary key and is
            // declared NOT NULL.
            ErrorCheck.NotEmpty(item.Id.ToString(), "item.Id");
            CheckObjectDisposed();

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Inserting into Salesforce Replication: {1}", EntityType, item.ToString());
            }

            Database database = DatabaseFactory.GetDatabase();

            // lock in case many threads come in at once
            lock (InsertOrUpdateCommand)
            {
                foreach (var field in Columns)
                {
                    // A null from the record becomes DBNull; a column declared NOT NULL then makes
                    // the insert fail at execution.
                    InsertOrUpdateCommand.Parameters[field.ParameterName].Value = GetFieldValue(item, field) ?? DBNull.Value;
                }

                // INSERT OR REPLACE keyed on the Id primary key swaps out the whole row, so any
                // column left null in the item is saved as null rather than keeping the earlier
                // value.
                database.ExecuteNonQuery(InsertOrUpdateCommand);
            }

        }

        /// <summary>
        /// Removes the item denoted by the Id.
        /// </summary>
        /// <param name="recordId">The Id of the entity.</param>
        /// <returns>True if the item was removed, false otherwise.</returns>
        public virtual bool RemoveItem(TellerixRecordId recordId)
        {
            ErrorCheck.NotNull(recordId, "recordId");
            CheckObjectDisposed();

            // The check is against the Info level while the message is written at Debug.
            if (Logger.IsInfoEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Deleting Salesforce replication Item: {1}", EntityType, recordId);
            }

            Database database = DatabaseFactory.GetDatabase();
            bool wasRemoved;

            // lock in case many threads come in at once
            lock (deleteCommand)
            {
                // Parameter 0 is the "@p1" parameter added in CreateCommands.
                deleteCommand.Parameters[0].Value = recordId;
                // The count of affected rows is at most 1 because Id is the primary key, so a true
                // result means the row existed.
                wasRemoved = database.ExecuteNonQuery(deleteCommand) > 0;
            }

            return wasRemoved;
        }

        /// <summary>
        /// Takes the ID as a parameter and executes the query against the Salesforce replication database, returning the
        /// first record found.
        /// </summary>
        /// <param name="id">The ID to retrieve the record for.</param>
        /// <returns>The first matching TellerixRecord, or null if nothing is found.  Returns the most qualified
        /// type of TellerixRecord that is able to be determined from the query.</returns>
        /// <example>Uses the GetItem(TellerixRecordId id) method to return an item.
        /// <code>
        /// ITellerixRecord record = repo.GetItem(pairRecord.LeftId);
        /// 
        /// if (record == null)
        /// {
        ///     // a record was never found for the given value
        /// }
        /// else
        /// {
        ///     // a record was found
        /// }
        /// </code>
        /// </example>
        public virtual ITellerixRecord GetItem(TellerixRecordId id)
        {
            CheckObjectDisposed();
            // Ids are unique keys in the table, so the list holds at most one record in practice;
            // null is returned when it is empty.
            var items = GetItemsByIdAndCommand(id, getRecordsByIdCommand);
            if(items.Count > 0)
            {
                return items[0];
            }
            return null;
        }

        /// <summary>
        /// Takes the ID as a parameter and executes the query against the Salesforce replication database, returning
        /// every record found.
        /// </summary>
        /// <param name="id">The ID to retrieve the records for.</param>
        /// <returns>A list of TellerixRecords, empty if nothing is found.  Each record is the most qualified
        /// type of TellerixRecord that is able to be determined from the query.</returns>
        public virtual IList<ITellerixRecord> GetItems(TellerixRecordId id)
        {
            CheckObjectDisposed();
            return GetItemsByIdAndCommand(id, getRecordsByIdCommand);
        }

        /// <summary>
        /// Queries for all records and returns them.  No filtering is done.  Primarily used for unit testing.  Records are added in order from
        /// the database, no second level sorting is done.
        /// </summary>
        /// <returns>All records in the repository.</returns>
        public virtual IList<ITellerixRecord> GetAllItems()
        {
            CheckObjectDisposed();
            IList<ITellerixRecord> records;

            // lock in case many threads come in at once
            lock (getAllCommand)
            {
                records = QueryRecords(getAllCommand);
            }
            return records;
        }

        /// <summary>
        /// Deletes all records in the Salesforce Replication DB.
        /// </summary>
        public virtual void DeleteAllItems()
        {
            CheckObjectDisposed();

            // This logs on every call without checking the level, unlike the other methods.
            Logger.DebugFormat("[{0}] Deleting Salesforce replication", EntityType);

            Database database = DatabaseFactory.GetDatabase();

            // lock in case many threads come in at once
            lock (deleteAllCommand)
            {
                database.ExecuteNonQuery(deleteAllCommand);
            }
        }

        /// <summary>
        /// Cleans up all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Helper that pulls a value from the record and casts it to correct type as defined by the field, suitable to pass into the database.  Assumes
        /// that only strings, datetimes, TellerixRecordIds, and bools are supported.
        /// </summary>
        /// <param name="record">Holds values.</param>
        /// <param name="field">The defined type / value to grab.</param>
        /// <returns>The value from the record.</returns>
        protected virtual object GetFieldValue(ITellerixRecord record, ReplicationField field)
        {
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(field, "field");

            if (field.Name == RecordIdColumn)
                return record.Id;

            if (field.NetType == typeof(string))
                return record.GetString(field.Name);

            if (field.NetType == typeof(DateTime))
                return record.GetDateTime(field.Name);

            if (field.NetType == typeof(TellerixRecordId))
                return record.GetFieldAsTellerixRecordId(field.Name);

            if (field.NetType == typeof(Boolean))
                return record.GetBoolean(field.Name);

            throw new NotSupportedException("Only string, datetime, and TellerixRecordId are supported");
        }

        /// <summary>
        /// Clean up method that gets called by the Dispose system, or because you called it directly.
        /// </summary>
        /// <param name="disposing">Standard .NET dispose pattern, this method doesn't do anything with this value, so dispose can be called
        /// before the object is done with.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Each command is nulled after disposal, so calling Dispose again does nothing extra;
            // the disposing flag is ignored.
            if (getRecordsByIdCommand != null)
            {
                getRecordsByIdCommand.Dispose();
                getRecordsByIdCommand = null;
            }

            if (getAllCommand != null)
            {
                getAllCommand.Dispose();
                getAllCommand = null;
            }

            if (InsertOrUpdateCommand != null)
            {
                InsertOrUpdateCommand.Dispose();
                InsertOrUpdateCommand = null;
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

            // Once this is set, every public operation throws ObjectDisposedException from
            // CheckObjectDisposed.
            disposed = true;
        }

        /// <summary>
        /// Most methods return a record, which by default, if nothing is set, returns a "blank" record.  Blank records are tricky to create
        /// when using the factory system, so to give a blank record, we just use the ID enum to then get the most "qualified" record type.
        /// </summary>
        /// <returns>The most qualified blank record.</returns>
        protected virtual ITellerixRecord GetBlankRecord()
        {
            // Each row gets a fresh record from the factory, so records returned by the query
            // never share state.
            return TellerixRecordFactory.Create(EntityType);
        }

        /// <summary>
        /// Runs the specified dbcommand, which should take one object as a parameter, the ID.  All returned records are packaged up and sent home.
        /// </summary>
        /// <param name="id">The ID of the object in Salesforce.</param>
        /// <param name="command">Should only have one parameter, expects the ID.  Specifies what command should be called on the database object.</param>
        /// <returns>A collection of ITellerixRecords.</returns>
        protected IList<ITellerixRecord> GetItemsByIdAndCommand(TellerixRecordId id, DbCommand command)
        {
            IList<ITellerixRecord> records;

            // lock in case many threads come in at once
            lock (command)
            {
                command.Parameters[0].Value = id;
                records = QueryRecords(command);
            }

            return records;
        }

        /// <summary>
        /// Assumes the select query was made, which returns the replicated Salesforce fields.  Loops through each record,
        /// creating ITellerixRecord's, until there are no more records.  If a column is null, it is marked as removed.  These records are then
        /// returned.
        /// </summary>
        /// <param name="command">A dbcommand that is going to be executed, which returns the replicated Salesforce fields.</param>
        /// <returns>A list of ITellerixRecords (or subclasses), which are tagged such that each record knows the most specific type it can be.</returns>
        protected IList<ITellerixRecord> QueryRecords(DbCommand command)
        {
            ErrorCheck.NotNull(command, "command");

            IList<ITellerixRecord> records = new List<ITellerixRecord>();
            Database database = DatabaseFactory.GetDatabase();

            // The reader must be consumed fully while the caller still holds the command lock;
            // records are built eagerly into a list so nothing is read from it after the lock is
            // released.
            using (IDataReader reader = database.ExecuteReader(command))
            {
                while (reader.Read())
                {
                    ITellerixRecord record = GetBlankRecord();

                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        // A null Id cell drops through to the null branch and marks "Id" as
                        // removed instead of setting Id.
                        if (reader.GetName(i) == RecordIdColumn && !reader.IsDBNull(i))
                        {
                            record.Id = new TellerixRecordId(reader.GetString(i));
                        } 
                        else if (reader.IsDBNull(i))
                        {
                            // A null cell marks the field as removed instead of setting a default,
                            // so a reader can tell "stored as null" apart from a value.
                            record.SetFieldToBeRemoved(reader.GetName(i));
                        }
                        else
                        {
                            // Every column the reader returns comes from Columns, so this lookup
                            // cannot miss for commands built here; a subclass command returning
                            // another column would throw KeyNotFoundException.
                            SetFieldValue(record, columnsDictionary[reader.GetName(i)], reader.GetValue(i));
                        }
                    }

                    records.Add(record);
                }
            }

            return records;
        }

        /// <summary>
        /// Helper that checks if this object has been disposed, and throws an exception if it has.
        /// </summary>
        protected void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("TellerixReplicationPersistence");
            }
        }

        /// <summary>
        /// Sets the field on the record, for example:
        /// <code>
        /// ITellerixRecord record = new PartnerAccountRecord();
        /// // sets the record to have the value "Joe" on the field named "FirstName"
        /// SetFieldValue(record, new ReplicationField("FirstName", typeof(string)), "Joe");
        /// </code>
        /// </summary>
        /// <param name="record">The record to set the value on.</param>
        /// <param name="field">The field to set.</param>
        /// <param name="value">The value to set (must be a basic .NET type or a TellerixRecordId).</param>
        protected virtual void SetFieldValue(ITellerixRecord record, ReplicationField field, object value)
        {
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(field, "field");
            // Because null is rejected here, the value == null branch below never runs; callers
            // pass database nulls to SetFieldToBeRemoved instead.
            ErrorCheck.NotNull(value, "value");

            if (field.Name == RecordIdColumn)
            {
                record.Id = new TellerixRecordId(value.ToString());
                return;
            }

            if (value == null)
            {
                record.SetFieldToBeRemoved(field.Name);
                return;
            }

            if (field.NetType == typeof(string))
            {
                record.SetString(field.Name, value.ToString());
                return;
            }

            if (field.NetType == typeof(DateTime))
            {
                // The direct cast depends on the provider returning a DateTime for a DATE column;
                // a text value would throw InvalidCastException.
                record.SetDateTime(field.Name, (DateTime)value);
                return;
            }

            if (field.NetType == typeof(TellerixRecordId))
            {
                record.SetFieldAsTellerixRecordId(field.Name, new TellerixRecordId(value.ToString()));
                return;
            }

            if (field.NetType == typeof(Boolean))
            {
                record.SetBoolean(field.Name, (bool)value);
                return;
            }

            throw new NotSupportedException("Only string, datetime, and TellerixRecordId are supported");
        }

        /// <summary>
        /// Assumes that a SQLite is being used and creates the table if it doesn't exist.
        /// </summary>
        private void CreateTable()
        {
            // The cast ties this class to SQLite; any other configured database fails the
            // assertion in the constructor.
            var db = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            
            ErrorCheck.Assert(db != null, "Database can't be null after cast.");
            
            // An existing table is kept as it is, so columns added to a subclass later are never
            // added to an older table, and the generated commands would then name columns that do
            // not exist.
            if (db.TableExists(TableName))
            {
                return;
            }

            StringBuilder createTableString = new StringBuilder("CREATE TABLE IF NOT EXISTS ");
            createTableString.Append(TableName);
            createTableString.Append("(");

            int columnIndex = 0;
            foreach(var column in Columns)
            {
                createTableString.Append(column.Name);
                createTableString.Append(" ");

                if (column.NetType == typeof(DateTime))
                {
                    createTableString.Append("DATE");
                }
                else if (column.NetType == typeof(Boolean))
                {
                    createTableString.Append("BOOLEAN");
                }
                else
                {
                    // TellerixRecordId and string both fall through to TEXT.
                    createTableString.Append("TEXT");
                } 
                
                if (column.Name == RecordIdColumn)
                {
                    // Id is always a NOT NULL primary key whatever its field flags say, which is
                    // what lets INSERT OR REPLACE and the by-id queries work.
                    createTableString.Append(" primary key NOT NULL");
                }
                else
                {
                    if(column.IsUnique)
                        createTableString.Append(" UNIQUE");

                    if (!column.AllowNull)
                        createTableString.Append(" NOT NULL");
                }

                // The separator goes only between columns; for example with 3 columns a comma
                // follows indexes 0 and 1 and not 2.
                if(columnIndex < Columns.Count - 1)
                {
                    createTableString.Append(", ");
                }

                columnIndex++;
            }

            createTableString.Append(")");

            using (var createTableCommand = db.GetSqlStringCommand(createTableString.ToString()))
            {
                db.ExecuteNonQuery(createTableCommand);
            }
        }

        /// <summary>
        /// Creates the ones that read all fields, and the create/update which creates and replaces.
        /// </summary>
        private void CreateCommands()
        {
            // This runs from the constructor, where disposed is still false, so the check cannot
            // fire there.
            CheckObjectDisposed();
            Database database = DatabaseFactory.GetDatabase();

            StringBuilder columns = new StringBuilder();
            StringBuilder valueParameters = new StringBuilder();

            foreach (var field in Columns)
            {
                columns.Append(field.Name);
                columns.Append(",");

                valueParameters.Append(field.ParameterName);
                valueParameters.Append(",");
            }

            // remove the last comma
            columns.Remove(columns.Length - 1, 1);
            // There is always at least the Id column, so both builders end with a comma and
            // removing one character never leaves them empty.
            valueParameters.Remove(valueParameters.Length - 1, 1);
            string commaSepColumns = columns.ToString();
            string commaSepParams = valueParameters.ToString();

            getAllCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1}", commaSepColumns, TableName));
            // The primary-key lookup uses a positional parameter, which GetItemsByIdAndCommand
            // sets through index 0.
            getRecordsByIdCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1} WHERE {2} = @p1", commaSepColumns, TableName, RecordIdColumn));
            database.AddInParameter(getRecordsByIdCommand, "@p1", DbType.String);

            InsertOrUpdateCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "INSERT OR REPLACE INTO {0} ({1}) VALUES({2})", TableName, commaSepColumns, commaSepParams));
            foreach (var field in Columns)
            {
                // Parameters are added in the same order as the column list and are named by
                // ParameterName, which UpdateOrInsertItem uses for lookup.
                database.AddInParameter(InsertOrUpdateCommand, field.ParameterName, field.DatabaseType);
            }

            deleteCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0} WHERE {1}=@p1", TableName, RecordIdColumn));
            database.AddInParameter(deleteCommand, "@p1", DbType.String);

            deleteAllCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0}", TableName));
        }

        /// <summary>
        /// Creates indexes on any non-unique column, as unique columns automatically create an index.  These are indexes to speed up
        /// queries based on various fields.  Works by creating a list of fields that should have an index, and not running if this list
        /// is empty.
        /// </summary>
        private void CreateIndexes()
        {
            CheckObjectDisposed();
            Database database = DatabaseFactory.GetDatabase();

            StringBuilder indexFields = new StringBuilder("CREATE INDEX IF NOT EXISTS ");

            // There is a single composite index per table, named "sfoidx_" plus the table name,
            // for example "sfoidx_TellerixReplicationAccount"; because IF NOT EXISTS checks only the
            // name, changing the indexed columns later never replaces an existing index.
            indexFields.Append("sfoidx_");
            indexFields.Append(TableName);
            indexFields.Append(" ON ");
            indexFields.Append(TableName);
            indexFields.Append(" (");
            int numIndexFields = 0;
            foreach (var column in Columns)
            {
                // Unique columns already get an automatic index, and Id is never flagged, so only
                // non-unique indexed columns go in here.
                if (!column.IsUnique && column.IsIndexed)
                { 
                    indexFields.Append(column.Name);
                    indexFields.Append(",");
                    numIndexFields++;
                }
            }

            // With no indexed columns the statement would end in "(" and be invalid, so it is
            // skipped.
            if (numIndexFields < 1)
            {
                // nothing to index
                return;
            }

            // This drops the trailing comma left by the loop, for example "(Name,Email," becomes
            // "(Name,Email".
            indexFields.Remove(indexFields.Length - 1, 1);
            indexFields.Append(")");

            // create index, don't touch results            
            using(DbCommand createIndexCommand = database.GetSqlStringCommand(indexFields.ToString()))
            {
                database.ExecuteNonQuery(createIndexCommand);
            }            
        }

        #endregion
    }
}
