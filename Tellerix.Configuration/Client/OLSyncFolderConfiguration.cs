/*
 * Holds a folder id and a store id as a fixed pair that cannot change after construction.
 */
using Tellerix.Outlook;
using Tellerix.Util.Common;

namespace Tellerix.Configuration.Client
{
    public class OLSyncFolderConfiguration : IOLSyncFolderConfiguration
    {
        private readonly OLRecordId folderId;

        private readonly OLRecordId storeId;

        public OLSyncFolderConfiguration(OLRecordId folderId, OLRecordId storeId)
        {
            this.folderId = folderId;
            this.storeId = storeId;
        }

        /// <summary>
        /// The string form rejects null ids through ErrorCheck before wrapping each in an
        /// OLRecordId; the OLRecordId constructor stores its arguments unchecked.
        /// </summary>
        public OLSyncFolderConfiguration(string folderId, string storeId)
        {
            ErrorCheck.NotNull(folderId, "folderId");
            ErrorCheck.NotNull(storeId, "storeId");

            this.folderId = new OLRecordId(folderId);
            this.storeId = new OLRecordId(storeId);
        }

        #region OLSyncFolderConfiguration Members

        public OLRecordId StoreId
        {
            get { return storeId; }
        }

        public OLRecordId FolderId
        {
            get { return folderId; }
        }

        #endregion
    }
}
