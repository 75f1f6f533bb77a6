 /*
  * Event data carrying one SyncErrorsChangeType value, set at construction and read back through
  * the read-only Changed property.
  */
 using System;

namespace Tellerix.Synchronization
{
    public class SyncErrorsChangedEventArgs: EventArgs
    {
        private readonly SyncErrorsChangeType changeType;
        public SyncErrorsChangedEventArgs(SyncErrorsChangeType changeType)
        {
            this.changeType = changeType;
        }
        public SyncErrorsChangeType Changed
        {
            get
            {
                return changeType;
            }
        }
    }
}
