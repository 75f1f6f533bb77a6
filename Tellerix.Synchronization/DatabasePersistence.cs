namespace Tellerix.Synchronization
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Text;

    using log4net;

    using Tellerix.Common;
    using Tellerix.Common.Factories;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;
    using Tellerix.Util.DB;
    using Tellerix.Util.DB.SqlLite;

    /// <summary>
    /// Subclass this to provide support for inserting items into a particular database with a particular
    /// number of fields
    /// </summary>
    public abstract class DatabasePersistence : IDisposable
    {
        /// <summary>
        /// database table name
        /// </summary>
        private readonly string tableName;

        /// <summary>
        /// persistence logger
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// database record type for this persistence instance
        /// </summary>
        private DatabaseRecordType recordType;

        /// <summary>
        /// columns for this database record
        /// </summary>
        private ICollection<DatabaseTableField> columnsList;

        /// <summary>
        /// command which can retrieve all records in the table
        /// </summary>
        private DbCommand getAllCommand;

        /// <summary>
        /// command which can retrieve a single record from the table
        /// In this dictionary "Column Name" is the key whereas the value contains the command
        /// </summary>
        private Dictionary<string, DbCommand> getSingleRecordCommand;

        /// <summary>
        /// command which can delete a record from the table
        /// </summary>
        private Dictionary<string, DbCommand> deleteCommand;

        /// <summary>
        /// Dictionary of database columns for this record.
        /// </summary>
        private IDictionary<string, DatabaseTableField> columnsDictionary;

        /// <summary>
        /// command which can insert or replace a record in the database.
        /// </summary>
        private DbCommand insertOrUpdateCommand;

        /// <summary>
        /// used to delete all records in the database
        /// </summary>
        private DbCommand deleteAllCommand;
        
        /// <summary>
        /// ID Columns
        /// </summary>
        private Collection<DatabaseTableField> idColumns;

        /// <summary>
        /// PrimaryKey columns
        /// </summary>
        private Collection<DatabaseTableField> primaryKeyColumns;

        /// <summary>
        /// used to enforce Dispose
        /// </summary>
        private bool disposed;

        /// <summary>
        /// DatabasePersistence constructor.
        /// </summary>
        /// <param name="recordType">DatabaseRecordType that should be created</param>
        /// <param name="columns">collection of DatabaseTableFields</param>
        /// <param name="idColumns">Columns that are ID columns</param>
        /// <param name="primaryKeyColumns">Columns that together make up the primary key</param>
        protected DatabasePersistence(DatabaseRecordType recordType, ICollection<DatabaseTableField> columns, ICollection<DatabaseTableField> idColumns, ICollection<DatabaseTableField> primaryKeyColumns)
        {
            // The ID and key columns are copied, so changes to the caller's collections after
            // construction do not affect the table.
            this.idColumns = new Collection<DatabaseTableField>();
            foreach (var column in idColumns)
            {
                this.idColumns.Add(column);
            }

            this.primaryKeyColumns = new Collection<DatabaseTableField>();
            foreach (var column in primaryKeyColumns)
            {
                this.primaryKeyColumns.Add(column);
            }
            
            this.recordType = recordType;
            this.tableName = recordType.ToString();
            this.logger = LoggerFactory.GetLogger(LoggerType.DatabasePersistence);

            // Column lookup ignores case, so QueryRecords finds "ownerid" from the reader under
            // "OwnerId"; two names that differ only in case throw here.
            this.columnsDictionary = new Dictionary<string, DatabaseTableField>(columns.Count, StringComparer.OrdinalIgnoreCase);

            foreach (DatabaseTableField column in columns)
            {
                this.columnsDictionary.Add(column.Name, column);
            }

            // The dictionary's value order sets the column order of CREATE TABLE and of the insert
            // statement and its parameters.
            this.columnsList = this.columnsDictionary.Values;

            // The table must exist before the commands are prepared against it; CreateCommands
            // also relies on columnsList being filled.
            this.CreateTable();
            this.CreateCommands();            
        }

        /// <summary>
        /// Gets the primary key(s) for this table
        /// </summary>
        public Collection<DatabaseTableField> PrimaryKeyColumns
        {
            get { return this.primaryKeyColumns; }
        }

        /// <summary>
        /// Gets the ID columns for this table
        /// </summary>
        public Collection<DatabaseTableField> IdColumns
        {
            get { return this.idColumns; }
        }

        /// <summary>
        /// Gets the columns for this DB table
        /// </summary>
        public ICollection<DatabaseTableField> Columns
        {
            get { return this.columnsList; }
        }

        /// <summary>
        /// Gets the database record type for this persistence instance
        /// </summary>
        public DatabaseRecordType RecordType
        {
            get { return this.recordType; }
        }

        /// <summary>
        /// Gets the database table name for this persistence instance
        /// </summary>
        protected string TableName
        {
            get { return this.tableName; }
        }
        
        /// <summary>
        /// Update the database at this item.
        /// </summary>
        /// <param name="item">item to insert into the database.</param>
        /// <returns>Returns true if exactly one row was affected</returns>
        public virtual bool UpdateOrInsertItem(DatabaseRecord item)
        {
            ErrorCheck.NotNull(item, "item");
            this.CheckObjectDisposed();

            if (this.logger.IsDebugEnabled)
            {
                this.logger.DebugFormat(
                    CultureInfo.InvariantCulture, 
                    "[{0}] Inserting into database persistence item: {1}", 
                    this.recordType,
                    item.ToString());
            }

            Database database = DatabaseFactory.GetDatabase();

            // lock to make sure only one person accesses this when/if there is a matching delete
            lock (this.insertOrUpdateCommand)
            {
                // update or insert
                foreach (DatabaseTableField column in this.columnsList)
                {
                    this.insertOrUpdateCommand.Parameters[column.ParameterName].Value = GetFieldValue(item, column) ?? DBNull.Value;
                }

                // INSERT OR REPLACE on a conflict counts as one row changed, so true also comes
                // back for a replaced row.
                return database.ExecuteNonQuery(this.insertOrUpdateCommand) == 1;
            }
        }

        /// <summary>
        /// Removes the matching records from the database
        /// </summary>
        /// <param name="idField">Field in the table that is used to identify the records in the table,  most times this will be the primary key for the table,
        /// but it can also be a non unique field, such as lastmodifydate.</param>
        /// <param name="recordId">Id of the record in the passed FieldName</param>
        /// <returns>Returns True if any record was deleted</returns>
        public virtual bool RemoveItem(DatabaseTableField idField, string recordId)
        {
            ErrorCheck.NotNull(idField, "idField");
            ErrorCheck.NotNull(recordId, "recordId");

            this.CheckObjectDisposed();

            // Checks Info but writes at Debug, so the message only appears when Debug logging is
            // on.
            if (this.logger.IsInfoEnabled)
            {
                this.logger.DebugFormat(
                    CultureInfo.InvariantCulture, 
                    "[{0}] Deleting database persistence item: {1}", 
                    this.recordType,
                    recordId);
            }

            Database database = DatabaseFactory.GetDatabase();

            // lock to make sure only one person accesses this when/if there is a matching insert
            lock (this.deleteCommand)
            {
                // Throws KeyNotFoundException for a field that is not one of the ID columns;
                // delete commands exist only for those.
                this.deleteCommand[idField.Name].Parameters[0].Value = recordId;

                // A field that is not unique can delete many rows; any count above zero returns
                // true.
                return database.ExecuteNonQuery(this.deleteCommand[idField.Name]) > 0;
            }
        }

        /// <summary>
        /// Gets the item from the database with the matching primary key
        /// </summary>
        /// <param name="idField">Field in the table that is used to identify the records in the table,  most times this will be the primary key for the table,
        /// but it can also be a non unique field, such as lastmodifydate.</param>
        /// <param name="id">Primary key for this field</param>
        /// <returns>A DatabaseRecord or null</returns>
        public virtual DatabaseRecord GetItem(DatabaseTableField idField, string id)
        {
            this.CheckObjectDisposed();
            IDictionary<string, DatabaseRecord> recordsMatching;
            DbCommand command;

            // lock to make sure only one thread tries to access this command and parameters at a time
            lock (this.getSingleRecordCommand)
            {
                command = this.getSingleRecordCommand[idField.Name];

                // build command
                command.Parameters[0].Value = id;
                recordsMatching = this.QueryRecords(idField, command);
            }

            DatabaseRecord theRecord;
            // The result is keyed by idField's value, so a record matches only when its string
            // form equals id exactly.
            bool valueAvailable = recordsMatching.TryGetValue(id, out theRecord);
            if (!valueAvailable)
            {
                return null;
            }
            else
            {
                return theRecord;
            }
        }

        /// <summary>
        /// Gets the entire table as a dictionary
        /// </summary>
        /// <param name="idField">Field in the table that is used to identify the records in the table.</param>
        /// <returns>A dictionary of all records</returns>
        public virtual IDictionary<string, DatabaseRecord> GetAllItems(DatabaseTableField idField)
        {
            this.CheckObjectDisposed();
            IDictionary<string, DatabaseRecord> recordsMatching;

            // lock to make sure only one person accesses this when/if there is a matching insert
            lock (this.getAllCommand)
            {
                // build command
                recordsMatching = this.QueryRecords(idField, this.getAllCommand);
            }

            return recordsMatching;
        }

        /// <summary>
        /// Deletes all items in the database, resetting the database
        /// </summary>
        public virtual void DeleteAllItems()
        {
            this.CheckObjectDisposed();
            this.logger.DebugFormat("[{0}] Deleting all records from table.", this.recordType);

            Database database = DatabaseFactory.GetDatabase();

            // lock to make sure only one person at a time has access
            lock (this.deleteAllCommand)
            {
                // The row count is ignored; emptying a table that is already empty is not an
                // error.
                database.ExecuteNonQuery(this.deleteAllCommand);
            }
        }

        /// <summary>
        /// Used to implement IDisposable
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// called from Dispose()
        /// resources in here must be disposed
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.getSingleRecordCommand != null)
            {
                // Only the ID columns have commands, so walking IdColumns covers every entry in
                // both dictionaries.
                foreach (DatabaseTableField column in this.IdColumns)
                {
                    this.getSingleRecordCommand[column.Name].Dispose();
                }

                this.getSingleRecordCommand = null;
            }

            if (this.getAllCommand != null)
            {
                this.getAllCommand.Dispose();
                this.getAllCommand = null;
            }

            if (this.insertOrUpdateCommand != null)
            {
                this.insertOrUpdateCommand.Dispose();
                this.insertOrUpdateCommand = null;
            }

            if (this.deleteCommand != null)
            {
                foreach (DatabaseTableField column in this.IdColumns)
                {
                    this.deleteCommand[column.Name].Dispose();
                }

                this.deleteCommand = null;
            }

            if (this.deleteAllCommand != null)
            {
                this.deleteAllCommand.Dispose();
                this.deleteAllCommand = null;
            }

            // Set last, and the method does not check it first; every command is cleared to null,
            // so a second call does nothing.
            this.disposed = true;
        }

        /// <summary>
        /// Gets a list of records from the database.
        /// </summary>
        /// <param name="idField">Field in the table that is used to identify the records in the table.</param>
        /// <param name="command">command to get data from the database</param>
        /// <returns>Returns dictionary of records</returns>
        protected IDictionary<string, DatabaseRecord> QueryRecords(DatabaseTableField idField, DbCommand command)
        {
            ErrorCheck.NotNull(idField, "idField");
            ErrorCheck.NotNull(command, "command");

            // create a new dictionary to store the records in
            IDictionary<string, DatabaseRecord> records = new Dictionary<string, DatabaseRecord>();

            // get the database
            Database database = DatabaseFactory.GetDatabase();

            // The caller holds the lock for the command, which guards the parameter set just
            // before the reader runs.
            using (IDataReader data = database.ExecuteReader(command))
            {
                while (data.Read())
                {
                    DatabaseRecord newRecord = DatabaseRecordFactory.Create(this.recordType);

                    // copy all columns into this record
                    for (int i = 0; i < data.FieldCount; i++)
                    {
                        // A NULL column marks the field to be removed instead of setting a value,
                        // so it never reaches the type switch.
                        if (data.IsDBNull(i))
                        {
                            newRecord.SetFieldToBeRemoved(data.GetName(i));
                            continue;
                        }

                        // Throws KeyNotFoundException if the query returns a column not declared
                        // for this table, such as one from SELECT *.
                        DatabaseTableField column = this.columnsDictionary[data.GetName(i)];
                        object value = null;

                        if (column.NetType == typeof(byte[]))
                        {
                            // Always true here, since NULL columns were already skipped above.
                            if (!data.IsDBNull(i))
                            {
                                // A null buffer asks only for the field length, which then sizes
                                // the array for the real read.
                                long fieldSize = data.GetBytes(i, 0, null, 0, 0);
                                byte[] bytes = new byte[fieldSize];
                                ErrorCheck.Assert(data.GetBytes(i, 0, bytes, 0, bytes.Length) == fieldSize, "Failed to read hash from database.");
                                value = bytes;
                            }
                        }
                        else
                        {
                            value = data.GetValue(i);
                        }

                        SetFieldValue(newRecord, this.columnsDictionary[data.GetName(i)], value);
                    }

                    // add this new record into the dictionary of records
                    records[GetFieldValue(newRecord, idField).ToString()] = newRecord;
                }
            }

            return records;
        }

        /// <summary>
        /// internal method to check whether this object has been disposed of
        /// </summary>
        protected void CheckObjectDisposed()
        {
            if (this.disposed)
            {
                // Uses a fixed name, so subclasses also report "DatabasePersistence" in the
                // message.
                throw new ObjectDisposedException("DatabasePersistence");
            }
        }

        /// <summary>
        /// Gets the value of a field from a DatabaseRecord for a DatabaseTableField
        /// </summary>
        /// <param name="record">record to get the field value for</param>
        /// <param name="field">field to get the value for</param>
        /// <returns>value of the field for the record</returns>
        private static object GetFieldValue(DatabaseRecord record, DatabaseTableField field)
        {
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(field, "field");

            if (field.NetType == typeof(string))
            {
                return record.GetString(field.Name);
            }
            else if (field.NetType == typeof(bool))
            {
                return record.GetBoolean(field.Name);
            }
            else if (field.NetType == typeof(TellerixRecordId))
            {
                // Record ids are returned as strings so they bind to the String parameters; a
                // missing id gives null.
                TellerixRecordId fieldAsTellerixId = record.GetFieldAsTellerixRecordId(field.Name);
                if (fieldAsTellerixId != null)
                {
                    return fieldAsTellerixId.ToString();
                }
                else 
                {
                    return null;
                }
            }
            else if (field.NetType == typeof(OLRecordId))
            {
                OLRecordId fieldAsOlId = record.GetFieldAsOLRecordId(field.Name);
                if (fieldAsOlId != null)
                {
                    return fieldAsOlId.ToString();
                }
                else
                {
                    return null;
                }
            }
            else if (field.NetType == typeof(byte[]))
            {
                return record.GetBytes(field.Name);
            }
            else if (field.NetType == typeof(DateTime))
            {
                return record.GetDateTime(field.Name);
            }
            else
            {
                // Kept in step with DetermineDbType, which rejects the same types when a field is
                // built.
                throw new NotSupportedException(
                    "Only string, datetime, boolean, byte array, and record id are supported");
            }
        }

        /// <summary>
        /// Sets the value for a field of a DatabaseRecord from a DatabaseTableField
        /// </summary>
        /// <param name="record">record to set the field value for</param>
        /// <param name="field">field to set the value for</param>
        /// <param name="value">value to use to set the record value</param>
        private static void SetFieldValue(DatabaseRecord record, DatabaseTableField field, object value)
        {
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(field, "field");
            // NotNull runs first, so the null branch below only applies if ErrorCheck does not
            // throw.
            ErrorCheck.NotNull(value, "value");

            if (value == null)
            {
                record.SetFieldToBeRemoved(field.Name);
                return;
            }

            if (field.NetType == typeof(string))
            {
                record.SetString(field.Name, value.ToString());
            }
            else if (field.NetType == typeof(bool))
            {
                record.SetBoolean(field.Name, (bool)value);
            }
            else if (field.NetType == typeof(TellerixRecordId))
            {
                record.SetFieldAsTellerixRecordId(field.Name, new TellerixRecordId(value.ToString()));
            }
            else if (field.NetType == typeof(OLRecordId))
            {
                record.SetFieldAsOLRecordId(field.Name, new OLRecordId(value.ToString()));
            }
            else if (field.NetType == typeof(byte[]))
            {
                record.SetBytes(field.Name, (byte[])value);
            }
            else if (field.NetType == typeof(DateTime))
            {
                record.SetDateTime(field.Name, (DateTime)value);
            }
            else
            {
                throw new NotSupportedException(
                    "Only string, datetime, boolean, byte array, and record id fields are supported");
            }
        }

        /// <summary>
        /// Creates the table in the database. If it already exists it won't recreate it
        /// </summary>
        private void CreateTable()
        {
            // are we using the correct database?
            SQLiteDatabase database = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            ErrorCheck.Assert(database != null, "Database can't be null after cast.");

            // The early return means a table that already exists is never changed to add new
            // columns.
            if (database.TableExists(this.tableName))
            {
                return;
            }

            // do it
            StringBuilder sqlStatement = new StringBuilder("CREATE TABLE IF NOT EXISTS ");
            sqlStatement.Append(this.tableName);
            sqlStatement.Append("(");

            int numColumnsDone = 0;
            foreach (DatabaseTableField column in this.columnsList)
            {
                sqlStatement.Append(column.Name);
                sqlStatement.Append(" ");

                if (column.NetType == typeof(bool))
                {
                    sqlStatement.Append("BOOLEAN");
                }
                else if (column.NetType == typeof(byte[]))
                {
                    sqlStatement.Append("BLOB");
                }
                else if (column.NetType == typeof(DateTime))
                {
                    // The .NET type decides the declared SQL type; record ids fall through to TEXT
                    // along with strings.
                    sqlStatement.Append("DATE");
                }
                else
                {
                    sqlStatement.Append("TEXT");
                }

                if (column.IsUnique)
                {
                    sqlStatement.Append(" UNIQUE");
                }

                if (!column.AllowNull)
                {
                    sqlStatement.Append(" NOT NULL");
                }

                // The comma goes only between columns, so the last column has none before the
                // PRIMARY KEY clause or the closing bracket.
                if (++numColumnsDone < this.columnsList.Count)
                {
                    sqlStatement.Append(", ");
                }
            }

            // With no key columns the table has no primary key, so INSERT OR REPLACE can replace
            // rows only through UNIQUE columns.
            if (primaryKeyColumns.Count > 0)
            {
                sqlStatement.Append(", PRIMARY KEY(");
                numColumnsDone = 0;
                foreach (DatabaseTableField column in primaryKeyColumns)
                {
                    sqlStatement.Append(column.Name);
                    if (++numColumnsDone < primaryKeyColumns.Count)
                    {
                        sqlStatement.Append(", ");
                    }
                }
                sqlStatement.Append(")");
            }

            sqlStatement.Append(")");

            // create the table
            using (DbCommand command = database.GetSqlStringCommand(sqlStatement.ToString()))
            {
                database.ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Creates the commands that are used in this database table
        /// </summary>
        private void CreateCommands()
        {
            this.CheckObjectDisposed();
            Database database = DatabaseFactory.GetDatabase();

            // firstly columns
            StringBuilder sqlColumns = new StringBuilder();
            StringBuilder sqlParameters = new StringBuilder();
            foreach (DatabaseTableField column in this.columnsList)
            {
                sqlColumns.Append(column.Name);
                sqlColumns.Append(",");
                sqlParameters.Append(column.ParameterName);
                sqlParameters.Append(",");
            }

            // Removes the trailing comma; with no columns this throws, since Length - 1 is -1.
            sqlColumns.Remove(sqlColumns.Length - 1, 1);
            string columnsString = sqlColumns.ToString();

            sqlParameters.Remove(sqlParameters.Length - 1, 1);
            string parametersString = sqlParameters.ToString();

            // now the commands
            // command to select all
            this.getAllCommand = database.GetSqlStringCommand(
                string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1}", columnsString, this.tableName));

            // command to select a single record
            this.getSingleRecordCommand = new Dictionary<string, DbCommand>();
            foreach (DatabaseTableField column in this.IdColumns)
            {
                DbCommand dbCommand = database.GetSqlStringCommand(
                    string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1} WHERE {2} = @p1", 
                    columnsString, 
                    this.tableName,
                    column.Name));
                this.getSingleRecordCommand.Add(column.Name, dbCommand);
                // Every lookup binds as a string, matching GetItem and RemoveItem, which take the
                // id as a string.
                database.AddInParameter(dbCommand, "@p1", DbType.String);
            }

            // command to insert a new record
            this.insertOrUpdateCommand = database.GetSqlStringCommand(
                string.Format(CultureInfo.InvariantCulture, "INSERT OR REPLACE INTO {0} ({1}) VALUES({2})", this.tableName, columnsString, 
                parametersString));

            // The parameter names here must match the ParameterName values that UpdateOrInsertItem
            // fills in by name.
            foreach (DatabaseTableField column in this.columnsList)
            {
                // add the parameter
                database.AddInParameter(this.insertOrUpdateCommand, column.ParameterName, column.DatabaseType);
            }

            // command to delete a record
            this.deleteCommand = new Dictionary<string, DbCommand>();
            foreach (DatabaseTableField column in this.IdColumns)
            {
                DbCommand dbCommand = database.GetSqlStringCommand(
                    string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0} WHERE {1}=@p1", this.tableName, column.Name));
                this.deleteCommand.Add(column.Name, dbCommand);
                database.AddInParameter(dbCommand, "@p1", DbType.String);
            }

            // command to delete all items in the table
            this.deleteAllCommand = database.GetSqlStringCommand(
                string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0}", this.tableName));
        }
    }
}
