using System;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Tells the handlers of SyncManager.SyncStatusChanged the status before and after the change.
    /// </summary>
    public class SyncManagerStatusChangeEventArgs : EventArgs
    {
        public SyncManagerStatusChangeEventArgs(SyncManagerStatus newStatus, SyncManagerStatus oldStatus)
        {
            this.NewStatus = newStatus;
            this.OldStatus = oldStatus;
        }

        public SyncManagerStatus NewStatus { get; private set; }

        public SyncManagerStatus OldStatus { get; private set; }
    }
}
