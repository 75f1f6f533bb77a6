using Tellerix.Outlook;

namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// Identifies an Outlook folder used for synchronization.
    /// </summary>
    public interface IOLSyncFolderConfiguration
    {
        /// <summary>
        /// Gets the folder id.
        /// </summary>
        /// <value>The folder id.</value>
        OLRecordId FolderId
        {
            // This id is meaningful only together with StoreId.
            get;
        }

        /// <summary>
        /// Gets the store id.
        /// </summary>
        /// <value>The store id.</value>
        OLRecordId StoreId
        {
            // This id names the store that holds the folder, so folder ids in different stores
            // stay apart.
            get;
        }
    }
}
