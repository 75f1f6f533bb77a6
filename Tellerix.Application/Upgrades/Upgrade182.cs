using System;
using System.Data.Common;
using System.Globalization;
using Tellerix.Util.Common;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Application.Upgrades
{ 
    /// <summary>
    /// Adds the column that tracks the number of occurences of recurring events
    /// to the Outlook history event table.
    /// </summary>
    public class Upgrade182 : DatabaseUpgrade
    {
        #region constants

        private const string OutlookHistoryEventTableName = "OutlookHistoryEvent";

        #endregion
        
        // For best practice and to make object initialization deterministic, always have
        // at least one default constructor for Upgrade implementation classes
        public Upgrade182()
        {
            
        }

        // Put the upgrade's "cumulative version number" here
        public override string Version
        {
            get { return "2.1.0.0"; }
        }

        public override bool MajorUpgrade
        {
            get { return true; }
        }

        protected override void ExecDatabaseScripts()
        {
            SQLiteDatabase databaseCon = Database as SQLiteDatabase;
            ErrorCheck.Assert(databaseCon != null, "Database is not SQLite");

            // When the table is missing, the upgrade does nothing and still completes.
            if (databaseCon.TableExists(OutlookHistoryEventTableName))
            {
                // This column is separate from RecurrenceOccurencesSynced, which was added by
                // Upgrade178.
                string query = string.Format(CultureInfo.InvariantCulture, 
                                             "ALTER TABLE {0} ADD {1} INT", 
                                             OutlookHistoryEventTableName, 
                                             "RecurrenceOccurences");
                // A second run fails because the column already exists; catching the error keeps
                // the upgrade repeatable.
                try
                {
                    using (DbCommand cmd = Database.GetSqlStringCommand(query))
                    {
                        Database.ExecuteNonQuery(cmd);
                    }
                }
                catch (System.Data.SQLite.SQLiteException)
                {
                    // Every SQLiteException is logged as an existing column, including errors with
                    // other causes.
                    Logger.InfoFormat("Could not add column {0} as this was already in the table", "RecurrenceOccurences");
                }
            }
        }
    }
}
