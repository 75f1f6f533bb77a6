using System;
using Tellerix.Common.Configuration;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Factory used to create Database Persistence layers.
    /// </summary>
    public static class SyncedMappingItemPersistenceFactory
    {
        /// <summary>
        /// Creates a SyncedMappingItem Persistence instance based on the TellerixOlEntityType.
        /// </summary>
        /// <param name="entityType">entity Type to create</param>
        /// <returns>New instance of a SyncedMappingItemPersistence object</returns>
        internal static SyncedMappingItemPersistence Create(TellerixOlEntityType entityType)
        {
            // Each entity type maps to the same persistence class that DatabasePersistenceFactory
            // picks for its record type.
            switch (entityType)
            {
                case TellerixOlEntityType.Contact:
                    return new SyncedContactMappingPersistence();
                case TellerixOlEntityType.Event:
                    return new SyncedEventMappingPersistence();
                case TellerixOlEntityType.Task:
                    return new SyncedTaskMappingPersistence();
                default:
                    throw new NotSupportedException("Unsupported Sync Entity type.");
            }
        }

        /// <summary>
        /// Creates a SyncedMappingItem instance based on the TellerixOlEntityType.
        /// </summary>
        /// <param name="entityType">entity Type to create</param>
        /// <returns>New instance of a SyncedMappingItem object</returns>
        internal static SyncedMappingItem CreateRecord(TellerixOlEntityType entityType)
        {
            // Must pair with Create above, so each record type is handled by its matching
            // persistence class.
            switch (entityType)
            {
                case TellerixOlEntityType.Contact:
                    return new SyncedContactMappingItem();
                case TellerixOlEntityType.Event:
                    return new SyncedEventMappingItem();
                case TellerixOlEntityType.Task:
                    return new SyncedTaskMappingItem();
                default:
                    throw new NotSupportedException("Unsupported Sync Entity type.");
            }
        }
    }
}
