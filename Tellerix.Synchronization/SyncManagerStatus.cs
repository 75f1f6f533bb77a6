using System;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// SyncManagerStatus 
    /// </summary>
    public enum SyncManagerStatus
    {
        /// <summary>
        /// Enum NotStarted
        /// </summary>
        NotStarted,
        /// <summary>
        /// Enum Running
        /// </summary>
        Running,
        /// <summary>
        /// Enum Finished
        /// </summary>
        Finished,
        /// <summary>
        /// Enum Errored
        /// </summary>
        Errored,
        /// <summary>
        /// Enum Asked to cancel, waiting for running sync to finish chunk
        /// </summary>
        Canceling,
        /// <summary>
        /// Enum SyncCanceled
        /// </summary>
        Canceled,
        /// <summary>
        /// Enum cannot sync
        /// </summary>
        SyncNotAllowed,
        /// <summary>
        /// Occurs when a customer user has not completed the required setup for this Outlook Connector.
        /// </summary>
        SyncConfigurationInvalid
    }
}
