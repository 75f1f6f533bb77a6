/*
 * Hands out configuration objects. When bootstrap configuration names an email client settings
 * file, server-side settings come from one cached XML persistence shared by the whole process;
 * otherwise they come from the objects' parameterless constructors. Local settings are always new
 * instances, each opening its own stores, and the caller is responsible for disposing those that
 * are disposable. The cache lives in a static field, so clearing it or setting the bootstrap
 * CleanCache flag affects every provider instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Transactions;
using Tellerix.Common.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;

namespace Tellerix.Configuration
{
    public sealed class ConfigurationProvider
    {
        /// <summary>
        /// Shared by all instances; GetEmailClientConfigXmlPersistence builds it lazily and
        /// ClearEmailClientConfigXmlCache resets it to null, after which the next request builds a
        /// fresh persistence from the file path.
        /// </summary>
        private static EmailClientConfigXmlPersistence emailClientConfigXmlCache;

        public static void ClearEmailClientConfigXmlCache()
        {
            emailClientConfigXmlCache = null;
        }

        #region Server Settings

        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static ,as it may access state later")]
        public ITellerixAdminOptionsConfiguration GetTellerixAdminOptionsConfiguration()
        {
            // A non-null XML persistence takes priority; the getter and setter methods build the
            // same class either way.
            var xmlPersistence = GetEmailClientConfigXmlPersistence();
            if (xmlPersistence != null)
            {
                return new TellerixAdminOptionsConfiguration(xmlPersistence);
            }

            return new TellerixAdminOptionsConfiguration();
        }

        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static ,as it may access state later")]
        public ITellerixAdminOptionsConfigurationSetter GetTellerixAdminOptionsConfigurationSetter()
        {
            var xmlPersistence = GetEmailClientConfigXmlPersistence();
            if (xmlPersistence != null)
            {
                return new TellerixAdminOptionsConfiguration(xmlPersistence);
            }

            return new TellerixAdminOptionsConfiguration();
        }

        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static, as it may access state later")]
        public ITellerixSyncEntityConfiguration GetTellerixSyncEntityConfiguration(TellerixOlEntityType syncEntityType)
        {
            var xmlPersistence = GetEmailClientConfigXmlPersistence();
            if (xmlPersistence != null)
            {
                return new SyncEntityConfiguration(syncEntityType, xmlPersistence);
            }

            return new SyncEntityConfiguration(syncEntityType);
        }

        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static ,as it may access state later")]
        public bool ContainsEntityType(TellerixOlEntityType entityType)
        {
            var xmlPersistence = GetEmailClientConfigXmlPersistence();
            if (xmlPersistence != null)
            {
                // With an XML file configured, the answer comes only from it; otherwise a
                // short-lived database persistence is opened and disposed for this one check.
                return xmlPersistence.ContainsEntityType(entityType);
            }

            using (var syncEntityPersistence = new SyncEntityConfigurationDatabasePersistence())
            {
                return syncEntityPersistence.ContainsEntityType(entityType);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static, becaues it may access state later.")]
        public void DeleteServerDownloadedConfiguration()
        {
            // Required joins an ambient transaction if one exists or starts one. If either
            // deletion throws, Complete is never reached and disposing the scope aborts, so
            // resources enlisted in it roll back both deletions together.
            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                using (var syncEntityPersistence = new SyncEntityConfigurationDatabasePersistence())
                {
                    syncEntityPersistence.DeleteConfigurations();
                }

                using (var databasePersistence = new TellerixAdminOptionsConfiguration())
                {
                    databasePersistence.DeleteConfigurations();
                }


                ts.Complete();
            }
        }


        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static ,as it may access state later")]
        public ITellerixLogOnConfiguration GetTellerixLogOnConfiguration(bool snapshot)
        {
            // Snapshot callers get the cached variant; the setter method below always returns the
            // non-cached class.
            if (snapshot)
            {
                return new TellerixCachedLogOnConfiguration();
            }

            return new TellerixLogOnConfiguration();
        }

        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static ,as it may access state later")]
        public ITellerixLogOnConfigurationSetter GetTellerixLogOnConfigurationSetter()
        {
            return new TellerixLogOnConfiguration();
        }

        #endregion

        #region Local Settings

        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static, becaues it may access state later.")]
        public MessageClassConfig GetMessageClassConfig()
        {
            // Each call builds a new MessageClassConfig with its own database store, and the
            // caller must dispose it.
            return new MessageClassConfig();
        }


        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static, becaues it may access state later.")]
        public ILocalAdvancedOptionsConfigurationSetter GetLocalAdvancedOptionsConfigurationSetter()
        {
            return new LocalAdvancedOptionsConfiguration();
        }

        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static, becaues it may access state later.")]
        public ILocalUserInterfaceOptionsConfigurationSetter GetLocalUserInterfaceOptionsConfigurationSetter()
        {
            // Returns a new disposable instance on each call.
            return new LocalUserInterfaceOptionsConfiguration();
        }

        #endregion

        #region Helper functions

        private static EmailClientConfigXmlPersistence GetEmailClientConfigXmlPersistence()
        {
            // An empty or null file setting returns null, sending callers to their fallback
            // constructors.
            var emailClientSettingXmlFile = BootstrapConfiguration.Instance.EmailClientSettingXmlFile;
            if (!String.IsNullOrEmpty(emailClientSettingXmlFile))
            {
                // CleanCache forces one rebuild: the cache is dropped and the flag is cleared, so
                // later calls reuse the new instance.
                if (BootstrapConfiguration.Instance.CleanCache)
                {
                    ClearEmailClientConfigXmlCache();
                    BootstrapConfiguration.Instance.CleanCache = false;
                }

                // The cache holds a single instance and is not keyed by path, so a changed file
                // setting takes effect only after the cache is cleared.
                if (emailClientConfigXmlCache == null)
                {
                    emailClientConfigXmlCache = new EmailClientConfigXmlPersistence(emailClientSettingXmlFile);
                }

                return emailClientConfigXmlCache;
            }
            return null;
        }

        #endregion
    }
}
