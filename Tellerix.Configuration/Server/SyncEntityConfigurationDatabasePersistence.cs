/*
 * Keeps sync entity configurations in three SQLite tables and serves them from an in-memory list:
 * one row per entity keyed by its type name, one row per field mapping keyed by a numeric id, and
 * one row per value mapping that points back at that id. Both constructors first create any
 * missing tables and build reusable parameterised commands. The parameterless constructor then
 * reads every row back into SyncEntity objects, while the other empties all three tables and
 * writes the given configurations inside a transaction. The public getters search only the
 * in-memory list and never query the database after construction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Data;
using System.Data.Common;
using System.Transactions;

using Tellerix.Common.Configuration;
using Tellerix.Common.Exceptions;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;
using Tellerix.Util.DB;
using Tellerix.Util.DB.SqlLite;


namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// implementation of the <see cref="Tellerix.Common.Configuration.ISyncEntityConfigurationPersistence"/> interface 
    /// which persists the configuration to a SqlLite database.
    /// </summary>
    public sealed class SyncEntityConfigurationDatabasePersistence : ISyncEntityConfigurationPersistence, IDisposable
    {
        /// <summary>
        /// Columns of the sync entity table; entityName is its primary key and holds the entity
        /// type's enum name as text.
        /// </summary>
        private const string EntityNameColumn = "entityName";
        private const string RecordTypeIdColumn = "recordTypeId";
        private const string SyncDirectionColumn = "syncDirection";
        private const string ConflictResolutionOptionColumn = "conflictResolution";
        private const string SyncFilterColumn = "syncFilter";

        /// <summary>
        /// Same text as EntityNameColumn: each field mapping row refers to its sync entity row by
        /// that entity name.
        /// </summary>
        private const string EntityNameFKColumn = "entityName";

        /// <summary>
        /// Columns of the field mapping table; the two type columns hold enum names as text and are
        /// parsed back with Enum.Parse when loading.
        /// </summary>
        private const string ClientNameColumn = "clientName";
        private const string ClientTypeColumn = "clientType";
        private const string TellerixNameColumn = "tellerixName";
        private const string TellerixTypeColumn = "tellerixType";
        private const string UsedForMatchingColumn = "usedForMatching";

        /// <summary>
        /// id is the field mapping table's integer primary key; the value mapping table's
        /// FieldMapping_id column holds that id to tie each value row to its field mapping.
        /// </summary>
        private const string FieldMappingIdColumn = "id";
        private const string FieldMappingFKColumn = "FieldMapping_id";

        /// <summary>
        /// Columns of the value mapping table, read and written as plain strings.
        /// </summary>
        private const string ClientValueColumn = "clientValue";
        private const string TellerixValueColumn = "tellerixValue";

        private const string parameterPrefix = "@";
        private const string entityNameParameter = parameterPrefix + EntityNameColumn;
        private const string recordTypeIdParameter = parameterPrefix + RecordTypeIdColumn;
        private const string syncDirectionParameter = parameterPrefix + SyncDirectionColumn;
        private const string conflictResolutionOptionParameter = parameterPrefix + ConflictResolutionOptionColumn;
        private const string syncFilterParamter = parameterPrefix + SyncFilterColumn;

        private const string fieldMappingIdParameter = parameterPrefix + FieldMappingIdColumn;

        private const string clientNameParameter = parameterPrefix + ClientNameColumn;
        private const string clientTypeParameter = parameterPrefix + ClientTypeColumn;
        private const string tellerixNameParameter = parameterPrefix + TellerixNameColumn;
        private const string tellerixTypeParameter = parameterPrefix + TellerixTypeColumn;
        private const string usedForMatchingParameter = parameterPrefix + UsedForMatchingColumn;

        private const string fieldMappingIdFKParameter = parameterPrefix + "fieldMapping_id";
        private const string valueMappingFKParameter = parameterPrefix + "fieldMappingId";

        private const string clientValueParameter = parameterPrefix + ClientValueColumn;
        private const string tellerixValueParameter = parameterPrefix + TellerixValueColumn;


        /// <summary>
        /// True only for the loading constructor, whose SyncEntity objects this class creates
        /// itself; configurations handed in by a caller are not disposed by ClearConfigurations.
        /// </summary>
        private readonly bool disposeConfigs;
        /// <summary>
        /// Created once by CreateCommands and reused for every row; each use only sets parameter
        /// values. Dispose releases them and sets each field to null.
        /// </summary>
        private DbCommand deleteSyncEntityTableCommand;
        private DbCommand insertSyncEntityCommand;
        private DbCommand deleteFieldMappingTableCommand;
        private DbCommand insertFieldMappingCommand;
        private DbCommand deleteValueMappingTableCommand;
        private DbCommand insertValueMappingCommand;
        private DbCommand selectSyncEnityConfigCommand;
        private DbCommand selectFieldMappingsCommand;
        private DbCommand selectValueMappingsCommand;

        /// <summary>
        /// The in-memory configurations the getters search; null when nothing was loaded, after
        /// DeleteConfigurations, or after Dispose.
        /// </summary>
        private IEnumerable<ITellerixServerSyncEntityConfiguration> syncEntityConfigs;

        /// <summary>
        /// Set by Dispose and read by CheckObjectDisposed.
        /// </summary>
        private bool disposed;

        private log4net.ILog logger;

        /// <summary>
        /// default constructor which initializes with existing databse configurations
        /// </summary>
        public SyncEntityConfigurationDatabasePersistence()
        {
            // Set before loading so that Dispose later disposes the SyncEntity objects
            // LoadFromDatabase creates.
            disposeConfigs = true;

            // Tables and commands must exist before LoadFromDatabase executes its select commands.
            Initialize();

            // If the sync entity table has no rows, the list stays null and IsLoaded returns
            // false.
            LoadFromDatabase();
        }

        /// <summary>
        /// constructor which initializes with given configurations
        /// </summary>
        /// <param name="syncEntityConfigs">the configurations which will replace any existing configurations</param>
        public SyncEntityConfigurationDatabasePersistence(IEnumerable<ITellerixServerSyncEntityConfiguration> syncEntityConfigs)
        {
            ErrorCheck.NotEmpty(syncEntityConfigs, "syncEntityConfigs");

            // disposeConfigs keeps its default of false here, so Dispose leaves the caller's
            // configurations undisposed.
            Initialize();
            this.syncEntityConfigs = syncEntityConfigs;
            // Old rows are removed first because entityName and the field mapping id are primary
            // keys, so reinserting an entity type or restarting ids at 1 would collide with rows
            // already stored.
            DeleteAllConfigurations();
            SaveToDatabase();
        }

        #region ISyncEntityConfigurationPersistence Members

        /// <summary>
        /// the configured sync direction
        /// </summary>
        /// <param name="syncEntityType">the sync entity type which sync direction is to get</param>
        /// <returns>null if the given entity is not found</returns>
        public SyncDirection? GetSyncDirection(TellerixOlEntityType syncEntityType)
        {
            // Throws ObjectDisposedException after Dispose instead of reporting the entity as
            // missing.
            CheckObjectDisposed();
            // Returns the first configuration with a matching type, or null when none matches or
            // nothing is loaded.
            ITellerixServerSyncEntityConfiguration config = GetSyncEntityConfig(syncEntityType);
            if (config != null)
            {
                return (SyncDirection?)config.SyncDirection;
            }
            return null;
        }

        /// <summary>
        /// the configured conflict resolution option
        /// </summary>
        /// <param name="syncEntityType">the sync entity type which icconflict resolution rules are to get</param>
        /// <returns>null if the given entity is not found</returns>
        public ConflictResolutionType? GetConflictResolutionOption(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();
            ITellerixServerSyncEntityConfiguration config = GetSyncEntityConfig(syncEntityType);
            if (config != null)
            {
                return (ConflictResolutionType?)config.ConflictResolutionType;
            }
            return null;
        }

        /// <summary>
        /// the Tellerix record type
        /// </summary>
        /// <param name="syncEntityType">the sync entity type which record type is to get</param>
        /// <returns>null if the given entity is not found</returns>
        public string GetRecordTypeId(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();

            ITellerixServerSyncEntityConfiguration config = GetSyncEntityConfig(syncEntityType);
            if (config != null)
            {
                return config.RecordTypeId;
            }
            return null;
        }

        /// <summary>
        /// the actual configured field mappings
        /// </summary>
        /// <param name="syncEntityType">the sync entity type which field mappings are to get</param>
        /// <returns>null if the given entity is not found</returns>
        public IEnumerable<FieldMapping> GetFieldMappings(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();

            ITellerixServerSyncEntityConfiguration config = GetSyncEntityConfig(syncEntityType);
            if (config != null)
            {
                // Returns the configuration's own mappings; a loaded entity with no field mapping
                // rows keeps its fieldMapping array unset.
                return config.GetFieldMappings();
            }
            return null;
        }

        /// <summary>
        /// tells if a configuration exists for the given entity type
        /// </summary>
        /// <param name="syncEntityType">the sync entity type</param>
        /// <returns>true if given type is found</returns>
        public bool ContainsEntityType(TellerixOlEntityType syncEntityType)
        {
            // Does not call CheckObjectDisposed; after Dispose the list is null, so this returns
            // false.
            return GetSyncEntityConfig(syncEntityType) != null;
        }

        /// <summary>
        /// the configured sync filter
        /// </summary>
        /// <param name="syncEntityType">the sync entity type which sync filter is to get</param>
        /// <returns>null if the given entity is not found</returns>
        public string GetSyncFilter(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();

            ITellerixServerSyncEntityConfiguration config = GetSyncEntityConfig(syncEntityType);
            if (config == null)
            {
                return null;
            }
            return config.TellerixServerSyncFilter;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// required by <see cref="System.IDisposable"/>
        /// </summary>
        public void Dispose()
        {
            // Each command is disposed and nulled through DisposeCommand, so a second call to
            // Dispose finds null fields and skips them.
            DisposeCommand(ref deleteSyncEntityTableCommand);
            DisposeCommand(ref deleteFieldMappingTableCommand);
            DisposeCommand(ref deleteValueMappingTableCommand);
            DisposeCommand(ref insertSyncEntityCommand);
            DisposeCommand(ref insertFieldMappingCommand);
            DisposeCommand(ref insertValueMappingCommand);
            DisposeCommand(ref selectSyncEnityConfigCommand);
            DisposeCommand(ref selectFieldMappingsCommand);
            DisposeCommand(ref selectValueMappingsCommand);
            // Disposes the configurations only when this instance loaded them, then drops the list
            // in either case.
            ClearConfigurations();
            // From here on, every method that calls CheckObjectDisposed throws
            // ObjectDisposedException.
            disposed = true;
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// flag telling if configuration is succesfully loaded
        /// </summary>
        public bool IsLoaded()
        {
            // MoveNext on a fresh enumerator is true only when the collection has at least one
            // element, so an empty collection counts as not loaded.
            return (syncEntityConfigs != null) && (syncEntityConfigs.GetEnumerator().MoveNext());
        }

        /// <summary>
        /// deletes configuration from the db
        /// </summary>
        public void DeleteConfigurations()
        {
            // The in-memory list is dropped without disposing its entries, and then all three
            // tables are emptied; the getters return null afterwards.
            syncEntityConfigs = null;
            DeleteAllConfigurations();
        }

        #region private helper methods

        /// <summary>
        /// Takes the field by ref so the null assignment reaches the caller's field, which lets
        /// later calls skip commands that are already released.
        /// </summary>
        private static void DisposeCommand(ref DbCommand command)
        {
            if (command != null)
            {
                command.Dispose();
                command = null;
            }
        }

        /// <summary>
        /// creates the required tables if they do not already exist
        /// </summary>
        private static void CreateTables()
        {
            // TableExists is available only on the SQLite database type, so the factory's database
            // must be a SQLiteDatabase; the assert covers a failed cast.
            SQLiteDatabase database = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            ErrorCheck.Assert(database != null, "Database can't be null after cast.");

            string createCommandText;

            //sync entity table
            if (!database.TableExists(BootstrapConfiguration.Instance.SyncEntityConfigurationTableName))
            {
                // entityName is the text primary key; recordTypeId and syncFilter may be NULL,
                // which matches SaveToDatabase writing DBNull only for those two values, while
                // direction and conflict resolution are NOT NULL.
                createCommandText = string.Format(CultureInfo.InvariantCulture,
                    "CREATE TABLE IF NOT EXISTS {0} ({1} TEXT PRIMARY KEY NOT NULL , {2} TEXT, " +
                    "{3} TEXT NOT NULL, {4} TEXT NOT NULL, {5} TEXT )",
                    BootstrapConfiguration.Instance.SyncEntityConfigurationTableName,
                    EntityNameColumn,
                    RecordTypeIdColumn,
                    SyncDirectionColumn,
                    ConflictResolutionOptionColumn,
                    SyncFilterColumn);
                DbCommand command = database.GetSqlStringCommand(createCommandText);
                // The finally block disposes the one-off command even when executing it throws.
                try
                {
                    database.ExecuteNonQuery(command);
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }

            //field mappings table
            if (!database.TableExists(BootstrapConfiguration.Instance.FieldMappingConfigurationTableName))
            {
                // Every column is NOT NULL and id is the INTEGER PRIMARY KEY, so SaveToDatabase
                // must supply a unique id for each field mapping row.
                createCommandText = string.Format(CultureInfo.InvariantCulture,
                "CREATE TABLE IF NOT EXISTS {0} " +
                "({1} TEXT NOT NULL , {2} TEXT NOT NULL , {3} TEXT NOT NULL , {4} TEXT NOT NULL , {5} TEXT NOT NULL , {6} INTEGER NOT NULL , {7} INTEGER PRIMARY KEY NOT NULL )",
                BootstrapConfiguration.Instance.FieldMappingConfigurationTableName,
                EntityNameFKColumn, ClientNameColumn, ClientTypeColumn, TellerixNameColumn, TellerixTypeColumn, UsedForMatchingColumn, FieldMappingIdColumn);
                DbCommand command = database.GetSqlStringCommand(createCommandText);
                try
                {
                    database.ExecuteNonQuery(command);
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }

            //field value mappings table
            if (!database.TableExists(BootstrapConfiguration.Instance.ValueMappingConfigurationTableName))
            {
                // This table has no primary key; its rows are reached only through
                // FieldMapping_id, and every column is NOT NULL.
                createCommandText = string.Format(CultureInfo.InvariantCulture,
                     "CREATE TABLE IF NOT EXISTS {0} ({1} INTEGER NOT NULL , {2} TEXT NOT NULL , {3} TEXT NOT NULL )",
                     BootstrapConfiguration.Instance.ValueMappingConfigurationTableName,
                     FieldMappingFKColumn, ClientValueColumn, TellerixValueColumn);
                DbCommand command = database.GetSqlStringCommand(createCommandText);
                try
                {
                    database.ExecuteNonQuery(command);
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
        }

        /// <summary>
        /// Entries are disposed only when disposeConfigs is set, which limits disposal to
        /// configurations this class built; the list reference is cleared in every case.
        /// </summary>
        private void ClearConfigurations()
        {
            if (this.disposeConfigs && this.syncEntityConfigs != null)
            {
                foreach (ITellerixServerSyncEntityConfiguration config in this.syncEntityConfigs)
                    config.Dispose();
            }
            this.syncEntityConfigs = null;
        }

        private void CreateCommands()
        {
            // Only the constructors call this, before disposed can be set, so the check passes
            // there.
            CheckObjectDisposed();

            Database database = DatabaseFactory.GetDatabase();

            //creaet insert commands
            insertSyncEntityCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "INSERT INTO {0} ({1},{2},{3},{4}, {5}) VALUES({6},{7},{8},{9},{10})",
                BootstrapConfiguration.Instance.SyncEntityConfigurationTableName,
                EntityNameColumn, RecordTypeIdColumn, SyncDirectionColumn, ConflictResolutionOptionColumn, SyncFilterColumn,
                entityNameParameter, recordTypeIdParameter, syncDirectionParameter, conflictResolutionOptionParameter,
                syncFilterParamter));

            database.AddInParameter(insertSyncEntityCommand, entityNameParameter, DbType.String);
            database.AddInParameter(insertSyncEntityCommand, recordTypeIdParameter, DbType.String);
            database.AddInParameter(insertSyncEntityCommand, syncDirectionParameter, DbType.String);
            database.AddInParameter(insertSyncEntityCommand, conflictResolutionOptionParameter, DbType.String);
            database.AddInParameter(insertSyncEntityCommand, syncFilterParamter, DbType.String);

            // The id is supplied explicitly as the first value rather than generated by the table,
            // so the caller controls which id the value mappings refer to.
            insertFieldMappingCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "INSERT INTO {0} ({1},{2},{3},{4},{5},{6},{7}) VALUES({8},{9},{10},{11},{12},{13},{14})",
                BootstrapConfiguration.Instance.FieldMappingConfigurationTableName,
                FieldMappingIdColumn,
                EntityNameFKColumn, ClientNameColumn, ClientTypeColumn, TellerixNameColumn, TellerixTypeColumn, UsedForMatchingColumn,
                fieldMappingIdParameter,
                entityNameParameter, clientNameParameter, clientTypeParameter, tellerixNameParameter, tellerixTypeParameter, usedForMatchingParameter));

            database.AddInParameter(insertFieldMappingCommand, fieldMappingIdParameter, DbType.Int32);
            database.AddInParameter(insertFieldMappingCommand, entityNameParameter, DbType.String);
            database.AddInParameter(insertFieldMappingCommand, clientNameParameter, DbType.String);
            database.AddInParameter(insertFieldMappingCommand, clientTypeParameter, DbType.String);
            database.AddInParameter(insertFieldMappingCommand, tellerixNameParameter, DbType.String);
            database.AddInParameter(insertFieldMappingCommand, tellerixTypeParameter, DbType.String);
            database.AddInParameter(insertFieldMappingCommand, usedForMatchingParameter, DbType.Boolean);

            // The foreign key parameter receives the same counter value that was written to the
            // field mapping row's id column.
            insertValueMappingCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "INSERT INTO {0} ({1},{2},{3}) VALUES({4},{5},{6})",
                BootstrapConfiguration.Instance.ValueMappingConfigurationTableName,
                FieldMappingFKColumn, ClientValueColumn, TellerixValueColumn,
                valueMappingFKParameter, clientValueParameter, tellerixValueParameter));

            database.AddInParameter(insertValueMappingCommand, valueMappingFKParameter, DbType.Int32);
            database.AddInParameter(insertValueMappingCommand, clientValueParameter, DbType.String);
            database.AddInParameter(insertValueMappingCommand, tellerixValueParameter, DbType.String);

            //create select commands
            selectSyncEnityConfigCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "SELECT * FROM {0}", BootstrapConfiguration.Instance.SyncEntityConfigurationTableName));

            // Filtered by entity name; LoadFieldMappingsFromDatabase sets the value once per
            // entity row.
            selectFieldMappingsCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "SELECT * FROM {0} WHERE {1}={2}", BootstrapConfiguration.Instance.FieldMappingConfigurationTableName,
                EntityNameFKColumn, entityNameParameter));
            database.AddInParameter(selectFieldMappingsCommand, entityNameParameter, DbType.String);

            // Filtered by field mapping id; LoadFieldValueMappingsFromDatabase sets the value once
            // per field mapping.
            selectValueMappingsCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
               "SELECT * FROM {0} WHERE {1}={2}", BootstrapConfiguration.Instance.ValueMappingConfigurationTableName,
               FieldMappingFKColumn, fieldMappingIdFKParameter));
            database.AddInParameter(selectValueMappingsCommand, fieldMappingIdFKParameter, DbType.Int32);

            //create delete commands
            deleteSyncEntityTableCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "DELETE FROM {0}", BootstrapConfiguration.Instance.SyncEntityConfigurationTableName));
            deleteFieldMappingTableCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "DELETE FROM {0}", BootstrapConfiguration.Instance.FieldMappingConfigurationTableName));
            deleteValueMappingTableCommand = database.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture,
                "DELETE FROM {0}", BootstrapConfiguration.Instance.ValueMappingConfigurationTableName));
        }

        /// <summary>
        /// Called first by both constructors; tables are created before any command built here is
        /// executed.
        /// </summary>
        private void Initialize()
        {
            // The logger is used by DeleteAllConfigurations, which the second constructor calls
            // right after this method returns.
            this.logger = LoggerFactory.GetLogger(LoggerType.Configuration);
            CreateTables();
            CreateCommands();
        }

        /// <summary>
        /// Linear scan over the list; if two configurations share a type, only the first is ever
        /// returned.
        /// </summary>
        private ITellerixServerSyncEntityConfiguration GetSyncEntityConfig(TellerixOlEntityType syncEntityType)
        {
            if (this.syncEntityConfigs == null)
            {
                return null;
            }

            ITellerixServerSyncEntityConfiguration syncEntityConfig = null;
            foreach (ITellerixServerSyncEntityConfiguration config in this.syncEntityConfigs)
            {
                if (config.SyncEntityType == syncEntityType)
                {
                    syncEntityConfig = config;
                    break;
                }
            }
            return syncEntityConfig;
        }

        /// <summary>
        /// Writes every in-memory configuration with its field and value mappings; it relies on the
        /// tables being empty beforehand, as the constructor ensures.
        /// </summary>
        private void SaveToDatabase()
        {
            CheckObjectDisposed();

            // Nothing is written when no configurations are set.
            if (syncEntityConfigs == null)
            {
                return;
            }

            // All inserts share one transaction scope: Complete is reached only after every insert
            // succeeded, and disposing the scope without Complete rolls them back.
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                Database database = DatabaseFactory.GetDatabase();

                // One counter runs across all entities so ids stay unique in the table: with two
                // mappings on the first entity they take 1 and 2, and the next entity's first
                // mapping takes 3.
                int fieldMappingId = 1;
                foreach (ITellerixServerSyncEntityConfiguration syncEntityConfig in syncEntityConfigs)
                {
                    // The enum name is the row key and is turned back into the enum with
                    // Enum.Parse when loading.
                    string syncEntityType = syncEntityConfig.SyncEntityType.ToString();
                    insertSyncEntityCommand.Parameters[entityNameParameter].Value = syncEntityType;
                    // A null record type id or filter is written as DBNull, matching the two
                    // nullable columns of the table.
                    insertSyncEntityCommand.Parameters[recordTypeIdParameter].Value = syncEntityConfig.RecordTypeId ?? (object)DBNull.Value;
                    // Enum values are stored by name, so renaming an enum member makes stored rows
                    // fail to parse on load.
                    insertSyncEntityCommand.Parameters[syncDirectionParameter].Value = syncEntityConfig.SyncDirection.ToString();
                    insertSyncEntityCommand.Parameters[conflictResolutionOptionParameter].Value = syncEntityConfig.ConflictResolutionType.ToString();
                    insertSyncEntityCommand.Parameters[syncFilterParamter].Value = syncEntityConfig.TellerixServerSyncFilter ?? (object)DBNull.Value;
                    // A second configuration with the same entity type would violate the
                    // entityName primary key and abort the whole transaction.
                    database.ExecuteNonQuery(insertSyncEntityCommand);

                    foreach (FieldMapping fieldMapping in syncEntityConfig.GetFieldMappings())
                    {
                        insertFieldMappingCommand.Parameters[fieldMappingIdParameter].Value = fieldMappingId;
                        // Links the field mapping row to its entity by the same name string used
                        // as the sync entity key.
                        insertFieldMappingCommand.Parameters[entityNameParameter].Value = syncEntityType;
                        insertFieldMappingCommand.Parameters[clientNameParameter].Value = fieldMapping.clientName;
                        insertFieldMappingCommand.Parameters[clientTypeParameter].Value = fieldMapping.clientType.ToString();
                        insertFieldMappingCommand.Parameters[tellerixNameParameter].Value = fieldMapping.name;
                        insertFieldMappingCommand.Parameters[tellerixTypeParameter].Value = fieldMapping.type.ToString();
                        insertFieldMappingCommand.Parameters[usedForMatchingParameter].Value = fieldMapping.usedForMatching;
                        database.ExecuteNonQuery(insertFieldMappingCommand);

                        // Value mappings are written for any field type that has them, each row
                        // carrying the current fieldMappingId as its foreign key.
                        if (fieldMapping.valueMapping != null && fieldMapping.valueMapping.Length > 0)
                        {
                            foreach (FieldValueMapping valueMapping in fieldMapping.valueMapping)
                            {
                                insertValueMappingCommand.Parameters[valueMappingFKParameter].Value = fieldMappingId;
                                insertValueMappingCommand.Parameters[clientValueParameter].Value = valueMapping.clientValue;
                                insertValueMappingCommand.Parameters[tellerixValueParameter].Value = valueMapping.value;
                                database.ExecuteNonQuery(insertValueMappingCommand);
                            }
                        }

                        // Incremented only after the value mappings are written, so they share the
                        // id of their own field mapping.
                        fieldMappingId++;
                    }
                }
                transaction.Complete();
            }
        }

        /// <summary>
        /// Replaces the in-memory list with the database contents, disposing earlier configurations
        /// first when this instance owns them.
        /// </summary>
        private void LoadFromDatabase()
        {
            CheckObjectDisposed();

            ClearConfigurations();
            Database database = DatabaseFactory.GetDatabase();

            IList<ITellerixServerSyncEntityConfiguration> config = LoadSyncEntityConfigsFromDatabase(database);
            // An empty result leaves the list null rather than empty, so IsLoaded and the getters
            // treat it as nothing loaded.
            if (config != null && config.Count > 0)
            {
                syncEntityConfigs = config;
            }
        }

        /// <summary>
        /// Builds one SyncEntity per sync entity row and loads its field mappings before reading
        /// the next row, so the field mapping query runs while this reader is still open.
        /// </summary>
        private IList<ITellerixServerSyncEntityConfiguration> LoadSyncEntityConfigsFromDatabase(Database database)
        {
            IList<ITellerixServerSyncEntityConfiguration> configs = new List<ITellerixServerSyncEntityConfiguration>();

            using (IDataReader reader = database.ExecuteReader(selectSyncEnityConfigCommand))
            {
                while (reader.Read())
                {
                    SyncEntity config = new SyncEntity();

                    // Columns are matched by name, so their order does not matter and columns
                    // without a case are skipped.
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        switch (reader.GetName(i))
                        {
                            case EntityNameColumn:
                                string syncEntityType = reader.GetString(i);
                                config.name = syncEntityType;
                                // Enum.Parse throws for text that is not a member name of the
                                // enum, which aborts the whole load.
                                config.SyncEntityType = (TellerixOlEntityType)Enum.Parse(typeof(TellerixOlEntityType), syncEntityType);
                                break;
                            case RecordTypeIdColumn:
                                // A NULL record type id leaves the field unset.
                                if (!reader.IsDBNull(i))
                                    config.recordTypeId = reader.GetString(i);
                                break;
                            case SyncDirectionColumn:
                                config.syncDirection = (SyncDirection)Enum.Parse(typeof(SyncDirection), reader.GetString(i));
                                break;
                            case ConflictResolutionOptionColumn:
                                config.conflictResolution = (ConflictResolutionType)Enum.Parse(typeof(ConflictResolutionType), reader.GetString(i));
                                break;
                            case SyncFilterColumn:
                                if (!reader.IsDBNull(i))
                                {
                                    config.syncFilter = reader.GetString(i);
                                }
                                break;
                        }
                    }

                    List<FieldMapping> fieldMappings = LoadFieldMappingsFromDatabase(database, config);
                    // An entity without field mapping rows keeps its fieldMapping unset instead of
                    // getting an empty array.
                    if (fieldMappings != null && fieldMappings.Count > 0)
                    {
                        config.fieldMapping = fieldMappings.ToArray();
                    }

                    configs.Add(config);
                }
            }
            return configs;
        }

        private List<FieldMapping> LoadFieldMappingsFromDatabase(Database database, SyncEntity syncEntity)
        {
            // The entity name read from the sync entity row selects that entity's field mapping
            // rows.
            selectFieldMappingsCommand.Parameters[entityNameParameter].Value = syncEntity.name;

            List<FieldMapping> fieldMappings = new List<FieldMapping>();

            using (IDataReader reader = database.ExecuteReader(selectFieldMappingsCommand))
            {
                while (reader.Read())
                {
                    FieldMapping fieldMapping = new FieldMapping();
                    // Stays 0 if no id column is read; ids written by SaveToDatabase start at 1,
                    // so 0 matches no value mapping row.
                    int fieldMappingId = 0;
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        switch (reader.GetName(i))
                        {
                            case ClientNameColumn:
                                fieldMapping.clientName = reader.GetString(i);
                                break;
                            case ClientTypeColumn:
                                fieldMapping.clientType = (ClientFieldType)Enum.Parse(typeof(ClientFieldType), reader.GetString(i));
                                break;
                            case TellerixNameColumn:
                                fieldMapping.name = reader.GetString(i);
                                break;
                            case TellerixTypeColumn:
                                fieldMapping.type = (FieldType)Enum.Parse(typeof(FieldType), reader.GetString(i));
                                break;
                            case UsedForMatchingColumn:
                                fieldMapping.usedForMatching = reader.GetBoolean(i);
                                break;
                            case FieldMappingIdColumn:
                                fieldMappingId = reader.GetInt32(i);
                                break;
                        }
                    }

                    // Value mappings are read back only for picklist fields; other field types
                    // come back without value mappings even if rows exist for their id.
                    if (fieldMapping.type == FieldType.picklist)
                    {
                        List<FieldValueMapping> fieldValueMappings = LoadFieldValueMappingsFromDatabase(database, fieldMappingId);
                        if (fieldValueMappings != null && fieldValueMappings.Count > 0)
                        {
                            fieldMapping.valueMapping = fieldValueMappings.ToArray();
                        }
                    }

                    fieldMappings.Add(fieldMapping);
                }
            }
            return fieldMappings;
        }

        /// <summary>
        /// Collects every value row whose FieldMapping_id equals the given id; an id without rows
        /// yields an empty list.
        /// </summary>
        private List<FieldValueMapping> LoadFieldValueMappingsFromDatabase(Database database, int fieldMappingId)
        {
            // The parameter is set on the shared command before each execution, so each call sees
            // only its own id.
            selectValueMappingsCommand.Parameters[fieldMappingIdFKParameter].Value = fieldMappingId;

            List<FieldValueMapping> fieldValueMappings = new List<FieldValueMapping>();

            using (IDataReader reader = database.ExecuteReader(selectValueMappingsCommand))
            {
                while (reader.Read())
                {
                    FieldValueMapping fieldValueMapping = new FieldValueMapping();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        switch (reader.GetName(i))
                        {
                            case ClientValueColumn:
                                fieldValueMapping.clientValue = reader.GetString(i);
                                break;
                            case TellerixValueColumn:
                                fieldValueMapping.value = reader.GetString(i);
                                break;
                        }
                    }

                    fieldValueMappings.Add(fieldValueMapping);
                }
            }
            return fieldValueMappings;
        }

        /// <summary>
        /// Empties all three tables in one transaction; no filter is applied, so every stored
        /// configuration is removed, not only this instance's.
        /// </summary>
        private void DeleteAllConfigurations()
        {
            CheckObjectDisposed();

            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                Database database = DatabaseFactory.GetDatabase();

                logger.Info("Deleting existing sync entity configurations from database");
                //remove all the existing records
                database.ExecuteNonQuery(deleteSyncEntityTableCommand);
                database.ExecuteNonQuery(deleteFieldMappingTableCommand);
                database.ExecuteNonQuery(deleteValueMappingTableCommand);

                // Without Complete the scope rolls back when disposed, so a failing delete leaves
                // all three tables as they were.
                transaction.Complete();
            }
        }

        /// <summary>
        /// Called at the start of the getters and of loading, saving and deleting, so they throw
        /// ObjectDisposedException once Dispose has run.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SyncEntityConfigurationDatabasePersistence");
            }
        }

        #endregion //private helper methods
    }
}
