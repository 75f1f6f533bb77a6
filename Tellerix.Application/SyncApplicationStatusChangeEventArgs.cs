using System;


namespace Tellerix.Application
{
    /// <summary>
    /// Argument class containing the <code>oldStatus</code> and the <code>newStatus</code>
    /// of the application.
    /// </summary>
    public class SyncApplicationStatusChangeEventArgs : EventArgs
    {
        private readonly ApplicationStatus newStatus;
        private readonly ApplicationStatus oldStatus;

        /// <summary>
        /// The new status comes first and the old status second, which is the reverse of the usual
        /// order. Callers that swap them compile without error because both are the same type.
        /// </summary>
        public SyncApplicationStatusChangeEventArgs(ApplicationStatus newStatus, ApplicationStatus oldStatus)
        {
            this.oldStatus = oldStatus;

            this.newStatus = newStatus;
        }

        /// <summary>
        /// Property giving access to the old status
        /// </summary>
        public ApplicationStatus OldStatus
        {
            get { return this.oldStatus; }
        }

        /// <summary>
        /// Property giving access to the new status
        /// </summary>
        public ApplicationStatus NewStatus
        {
            get { return this.newStatus; }
        }
    }
}
