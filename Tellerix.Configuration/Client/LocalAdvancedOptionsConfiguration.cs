/*
 * Stores and reads per-client sync settings as named values: last sync times, association
 * counters, the sync method, mass-delete warning thresholds, per-entity-type sync categories,
 * private-record and resync flags, client sync folders, the client profile id and sync
 * frequencies. Most reads and writes go through a composite persistence built over a registry
 * store and a database store. The last-sync times and association counters are written straight to
 * the database store instead. Per-entity-type keys are built by formatting a key pattern with the
 * entity type. Most members first check a disposed flag, which Dispose sets after releasing the
 * database store, so calls after disposal throw.
 */
using System;
using System.Globalization;
using System.Transactions;

using Tellerix.Common.Configuration;
using Tellerix.Configuration.Properties;
using Tellerix.Outlook;
using Tellerix.Util.Common;

namespace Tellerix.Configuration.Client
{
    internal sealed class LocalAdvancedOptionsConfiguration : ILocalAdvancedOptionsConfigurationSetter, IDisposable
    {
        #region Constants

        private const string LastSyncTimeIdentifier = "LastSyncTime";
        private const string LastFullIncrementalSyncTimeIdentifier = "LastFullIncrementalSyncTime";
        private const string NewEventAssociationItemsSinceLastSyncIdentifier = "NewEventAssociationItemsSinceLastSync";
        private const string NewTaskAssociationItemsSinceLastSyncIdentifier = "NewTaskAssociationItemsSinceLastSync";
        /// <summary>
        /// The {0} placeholder is filled with the entity type by the Generate helpers; for example,
        /// Contact yields "Contact.SyncCategoryName", because string.Format writes an enum as its
        /// member name.
        /// </summary>
        private const string SyncCategoryNameIdentifier = "{0}.SyncCategoryName";
        private const string SyncCategoryIdIdentifier = "{0}.SyncCategoryId";
        private const string SyncPrivateRecordsIdentifier = "{0}.SyncPrivate";

        private const string SyncMethodIdentifier = "SyncMethod";

        /// <summary>
        /// The WarnOnMassDeletes property is stored under this key, so existing stored values
        /// depend on the key text staying as it is.
        /// </summary>
        private const string WarnOnMassDeletesIdentifier = "AlertsEnabled";
        private const string WarnOnMassDeletesBareMinimumIdentifier = "WarnOnMassDeletesBareMinimum";
        private const string WarnOnMassDeletesPercentageIdentifier = "WarnOnMassDeletesPercentage";

        private const string ClientProfileId = "ClientProfileId";
        private const string EntitySyncFrequencyIdentifier = "{0}.SyncFrequency";

        private const int DefaultNewAssociationItems = 0;
        private const SyncMethod DefaultSyncMethod = SyncMethod.AllButMarkedToNotSync;
        private const bool DefaultResync = true;
        private const bool DefaultSyncPrivateRecords = true;

        /// <summary>
        /// The bare-minimum default of 15 and the percentage default of 20 are returned when the
        /// stored value is missing or outside the range its setter accepts.
        /// </summary>
        private const int WarnOnMassDeletesBareMinimumDefault = 15;
        private const int WarnOnMassDeletesPercentageDefault = 20;

        /// <summary>
        /// GetEntitySyncFrequency raises a missing or lower stored contact frequency to this floor
        /// of 3600; the event and task floors of zero only replace missing or negative values.
        /// </summary>
        private const int MinimumContactSyncFrequency = 3600;
        private const int MinimumEventSyncFrequency = 0;
        private const int MinimumTaskSyncFrequency = 0;

        private const bool WarnOnMassDeletesDefault = true;

        #endregion

        #region Private Members

        /// <summary>
        /// Used for every read and for writes of every setting except the sync times and
        /// association counters.
        /// </summary>
        private readonly INameValueConfigurationPersistence compositeNameValueDatabasePersistence;
        /// <summary>
        /// Held as the concrete type because Dispose calls Dispose on it. The sync-time and
        /// association-counter setters also write to it directly, bypassing the composite.
        /// </summary>
        private readonly NameValueConfigurationDatabasePersistence databaseNameValueDatabasePersistence;
        /// <summary>
        /// Referenced only as the first entry of the composite's store list; nothing else reads or
        /// writes it directly.
        /// </summary>
        private readonly INameValueConfigurationPersistence registryNameValueDatabasePersistence;
        /// <summary>
        /// Set by Dispose and checked by CheckObjectDisposed; once set, it is never cleared.
        /// </summary>
        private bool disposed;

        #endregion

        /// <summary>
        /// Constructs the Local configuration
        /// </summary>
        public LocalAdvancedOptionsConfiguration()
        {
            // The database store is keyed by the bootstrap table name, and the registry store is
            // built from the bootstrap registry root path.
            databaseNameValueDatabasePersistence = new NameValueConfigurationDatabasePersistence(
                BootstrapConfiguration.Instance.ConfigurationTableName);
            registryNameValueDatabasePersistence = new NameValueConfigurationRegistryPersistence(
                BootstrapConfiguration.Instance.RegistryRootPath);

            // The composite receives both stores in registry-then-database order, and the database
            // store is also passed as a separate second argument.
            compositeNameValueDatabasePersistence = new CompositeNameValueConfigurationPersistence(new[]
                                                                                                {
                                                                                                    registryNameValueDatabasePersistence,
                                                                                                    databaseNameValueDatabasePersistence
                                                                                                },
                                                                                            databaseNameValueDatabasePersistence);
        }

        #region ILocalLastSyncConfiguration Members

        /// <summary>
        /// Gets or sets the last time a successful sync occurred
        /// </summary>
        ///
        /// <exception cref="ObjectDisposedException">
        /// Thrown if called on a disposed object
        /// </exception>
        public DateTime? LastSyncTime
        {
            get
            {
                CheckObjectDisposed();
                // The getter reads through the composite, but the setter writes only to the
                // database store.
                return compositeNameValueDatabasePersistence.GetDateTime(LastSyncTimeIdentifier);
            }
            set
            {
                CheckObjectDisposed();
                // A null value removes the database field instead of saving an empty date, so the
                // key is absent afterwards.
                if (value != null)
                {
                    DateTime tempDatetime = (DateTime) value;
                    databaseNameValueDatabasePersistence.SaveDateTime(LastSyncTimeIdentifier, tempDatetime);
                }
                else
                {
                    databaseNameValueDatabasePersistence.RemoveField(LastSyncTimeIdentifier);
                }
            }
        }

        /// <summary>
        /// Gets or sets the last time a fully incremental run occurred
        /// </summary>
        ///
        /// <exception cref="ObjectDisposedException">
        /// Thrown if called on a disposed object
        /// </exception>
        public DateTime? LastFullIncrementSyncTime
        {
            get
            {
                CheckObjectDisposed();
                // Follows the same read-through-composite, write-to-database pattern as
                // LastSyncTime.
                return compositeNameValueDatabasePersistence.GetDateTime(LastFullIncrementalSyncTimeIdentifier);
            }
            set
            {
                CheckObjectDisposed();
                if (value != null)
                {
                    DateTime tempDatetime = (DateTime) value;
                    databaseNameValueDatabasePersistence.SaveDateTime(LastFullIncrementalSyncTimeIdentifier, tempDatetime);
                }
                else
                {
                    databaseNameValueDatabasePersistence.RemoveField(LastFullIncrementalSyncTimeIdentifier);
                }
            }
        }

        /// <summary>
        /// Gets or Sets the number of new event association setup since the last time was synced. 
        /// This counter is automatically resetted to zero when the event association form
        /// is closed and ok is selected.
        /// </summary>
        ///
        /// <exception cref="ObjectDisposedException">
        /// Thrown if called on a disposed object
        /// </exception>
        public int NewEventAssociationItemsSinceLastSync
        {
            get
            {
                CheckObjectDisposed();
                // When no count is stored, 0 is returned. Any stored integer, including a negative
                // one, is returned unchanged.
                return compositeNameValueDatabasePersistence.GetInt(NewEventAssociationItemsSinceLastSyncIdentifier)
                       ?? DefaultNewAssociationItems;
            }
            set
            {
                CheckObjectDisposed();
                // There is no range check, so any integer, including a negative one, is saved.
                databaseNameValueDatabasePersistence.SaveInt(NewEventAssociationItemsSinceLastSyncIdentifier, value);
            }
        }

        /// <summary>
        /// Gets or Sets the number of new task association setup since the last time was synced. 
        /// This counter is automatically resetted to zero when the task association form
        /// is closed and ok is selected.
        /// </summary>
        ///
        /// <exception cref="ObjectDisposedException">
        /// Thrown if called on a disposed object
        /// </exception>
        public int NewTaskAssociationItemsSinceLastSync
        {
            get
            {
                CheckObjectDisposed();
                // When no count is stored, 0 is returned, just as for the event counter.
                return compositeNameValueDatabasePersistence.GetInt(NewTaskAssociationItemsSinceLastSyncIdentifier)
                       ?? DefaultNewAssociationItems;
            }
            set
            {
                CheckObjectDisposed();
                databaseNameValueDatabasePersistence.SaveInt(NewTaskAssociationItemsSinceLastSyncIdentifier, value);
            }
        }

        public SyncMethod SyncMethod
        {
            get
            {
                CheckObjectDisposed();
                // The result starts at AllButMarkedToNotSync and is replaced only when a stored
                // integer exists and matches a defined SyncMethod member. A missing or
                // unrecognised stored number therefore reads as the default rather than as an
                // undefined enum value.
                SyncMethod returnValue = DefaultSyncMethod;
                int? syncMethod = compositeNameValueDatabasePersistence.GetInt(SyncMethodIdentifier);
                if (syncMethod != null
                    && Enum.IsDefined(typeof(SyncMethod), (int) syncMethod))
                {
                    returnValue = (SyncMethod) syncMethod;
                }

                return returnValue;
            }

            set
            {
                CheckObjectDisposed();
                // The value is stored as its underlying integer, which the getter converts back
                // after validating it.
                compositeNameValueDatabasePersistence.SaveInt(SyncMethodIdentifier, (int) value);
            }
        }

        /// <summary>
        /// Gets a bool value indicating whether Tellerix should warn the user if it identifies mass
        /// deletes that need to be sync'd to the server
        /// </summary>
        ///
        /// <exception cref="ObjectDisposedException">
        /// Thrown if called on a disposed object
        /// </exception>
        public bool WarnOnMassDeletes
        {
            get
            {
                CheckObjectDisposed();
                // When nothing is stored, warnings default to enabled.
                return compositeNameValueDatabasePersistence.GetBoolean(WarnOnMassDeletesIdentifier) ?? WarnOnMassDeletesDefault;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveBoolean(WarnOnMassDeletesIdentifier, value);
            }
        }

        /// <summary>
        /// Get/Set property for the bare minimum number of object that are a part of Mass Deletion
        /// </summary>
        ///
        /// <exception cref="ObjectDisposedException">
        /// Thrown if called on a disposed object
        /// </exception>
        public int WarnOnMassDeletesBareMinimum
        {
            get
            {
                CheckObjectDisposed();
                int? bareMinimum = compositeNameValueDatabasePersistence.GetInt(WarnOnMassDeletesBareMinimumIdentifier);
                // Zero or negative stored values fall back to the default. For example, a stored 0
                // or -5 reads as 15, while a stored 30 reads as 30.
                return (bareMinimum == null || bareMinimum <= 0) ? WarnOnMassDeletesBareMinimumDefault : (int) bareMinimum;
            }
            set
            {
                CheckObjectDisposed();
                // The setter rejects the same non-positive values that the getter would replace
                // with the default.
                ErrorCheck.Assert(value > 0, "value must be greater than 0");
                compositeNameValueDatabasePersistence.SaveInt(WarnOnMassDeletesBareMinimumIdentifier, value);
            }
        }

        /// <summary>
        /// Get/Set property for the percentage limit for the number of object that are a part of Mass Deletion
        /// </summary>
        ///
        /// <exception cref="ObjectDisposedException">
        /// Thrown if called on a disposed object
        /// </exception>
        public int WarnOnMassDeletesPercentage
        {
            get
            {
                CheckObjectDisposed();
                int? percentage = compositeNameValueDatabasePersistence.GetInt(WarnOnMassDeletesPercentageIdentifier);
                // Values outside 0 to 100 inclusive fall back to 20. For example, a stored 150
                // reads as 20, while a stored 0 is a valid setting and reads as 0.
                return (percentage == null || percentage < 0 || percentage > 100) ? WarnOnMassDeletesPercentageDefault : (int) percentage;
            }
            set
            {
                // The range is 0 to 100 inclusive, matching the getter's bounds. This setter makes
                // no disposed check before writing.
                ErrorCheck.Assert(value <= 100 && value >= 0, "value must be a percentage between 0 and 100");
                compositeNameValueDatabasePersistence.SaveInt(WarnOnMassDeletesPercentageIdentifier, value);
            }
        }

        #endregion

        #region IAdvancedOptionsConfigurationSetter Members

        public void SetSyncCategory(TellerixOlEntityType syncEntityType, OLSyncCategory syncCategory)
        {
            CheckObjectDisposed();
            // The category, its name and its id must all be non-null before any key is built.
            ErrorCheck.NotNull(syncCategory, "syncCategory");
            ErrorCheck.NotNull(syncCategory.Name, "syncCategory.Name");
            ErrorCheck.NotNull(syncCategory.Id, "syncCategory.Id");

            string syncCategoryNameIdentifier = GenerateSyncCategoryNameIdentifier(syncEntityType);
            string syncCategoryIdIdentifier = GenerateSyncCategoryIdIdentifier(syncEntityType);

            // The save happens only when the category reports IsDefined. An undefined category
            // leaves previously stored values untouched; clearing is done through
            // SetSyncCategoryToNull.
            if (syncCategory != null && syncCategory.IsDefined)
            {
                // The name and the id are saved as two separate keys, with no transaction around
                // the pair.
                compositeNameValueDatabasePersistence.SaveString(syncCategoryNameIdentifier, syncCategory.Name);
                compositeNameValueDatabasePersistence.SaveString(syncCategoryIdIdentifier, syncCategory.Id);
            }
        }

        public OLSyncCategory GetSyncCategory(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();

            string syncCategoryName = compositeNameValueDatabasePersistence.GetString(GenerateSyncCategoryNameIdentifier(syncEntityType));
            string syncCategoryId = compositeNameValueDatabasePersistence.GetString(GenerateSyncCategoryIdIdentifier(syncEntityType));

            // A category is built from whatever the two keys hold, including missing values. It is
            // returned only if it reports IsDefined, and otherwise the method returns null.
            OLSyncCategory returnValue = new OLSyncCategory(syncCategoryName, syncCategoryId);

            if (returnValue.IsDefined)
            {
                return returnValue;
            }

            return null;
        }

        public void SetSyncCategoryToNull(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();
            ErrorCheck.NotNull(syncEntityType, "syncEntityType");

            string syncCategoryNameIdentifier = GenerateSyncCategoryNameIdentifier(syncEntityType);
            string syncCategoryIdIdentifier = GenerateSyncCategoryIdIdentifier(syncEntityType);

            // Both keys are overwritten with null values rather than removed.
            compositeNameValueDatabasePersistence.SaveNullValue(syncCategoryNameIdentifier);
            compositeNameValueDatabasePersistence.SaveNullValue(syncCategoryIdIdentifier);
        }

        public void SetSyncPrivateRecords(TellerixOlEntityType syncEntityType, bool syncPrivate)
        {
            CheckObjectDisposed();
            // The key follows the "{0}.SyncPrivate" pattern, for example "Task.SyncPrivate".
            compositeNameValueDatabasePersistence.SaveBoolean(GenerateSyncPrivateRecordsNameIdentifier(syncEntityType),
                                                              syncPrivate);
        }

        public bool GetSyncPrivateRecords(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();
            // Private records are synced by default when no flag is stored for the entity type.
            return compositeNameValueDatabasePersistence.GetBoolean(GenerateSyncPrivateRecordsNameIdentifier(syncEntityType))
                                                        ?? DefaultSyncPrivateRecords;
        }

        public bool IsResync(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();
            // The key pattern comes from the ResyncEntityPrefix resource rather than a local
            // constant. When no flag is stored, the result defaults to true, so an entity type
            // that has never been set reads as needing a resync.
            return compositeNameValueDatabasePersistence.GetBoolean(GenerateResyncIdentifier(syncEntityType))
                                             ?? DefaultResync;
        }

        public void SetResync(TellerixOlEntityType syncEntityType, bool resync)
        {
            CheckObjectDisposed();
            // The flag uses the same resource-built key that IsResync reads.
            compositeNameValueDatabasePersistence.SaveBoolean(GenerateResyncIdentifier(syncEntityType), resync);
        }

        #endregion

        #region ILocalClientSideSyncFolderConfiguration

        public IOLSyncFolderConfiguration GetClientSyncFolder(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();

            // The folder and store key patterns come from resource strings and are formatted with
            // the entity type.
            string syncFolderID = compositeNameValueDatabasePersistence.GetString(GenerateClientSyncFolderFolderIDIdentifier(syncEntityType));
            string syncStoreID = compositeNameValueDatabasePersistence.GetString(GenerateClientSyncFolderStoreIDIdentifier(syncEntityType));

            // Both ids must be non-empty. If either is missing, empty or was set to null, the
            // method returns null instead of a partial configuration.
            if ((!string.IsNullOrEmpty(syncFolderID)) && (!string.IsNullOrEmpty(syncStoreID)))
            {
                return new OLSyncFolderConfiguration(syncFolderID, syncStoreID);
            }

            return null;
        }


        public void SetClientSyncFolder(TellerixOlEntityType syncEntityType, IOLSyncFolderConfiguration syncFolderConfiguration)
        {
            CheckObjectDisposed();
            // The configuration and both of its ids must be non-null before anything is written.
            ErrorCheck.NotNull(syncFolderConfiguration, "syncFolderConfiguration");
            ErrorCheck.NotNull(syncFolderConfiguration.FolderId, "syncFolderConfiguration FolderId");
            ErrorCheck.NotNull(syncFolderConfiguration.StoreId, "syncFolderConfiguration StoreId");

            // Both saves run inside a required transaction scope, which joins an ambient
            // transaction or creates one. If either save throws, Complete is skipped and the scope
            // is disposed without completing.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // FolderId and StoreId are converted with ToString, because the values are
                // persisted as strings.
                compositeNameValueDatabasePersistence.SaveString(GenerateClientSyncFolderFolderIDIdentifier(syncEntityType),
                                                                        syncFolderConfiguration.FolderId.ToString());
                compositeNameValueDatabasePersistence.SaveString(GenerateClientSyncFolderStoreIDIdentifier(syncEntityType),
                                                                        syncFolderConfiguration.StoreId.ToString());
                // Complete is reached only after both ids have been saved.
                scope.Complete();
            }
        }

        public void SetClientSyncFolderToNull(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();

            // Both keys are nulled in one required transaction scope, so the pair is cleared
            // together when the scope completes.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                compositeNameValueDatabasePersistence.SaveNullValue(GenerateClientSyncFolderFolderIDIdentifier(syncEntityType));
                compositeNameValueDatabasePersistence.SaveNullValue(GenerateClientSyncFolderStoreIDIdentifier(syncEntityType));
                scope.Complete();
            }
        }

        #endregion

        #region ILocalClientProfileIDConfiguration

        public string GetClientProfileId()
        {
            CheckObjectDisposed();

            // Returns whatever string is stored, or whatever the composite yields when nothing is
            // stored; no default is applied.
            return compositeNameValueDatabasePersistence.GetString(ClientProfileId);
        }

        public void SetClientProfileId(string id)
        {
            CheckObjectDisposed();
            // Null or empty ids are rejected before saving.
            ErrorCheck.Assert(!string.IsNullOrEmpty(id), "id");

            compositeNameValueDatabasePersistence.SaveString(ClientProfileId, id);
        }

        #endregion

        #region IEntitySyncFrequencyConfiguration Members

        public int GetEntitySyncFrequency(TellerixOlEntityType syncEntityType)
        {
            CheckObjectDisposed();
            // The stored value is read before the minimum is looked up. Because of that, an
            // unsupported entity type still performs the read and then throws in
            // GetMinimumSyncFrequency.
            int? frequency = compositeNameValueDatabasePersistence.GetInt(GenerateSyncFrequencyIdentifier(syncEntityType));
            int minimumFrequency = GetMinimumSyncFrequency(syncEntityType);

            // Missing values and values below the type's floor are raised to the floor. For
            // example, a contact value of 600 returns 3600, a contact value of 7200 returns 7200,
            // and a missing event value returns 0.
            if (frequency == null || frequency < minimumFrequency)
            {
                frequency = minimumFrequency;
            }

            return (int) frequency;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Only the database store is disposed; the registry store and the composite are left
            // alone. Calling Dispose again disposes the database store again.
            if (databaseNameValueDatabasePersistence != null)
            {
                databaseNameValueDatabasePersistence.Dispose();
            }

            // After this, every member that calls CheckObjectDisposed throws
            // ObjectDisposedException.
            disposed = true;
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The key pattern comes from a resource string with a {0} placeholder that is filled with
        /// the entity type's name under the invariant culture.
        /// </summary>
        private static string GenerateResyncIdentifier(TellerixOlEntityType syncEntityType)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 Resource.ResyncEntityPrefix,
                                 syncEntityType);
        }

        private static string GenerateClientSyncFolderFolderIDIdentifier(TellerixOlEntityType syncEntityType)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 Resource.SyncFolderFolderIDIdentifier,
                                 syncEntityType);
        }

        private static string GenerateClientSyncFolderStoreIDIdentifier(TellerixOlEntityType syncEntityType)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 Resource.SyncFolderStoreIDIdentifier,
                                 syncEntityType);
        }

        /// <summary>
        /// The invariant culture keeps keys identical across user locales, so values written under
        /// one locale are found under another.
        /// </summary>
        private static string GenerateSyncCategoryNameIdentifier(TellerixOlEntityType syncEntityType)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 SyncCategoryNameIdentifier,
                                 syncEntityType);
        }

        private static string GenerateSyncCategoryIdIdentifier(TellerixOlEntityType syncEntityType)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 SyncCategoryIdIdentifier,
                                 syncEntityType);
        }

        private static string GenerateSyncPrivateRecordsNameIdentifier(TellerixOlEntityType syncEntityType)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 SyncPrivateRecordsIdentifier,
                                 syncEntityType);
        }

        /// <summary>
        /// For example, Event yields "Event.SyncFrequency".
        /// </summary>
        private static string GenerateSyncFrequencyIdentifier(TellerixOlEntityType syncEntityType)
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 EntitySyncFrequencyIdentifier,
                                 syncEntityType);
        }

        /// <summary>
        /// Only Contact, Event and Task have floors. Every other entity type throws
        /// ArgumentOutOfRangeException, whose message names the type.
        /// </summary>
        private static int GetMinimumSyncFrequency(TellerixOlEntityType syncEntityType)
        {
            switch (syncEntityType)
            {
                case TellerixOlEntityType.Contact:
                    return MinimumContactSyncFrequency;
                case TellerixOlEntityType.Event:
                    return MinimumEventSyncFrequency;
                case TellerixOlEntityType.Task:
                    return MinimumTaskSyncFrequency;
                default:
                    throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture,
                                                                        "TellerixOlEntityType {0} not supported for sync frequency throttling.",
                                                                        syncEntityType));
            }
        }

        /// <summary>
        /// Called at the start of most members so that use after Dispose fails with
        /// ObjectDisposedException naming this class.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("LocalAdvancedOptionsConfiguration");
            }
        }

        #endregion
    }
}
