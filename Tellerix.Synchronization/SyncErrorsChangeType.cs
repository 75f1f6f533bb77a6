namespace Tellerix.Synchronization
{
    /// <summary>
    ///  Kinds of events will cause something to be added to the SyncErrors object
    /// </summary>
    public enum SyncErrorsChangeType : int
    {
        /// <summary>Error occurred reading from Outlook.</summary>
        OutlookRead,
        /// <summary>
        /// Read failures and create, update or delete failures are tracked separately for each
        /// side.
        /// </summary>
        OutlookCRUD,
        TellerixRead,
        TellerixCRUD,
        Match,
        /// <summary>
        /// Deletes held for confirmation rather than applied.
        /// </summary>
        SuspiciousDeletes
    }
}
