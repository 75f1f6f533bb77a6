using System;
using System.Globalization;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Util.DB;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// Decides whether stored event mappings still hold entry ids that need upgrading. The answer
    /// comes from the saved flag, the database version and the table contents.
    /// </summary>
    public sealed class EventIdConfig : IDisposable
    {
        /// <summary>
        /// The SyncedEventMapping table name.
        /// </summary>
        public const string SyncedEventMappingTableName = "SyncedEventMapping";

        /// <summary>
        /// The OutlookHistoryEvent table name.
        /// </summary>
        public const string OutlookHistoryEventTableName = "OutlookHistoryEvent";

        /// <summary>
        /// The EventIdUpgradeIsNeeded name.
        /// </summary>
        public const string EventIdFix = "EventIdUpgradeIsNeeded";

        /// <summary>
        /// The UsingEntryID column name (only applies to SyncedEventMapping).
        /// </summary>
        public const string UsingEntryIdColumnName = "UsingEntryID";

        private readonly INameValueConfigurationPersistence compositeNameValueDatabasePersistence;

        private readonly INameValueConfigurationPersistence registryNameValueDatabasePersistence;

        /// <summary>
        /// The NameValueConfigurationDatabasePersistence used to persist and retrieve configurations.
        /// Nulls on Dispose.
        /// </summary>
        private NameValueConfigurationDatabasePersistence databaseNameValueDatabasePersistence;

        /// <summary>
        /// Set to true when this object is disposed.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Initializes persistence.
        /// </summary>
        public EventIdConfig()
        {
            databaseNameValueDatabasePersistence = new NameValueConfigurationDatabasePersistence(BootstrapConfiguration.Instance.ConfigurationTableName);
            registryNameValueDatabasePersistence = new NameValueConfigurationRegistryPersistence(BootstrapConfiguration.Instance.RegistryRootPath);
            compositeNameValueDatabasePersistence = new CompositeNameValueConfigurationPersistence(new INameValueConfigurationPersistence[] { registryNameValueDatabasePersistence, databaseNameValueDatabasePersistence }, databaseNameValueDatabasePersistence);
        }

        /// <summary>
        /// Returns false whenever the database is not SQLite, without reading or writing the flag.
        /// A stored flag is returned as is, and detection runs only when no flag is saved.
        /// </summary>
        public bool IsFixNeeded()
        {
            CheckObjectDisposed();

            DatabaseVersion dbVersion = new DatabaseVersion();
            ProductVersionInfo currentVersion = dbVersion.GetCurrentDatabaseVersion();
            ProductVersionInfo beta8Version = new ProductVersionInfo("1.5.177.194");
            ProductVersionInfo beta1Version = new ProductVersionInfo("1.0.0.0");

            bool? fixNeeded = compositeNameValueDatabasePersistence.GetBoolean(EventIdFix);
            SQLiteDatabase database = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            if (database != null)
            {
                if (fixNeeded == null)
                {
                    // 1.5.177.194 is the version of the database right before we added EventIdUpgradeIsNeeded.
                    // If this is anything but 1.0.0.0 (which is the initial install version), we want to run the fix.
                    if (currentVersion == beta1Version)
                    {
                        // Beta 1 does not have events in the database.
                        fixNeeded = false;
                    }
                    else if (currentVersion < beta8Version)
                    {
                        // Beta 1 to 7 always had entry ids in the mapping table, so we must check if any exist.
                        fixNeeded = CountEntries(database, SyncedEventMappingTableName) > 0 || CountEntries(database, OutlookHistoryEventTableName) > 0;
                    }
                    else
                    {
                        // Beta 8 and onward require checking whether we're using EntryIDs or not prior
                        // to running the fix.  If we're not, there's no need to run the fix.
                        fixNeeded = CountUsingEntryIdEntries(database, SyncedEventMappingTableName) > 0 || CountUsingEntryIdEntries(database, OutlookHistoryEventTableName) > 0;
                    }

                    // Don't run the upgrade if there's nothing to do.
                    if (!fixNeeded.Value)
                    {
                        // Only a negative result is saved. A positive result stays unsaved, so
                        // detection runs again on each call until the upgrade saves false.
                        SetFixNeeded(false);
                    }
                }

                // fixNeeded always has a value here, either from storage or from one of the three
                // branches above.
                return fixNeeded.Value;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Set by Upgrade when fix is not needed
        /// </summary>
        /// <param name="fix">bool: true if needed, false if completed or not needed</param>
        public void SetFixNeeded(bool fix)
        {
            CheckObjectDisposed();
            compositeNameValueDatabasePersistence.SaveBoolean(EventIdFix, fix);
        }

        /// <summary>
        /// Cleans up database connection.
        /// </summary>
        public void Dispose()
        {
            if(databaseNameValueDatabasePersistence != null)
            {
                databaseNameValueDatabasePersistence.Dispose();
                databaseNameValueDatabasePersistence = null;
            }

            disposed = true;
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Checks whether or not the object has been disposed.
        /// Throws ObjectDisposedException.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("EventIdConfig");
            }
        }

        /// <summary>
        /// Checks whether the UsingEntryID column exists in the specified table.
        /// </summary>
        /// <param name="database">The database connection.</param>
        /// <param name="tableName">The table to check.</param>
        /// <returns>True if the UsingEntryID exists, false otherwise.</returns>
        private static bool UsingEntryIdColumnExists(SQLiteDatabase database, string tableName)
        {
            const string tableNameParameter = "@tableName";

            // Only the table name is bound as a parameter here. This works because it is compared
            // as a value in sqlite_master, not used as an identifier.
            string sqlString = string.Format(CultureInfo.InvariantCulture, "SELECT sql FROM sqlite_master WHERE tbl_name = {0} AND type = 'table'", tableNameParameter);

            // A missing table means there is no column, so the query is skipped.
            if (database.TableExists(tableName))
            {
                using (System.Data.Common.DbCommand cmd = database.GetSqlStringCommand(sqlString))
                {
                    database.AddInParameter(cmd, tableNameParameter, System.Data.DbType.String);
                    cmd.Parameters[tableNameParameter].Value = tableName;

                    string createTableSql = database.ExecuteScalar(cmd) as string;

                    // This is a text match on the stored CREATE statement. The column counts only
                    // when declared exactly as "UsingEntryID INTEGER".
                    if (!string.IsNullOrEmpty(createTableSql) && createTableSql.Contains(UsingEntryIdColumnName + " INTEGER"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Counts the number of rows in the specified table based on a UsingEntryID.
        /// </summary>
        /// <param name="database">The database connection.</param>
        /// <param name="tableName">The table to count the rows in.</param>
        /// <returns>The number of rows in the specified table.</returns>
        private static long CountUsingEntryIdEntries(SQLiteDatabase database, string tableName)
        {
            long count = 0;

            // The column check keeps the COUNT query from failing on older schemas that lack
            // UsingEntryID.
            if (database.TableExists(tableName) && UsingEntryIdColumnExists(database, tableName))
            {
                // Table names cannot be bound as parameters, so the name is formatted into the
                // SQL. Callers pass only the class constants.
                string sqlString = string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(" + UsingEntryIdColumnName + ") FROM {0} WHERE " + UsingEntryIdColumnName + " = 1", tableName);

                using (System.Data.Common.DbCommand cmd = database.GetSqlStringCommand(sqlString))
                {
                    // SQLite returns COUNT as a 64-bit integer, which is why the cast is to long.
                    count = (long)database.ExecuteScalar(cmd);
                }
            }

            return count;
        }

        /// <summary>
        /// Counts the number of rows in the specified table.
        /// </summary>
        /// <param name="database">The database connection.</param>
        /// <param name="tableName">The table to count the rows in.</param>
        /// <returns>The number of rows in the specified table.</returns>
        private static long CountEntries(SQLiteDatabase database, string tableName)
        {
            long count = 0;

            // A missing table counts as zero rows, so an absent table never forces the fix.
            if (database.TableExists(tableName))
            {
                string sqlString = string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(*) FROM {0}", tableName);

                using (System.Data.Common.DbCommand cmd = database.GetSqlStringCommand(sqlString))
                {
                    count = (long)database.ExecuteScalar(cmd);
                }
            }

            return count;
        }
    }
}
