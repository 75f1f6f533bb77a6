namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// Upgrades the database for this version of the app
    /// </summary>
    public class Upgrade168 : DatabaseUpgrade
    {
        /// <summary>
        /// Initializes a new instance of the Upgrade168 class
        /// </summary>
        public Upgrade168()
        {
        }

        /// <summary>
        /// Gets the version for this upgrade
        /// </summary>
        public override string Version
        {
            get { return "1.2.148.00"; }
        }

        /// <summary>
        /// Deletes all tables in the database
        /// </summary>
        protected override void ExecDatabaseScripts()
        {
            // This removes every table and all local data they hold. The versions listed here
            // decide which installs it runs for.
            this.DeleteAllTablesInDatabase();
        }
    }
}
