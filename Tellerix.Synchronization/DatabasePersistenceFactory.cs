namespace Tellerix.Synchronization
{
    using System;

    /// <summary>
    /// Factory used to create Database Persistence layers.
    /// </summary>
    public static class DatabasePersistenceFactory
    {
        /// <summary>
        /// Creates a DatabasePersistence instance based on the dbRecordType.
        /// </summary>
        /// <param name="recordType">DatabaseRecordType to create</param>
        /// <returns>New instance of a DatabasePersistence object</returns>
        internal static DatabasePersistence Create(DatabaseRecordType recordType)
        {
            // Only the three mapping types are supported; any other DatabaseRecordType throws
            // NotSupportedException.
            switch (recordType)
            {
                case DatabaseRecordType.SyncedContactMapping:
                    return new SyncedContactMappingPersistence();
                case DatabaseRecordType.SyncedEventMapping:
                    return new SyncedEventMappingPersistence();
                case DatabaseRecordType.SyncedTaskMapping:
                    return new SyncedTaskMappingPersistence();
                default:
                    throw new NotSupportedException("Unsupported database record persistence type.");
            }
        }
    }
}
