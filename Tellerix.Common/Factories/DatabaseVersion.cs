using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;

using log4net;

using Tellerix.Util.Common;
using Tellerix.Util.DB.SqlLite;
using Tellerix.Util.DB;

namespace Tellerix.Common.Factories
{
    /// <summary>
    /// DatabaseVersion class is responsible for maintaining the version information.
    /// Builds need to make sure that the version was correctly updated at each sync time.
    /// Since this version maintenance is initialized at sync time, this version 
    /// maintenance is database specific and any application specific code related to versioning is expected to implement
    /// versioning within itself.
    /// </summary>
    public sealed class DatabaseVersion
    {
        /// <summary>
        /// Database version synchronization singleton.
        /// </summary>
        private static readonly object databaseVersionLock = new object();

        /// <summary>
        /// Database version table name.
        /// </summary>
        internal const string DatabaseVersionTableName = "DatabaseVersion";

        /// <summary>
        /// Database version table RowID column name.
        /// </summary>
        internal const string DatabaseVersionRowIdColumn = "rowid";

        /// <summary>
        /// Database version version column name.
        /// </summary>
        internal const string DatabaseVersionColumn = "Version";

        /// <summary>
        /// Database version date assigned column name.
        /// </summary>
        internal const string DatabaseVersionDateAssignedColumn = "DateAssigned";

        private readonly log4net.ILog logger = LoggerFactory.GetLogger(LoggerType.DBLayer);

        /// <summary>
        /// Version is the TEXT primary key, so each version string appears once. Re-inserting one
        /// through INSERT OR REPLACE deletes its row and adds a new one with a higher rowid, which
        /// keeps rowid order equal to recording order.
        /// </summary>
        private readonly string DatabaseVersionCreateTableStmt = string.Format(
            CultureInfo.InvariantCulture,
            "CREATE TABLE IF NOT EXISTS {0} ({1} TEXT PRIMARY KEY NOT NULL, {2} DATE NOT NULL)",
            DatabaseVersionTableName, DatabaseVersionColumn, DatabaseVersionDateAssignedColumn);


        /// <summary>
        /// Database for database version.
        /// </summary>
        private readonly Database database = null;

        /// <summary>
        /// Database version is already validated or not.
        /// </summary>
        private static bool databaseVersionValidated = false;

        /// <summary>
        /// Initializes a new instance of the DatabaseVersion class.
        /// </summary>
        public DatabaseVersion()
        {
            // All methods treat this as a SQLiteDatabase, and the as-casts yield null for any
            // other type.
            this.database = DatabaseFactory.GetDatabase();
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the database version
        /// is validated or not.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static, becaues it may access state later.")]
        internal bool DatabaseVersionValidated
        {
            get
            {
                // The flag is static, so one successful validation covers every DatabaseVersion
                // instance in the process.
                lock (databaseVersionLock)
                {
                    return databaseVersionValidated;
                }
            }
        }
        #endregion

        /// <summary>
        /// Return the product version.
        /// </summary>
        /// <returns>string representing product version.</returns>
        public static string GetProductVersion()
        {
            // Version of the assembly containing this class, in four parts, for example 1.2.3.4.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(); ;
        }
        
        /// <summary>
        /// Return the product version.
        /// </summary>
        /// <returns>string representing product version.</returns>
        public static ProductVersionInfo GetProductVersionInfo()
        {
            return new ProductVersionInfo(GetProductVersion());
        }

        /// <summary>
        /// Validate the database version.
        /// </summary>
        public void ValidateDatabaseVersion()
        {
            // The whole check runs under the shared lock, so concurrent callers wait and later
            // ones return at the flag test.
            lock (databaseVersionLock)
            {
                this.logger.Debug("Validating DB Version");

                // If the database version was successfully validated once,
                // we do not need to validate again.
                if (databaseVersionValidated)
                {
                    return;
                }

                ProductVersionInfo productVersion = GetProductVersionInfo();
                this.logger.DebugFormat("Current Product Version : {0}", productVersion.ToString());

                // If the database version is not created, create it and we are done with the 
                // verification.
                if (!(this.database as SQLiteDatabase).TableExists(DatabaseVersionTableName))
                {
                    // A database without the table is treated as new, and the product version is
                    // recorded directly with no upgrade step.
                    CreateVersionTable(productVersion);
                    databaseVersionValidated = true;
                    return;
                }

                ProductVersionInfo currentDatabaseVersion = this.GetCurrentDatabaseVersion();
                this.logger.DebugFormat("Current Database Version : {0}", currentDatabaseVersion.ToString());
                // Any mismatch, higher or lower, leads to recording the product version as the new
                // current one.
                if (currentDatabaseVersion != productVersion)
                {
                    this.logger.InfoFormat("Product({0}) & Database({1}) Version Do NOT match",
                        productVersion.ToString(), currentDatabaseVersion.ToString());
                    ProductVersionChange(currentDatabaseVersion, productVersion);
                }

                // Reached only when no exception escaped, so a failed upgrade leaves the flag
                // false and the next call checks again.
                databaseVersionValidated = true;
            }
        }

        /// <summary>
        /// Get the current database version.
        /// </summary>
        /// <returns>ProductVersionInfo instance mapping to the current database.</returns>
        public ProductVersionInfo GetCurrentDatabaseVersion()
        {
            lock (databaseVersionLock)
            {
                if (!(this.database as SQLiteDatabase).TableExists(DatabaseVersionTableName))
                {
                    return new ProductVersionInfo("0.0.0.0");
                }

                string databaseVersionSelectStmt = string.Format(CultureInfo.InvariantCulture,
                        "SELECT {0} FROM {1} ORDER BY {2} DESC",
                        DatabaseVersionColumn, DatabaseVersionTableName, DatabaseVersionRowIdColumn);

                using (DbCommand command = this.database.GetSqlStringCommand(databaseVersionSelectStmt))
                using (IDataReader versionReader = this.database.ExecuteReader(command))
                {
                    // Only the first row is used, and an empty table also reads as 0.0.0.0.
                    if (versionReader.Read())
                    {
                        return new ProductVersionInfo(versionReader.GetString(0));
                    }
                    else
                    {
                        // This state is when we came to DB version them that it's created and unable to find a version..in this case just return version 0
                        return new ProductVersionInfo("0.0.0.0");
                    }
                }
            }
        }

        /// <summary>
        /// Update the database version based upon the information passed in to enter
        /// the newer version.
        /// </summary>
        /// <param name="productVersion">Version to update to track Offline sync database version
        /// with.</param>
        public void UpdateVersion(ProductVersionInfo productVersion)
        {
            // Create the version table with the product version; if the table
            // already exists, insert the product version into it.
            try
            {
                // CreateVersionTable throws InvalidOperationException when the table exists, and
                // that exception is what routes this call to a plain insert.
                CreateVersionTable(productVersion);
            }
            catch (InvalidOperationException)
            {
                // INSERT OR REPLACE, so recording a version already present refreshes its date and
                // makes it the newest row.
                InsertProductDatabaseVersion(productVersion);
            }
        }

        /// <summary>
        /// Delete all tables in database.
        /// </summary>
        public void DeleteAllTablesInDatabase()
        {
            lock (databaseVersionLock)
            {
                SQLiteDatabase sqlLiteDb = this.database as SQLiteDatabase;
                ErrorCheck.Assert(!sqlLiteDb.IsNull(), "Database is not sqllite");

                logger.Info("DELETING ALL TABLES");

                // Get all table names before deleting them. We cannot delete as and when we get to deletion, because
                // data reader uses that table.
                List<string> tableNames = new List<string>();
                // Temp tables from sqlite_temp_master are included. The list also holds
                // DatabaseVersion itself, so afterwards GetCurrentDatabaseVersion reports 0.0.0.0.
                using (IDataReader dataReader = sqlLiteDb.ExecuteReader(sqlLiteDb.GetSqlStringCommand("SELECT name FROM  (SELECT * FROM sqlite_master UNION ALL SELECT * FROM sqlite_temp_master) WHERE type='table' AND substr(name,1,7) <> 'sqlite_' ORDER BY name")))
                {
                    while (dataReader.Read())
                    {
                        tableNames.Add(dataReader.GetString(0));
                    }
                }

                // Delete all tables in the database.
                foreach (string tableName in tableNames)
                {
                    sqlLiteDb.DropTable(tableName);
                }

                logger.Info("DELETED ALL TABLES");
            }
        }        

        /// <summary>
        /// Get all database version entries.
        /// </summary>
        /// <returns>Entries of all database versions ever made.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "Used through reflection by NUnit")]
        private List<ProductVersionInfo> GetAllDatabaseVersionEntries()
        {
            List<ProductVersionInfo> databaseVersionEntries = new List<ProductVersionInfo>();

            lock (databaseVersionLock)
            {
                // Newest first. There is no TableExists check here, so the table must exist.
                string databaseVersionSelectStmt = string.Format(CultureInfo.InvariantCulture,
                        "SELECT {0} FROM {1} ORDER BY {2} DESC",
                        DatabaseVersionColumn, DatabaseVersionTableName, DatabaseVersionRowIdColumn);

                using (DbCommand command = this.database.GetSqlStringCommand(databaseVersionSelectStmt))
                using (IDataReader versionReader = this.database.ExecuteReader(command))
                {
                    while (versionReader.Read())
                    {
                        databaseVersionEntries.Add(new ProductVersionInfo(versionReader.GetString(0)));
                    }
                }

                return databaseVersionEntries;
            }
        }

        /// <summary>
        /// Get the database version entry date for the given version.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>Date version is assigned.  If no match of version then null is returned.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "Used through reflection by NUnit")]
        private DateTime? GetDatabaseVersionEntryDate(ProductVersionInfo version)
        {
            lock (databaseVersionLock)
            {
                // Version is the primary key, so at most one row matches.
                string databaseVersionSelectStmt = string.Format(CultureInfo.InvariantCulture,
                    "SELECT {0} FROM {1} WHERE {2} = @version",
                    DatabaseVersionDateAssignedColumn, DatabaseVersionTableName,
                    DatabaseVersionColumn);

                using (DbCommand command = this.database.GetSqlStringCommand(databaseVersionSelectStmt))
                {
                    this.database.AddInParameter(command, "@version", DbType.String);
                    command.Parameters["@version"].Value = version.ToString();

                    using (IDataReader versionReader = this.database.ExecuteReader(command))
                    {
                        if (versionReader.Read())
                        {
                            // The value was written from DateTime.UtcNow, but this parse does not
                            // ask for UTC, so the Kind of the result follows the stored text.
                            return DateTime.Parse(versionReader.GetString(0), CultureInfo.InvariantCulture);
                        }

                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Change the database version to reflect the product version, and check to ensure
        /// that the database version was actually upgraded (not downgraded).
        /// </summary>        
        /// <param name="currentDatabaseVersion">Current database version</param>
        /// <param name="productVersion">Product version.</param>
        /// <exception cref="Tellerix.Common.DatabaseUpgradeFailureException">
        /// Version update fails with a non-continuable error.
        /// </exception>
        private void ProductVersionChange(ProductVersionInfo currentDatabaseVersion, ProductVersionInfo productVersion)
        {
            // Ensure the two version numbers are not the same
            ErrorCheck.Assert(currentDatabaseVersion != productVersion,
                "ProductVersionChange called on the same versions.");

            try
            {
                UpdateVersion(productVersion);
            }
            catch (Exception ex)
            {
                // Errors that ExceptionAnalyzer does not class as non-continuable propagate
                // unchanged, keeping their stack through the bare throw. Only the rest are logged
                // and wrapped.
                if (!ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.ErrorFormat("Failed to Update Database:{0}", ex.ToString());
                throw new DatabaseUpgradeFailureException("Database upgrade failed.", ex);
            }
        }

        /// <summary>
        /// Creates the table in the database that maintains the current version of the Offline sync.
        /// Note: This table is created by the build version of the product at a new upgrade.
        /// </summary>
        private void CreateVersionTable(ProductVersionInfo productVersion)
        {
            SQLiteDatabase sqlLiteDb = this.database as SQLiteDatabase;
            ErrorCheck.Assert(!sqlLiteDb.IsNull(), "Database is not sqllite");

            // Throw exception if version already exists in the database.
            if (sqlLiteDb.TableExists(DatabaseVersionTableName))
            {
                // UpdateVersion relies on this exception type to fall back to an insert, and any
                // other type would reach its caller instead.
                throw new InvalidOperationException("Database version table already exists.");
            }

            // Create version database table 
            this.logger.Info("Creating Product Version Table");
            using (DbCommand cmd = sqlLiteDb.GetSqlStringCommand(this.DatabaseVersionCreateTableStmt))
            {
                this.database.ExecuteNonQuery(cmd);
            }

            InsertProductDatabaseVersion(productVersion);
        }

        /// <summary>
        /// Insert the product version into the database.
        /// </summary>
        /// <returns>Returns the new version.</returns>
        private string InsertProductDatabaseVersion(ProductVersionInfo productVersion)
        {
            string version = productVersion.ToString();
            // Monitor locks are re-entrant, so callers already holding databaseVersionLock can
            // come here.
            lock (databaseVersionLock)
            {
                this.logger.InfoFormat(CultureInfo.InvariantCulture,
                        "Setting DB Version:{0}", productVersion.ToString());

                string upgradeToVersionStmt = string.Format(CultureInfo.InvariantCulture,
                    "INSERT OR REPLACE INTO {0} ({1},{2}) VALUES(@version,@dateAssigned)",
                    DatabaseVersionTableName, DatabaseVersionColumn, DatabaseVersionDateAssignedColumn);

                using (DbCommand command = this.database.GetSqlStringCommand(upgradeToVersionStmt))
                {
                    this.database.AddInParameter(command, "@version", DbType.String);
                    this.database.AddInParameter(command, "@dateAssigned", DbType.DateTime);
                    command.Parameters["@version"].Value = version;
                    // DateAssigned is stored as UTC.
                    command.Parameters["@dateAssigned"].Value = System.DateTime.UtcNow;
                    this.database.ExecuteNonQuery(command);
                }

                return version;
            }
        }
    }
}
