/*
 * Makes sure the configuration table holds a row named "Contact.Resync" with the value true, using
 * one parameterized INSERT OR REPLACE statement, and leaves the database untouched if that table
 * does not exist.
 */
using System;
using System.Globalization;
using System.Data.Common;
using Tellerix.Util.DB.SqlLite;
using Tellerix.Util.Common;

namespace Tellerix.Application.Upgrades
{
    // Bug fix upgrade: Turn on Contact.Resync
    public class Upgrade166Patch : DatabaseUpgrade
    {
        public Upgrade166Patch()
        {
           
        }


        // Put the upgrade's "cumulative version number" here
        public override string Version
        {
            get { return "1.2.145.00"; }
        }

        protected override void ExecDatabaseScripts()
        {
            string configurationTableName = Tellerix.Common.Configuration.BootstrapConfiguration.Instance.ConfigurationTableName;

            // Fix up parameters
            string name = "@contactResync";
            string value = "@flag";

            // The parameter names go into the SQL text, not their values, so with table name T the
            // text becomes "INSERT OR REPLACE INTO T (name,value) VALUES(@contactResync,@flag)";
            // in SQLite the REPLACE part overwrites an existing row only when the new row breaks a
            // uniqueness constraint.
            string query =
                string.Format(CultureInfo.InvariantCulture, "INSERT OR REPLACE INTO {0} ({1},{2}) VALUES({3},{4})",
                    configurationTableName, "name", "value", name, value);

            // The cast is needed because only the SQLite wrapper offers TableExists.
            SQLiteDatabase sqlDb = Database as SQLiteDatabase;
            ErrorCheck.Assert(sqlDb != null, "Database is not SQLite");

            // A missing table means there is nothing to set, so the method logs and returns
            // without error.
            if (!sqlDb.TableExists(configurationTableName))
            {
                Logger.InfoFormat("Table {0} not found; exiting upgrade script.", configurationTableName);
                return;
            }

            // Prepare the command
            using (DbCommand cmd = Database.GetSqlStringCommand(query))
            {
                Database.AddInParameter(cmd, name, System.Data.DbType.String);
                Database.AddInParameter(cmd, value, System.Data.DbType.Boolean);

                // The values are bound after the parameters are added, looked up by the same names
                // used in the query text.
                cmd.Parameters[name].Value = @"Contact.Resync";
                cmd.Parameters[value].Value = true;

                // Execute DB stmt.
                Database.ExecuteNonQuery(cmd);
            }
        }
    }
}
