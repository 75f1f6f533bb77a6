using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using Tellerix.Common.Configuration;
using Tellerix.Util.Common;
using Tellerix.Configuration.Client;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// Implementation of <see cref="ITellerixSyncEntityConfiguration" /> which determines
    /// synchronization settings for a single entity, using data persisted in the database.
    /// 
    /// This class is immutable.
    /// </summary>
    internal sealed class SyncEntityConfiguration : ITellerixSyncEntityConfiguration, ITellerixServerSyncEntityConfiguration, IDisposable
    {
        private const SyncDirection DefaultSyncDirectionValue = SyncDirection.Export;

        private const ConflictResolutionType DefaultConflictResolutionOptionValue = ConflictResolutionType.MostRecent;

        private static readonly object lockObject = new object();

        /// <summary>
        /// The entity type that this configuration object deals with
        /// </summary>
        private readonly TellerixOlEntityType syncEntityType;

        /// <summary>
        /// Persistence for this configuration.
        /// </summary>
        private readonly ISyncEntityConfigurationPersistence syncEntityConfigPersistence;

        /// <summary>
        /// Whether we should dispose our database persistence (created in default constructor).
        /// </summary>
        private readonly bool disposeDatabasePersistence;

        /// <summary>
        /// The synchronization persister for this configuration.
        /// This field is private and only accessible via the 
        /// <see cref="SyncEntityConfiguration.GetSyncEntityConfigurationPersistence" />
        /// method. If no <see cref="ISyncEntityConfigurationPersistence" /> was passed into the
        /// constructor for this class, we use whatever the current persister is.
        /// </summary>
        private SyncEntityConfigurationDatabasePersistence syncEntityConfigDatabasePersistence;

        /// <summary>
        /// Filter (if specified in the configuration) to server-side filter events being
        /// synced down to TELLERIX.
        /// </summary>
        private ISyncFilter syncFilter;

        /// <summary>
        /// Filter (if specified in the configuration) to server-side filter events
        /// being synced down to TELLERIX as a <see cref="System.String" />.
        /// </summary>
        private string tellerixServerSyncFilter;

        /// <summary>
        /// Whether this object has been disposed (can only be called once).
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Whether or not the SyncFilter has been initialized.
        /// </summary>
        private bool syncFilterInitialized;

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="syncEntityType">type of entity to find configuration for.</param>
        public SyncEntityConfiguration(TellerixOlEntityType syncEntityType)
        {
            this.syncEntityType = syncEntityType;
            // syncEntityConfigPersistence stays null on this path, so every read goes to this
            // database persistence, which this object owns and disposes.
            this.syncEntityConfigDatabasePersistence = new SyncEntityConfigurationDatabasePersistence();
            this.disposeDatabasePersistence = true;
        }

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="syncEntityType">type of entity to find configuration for.</param>
        /// <param name="syncEntityConfigPersistence">Persistence for synced entity configuration data.</param>
        /// <exception cref="ArgumentNullException">if syncEntityConfigPersistence is null</exception>
        public SyncEntityConfiguration(TellerixOlEntityType syncEntityType, ISyncEntityConfigurationPersistence syncEntityConfigPersistence)
        {
            // This constructor leaves disposeDatabasePersistence false, so the supplied
            // persistence is the one GetSyncEntityConfigurationPersistence returns.
            ErrorCheck.NotNull(syncEntityConfigPersistence, "syncEntityConfigPersistence");

            this.syncEntityType = syncEntityType;
            this.syncEntityConfigPersistence = syncEntityConfigPersistence;
        }

        /// <summary>
        /// Gets synchronization direction.
        /// 
        /// Outlook to TELLERIX is default if not found in persistence.
        /// </summary>
        public SyncDirection SyncDirection
        {
            get
            {
                this.CheckObjectDisposed();
                // A null from persistence means no stored value, which falls back to
                // Export (Outlook to server).
                return this.GetSyncEntityConfigurationPersistence().GetSyncDirection(this.syncEntityType) ?? DefaultSyncDirectionValue;
            }
        }

        /// <summary>
        /// Gets conflict resolution option.
        /// 
        /// Default value is <see cref="Tellerix.Configuration.ConflictResolutionType.MostRecent" /> if not
        /// found in persistence.
        /// </summary>
        /// <returns>conflict resolution option</returns>
        public ConflictResolutionType ConflictResolutionType
        {
            get
            {
                this.CheckObjectDisposed();
                // A null from persistence falls back to MostRecent.
                return this.GetSyncEntityConfigurationPersistence().GetConflictResolutionOption(this.syncEntityType) ?? DefaultConflictResolutionOptionValue;
            }
        }

        /// <summary>
        /// Gets record type ID.
        /// </summary>
        /// <returns>record type id, or null if not found</returns>
        public string RecordTypeId
        {
            get
            {
                this.CheckObjectDisposed();
                // No default is applied here, so a missing record type comes back as null.
                return this.GetSyncEntityConfigurationPersistence().GetRecordTypeId(this.syncEntityType);
            }
        }

        /// <summary>
        /// Gets sync entity type.
        /// </summary>
        public TellerixOlEntityType SyncEntityType 
        {
            get
            {
                CheckObjectDisposed();
                return syncEntityType;
            }
        }

        /// <summary>
        /// Gets filter applied to item syncing down. Null if no filter specified in Advanced Options.
        /// </summary>
        /// <exception cref="ObjectDisposedException">if this sync entity configuration has been disposed.</exception>
        public ISyncFilter SyncFilter
        {
            get
            {
                this.CheckObjectDisposed();

                // The first read of either SyncFilter or TellerixServerSyncFilter fills both
                // fields.
                this.InitializeSyncFilter();

                return this.syncFilter;
            }
        }

        /// <summary>
        /// Gets filter applied to item syncing down on the server (if one exists) as a SOQL query.
        /// 
        /// Null if no filter specified in Advanced Options.
        /// </summary>
        /// <exception cref="ObjectDisposedException">if this sync entity configuration has been disposed.</exception>
        public String TellerixServerSyncFilter
        {
            get
            {
                this.CheckObjectDisposed();

                this.InitializeSyncFilter();

                return this.tellerixServerSyncFilter;
            }
        }

        /// <summary>
        /// Gets the field mappings for this synchronization entity from the current persister.
        /// </summary>
        /// <returns>the field mappings</returns>
        public IEnumerable<FieldMapping> GetFieldMappings()
        {
            this.CheckObjectDisposed();

            return this.GetSyncEntityConfigurationPersistence().GetFieldMappings(this.syncEntityType);
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        /// <param name="bothTypes">whether both types of dispose should be executed (by a call to the Dispose() method)</param>
        private void Dispose(bool bothTypes)
        {
            // verify that Dispose hasn't been called (don't dispose more than once)
            if (bothTypes && !this.disposed)
            {
                // if the persistence was created by the default constructor, dispose it
                if (disposeDatabasePersistence && this.syncEntityConfigDatabasePersistence != null)
                {
                    this.syncEntityConfigDatabasePersistence.Dispose();
                    // Clearing the reference releases the persistence even if this object stays
                    // reachable after disposal.
                    this.syncEntityConfigDatabasePersistence = null;
                }
            }

            // The flag is set on every call, so after Dispose every public member throws
            // ObjectDisposedException. Repeated Dispose calls skip the inner block.
            this.disposed = true;
        }

        /// <summary>
        /// Checks if this object is disposed. If it is this method throws an ObjectDisposedException.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If this object is disposed.</exception>
        private void CheckObjectDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SyncEntityConfiguration");
            }
        }

        /// <summary>
        /// Get the synchronization configuration persister.
        /// If no ISyncEntityConfigurationPersistence was passed into the constructor for this class, 
        /// we use whatever the current persister is.
        /// </summary>
        /// <returns>the persister to use</returns>
        private ISyncEntityConfigurationPersistence GetSyncEntityConfigurationPersistence()
        {
            // This check makes the private accessor also throw after disposal, including when it
            // is reached from InitializeSyncFilter.
            this.CheckObjectDisposed();

            // disposeDatabasePersistence also records which constructor ran: it is true only for
            // the default constructor, so the injected persistence is used only when the flag is
            // false. The injected persistence is never disposed here.
            if (!this.disposeDatabasePersistence)
            {
                return this.syncEntityConfigPersistence;
            }

            return this.syncEntityConfigDatabasePersistence;
        }
        
        private void InitializeSyncFilter()
        {
            // lockObject is static, so filter initialization is serialized across every instance,
            // not just this one. Once initialized, both filters stay fixed for this object's
            // lifetime, and later changes in persistence are not picked up.
            lock (lockObject)
            {
                if (this.syncFilterInitialized)
                {
                    return;
                }

                LocalAdvancedOptionsConfiguration localAdvancedOptionsConfiguration = new LocalAdvancedOptionsConfiguration();
                try
                {
                    switch (this.syncEntityType)
                    {
                        case TellerixOlEntityType.Event:
                        case TellerixOlEntityType.Task:
                            ISyncEntityConfigurationPersistence configPersistence = this.GetSyncEntityConfigurationPersistence();
                            string syncFilterString = configPersistence.GetSyncFilter(this.syncEntityType);
                            SyncDirection? syncDirection = configPersistence.GetSyncDirection(this.syncEntityType);

                            // The raw filter string is stored even when no sync direction is
                            // stored. In that case TellerixServerSyncFilter can be non-null while
                            // SyncFilter is null.
                            this.tellerixServerSyncFilter = syncFilterString;

                            // A missing stored direction means no client-side filter.
                            // DefaultSyncDirectionValue is not applied here, unlike in the
                            // SyncDirection property.
                            if (syncDirection == null || string.IsNullOrEmpty(syncFilterString))
                            {
                                this.syncFilter = null;
                            }
                            else
                            {
                                // The cast gives the conditional operator a common type. Without
                                // it, EventSyncFilter and TaskSyncFilter have no conversion
                                // between them.
                                this.syncFilter = this.syncEntityType == TellerixOlEntityType.Event ? (ISyncFilter)new EventSyncFilter(syncFilterString)
                                : new TaskSyncFilter(syncFilterString);
                            }

                            break;
                        case TellerixOlEntityType.Contact:
                            // Contacts always get a filter, whatever is stored in persistence.
                            this.syncFilter = new ContactSyncFilter();
                            break;

                        default:
                            // Other entity types have no filter, so both properties return null
                            // for them.
                            this.syncFilter = null;
                            break;
                    }
                }
                finally
                {
                    if (localAdvancedOptionsConfiguration != null)
                    {
                        localAdvancedOptionsConfiguration.Dispose();
                    }
                }

                // This is set only after the switch completes. If a persistence call throws, the
                // flag stays false and the next filter access retries the whole initialization.
                this.syncFilterInitialized = true;
            }
        }
    }
}
