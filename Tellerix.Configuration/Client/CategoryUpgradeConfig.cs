using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// Controls upgrading from 1.5.243.00 and vice versa.
    /// Defaults to true (true = needed)
    /// </summary>
    public sealed class CategoryUpgradeConfig : System.IDisposable
    {
        /// <summary>
        /// The CategoryUpgradeIsNeeded name.
        /// </summary>
        public const string CategoryUpgrade = "CategoryUpgradeIsNeeded";

        /// <summary>
        /// The CategoryUpgradeIsNeeded default value.
        /// </summary>
        public const bool CategoryUpgradeDefault = true;

        /// <summary>
        /// Lookups go through this composite. The registry store is listed ahead of the database
        /// store, and the database store is also passed on its own.
        /// </summary>
        private readonly INameValueConfigurationPersistence compositeNameValueDatabasePersistence;

        private readonly INameValueConfigurationPersistence registryNameValueDatabasePersistence;

        /// <summary>
        /// The NameValueConfigurationDatabasePersistence used to persist and retrieve configurations.
        /// Nulls on Dispose.
        /// </summary>
        private NameValueConfigurationDatabasePersistence databaseNameValueDatabasePersistence;

        /// <summary>
        /// Set to true when this object is disposed.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Initializes persistence.
        /// </summary>
        public CategoryUpgradeConfig()
        {
            // Only the database store is disposable here, which is why it alone is kept as a
            // concrete type and released in Dispose.
            this.databaseNameValueDatabasePersistence = new NameValueConfigurationDatabasePersistence(BootstrapConfiguration.Instance.ConfigurationTableName);
            this.registryNameValueDatabasePersistence = new NameValueConfigurationRegistryPersistence(BootstrapConfiguration.Instance.RegistryRootPath);
            this.compositeNameValueDatabasePersistence = new CompositeNameValueConfigurationPersistence(new INameValueConfigurationPersistence[] { this.registryNameValueDatabasePersistence, this.databaseNameValueDatabasePersistence }, this.databaseNameValueDatabasePersistence);
        }

        /// <summary>
        /// Tests whether upgrade is needed (default is true)
        /// </summary>
        /// <returns>true if needed and ready to do upgrade, false otherwise.</returns>
        public bool IsFixNeeded()
        {
            // A missing flag counts as needed. A fresh or never-marked install therefore reports
            // true until SetFixNeeded(false) is saved.
            return this.compositeNameValueDatabasePersistence.GetBoolean(CategoryUpgrade) ?? CategoryUpgradeDefault;
        }

        /// <summary>
        /// Set by Upgrade when fix is not needed
        /// </summary>
        /// <param name="fix">bool: true if needed, false if completed or not needed</param>
        public void SetFixNeeded(bool fix)
        {
            this.CheckObjectDisposed();
            // The flag is written through the composite, so later IsFixNeeded calls read this
            // value instead of the default.
            this.compositeNameValueDatabasePersistence.SaveBoolean(CategoryUpgrade, fix);
        }

        /// <summary>
        /// Cleans up database connection.
        /// </summary>
        public void Dispose()
        {
            // Disposing twice is harmless because the field is nulled after the first call.
            if(this.databaseNameValueDatabasePersistence != null)
            {
                this.databaseNameValueDatabasePersistence.Dispose();
                this.databaseNameValueDatabasePersistence = null;
            }

            // After this, SetFixNeeded throws ObjectDisposedException.
            this.disposed = true;
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Checks whether this object has been disposed.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (this.disposed)
            {
                throw new System.ObjectDisposedException("CategoryUpgradeConfig");
            }
        }
    }
}
