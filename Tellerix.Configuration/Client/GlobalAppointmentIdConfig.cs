using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Configuration.Server;

namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// The GlobalAppointmentId configuration. Controls the version 1.5.177 to 1.5.243 upgrade.
    /// </summary>
    public sealed class GlobalAppointmentIdConfig : System.IDisposable
    {
        /// <summary>
        /// The GlobalAppointmentIdUpgradeIsNeeded name.
        /// </summary>
        public const string GlobalAppointmentIdFix = "GlobalAppointmentIdUpgradeIsNeeded";

        /// <summary>
        /// The GlobalAppointmentIdUpgradeProcessedMappings name.
        /// </summary>
        public const string GlobalAppointmentIdFixProcessedMappings = "GlobalAppointmentIdUpgradeProcessedMappings";

        /// <summary>
        /// The GlobalAppointmentIdUpgradeIsNeeded default value.
        /// </summary>
        public const bool GlobalAppointmentIdFixDefault = true;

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
        public GlobalAppointmentIdConfig()
        {
            this.databaseNameValueDatabasePersistence = new NameValueConfigurationDatabasePersistence(BootstrapConfiguration.Instance.ConfigurationTableName);
            this.registryNameValueDatabasePersistence = new NameValueConfigurationRegistryPersistence(BootstrapConfiguration.Instance.RegistryRootPath);
            this.compositeNameValueDatabasePersistence = new CompositeNameValueConfigurationPersistence(new INameValueConfigurationPersistence[] { this.registryNameValueDatabasePersistence, this.databaseNameValueDatabasePersistence }, this.databaseNameValueDatabasePersistence);
        }

        /// <summary>
        /// Are SyncedEventMappings all processed?
        /// </summary>
        /// <value>true if all SyncedEventMapping rows have been processed, false otherwise.</value>
        public bool SyncedEventMappingsAreProcessed
        {
            get
            {
                CheckObjectDisposed();

                // Once a value has been saved, the version check below is skipped for good.
                bool? fixNeeded = this.compositeNameValueDatabasePersistence.GetBoolean(GlobalAppointmentIdFixProcessedMappings);

                if (fixNeeded == null)
                {
                    DatabaseVersion factory = new DatabaseVersion();
                    ProductVersionInfo currentVersion = factory.GetCurrentDatabaseVersion();
                    ProductVersionInfo fixVersion = new ProductVersionInfo("1.5.177.00");
                    ProductVersionInfo initialDBVersion = new ProductVersionInfo("1.0.0.0");

                    // 1.5.177.00 is the version of the database right before we added GlobalAppointmentIdUpgradeProcessedMappings.
                    // If this is anything but 1.0.0.0 (which is the initial install version), we want to run the check for GlobalAppointmentIds.
                    fixNeeded = (!(currentVersion <= fixVersion) || !(currentVersion > initialDBVersion));
                }

                return fixNeeded.Value;
            }

            set
            {
                CheckObjectDisposed();
                // Saving any value here overrides the version-based default from then on.
                this.compositeNameValueDatabasePersistence.SaveBoolean(GlobalAppointmentIdFixProcessedMappings, value);
            }
        }

        /// <summary>
        /// Tests whether upgrade is needed (default is true)
        /// </summary>
        /// <returns>true if needed and ready to do upgrade, false otherwise.</returns>
        public bool IsFixNeeded()
        {
            CheckObjectDisposed();
            // Unlike the processed-mappings flag, a missing value here takes the plain default of
            // true, with no version check.
            bool? fixNeeded = this.compositeNameValueDatabasePersistence.GetBoolean(GlobalAppointmentIdFix);

            if (fixNeeded == null)
            {
                fixNeeded = GlobalAppointmentIdFixDefault;
            }

            ConfigurationProvider provider = new ConfigurationProvider();

            // No need to run if the sync for this type is not running.
            if (provider.ContainsEntityType(TellerixOlEntityType.Event))
            {
                // The configuration is disposable, so it is released even when returning early.
                using (ITellerixSyncEntityConfiguration syncConfig = provider.GetTellerixSyncEntityConfiguration(TellerixOlEntityType.Event))
                {
                    if (syncConfig.SyncDirection == SyncDirection.None)
                    {
                        return false;
                    }
                }

                using (ILocalAdvancedOptionsConfigurationSetter localAdvCfg = provider.GetLocalAdvancedOptionsConfigurationSetter())
                {
                    IOLSyncFolderConfiguration syncFolder = localAdvCfg.GetClientSyncFolder(TellerixOlEntityType.Event);
                    // Without a client appointment folder there is nothing to upgrade, even when
                    // sync is enabled.
                    if (syncFolder == null)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // This client has no reason to run the upgrade, kill it now.
                return false;
            }

            // The stored flag or the default is returned only when appointment sync is present,
            // not disabled, and has a folder.
            return (bool)fixNeeded;
        }

        /// <summary>
        /// Set by Upgrade when fix is not needed
        /// </summary>
        /// <param name="fix">bool: true if needed, false if completed or not needed</param>
        public void SetFixNeeded(bool fix)
        {
            CheckObjectDisposed();
            this.compositeNameValueDatabasePersistence.SaveBoolean(GlobalAppointmentIdFix, fix);
        }

        /// <summary>
        /// Cleans up database connection.
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls are no-ops on the database store because it is nulled.
            if (this.databaseNameValueDatabasePersistence != null)
            {
                this.databaseNameValueDatabasePersistence.Dispose();
                this.databaseNameValueDatabasePersistence = null;
            }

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
                throw new System.ObjectDisposedException("GlobalAppointmentIdConfig");
            }
        }
    }
}
