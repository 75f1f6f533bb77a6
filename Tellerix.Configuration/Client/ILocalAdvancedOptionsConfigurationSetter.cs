using System;
using Tellerix.Configuration.Server;
using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// This enum is a list of sync methods
    /// </summary>
    public enum SyncMethod
    {
        /// <summary>
        /// Sync all in folder except for items the user has marked as not for sync
        /// </summary>
        AllButMarkedToNotSync,
        /// <summary>
        /// Sync only items the user has marked to sync
        /// </summary>
        NoneButMarkedToSync
    }


    /// <summary>
    /// A writable interface for the local Advanced Options
    /// </summary>
    public interface ILocalAdvancedOptionsConfigurationSetter : IDisposable
    {
        /// <summary>
        /// Gets or sets the last sync time, this is a generalized full-increment indicator (holds time of last successful sync)
        /// </summary>
        /// <value>The last full increment sync time.</value>
        DateTime? LastSyncTime
        {
            // This holds the time of the last successful sync, and is null until the first one
            // succeeds.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the last full increment sync time, can be undefined if no successful full
        /// increment sync has happened yet.
        /// This only applies to the Task syncs (not the Event/Contact syncs) if using global sync
        /// </summary>
        /// <value>The last full-increment sync time.</value>
        DateTime? LastFullIncrementSyncTime
        {
            // This one is separate from LastSyncTime: under global sync only task syncs update it,
            // so it can lag behind LastSyncTime.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of new EVENTS.
        /// </summary>
        /// <value>The number of new EVENT association items that require associations.</value>
        int NewEventAssociationItemsSinceLastSync
        {
            // This counts event items waiting for association since the last sync, the count
            // behind the event queue link state.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of new TASK.
        /// </summary>
        /// <value>The number of new TASK association items that require associations.</value>
        int NewTaskAssociationItemsSinceLastSync
        {
            // This is the task counterpart of the event counter above, kept apart so each queue
            // can be reported on its own.
            get;
            set;
        }

        /// <summary>
        /// See <see cref="SyncMethod"/> for explanation
        /// </summary>
        SyncMethod SyncMethod
        {
            // This chooses whether items sync by default and are marked out, or are left alone by
            // default and marked in.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether the client should warn the user when
        /// a mass deletion is detected.
        /// </summary>
        bool WarnOnMassDeletes
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the percentage of items to delete that should trigger a mass delete warning.
        /// </summary>
        /// <value>The percentage that the client should use to warn the user.</value>
        int WarnOnMassDeletesPercentage
        {
            // This is a percentage of the items to delete; the warning also needs
            // WarnOnMassDeletesBareMinimum to be passed, so for example 50 percent of 4 items does
            // not warn when the minimum is 10.
            get;
            set;
        }
        /// <summary>
        /// The client will only warn if there are more than this amount of deletes, this prevents
        /// warnings for like 2-3 items.
        /// </summary>
        /// <value>The bare minimum deletes that has to be congruent with the percentage of deletes to
        /// warn the user.</value>
        int WarnOnMassDeletesBareMinimum
        {
            // Both this minimum and the percentage must be met before a warning appears, which
            // stops warnings for very small syncs.
            get;
            set;
        }

        #region Per Entity Methods and Properties
        /// <summary>
        /// Sets the sync category for the entity type, this determines if we should default to sync all
        /// or default to sync nothing when determining if an entity should be synced.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        /// <param name="syncCategory">The sync category.</param>
        void SetSyncCategory( TellerixOlEntityType syncEntityType, OLSyncCategory syncCategory );

        /// <summary>
        /// Gets the sync category for the entity type, this determines if we should default to sync all
        /// or default to sync nothing when determining if an entity should be synced.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        /// <returns></returns>
        OLSyncCategory GetSyncCategory( TellerixOlEntityType syncEntityType );

        /// <summary>
        /// Sets the sync category to null for the entity type.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        void SetSyncCategoryToNull( TellerixOlEntityType syncEntityType );

        /// <summary>
        /// Gets whether to sync private (marked as private) records for the entity type.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        /// <returns></returns>
        bool GetSyncPrivateRecords( TellerixOlEntityType syncEntityType );

        /// <summary>
        /// Sets whether to sync private (marked as private) for the entity type.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        /// <param name="syncPrivate">if set to <c>true</c> then sync the records, otherwise if set to <c>false</c> don't sync them.</param>
        void SetSyncPrivateRecords( TellerixOlEntityType syncEntityType, bool syncPrivate );

        /// <summary>
        /// Gets whether or not the entity type has queued a full re-SYNC.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        /// <returns></returns>
        bool IsResync( TellerixOlEntityType syncEntityType );

        /// <summary>
        /// Sets whether or not the entity type has queued a full re-SYNC.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        /// <param name="resync">if set to <c>true</c> has queued a resync.</param>
        void SetResync( TellerixOlEntityType syncEntityType, bool resync );

        /// <summary>
        /// Gets the sync folder saved for the entity type in client configuration.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        /// <returns></returns>
        IOLSyncFolderConfiguration
            GetClientSyncFolder( TellerixOlEntityType syncEntityType );

        /// <summary>
        /// Sets the sync folder for the entity type.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        /// <param name="syncFolderConfiguration">The sync folder configuration.</param>
        void SetClientSyncFolder( TellerixOlEntityType syncEntityType,
            IOLSyncFolderConfiguration syncFolderConfiguration );

        /// <summary>
        /// Sets the sync folder to null for the entity type.
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        void SetClientSyncFolderToNull( TellerixOlEntityType syncEntityType );

        /// <summary>
        /// Sets the client profile id.
        /// </summary>
        /// <param name="id">The id.</param>
        void SetClientProfileId( String id );

        /// <summary>
        /// Gets the client profile id.
        /// </summary>
        /// <returns></returns>
        String GetClientProfileId();

        /// <summary>
        /// Gets how many retries the particular entity type should do before failing
        /// </summary>
        /// <param name="syncEntityType">Type of the sync entity.</param>
        /// <returns></returns>
        int GetEntitySyncFrequency( TellerixOlEntityType syncEntityType );

        #endregion
    }
}
