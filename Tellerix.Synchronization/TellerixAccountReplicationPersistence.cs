namespace Tellerix.Synchronization
{
    using System.Collections.Generic;
    using Tellerix.Server;    

    /// <summary>
    /// Represents persistence of Tellerix Account Record
    /// </summary>
    public class TellerixAccountReplicationPersistence : TellerixReplicationPersistence
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixAccountReplicationPersistence"/> class.
        /// </summary>
        public TellerixAccountReplicationPersistence() : 
            base(TellerixEntityType.Account, GetColumns())
        {
        }

        /// <summary>
        /// Gets the replication columns for this persistence class
        /// </summary>
        /// <returns>
        /// Collection of replication fields.
        /// </returns>
        private static ICollection<ReplicationField> GetColumns()
        {
            // Only Name is replicated for accounts, so the fetch and local storage carry just that
            // field.
            ICollection<ReplicationField> columns = new List<ReplicationField>();

            // Name of each object
            columns.Add(new ReplicationField("Name", typeof(string)));

            // Return collection of fields                        
            return columns;
        }        
    }
}
