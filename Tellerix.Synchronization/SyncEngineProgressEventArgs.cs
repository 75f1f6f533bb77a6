 using System;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Carries the progress counts reported by the sync engine.
    /// </summary>
    public class SyncEngineProgressEventArgs : EventArgs
    { 
        /// <summary>
        /// Counts are fixed at construction; handlers get a snapshot of progress, not live totals.
        /// </summary>
        private readonly int created;
        private readonly int updated;
        private readonly int deleted;
        private readonly int errored;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="T:SyncEngineProgressEventArgs"/> class.
        /// </summary>
        /// <param name="created">The count of created OL Records in Tellerix</param>
        /// <param name="updated">The count of updated OL Records in Tellerix</param>
        /// <param name="deleted">The count of deleted OL Records in Tellerix</param>
        /// <param name="errored">The count of errored OL Records in Tellerix</param>
        public SyncEngineProgressEventArgs(int created, int updated,  int deleted, int errored)
        {
            this.created = created;
            this.updated = updated;
            this.deleted = deleted;
            this.errored = errored;
        }

        /// <summary>
        /// The count of created OL Records in Tellerix
        /// </summary>
        public int Created
        {
            get { return created; }
        }
        
        /// <summary>
        /// The count of deleted OL Records in Tellerix
        /// </summary>
        public int Deleted
        {
            get { return deleted; }
        }

        /// <summary>
        /// The count of updated OL Records in Tellerix
        /// </summary>
        public int Updated
        {
            get { return updated; }
        }

        /// <summary>
        /// The count of errored OL Records in Tellerix
        /// </summary>
        public int Errored
        {
            get { return errored; }
        }
    }
}
