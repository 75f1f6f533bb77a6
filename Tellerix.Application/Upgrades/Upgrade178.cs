/*
 * Adds four recurrence-tracking columns to the OutlookHistoryEvent table of the SQLite database:
 * two BLOB hash columns, a DATE column and an INT column. Each column gets its own ALTER TABLE
 * statement in its own try block. A SQLiteException from one statement is logged, and the
 * remaining columns are still attempted. This lets a rerun over a partly upgraded table carry on.
 * If the table is absent, the method returns before any statement runs.
 */
using System;
using System.Data.Common;
using System.Globalization;
using Tellerix.Util.Common;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Application.Upgrades
{
    public class Upgrade178 : DatabaseUpgrade
    {
        #region constants

        /// <summary>
        /// Used both to build every ALTER TABLE statement and in the log message when the table is
        /// missing.
        /// </summary>
        public const   string TableName = "OutlookHistoryEvent";

        #endregion

        // For best practice and to make object initialization deterministic, always have
        // at least one default constructor for Upgrade implementation classes
        public Upgrade178()
        {

        }

        // Put the upgrade's "cumulative version number" here
        public override string Version
        {
            get { return "1.7.100.00"; }
        }

        public override bool MajorUpgrade
        {
            get { return true; }
        }

        protected override void ExecDatabaseScripts()
        {
            // The SQLite-specific type is needed for TableExists; the statements themselves run
            // through the general Database object.
            SQLiteDatabase databaseCon = Database as SQLiteDatabase;
            ErrorCheck.Assert(databaseCon != null, "Database is not SQLite");

            // No table means no columns to add, so the method logs and exits quietly instead of
            // letting the ALTER statements fail.
            if (!databaseCon.TableExists(TableName))
            {
                Logger.InfoFormat("Table {0} not found; exiting upgrade script.", TableName);
                return;
            }
            
            //add RecurrenceBlobHash column
            string query = string.Format(CultureInfo.InvariantCulture, 
                                          "ALTER TABLE {0} ADD {1} BLOB", 
                                          TableName, 
                                          "RecurrenceBlobHash");
            // Each column has its own try block so one failure does not skip the rest: if
            // RecurrenceBlobHash already exists from an earlier run, this ALTER throws, the
            // message is logged, and RecurrenceCriticalChangeHash is still added.
            try
            {
                using (DbCommand cmd = Database.GetSqlStringCommand(query))
                {
                    Database.ExecuteNonQuery(cmd);
                }
            }
            catch (System.Data.SQLite.SQLiteException)
            {
                // This message is written for any SQLiteException raised by the statement, not
                // only for a column that already exists.
                Logger.InfoFormat("Could not add column {0}, as this was already there in table", "RecurrenceBlobHash");
            }
            
            //add RecurrenceCriticalChangeHash column
            query = string.Format(CultureInfo.InvariantCulture, 
                                  "ALTER TABLE {0} ADD {1} BLOB", 
                                  TableName, 
                                  "RecurrenceCriticalChangeHash");
            try
            {
                using (DbCommand cmd = Database.GetSqlStringCommand(query))
                {
                    Database.ExecuteNonQuery(cmd);
                }
            }
            catch (System.Data.SQLite.SQLiteException)
            {
                Logger.InfoFormat("Could not add column {0}, as this was already there in table", "RecurrenceCriticalChangeHash");
            }
            
            //add RecurrenceNextSyncDate column
            query = string.Format(CultureInfo.InvariantCulture,
                                  "ALTER TABLE {0} ADD {1} DATE", 
                                  TableName, 
                                  "RecurrenceNextSyncDate");
            // In SQLite a column declared DATE gets NUMERIC affinity; no separate date storage
            // type exists.
            try
            {
                using (DbCommand cmd = Database.GetSqlStringCommand(query))
                {
                    Database.ExecuteNonQuery(cmd);
                }
            }
            catch (System.Data.SQLite.SQLiteException)
            {
                Logger.InfoFormat("Could not add column {0}, as this was already there in table", "RecurrenceNextSyncDate");
            }
            
            //add RecurrenceOccurencesSynced column
            query = string.Format(CultureInfo.InvariantCulture,
                                      "ALTER TABLE {0} ADD {1} INT", 
                                      TableName, 
                                      "RecurrenceOccurencesSynced");
            // The INT declaration gives this column INTEGER affinity in SQLite.
            try
            {
                using (DbCommand cmd = Database.GetSqlStringCommand(query))
                {
                    Database.ExecuteNonQuery(cmd);
                }
            }
            catch (System.Data.SQLite.SQLiteException)
            {
                Logger.InfoFormat("Could not add column {0}, as this was already there in table", "RecurrenceOccurencesSynced");
            }
        }
    }
}
