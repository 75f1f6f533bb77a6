using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Tellerix.Common.Factories;
using Tellerix.Synchronization;
using Tellerix.Util.Common;
using Tellerix.Util.DB;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// Defines part of a database upgrade that is normally done at the DatabaseHelper level.
    /// </summary>
    public abstract class DatabaseUpgrade : CancelableOperation, IUpgrade
    {
        /// <summary>
        ///  Fires when this upgrade is starting
        /// </summary>
        public event EventHandler<EventArgs> UpgradeStartedEvent;

        /// <summary>
        ///  Fires when this upgrade is finished
        /// </summary>
        public event EventHandler<EventArgs> UpgradeFinishedEvent;
        /// <summary>
        /// Version that this database fixes
        /// </summary>
        public abstract string Version
        {
            get;
        }

        /// <summary>
        /// Does this upgrade need to apply?
        /// </summary>
        public bool NeedUpgrade
        {
            get
            {
                // Always false here, and the property is not virtual, so subclasses cannot change
                // it; whether a subclass runs is decided outside this class.
                return false;
            }
        }

        /// <summary>
        /// Is this a major database upgrade (cannot use same database during upgrade)
        /// </summary>
        public virtual bool MajorUpgrade
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Return the precedence of the upgrade
        /// </summary>
        public UpgradePrecedence UpgradePrecedence
        {
            get
            {
                return UpgradePrecedence.Async;
            }
        }

        /// <summary>
        /// The logger
        /// </summary>
        protected log4net.ILog Logger
        {
            get;
            set;
        }

        /// <summary>
        /// The database to upgrade
        /// </summary>
        protected Database Database
        {
            get;
            set;
        }

        /// <summary>
        /// Create the upgrade
        /// </summary>
        protected DatabaseUpgrade()
        {
            Logger = LoggerFactory.GetLogger(LoggerType.OutlookSession);

            // The database is fetched once at construction, so every script of an upgrade acts on
            // this same instance.
            Database = DatabaseFactory.GetInitializedDatabase();
        }

        /// <summary>
        /// Runs the database scripts of this upgrade, raising the started and finished events around them.
        /// </summary>
        /// <param name="syncApplication">The sync application to use when needed</param>
        /// <param name="syncManager">The sync manager to use when needed</param>
        public void Run(SyncApplication syncApplication, SyncManager syncManager)
        {
            if (this.UpgradeStartedEvent != null)
            {
                this.UpgradeStartedEvent(this, EventArgs.Empty);
            }

            // The finished event is raised only if the scripts return normally; an exception from
            // ExecDatabaseScripts skips it.
            this.Logger.DebugFormat(CultureInfo.InvariantCulture
                                    , "Executing database upgrade script for version: {0}", Version);

            // Subclasses supply the actual schema changes; this method only brackets them with the
            // events and the log line.
            this.ExecDatabaseScripts();

            if (this.UpgradeFinishedEvent != null)
            {
                this.UpgradeFinishedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Performs the operation of cancel for this DatabaseUpgrade operation
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
        }

        /// <summary>
        /// Removes all user tables from the database.
        /// Sqllite only.
        /// </summary>
        protected void DeleteAllTablesInDatabase()
        {
            SQLiteDatabase database = Database as SQLiteDatabase;
            // Only SQLite is supported, because the table list is read from sqlite_master and
            // sqlite_temp_master.
            ErrorCheck.Assert(database != null, "Database is not sqllite");

            Logger.Info("DELETING ALL TABLES");
            // Names are gathered first and dropped afterwards, so no table is dropped while the
            // reader over sqlite_master is still open.
            List<string> list = new List<string>();
            // Both the main and the temp schema are listed, so temporary tables are dropped too.
            using (DbCommand sqlStringCommand = database.GetSqlStringCommand("SELECT name FROM " +
                " (SELECT * FROM sqlite_master UNION ALL SELECT * FROM sqlite_temp_master) WHERE" +
                " type='table' AND substr(name, 1, 7) <> 'sqlite_' ORDER BY name"))
            {
                using (IDataReader reader = database.ExecuteReader(sqlStringCommand))
                {
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(0));
                    }
                }
            }

            // An empty database yields an empty list, and nothing is dropped.
            foreach (string tableName in list)
            {
                database.DropTable(tableName);
            }
            Logger.Info("DELETED ALL TABLES");
        }

        /// <summary>
        /// Each database upgrade can execute it's own scripts.
        /// </summary>
        protected abstract void ExecDatabaseScripts();
    }
}
