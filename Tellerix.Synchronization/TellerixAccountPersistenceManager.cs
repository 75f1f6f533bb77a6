namespace Tellerix.Synchronization
{
    using Tellerix.Server;
    using Tellerix.Util.Common;    

    /// <summary>
    /// Handles persisting and managing Tellerix Account records.
    /// </summary>
    public class TellerixAccountPersistenceManager : TellerixEntityPersistenceManager
    {    
        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixAccountPersistenceManager"/> class.
        /// </summary>
        public TellerixAccountPersistenceManager() :
            base(TellerixEntityType.Account, new TellerixAccountReplicationPersistence()) 
        {
        }          

        /// <summary>
        /// Retrieves a single item if it is stored in the persistence.
        /// </summary>
        /// <param name="recordId">
        /// The record id.
        /// </param>
        /// <returns>
        /// The record that is stored in the persistence, or null if the item was not found.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="recordId"/> is null
        /// </exception>
        public new ITellerixAccount GetItem(TellerixRecordId recordId)
        {
            // Validate params
            ErrorCheck.NotNull(recordId, "recordId");

            // Submit to base implementation
            return (ITellerixAccount)base.GetItem(recordId);
        }        
    }
}
