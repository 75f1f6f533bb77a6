using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using log4net;
using Tellerix.Common.Factories;
using Tellerix.Configuration.Client;
using Tellerix.Outlook;
using Tellerix.Synchronization;
using Tellerix.Synchronization.Upgrades;
using Tellerix.Util.Common;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// Upgrades from 1.5.177.194 to 1.5.199.0
    /// The Outlook Event IDs used in some places do not have a store ID component, and thus are erroneous.
    /// A check will be done to see if the OutlookHistoryEvent and SyncedEventMapping tables contain OLIds with
    /// too small of a length.  If the length is found to be too small, then the record is fixed with a store
    /// ID and then the new OLID is updated in the OutlookHistoryEvent and SyncedEventMapping tables via a SQL query.
    /// </summary>
    public sealed class EventIdUpgrade : CancelableOperation, IUpgrade
    {
        #region Private Members

        /// <summary>
        /// Logger used inside this class
        /// </summary>
        private ILog logger;

        /// <summary>
        /// Fixer of the synced event mappings
        /// </summary>
        private OLSyncedEventMappingFixOnUpgrade syncedEventMappingFixer;
        
        /// <summary>
        /// Fixer of the outlook history item db
        /// </summary>
        private OLHistoryItemFixOnUpgrade outlookHistoryItemFixer;

        /// <summary>
        /// configLock is used to check/reset the configuration value as well as not allowing
        /// the fix to run twice concurrently.
        /// </summary>
        private readonly object configLock = new object();

        /// <summary>
        /// startCancelLock is used to synchronize calls to the Cancel method
        /// with calls to the StartUpgrade method.
        /// </summary>
        private readonly object startCancelLock = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new EventIdUpgrade.
        /// </summary>
        public EventIdUpgrade()
        {
            // Get the file logger.
            logger = LoggerFactory.GetLogger(LoggerType.OutlookSession);
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when the upgrade is starting
        /// </summary>
        public event EventHandler<EventArgs> UpgradeStartedEvent;

        /// <summary>
        /// Fires when the upgrade is finished
        /// </summary>
        public event EventHandler<EventArgs> UpgradeFinishedEvent;

        #endregion

        #region IUpgrade Members

        /// <summary>
        /// The version that this one upgrades to.
        /// </summary>
        public string Version
        {
            get
            {
                return "1.5.177.194";
            }
        }

        /// <summary>
        /// Do we need this upgrade?
        /// </summary>
        public bool NeedUpgrade
        {
            get
            {
                // This lock keeps the config check from overlapping with a fix that is reading or
                // resetting the same flag.
                lock (configLock)
                using (EventIdConfig config = new EventIdConfig())
                    return config.IsFixNeeded();
            }
        }

        /// <summary>
        /// This is not a major upgrade.
        /// </summary>
        public bool MajorUpgrade
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This upgrade should happen synchronously before the current sync starts.
        /// </summary>
        UpgradePrecedence IUpgrade.UpgradePrecedence
        {
            get
            {
                return UpgradePrecedence.PreSync;
            }
        }

        /// <summary>
        /// Possibly run the event ID fix if the the database needs it.
        /// </summary>
        /// <param name="syncApplication">Sync application used to fix the SyncedEventMappings</param>
        /// <param name="syncManager">Not used.</param>
        public void Run(SyncApplication syncApplication, SyncManager syncManager)
        {
            ErrorCheck.NotNull(syncApplication, "syncApplication");
            // The parameter comment says syncManager is not used, yet a null value is still
            // rejected here.
            ErrorCheck.NotNull(syncManager, "syncManager");

            // Holding this lock means a Cancel call returns only after the fixers are built and
            // the upgrade has finished; the flag it sets stops the upgrade at its next check.
            lock (startCancelLock)
            {
                // Create a new fixer, and start the process.
                syncedEventMappingFixer = new OLSyncedEventMappingFixOnUpgrade(syncApplication.OLSession);
                outlookHistoryItemFixer = new OLHistoryItemFixOnUpgrade();
                StartUpgrade();
            }
        }

        /// <summary>
        /// Cancels the upgrade event if the upgrade is being run.
        /// </summary>
        public override void Cancel()
        {
            // Store the flag at once so that a running upgrade sees it at its next check
            base.Cancel();
            lock (startCancelLock)
            {
                // This takes the same lock as Run, so Cancel returns only after a running
                // upgrade has left its locked section.
            }
        }

        #endregion

        #region StartUpgrade Method

        /// <summary>
        /// Check to see if any misdoings exist and call the appropriate methods to fix them
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Exceptions can be swallowed safely and the status of a failure is returned.")]
        private void StartUpgrade()
        {
            // Checking before the started event means a cancelled upgrade raises neither event.
            base.CheckCanceled();

            // Specifically checking for null in order to not obfuscate a true NullPointerException.
            if (this.UpgradeStartedEvent != null)
            {
                this.UpgradeStartedEvent(this, EventArgs.Empty);
            }

            try
            {
                // Holds the status of the fix.
                bool status = false;
                IDictionary<OLRecordId, IOLRecord> oldToNewSyncedLocalIds;
                IDictionary<OLRecordId, OLRecordId> oldToNewHistoryLocalIds;
                IEnumerable<OLRecordId> idsThatFailedFixUp;

                // The config flag is checked and set under this lock, so two runs cannot both see
                // that the fix is needed and both apply it.
                lock (configLock)
                using (EventIdConfig config = new EventIdConfig())
                {
                    // If the fix has already been done, return before we start the checks.
                    if (!config.IsFixNeeded())
                    {
                        logger.DebugFormat(CultureInfo.InvariantCulture,
                                           "No upgrade is necessary for Event IDs.");
                        return;
                    }

                    logger.InfoFormat(CultureInfo.InvariantCulture,
                                      "Now starting the upgrade for Event IDs.");

                    base.CheckCanceled();

                    // Does the database need to be updated?
                    PrepareDatabase();

                    base.CheckCanceled();

                    // Update the outlook data as well as creating the mapping we need to update the
                    // OutlookHistoryEvent table
                    status = syncedEventMappingFixer.UpdateEventRecordIds(
                        out oldToNewSyncedLocalIds, out oldToNewHistoryLocalIds, out idsThatFailedFixUp);

                    // Only do the second part if it was successful
                    if (status)
                    {
                        // Update everything in OutlookHistoryEvent table
                        base.CheckCanceled();
                        
                        // The history table is updated only if the mapping fix succeeded, so the
                        // history is never rewritten from partial maps.
                        status &= outlookHistoryItemFixer.UpdateEventRecordIds(
                            oldToNewSyncedLocalIds, oldToNewHistoryLocalIds, idsThatFailedFixUp);
                    }

                    base.CheckCanceled();

                    if (status)
                    {
                        logger.InfoFormat(CultureInfo.InvariantCulture,
                                          "Upgrading Outlook Event IDs was successful.");

                        // The flag is cleared only after both steps succeed; any failure leaves it
                        // set, so the fix is tried again on a later run.
                        config.SetFixNeeded(false);
                    }
                    else
                    {
                        logger.InfoFormat(CultureInfo.InvariantCulture,
                                          "Upgrading Outlook Event IDs was not successful.");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown and not swallowed, while any other failure is only
                // logged and leaves the flag set.
                throw;
            }
            catch (Exception exception)
            {
                logger.DebugFormat(CultureInfo.InvariantCulture,
                                   "Exception encountered while upgrading Event IDs: {0}",
                                   exception.Message);
            }
            finally
            {
                // Unlike the base class, this class raises the finished event even after a cancel
                // or an error, whenever the started event was raised.
                if (this.UpgradeFinishedEvent != null)
                {
                    this.UpgradeFinishedEvent(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Database checks

        /// <summary>
        /// Prepares the synced event mapping and history event tables for the upgrade
        /// when the database is older than the event ID precision version.
        /// </summary>
        private void PrepareDatabase()
        {
            SQLiteDatabase database = DatabaseFactory.GetDatabase() as SQLiteDatabase;
            DatabaseVersion retriever = new DatabaseVersion();
            ProductVersionInfo currentVersion = retriever.GetCurrentDatabaseVersion();
            ProductVersionInfo minimumVersion = new ProductVersionInfo("1.5.177.194");
            // Databases at or above this version already have the UsingEntryID column, so
            // preparation is skipped for them.
            if (currentVersion < minimumVersion)
            {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Preparing the database for EventIdUpgrade.");
                if (database != null)
                {
                    // The column is added to both tables that the fixers later update through
                    // UsingEntryID.
                    CheckAndPrepareTable(database, "SyncedEventMapping");
                    CheckAndPrepareTable(database, "OutlookHistoryEvent");
                }
                else
                {
                    logger.ErrorFormat(CultureInfo.InvariantCulture, "Database is not a"
                                                                     + " SQLite Database."
                                                                     + "  Expected a SQLite database.");
                }
            }
            else
            {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Database is already version {0}.  Prepared for upgrade of Event IDs.",
                                   currentVersion.ToString());
            }
        }

        /// <summary>
        /// Checks to see if our special column exists in the mapping table.  If not, adds
        /// this column.  If the column does exist, performs no action.
        /// </summary>
        /// <param name="database">Database to use for ensuring that the table is correct</param>
        /// <param name="tableName">The table to act on</param>
        private void CheckAndPrepareTable(SQLiteDatabase database, string tableName)
        {
            // Name of the parameter of the 'UsingEntryID' column's value.
            string usingEntryIDValue = "@UsingEntryIDValue";
            // 'UsingEntryID' column.
            string usingEntryID = "UsingEntryID";
            // Name of the parameter we will pass in that's the table name.
            string tableNameParameter = "@tableName";
            // SQL command that gets the current table definition of our sqlite database based on the
            // table name.  This allows us to check only the table in question.
            string sqlcommandText = string.Format(CultureInfo.InvariantCulture,
                                                  "SELECT sql FROM sqlite_master WHERE"
                                                  + " tbl_name = {0} AND type = 'table'",
                                                  tableNameParameter);

            // Only do something if the table already exists
            if (database.TableExists(tableName))
            {
                using (DbCommand getCommand = database.GetSqlStringCommand(sqlcommandText))
                {
                    database.AddInParameter(getCommand, tableNameParameter, DbType.String);
                    // The table name is bound as a value against tbl_name, not formatted into the
                    // SQL text.
                    getCommand.Parameters[tableNameParameter].Value = tableName;

                    // Retrieve the current definition of the table as it appears in the SQL database.
                    // SQLite automatically will give us the sql that is used to create the table
                    // including the column data types.
                    string tableDefinition = database.ExecuteScalar(getCommand) as string;

                    // Check to see if 'UsingEntryID' column exists as an INTEGER via the column name and type.
                    // If it does, exit immeadiately.
                    if (tableDefinition != null && tableDefinition.Contains(usingEntryID + " INTEGER"))
                    {
                        logger.InfoFormat("Table {0} already contains the UsingEntryID column.", tableName);
                        return;
                    }
                }

                // Either we didn't find the needed UsingEntryID field, or the type was wrong.
                // Create the SQL command that will add this field to the defined table.
                string sqlcommandTextAdd = string.Format(CultureInfo.InvariantCulture, "ALTER TABLE"
                                                         + " {0} ADD COLUMN {1} INTEGER (1)"
                                                         + " DEFAULT 0", tableName, usingEntryID);

                using (DbCommand createCommand = database.GetSqlStringCommand(sqlcommandTextAdd))
                {
                    database.ExecuteNonQuery(createCommand);
                }

                // Now create an index on the UsingEntryID column.
                string createIndexCommand = string.Format(CultureInfo.InvariantCulture, "CREATE INDEX IF NOT EXISTS"
                                                          + " {0}UsingEntryIdIdx ON {0} ({1})", tableName, usingEntryID);
                using (DbCommand command = database.GetSqlStringCommand(createIndexCommand))
                {
                    database.ExecuteNonQuery(command);
                }

                // Set all data to be UsingEntryID in the table.
                string mergetext1 = string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET {1} = {2}",
                                                  tableName, usingEntryID, usingEntryIDValue);
                using (DbCommand command = database.GetSqlStringCommand(mergetext1))
                {
                    database.AddInParameter(command, usingEntryIDValue, DbType.Boolean);
                    command.Parameters[usingEntryIDValue].Value = true;
                    database.ExecuteNonQuery(command);
                }
            }
        }

        #endregion
    }
}
