namespace Tellerix.Synchronization
{
    using System;

    using Tellerix.Common.Configuration;

    /// <summary>
    /// The synchronization engine EventArgs used to communicate changes to SyncEngine status.
    /// </summary>
    public class SyncEngineStatusChangeEventArgs : EventArgs
    {
        /// <summary>
        /// The fields are readonly and set only in the constructor, so handlers see a fixed
        /// snapshot of the change.
        /// </summary>
        private readonly SyncEngineStatus newStatus;
        private readonly SyncEngineStatus oldStatus;
        private readonly TellerixOlEntityType syncEntityType;

        /// <summary>
        /// Initializes a new instance of the SyncEngineStatusChangeEventArgs class.
        /// </summary>
        /// <param name="syncEntityType">Synchronization entity type which was affected by the change.</param>
        /// <param name="newStatus">New synchronization engine status.</param>
        /// <param name="oldStatus">Old synchronization engine status.</param>
        public SyncEngineStatusChangeEventArgs(TellerixOlEntityType syncEntityType, SyncEngineStatus newStatus, SyncEngineStatus oldStatus)
        {
            this.syncEntityType = syncEntityType;
            // Note the argument order: newStatus comes before oldStatus.
            this.oldStatus = oldStatus;
            this.newStatus = newStatus;
        }

        /// <summary>
        /// Gets the old status of SyncEngine before the change.
        /// </summary>
        public SyncEngineStatus OldStatus
        {
            get
            {
                return this.oldStatus;
            }
        }

        /// <summary>
        /// Gets the new status that is current at the moment of change.
        /// </summary>
        public SyncEngineStatus NewStatus
        {
            get
            {
                return this.newStatus;
            }
        }

        /// <summary>
        /// Gets the type of record that was affected by the change.
        /// </summary>
        public TellerixOlEntityType SyncEntityType
        {
            get
            {
                return this.syncEntityType;
            }
        }
    }
}
