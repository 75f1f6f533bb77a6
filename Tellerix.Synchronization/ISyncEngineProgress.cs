namespace Tellerix.Synchronization
{
    /// <summary>
    /// The interface over which higher levels of the code observe sync progress information
    /// and the state of the sync errors.
    /// </summary>
    public interface ISyncEngineProgress
    {
        /// <summary>
        /// Exposes one run's state for display, split into Outlook-side and CRM-side record counts.
        /// </summary>
        SyncEngineStatus SyncStatus { get;  }
        int PercentComplete { get; }
        SyncErrors SyncErrors { get; }
        CreateUpdateDeleteRecordCount OutlookRecordCount { get; }
        CreateUpdateDeleteRecordCount TellerixRecordCount { get; }
    }
}
