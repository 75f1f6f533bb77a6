namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// Upgrades the database for this version of the app
    /// </summary>
    public class Upgrade164 : DatabaseUpgrade
    {
        /// <summary>
        /// Initializes a new instance of the upgrade164 class
        /// </summary>
        public Upgrade164()
        {
        }

        /// <summary>
        /// Gets the version for this upgrade
        /// </summary>
        public override string Version
        {
            get { return "1.0.114.7234"; }
        }

        /// <summary>
        /// Deletes all tables in the database
        /// </summary>
        protected override void ExecDatabaseScripts()
        {
            // This drops every table in the local database, in the same way as Upgrade168, but it
            // is keyed to a different version.
            this.DeleteAllTablesInDatabase();
        }
    }
}
