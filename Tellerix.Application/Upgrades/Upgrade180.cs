using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// Upgrades the database to 2.0.
    /// The database schema has changed in 2.0 and we need to create new columns
    /// in the tables as well as drop some obsolete tables.
    /// </summary>
    public class Upgrade180 : DatabaseUpgrade
    {
        /// <summary>
        /// Name of the tellerix replication event recurrence exception table
        /// </summary>
        private const string TellerixReplicationEventRecurrenceExceptionTableName = "TellerixReplicationEVENTRECURRENCEEXCEPTION";
        /// <summary>
        /// Name of the tellerix history event recurrence modify exception table
        /// </summary>
        private const string TellerixHistoryEventRecurrenceModifyException = "TellerixHistoryEVENTRECURRENCEMODIFYEXCEPTION";
        /// <summary>
        /// Name of the tellerix history event recurrence exception table
        /// </summary>
        private const string TellerixHistoryEventRecurrenceException = "TellerixHistoryEVENTRECURRENCEEXCEPTION";

        /// <summary>
        /// These obsolete tables are dropped one at a time, so a failure on one still lets the
        /// others be tried.
        /// </summary>
        private static string[] tableNames = new string[] {TellerixReplicationEventRecurrenceExceptionTableName, TellerixHistoryEventRecurrenceModifyException, TellerixHistoryEventRecurrenceException};

        /// <summary>
        /// Name of the outlook history event table
        /// </summary>
        private const string OutlookHistoryEventTableName = "OutlookHistoryEvent";

        /// <summary>
        /// Event history table name
        /// </summary>
        private const string TellerixHistoryEventTableName = "TellerixHistoryEVENT";

        /// <summary>
        /// Task history event table name
        /// </summary>
        private const string TellerixHistoryTaskTableName = "TellerixHistoryTASK";

        /// <summary>
        /// Contact history event table name
        /// </summary>
        private const string TellerixHistoryContactTableName = "TellerixHistoryCONTACT";

        /// <summary>
        /// Association queue item history table name
        /// </summary>
        private const string TellerixHistoryAQITableName = "TellerixHistoryASSOCIATIONQUEUEITEM";

        /// <summary>
        /// Account history event table name
        /// </summary>
        private const string TellerixHistoryAccountTableName = "TellerixHistoryACCOUNT";


        /// <summary>
        /// name of new field
        /// </summary>
        private const string TellerixHistoryCriticalChangeHashFieldName = "CriticalChangeHash";

        /// <summary>
        /// name of new field
        /// </summary>
        private const string TellerixHistoryTellerixEndDateFieldName = "TellerixEndDate";

        /// <summary>
        /// Every table in this list gets the CriticalChangeHash and TellerixEndDate columns if the
        /// table exists.
        /// </summary>
        private static string[] historyTableNames = new string[] { TellerixHistoryEventTableName, TellerixHistoryTaskTableName, TellerixHistoryContactTableName, TellerixHistoryAQITableName, TellerixHistoryAccountTableName };

        #region IUpgrade Members

        /// <summary>
        /// Version that is being fixed
        /// </summary>
        public override string Version
        {
            get
            {
                return "2.0.0.0";
            }
        }

        /// <summary>
        /// Is this a major database upgrade (cannot use same database during upgrade)
        /// </summary>
        public override bool MajorUpgrade
        {
            get
            {
                // Returning true marks this upgrade as one that cannot share the database while it
                // runs.
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Execute the necessary upgrade scripts, and only those, to upgrade this database.
        /// </summary>
        protected override void ExecDatabaseScripts()
        {
            SQLiteDatabase database = Database as SQLiteDatabase;
            ErrorCheck.Assert(database != null, "Database is not SQLite");

            foreach( string table in tableNames)
            {
                // IF EXISTS lets a database that never had the table pass without an error.
                string dropTable = string.Format(CultureInfo.InvariantCulture,
                                                  "DROP TABLE IF EXISTS {0}", table);
                try
                {
                    using (DbCommand dropCommand = Database.GetSqlStringCommand(dropTable))
                    {
                        Database.ExecuteNonQuery(dropCommand);
                    }
                }
                catch (SQLiteException)
                {
                    // A failed drop is only logged, and the upgrade goes on to the column changes.
                    Logger.InfoFormat("Could not drop table {0}", table);
                }
            }

            // A missing history table is skipped, not created; only existing tables get the new
            // columns.
            if (database.TableExists(OutlookHistoryEventTableName))
            {
                // SQLite has no ADD COLUMN IF NOT EXISTS, so each add is tried and the error from
                // an existing column is caught. This lets the upgrade run again on a database that
                // already has the columns.
                string addColumn = string.Format(CultureInfo.InvariantCulture, 
                                                 "ALTER TABLE {0} ADD {1} INT", 
                                                 OutlookHistoryEventTableName,
                                                 "RecurrenceEndKind");

                // Each column has its own try block, so one existing column does not stop the next
                // from being added.
                try
                {
                    using (DbCommand createCommand = database.GetSqlStringCommand(addColumn))
                    {
                        database.ExecuteNonQuery(createCommand);
                    } 
                }
                catch (SQLiteException)
                {
                    Logger.InfoFormat("Could not add column {0} as " 
                        + "this was already in the table", 
                        "RecurrenceEndKind");
                }

                addColumn = string.Format(CultureInfo.InvariantCulture, 
                                          "ALTER TABLE {0} ADD {1} DATE", 
                                          OutlookHistoryEventTableName,
                                          "RecurrenceEndDateOnly");

                try
                {
                    using (DbCommand createCommand = database.GetSqlStringCommand(addColumn))
                    {
                        database.ExecuteNonQuery(createCommand);
                    } 
                }
                catch (SQLiteException)
                {
                    Logger.InfoFormat("Could not add column {0} as " 
                        + "this was already in the table", 
                        "RecurrenceEndDateOnly");
                }

                addColumn = string.Format(CultureInfo.InvariantCulture, 
                                          "ALTER TABLE {0} ADD {1} DATE", 
                                          OutlookHistoryEventTableName,
                                          "RecurrenceEndDateOnlyInTellerix");

                try
                {
                    using (DbCommand createCommand = database.GetSqlStringCommand(addColumn))
                    {
                        database.ExecuteNonQuery(createCommand);
                    } 
                }
                catch (SQLiteException)
                {
                    Logger.InfoFormat("Could not add column {0} as " 
                        + "this was already in the table", 
                        "RecurrenceEndDateOnlyInTellerix");
                }
            }

            foreach (string tableName in historyTableNames)
            {
                // The two columns are added to each history table independently, and a failure on
                // either one is only logged.
                if (database.TableExists(tableName))
                {
                    string addColumn = string.Format(CultureInfo.InvariantCulture,
                                                     "ALTER TABLE {0} ADD {1} BLOB", 
                                                     tableName,
                                                     TellerixHistoryCriticalChangeHashFieldName);

                    try
                    {
                        using (DbCommand createCommand = Database.GetSqlStringCommand(addColumn))
                        {
                            Database.ExecuteNonQuery(createCommand);
                        }
                    }
                    catch (SQLiteException)
                    {
                        Logger.InfoFormat(
                            "Could not alter table {0}",
                            tableName);
                    }

                    addColumn = string.Format(CultureInfo.InvariantCulture,
                                              "ALTER TABLE {0} ADD {1} DATE",
                                              tableName,
                                              TellerixHistoryTellerixEndDateFieldName);

                    try
                    {
                        using (DbCommand createCommand = Database.GetSqlStringCommand(addColumn))
                        {
                            Database.ExecuteNonQuery(createCommand);
                        }
                    }
                    catch (SQLiteException)
                    {
                        Logger.InfoFormat(
                            "Could not alter table {0}",
                            tableName);
                    }
                }
            }
        }
    }
}
