/*
 * Names three kinds of stored mapping record: contact, event and task.
 */
namespace Tellerix.Synchronization
{
    public enum DatabaseRecordType
    {
        SyncedContactMapping,
        SyncedEventMapping,
        SyncedTaskMapping
    }
}
