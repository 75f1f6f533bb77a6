/*
 * Remembers, for each TellerixOlEntityType value, whether a message class fix is needed, storing
 * one boolean per entity type under a key built from a fixed prefix and the enum value. It sets up
 * the same registry, database and composite stores as the user interface options class and reads
 * and writes only through the composite. After Dispose, every public method throws
 * ObjectDisposedException.
 */
using System;
using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Client
{
    public sealed class MessageClassConfig : IDisposable
    {
        /// <summary>
        /// Public so callers can see the answer IsFixNeeded gives for an entity type with no stored
        /// flag.
        /// </summary>
        public const bool DefaultMessageClassFix = false;
        private const string MessageClassFixPrefix = "MessageClassFixIsNeeded";
        private readonly INameValueConfigurationPersistence compositeNameValueDatabasePersistence;
        private readonly NameValueConfigurationDatabasePersistence databaseNameValueDatabasePersistence;
        private readonly INameValueConfigurationPersistence registryNameValueDatabasePersistence;

        #region Private Instance Fields

        private bool disposed;

        #endregion

        #region Public Constructors

        public MessageClassConfig()
        {
            databaseNameValueDatabasePersistence =
            new NameValueConfigurationDatabasePersistence(
            BootstrapConfiguration.Instance.ConfigurationTableName);
            registryNameValueDatabasePersistence =
            new NameValueConfigurationRegistryPersistence(BootstrapConfiguration.Instance.RegistryRootPath);

            compositeNameValueDatabasePersistence =
            new CompositeNameValueConfigurationPersistence(
            new[] { registryNameValueDatabasePersistence, databaseNameValueDatabasePersistence },
            databaseNameValueDatabasePersistence);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A missing flag reads as DefaultMessageClassFix, so entity types never marked report that
        /// no fix is needed.
        /// </summary>
        public bool IsFixNeeded(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();
            return
            compositeNameValueDatabasePersistence.GetBoolean(
            GenerateMessageClassFixIdentifier(syncEntityType)) ??
            DefaultMessageClassFix;
        }

        public void SetFixNeeded(TellerixOlEntityType syncEntityType, bool fix)
        {
            CheckObjectDisposed();
            compositeNameValueDatabasePersistence.SaveBoolean(GenerateMessageClassFixIdentifier(syncEntityType), fix);
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            if (databaseNameValueDatabasePersistence != null)
            {
                databaseNameValueDatabasePersistence.Dispose();
            }

            disposed = true;
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Helper Member Functions

        /// <summary>
        /// Concatenating an enum calls its ToString, which gives the member name, or the number for
        /// an undefined value; renaming an enum member therefore changes the key and loses its
        /// stored flag.
        /// </summary>
        private static string GenerateMessageClassFixIdentifier(TellerixOlEntityType syncEntityType)
        {
            return MessageClassFixPrefix + syncEntityType;
        }

        private void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("MessageClassConfig");
            }
        }

        #endregion
    }
}
