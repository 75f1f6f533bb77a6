using System;
using System.Resources;
using Tellerix.Common.Configuration;

namespace Tellerix.Application
{
    /// <summary>
    /// Argument class containing the entity type and the throttled synchronization frequency.
    /// </summary>
    public class SyncApplicationEntitySyncFrequencyThrottlingEventArgs : EventArgs
    {
        /// <summary>
        /// These fields are not readonly, yet no member writes them after construction, so the
        /// arguments stay fixed for every handler.
        /// </summary>
        private int syncFrequency;
        private TellerixOlEntityType entityType;

        /// <summary>
        /// Note the parameter order: entity type first, then the frequency applied to that type.
        /// Neither is validated.
        /// </summary>
        public SyncApplicationEntitySyncFrequencyThrottlingEventArgs(TellerixOlEntityType entityType, int syncFrequency)
        {
            this.entityType = entityType;
            this.syncFrequency = syncFrequency;
        }

        /// <summary>
        /// Property giving access to the entity type
        /// </summary>
        public TellerixOlEntityType EntityType
        {
            get { return entityType; }
        }

        /// <summary>
        /// Property giving access to the sync frequency
        /// </summary>
        public int SyncFrequency
        {
            get { return syncFrequency; }
        }
    }
}
