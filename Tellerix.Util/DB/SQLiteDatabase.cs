/*
 * SQLite flavour of Database that supplies the SQLite provider factory and adds two table helpers.
 * TableExists counts matching rows of sqlite_master through a bound parameter, and DropTable
 * removes a table only if it is present.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Tellerix.Util.DB.Instrumentation;

namespace Tellerix.Util.DB.SqlLite
{
    /// <summary>A <see cref="Database"/> over one SQLite file.</summary>
    public class SQLiteDatabase : Database
    {
        public SQLiteDatabase(string connectionString, IDataInstrumentationProvider instrumentationProvider)
            : base(connectionString, SQLiteFactory.Instance, instrumentationProvider)
        {
        }

        public bool TableExists(string tableName)
        {
            using (DbCommand command = GetSqlStringCommand("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@name"))
            {
                AddInParameter(command, "@name", DbType.String);
                command.Parameters["@name"].Value = tableName;
                return Convert.ToInt64(ExecuteScalar(command)) > 0;
            }
        }

        public void DropTable(string tableName)
        {
            // The name is quoted as an identifier, with any double quote inside it doubled, so a"b
            // becomes "a""b"; IF EXISTS makes a missing table no error.
            using (DbCommand command = GetSqlStringCommand("DROP TABLE IF EXISTS \"" + tableName.Replace("\"", "\"\"") + "\""))
                ExecuteNonQuery(command);
        }
    }
}
