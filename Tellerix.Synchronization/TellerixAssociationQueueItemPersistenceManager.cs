namespace Tellerix.Synchronization
{
    using Tellerix.Server;
    using Tellerix.Util.Common;

    /// <summary>
    /// Handles persisting and managing Tellerix Association Queue Item records.
    /// </summary>
    public class TellerixAssociationQueueItemPersistenceManager : TellerixEntityPersistenceManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixAssociationQueueItemPersistenceManager"/> class.
        /// </summary>
        public TellerixAssociationQueueItemPersistenceManager() :
            base(TellerixEntityType.AssociationQueueItem, new TellerixAssociationQueueReplicationPersistence())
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
        public new TellerixAssociationQueueItem GetItem(TellerixRecordId recordId)
        {
            // Validate params
            ErrorCheck.NotNull(recordId, "recordId");

            // Submit to base implementation
            return (TellerixAssociationQueueItem)base.GetItem(recordId);
        }

        /// <summary>
        /// Retrieves a single item if it is stored in the persistence.
        /// </summary>
        /// <param name="parentId">
        /// The parent record id.
        /// </param>
        /// <returns>
        /// The record that is stored in the persistence, or null if the item was not found.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="parentId"/> is null
        /// </exception>
        public TellerixAssociationQueueItem GetItemByParentId(TellerixRecordId parentId)
        {
            // Validate params
            ErrorCheck.NotNull(parentId, "parentId");

            // Submit to base implementation
            TellerixAssociationQueueReplicationPersistence replicationPersistence =
                Persistence as TellerixAssociationQueueReplicationPersistence;
            // The cast gives null if Persistence is of another type; the constructor always
            // supplies TellerixAssociationQueueReplicationPersistence, so it only holds when a
            // subclass swaps the persistence.
            return replicationPersistence.GetItemByParentId(parentId);
        }
    }
}
