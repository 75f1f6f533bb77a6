/*
 * Stores named configuration values in one SQLite table that has a text primary key column and an
 * untyped value column. The constructor checks the table name, creates the table if it is missing,
 * and builds one shared read command and one shared write command. Each typed getter runs the read
 * command and converts the value in a callback, and each save method runs the write command. After
 * Dispose releases both commands, every public method throws ObjectDisposedException.
 */
namespace Tellerix.Common.Configuration {
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    using Tellerix.Util.Common;
    using Tellerix.Util.DB;
    using Tellerix.Util.DB.SqlLite;
    using Tellerix.Common.Factories;

    using Res = Tellerix.Common.Properties.Resource;


    public sealed class NameValueConfigurationDatabasePersistence :
        NameValueConfigurationPersistence, IDisposable {

        /// <summary>
        /// The constructor rejects longer names, so a 256-character name throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public const int MaximumTableNameLength = 255;
        private const string NameColumn = "name";
        private const string ValueColumn = "value";


        private readonly string tableName;

        /// <summary>
        /// Built once by CreateCommands and reused by every lookup, with only its parameter value
        /// changed per call.
        /// </summary>
        private DbCommand getCommand;
        /// <summary>
        /// Shared by every save and by RemoveField, so SaveValue locks on it while setting its
        /// parameters and running it.
        /// </summary>
        private DbCommand setCommand;

        private bool disposed;

        public NameValueConfigurationDatabasePersistence(string tableName) {
            ErrorCheck.NotEmpty(tableName, "tableName");
            if (tableName.Length > MaximumTableNameLength) {
                throw new ArgumentOutOfRangeException("tableName", Res.TableNameIsTooLong);
            }
            this.tableName = tableName;

            // The table is created before the commands that refer to it are built.
            CreateTable();
            CreateCommands();
        }

        /// <summary>
        /// Safe to call more than once, because each command is null-checked before it is disposed.
        /// </summary>
        public void Dispose() {
            if (getCommand != null) {
                getCommand.Dispose();
                getCommand = null;
            }
            if (setCommand != null) {
                setCommand.Dispose();
                setCommand = null;
            }
            disposed = true;

            GC.SuppressFinalize(this);
        }

        public override Nullable<bool> GetBoolean(string name) {
            CheckObjectDisposed();
            CheckConfigurationName(name);

            Nullable<bool> configurationValue = null;
            // The callback runs only when a row exists and its value is not DB null, so a missing
            // name or a removed value returns null.
            GetConfigurationValueFromDatabase(name, delegate(IDataReader reader) {
                configurationValue = reader.GetBoolean(1);
            });
            return configurationValue;
        }

        public override Nullable<int> GetInt(string name) {
            CheckObjectDisposed();
            CheckConfigurationName(name);

            Nullable<int> configurationValue = null;
            GetConfigurationValueFromDatabase(name, delegate(IDataReader reader) {
                configurationValue = reader.GetInt32(1);
            });
            return configurationValue;
        }

        public override Nullable<DateTime> GetDateTime(string name) {
            CheckObjectDisposed();
            CheckConfigurationName(name);

            Nullable<DateTime> configurationValue = null;
            GetConfigurationValueFromDatabase(name, delegate(IDataReader reader) {
                configurationValue = reader.GetDateTime(1);
            });
            return configurationValue;
        }

        public override string GetString(string name) {
            CheckObjectDisposed();
            CheckConfigurationName(name);

            string configurationValue = null;
            GetConfigurationValueFromDatabase(name, delegate(IDataReader reader) {
                // Converting with the invariant culture returns a text form for any stored storage
                // class, so a stored 5 comes back as "5".
                configurationValue = Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture);
            });
            return configurationValue;
        }

        public override byte[] GetBytes(string name) {
            CheckObjectDisposed();
            CheckConfigurationName(name);

            byte[] configurationValue = null;
            GetConfigurationValueFromDatabase(name, delegate(IDataReader reader) {
                // With a null buffer, GetBytes returns the value's total length without copying
                // any bytes.
                long length = reader.GetBytes(1, 0, null, 0, 0);
                if (length > 0) {
                    // The checked cast throws OverflowException when a value is longer than
                    // int.MaxValue bytes.
                    int cbyte = checked((int)length);
                    configurationValue = new byte[length];
                    length = reader.GetBytes(1, 0, configurationValue, 0, cbyte);
                    ErrorCheck.Assert(length == cbyte, Res.FailedToReadAllBytesFromDatabase);
                }
            });
            return configurationValue;
        }


        public override void SaveBoolean(string name, bool value) {
            CheckObjectDisposed();
            SaveValue(name, value);
        }

        public override void SaveInt(string name, int value) {
            CheckObjectDisposed();
            SaveValue(name, value);
        }

        public override void SaveDateTime(string name, DateTime value) {
            CheckObjectDisposed();
            SaveValue(name, value);
        }

        public override void SaveString(string name, string value) {
            CheckObjectDisposed();
            CheckConfigurationValueSize(value);
            SaveValue(name, value);
        }

        public override void SaveBytes(string name, byte[] value) {
            CheckObjectDisposed();
            CheckConfigurationValueSize(value);
            SaveValue(name, value);
        }


        /// <summary>
        /// The row is kept with a DB null value rather than deleted, so every getter then returns
        /// null for this name.
        /// </summary>
        public void RemoveField(string name) {
            CheckObjectDisposed();
            SaveValue(name, null);
        }



        /// <summary>
        /// The disposed check must come first, because after Dispose setCommand is null and the
        /// lock would fail on it.
        /// </summary>
        private void SaveValue(string name, object value) {
            CheckObjectDisposed();
            CheckConfigurationName(name);

            var database = DatabaseFactory.GetDatabase();
            lock (setCommand) {
                setCommand.Parameters[0].Value = name;
                // Null becomes DBNull, which the database parameter needs for a SQL NULL.
                setCommand.Parameters[1].Value = value == null ? DBNull.Value : value;
                database.ExecuteNonQuery(setCommand);
            }
        }

        private void GetConfigurationValueFromDatabase(string name,
            Action<IDataReader> callback) {
            var database = DatabaseFactory.GetDatabase();
            // Locking keeps another thread from changing the shared parameter while this read is
            // running.
            lock (getCommand) {
                getCommand.Parameters[0].Value = name;
                using (var reader = database.ExecuteReader(getCommand)) {
                    //
                    // We expect only one record returned. name shold be primary key.
                    //
                    if (reader.Read()) {
                        string configurationName = reader.GetString(0);
                        ErrorCheck.Assert(configurationName == name,
                            Res.SQLDatabaseReturnedWrongRows);

                        if (!reader.IsDBNull(1)) {
                            try {
                                // A FormatException from a typed read is rethrown as
                                // InvalidCastException, so callers see one exception type for a
                                // value that cannot convert.
                                callback(reader);
                            }
                            catch (FormatException ex) {
                                throw new InvalidCastException(ex.Message, ex);
                            }
                        }

                        // A second row for the same name fails this assertion.
                        ErrorCheck.Assert(!reader.Read(), Res.MoreThanOneRecordWithSameConfigurationFound);
                    }
                }
            }
        }


        private void CreateTable() {
            // Tables are made only through a SQLite database, and the assertion fails for any
            // other database type.
            var database = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            ErrorCheck.Assert(database != null, "Database can't be null after cast.");

            if (database.TableExists(tableName)) {
                return;
            }

            // The value column has no declared type, so it keeps whatever storage class each
            // written value has.
            string sql = string.Format(CultureInfo.InvariantCulture,
                "CREATE TABLE IF NOT EXISTS {0} ({1} TEXT primary key, {2})",
                QuotedTableName(), NameColumn, ValueColumn);

            DbCommand command = database.GetSqlStringCommand(sql);
            try {
                database.ExecuteNonQuery(command);
            }
            finally {
                if (command != null) {
                    command.Dispose();
                }
            }
        }

        private void CreateCommands() {
            var database = DatabaseFactory.GetDatabase();

            getCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "SELECT {1},{2} FROM {0} where {1}=@p1", QuotedTableName(), NameColumn, ValueColumn));
            database.AddInParameter(getCommand, "@p1", DbType.String);

            // INSERT OR REPLACE overwrites an existing row whose name is the same primary key, so
            // a save never adds a duplicate name.
            setCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "INSERT OR REPLACE INTO {0} ({1},{2}) VALUES(@p1,@p2)", QuotedTableName(), NameColumn, ValueColumn));
            database.AddInParameter(setCommand, "@p1", DbType.String);
            database.AddInParameter(setCommand, "@p2", DbType.Object);
        }

        private string QuotedTableName() {
            // Embedded double quotes are doubled, so the name my"tab becomes "my""tab".
            return "\"" + tableName.Replace("\"", "\"\"") + "\"";
        }

        private void CheckObjectDisposed() {
            if (disposed) {
                throw new ObjectDisposedException("NameValueConfigurationDatabasePersistence");
            }
        }
    }

}
