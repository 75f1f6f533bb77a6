namespace Tellerix.Synchronization
{
    using System;

    /// <summary>
    /// used to create a database record
    /// </summary>
    public static class DatabaseRecordFactory
    {
        /// <summary>
        /// Creates the specified record type.
        /// </summary>
        /// <param name="recordType">database record type</param>
        /// <returns>new instance of a database record</returns>
        internal static DatabaseRecord Create(DatabaseRecordType recordType)
        {
            // The cases must match DatabasePersistenceFactory, or QueryRecords cannot build rows
            // for a table it can open.
            switch (recordType)
            {
                case DatabaseRecordType.SyncedContactMapping:
                    return new SyncedContactMappingItem();
                case DatabaseRecordType.SyncedEventMapping:
                    return new SyncedEventMappingItem();
                case DatabaseRecordType.SyncedTaskMapping:
                    return new SyncedTaskMappingItem();
                default:
                    throw new NotSupportedException("Unsupported database record type.");
            }
        }
    }
}
