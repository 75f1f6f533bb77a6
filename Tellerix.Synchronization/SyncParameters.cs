using System;
using System.Globalization;
using Tellerix.Common.Configuration;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// SyncParameters is a simple value object that defines each entity's sync settings.
    /// </summary>
    public sealed class SyncParameters
    {
        /// <summary>
        /// SyncParameters constructor
        /// </summary>
        public SyncParameters(bool manuallyInitiated, bool useFullIncrementSync)
        {
            this.manuallyInitiated = manuallyInitiated;
            this.useFullIncrementSync = useFullIncrementSync;
            // Without an explicit selection every entity type is synced, so a run from this
            // constructor covers contacts, events and tasks alike.
            this.EntitiesToSync = TellerixOlEntityTypeMetadata.AllEntityFlags;
        }

        /// <summary>
        /// SyncParameters constructor
        /// </summary>
        public SyncParameters(bool manuallyInitiated, bool useFullIncrementSync, TellerixOlEntityTypeFlag entitiesToSync)
        {
            // Only EntitiesToSync can change after construction; the two run flags stay fixed for
            // the life of this object.
            this.manuallyInitiated = manuallyInitiated;
            this.useFullIncrementSync = useFullIncrementSync;
            // The flags are stored as given; a value with no bits set leaves ToString reporting
            // false for every entity type.
            this.EntitiesToSync = entitiesToSync;
        }

        /// <summary>
        /// Whether this Sync Job was run via a Direct Request.
        /// </summary>
        /// <value><c>true</c> if manually initiated; otherwise, <c>false</c>.</value>
        public bool ManuallyInitiated
        {
            get { return manuallyInitiated; }
        }

        /// <summary>
        /// Whether this Sync Job should use Full Increment logic to determine what to Sync.
        /// </summary>
        /// <value><c>true</c> if use full increment sync; otherwise, <c>false</c>.</value>
        public bool UseFullIncrementSync
        {
            get { return useFullIncrementSync; }
        }

        /// <summary>
        /// Gets or sets the entities to sync.
        /// </summary>
        /// <value>The entities to sync.</value>
        public TellerixOlEntityTypeFlag EntitiesToSync { get; set; }

        /// <summary>
        /// Mostly used for diagnostic purposes to print out an easy to read description.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Invariant culture keeps the diagnostic text the same on every machine locale, so
            // logged settings can be compared across users.
            return String.Format(CultureInfo.InvariantCulture, "Manually Initiated:{0} Use Full Increment Sync:{1} Syncing Contacts:{2} Syncing Events:{3} Syncing Tasks:{4}",
                ManuallyInitiated, UseFullIncrementSync,
                (EntitiesToSync & TellerixOlEntityTypeFlag.Contact) == TellerixOlEntityTypeFlag.Contact,
                (EntitiesToSync & TellerixOlEntityTypeFlag.Event)   == TellerixOlEntityTypeFlag.Event,
                (EntitiesToSync & TellerixOlEntityTypeFlag.Task)    == TellerixOlEntityTypeFlag.Task);
        }

        #region Private Fields

        // true if this sync job was requested directly by the user
        private readonly bool manuallyInitiated;
        // Is the sync performed with sync state based UTC query or it will rely on full increment sync.
        private readonly bool useFullIncrementSync;

        #endregion

        //End of type
    }
}
