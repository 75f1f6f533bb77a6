namespace Tellerix.Outlook
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using ADODB;
    using SolmeVan;
    using Tellerix.Util.Common;

    /// <summary>
    /// The interface encapsulates Outlook CRUD operations and advanced entity queries.
    /// </summary>
    public interface IOLSession : IDisposable
    {
        /// <summary>
        /// Raised when the running status of Outlook changes
        /// </summary>
        event EventHandler<OutlookRunningStatusChangeEventArgs> OutlookRunningStatusChanged;

        /// <summary>
        /// Raised when a create operation completes.
        /// </summary>
        event EventHandler<OlSessionCreateReturnedEventArgs> CreatedEvent;

        /// <summary>
        /// Raised when an update operation completes.
        /// </summary>
        event EventHandler<OlSessionUpdateReturnedEventArgs> UpdatedEvent;

        /// <summary>
        /// Raised when a delete operation completes.
        /// </summary>
        event EventHandler<OlSessionDeleteReturnedEventArgs> DeletedEvent;

        /// <summary>
        /// Gets a value indicating whether Outlook is running
        /// </summary>
        bool OutlookRunning { get; }

        /// <summary>
        /// Gets the name of the Outlook profile currently in use
        /// </summary>
        string ProfileName { get; }

        /// <summary>
        /// Creates the new items in outlook. 
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">Store Id</param>
        /// <param name="records">IOLRecord list</param>
        /// <returns>The results of creating the provided list of items. This list will contain all items independent of success.</returns>
        IList<OutlookCudResult> Create(OLRecordId folder, OLRecordId store, IEnumerable<IOLRecord> records);

        /// <summary>
        /// Creates the new item in outlook.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">Store Id</param>
        /// <param name="record">IOLRecord object</param>
        /// <returns>The result of creating the provided item.</returns>
        OutlookCudResult Create(OLRecordId folder, OLRecordId store, IOLRecord record);

        /// <summary>
        /// Update multiple items in Outlook.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="recordsData">IOLRecord list plus the date, when the record was modified last time.</param>
        /// <returns>The results of updating the provided list of items.</returns>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Need pair to send two values")]
        IList<OutlookCudResult> Update(OLRecordId folder, OLRecordId store, IEnumerable<Pair<IOLRecord, DateTime>> recordsData);

        /// <summary>
        /// Update single items in Outlook.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="record">IOLRecord</param>
        /// <param name="modifiedBefore">date, when the record was modified last time.</param>
        /// <returns>The results of updating the provided list of items.</returns>
        OutlookCudResult Update(OLRecordId folder, OLRecordId store, IOLRecord record, DateTime modifiedBefore);

        /// <summary>
        /// Update multiple items in Outlook.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="records">IOLRecord list.</param>
        /// <returns>The results of updating the provided list of items.</returns>
        IList<OutlookCudResult> Update(OLRecordId folder, OLRecordId store, IEnumerable<IOLRecord> records);

        /// <summary>
        /// Update single item in Outlook.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="record">IOLRecord</param>
        /// <returns>The results of updating the provided list of items.</returns>
        OutlookCudResult Update(OLRecordId folder, OLRecordId store, IOLRecord record);

        /// <summary>
        /// Delete record by provided RDO entry id(s) from Outlook.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType.</param>
        /// <param name="recordIds">List of records which should be deleted.</param>
        /// <returns>The results of deleting the provided list of items.</returns>
        IList<OutlookCudResult> Delete(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<OLRecordId> recordIds);

        /// <summary>
        /// Delete records by provided RDO entry id and date it was modified last time.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType.</param>
        /// <param name="recordsData">List of records plus date they were modified last time.</param>
        /// <returns>The results of deleting the provided list of items.</returns>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Need pair to send two values")]
        IList<OutlookCudResult> Delete(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<Pair<OLRecordId, DateTime>> recordsData);

        /// <summary>
        /// Delete record by provided RDO entry id and date the record was modified last time from Outlook.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType.</param>
        /// <param name="recordId">Id of the record which should be deleted.</param>
        /// <param name="modifiedBefore">Last time the record was modified.</param>
        /// <returns>The results of deleting the provided list of items.</returns>
        OutlookCudResult Delete(OLRecordId folder, OLRecordId store, OLEntityType entityType, OLRecordId recordId, DateTime modifiedBefore);

        /// <summary>
        /// Delete record by provided RDO entry id from Outlook.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType.</param>
        /// <param name="recordId">Id of the record which should be deleted.</param>
        /// <returns>The results of deleting the provided list of items.</returns>
        OutlookCudResult Delete(OLRecordId folder, OLRecordId store, OLEntityType entityType, OLRecordId recordId);

        /// <summary>
        /// Retrieve items from any folder
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType</param>
        /// <param name="itemsIds">RDO entry ids</param>
        /// <param name="fields">The interested fields</param>
        /// <returns>IOLRecord list</returns>
        IList<IOLRecord> Retrieve(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<OLRecordId> itemsIds, IEnumerable<string> fields);

        /// <summary>
        /// Retrieve items from any folder
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType</param>
        /// <param name="identifierProperty">Property on which IDs will be operating.</param>
        /// <param name="itemsIds">RDO entry ids</param>
        /// <param name="fields">The interested fields</param>
        /// <returns>IOLRecord list</returns>
        IList<IOLRecord> Retrieve(OLRecordId folder, OLRecordId store, OLEntityType entityType, OLPropertyInfo identifierProperty, IEnumerable<OLRecordId> itemsIds, IEnumerable<string> fields);

        /// <summary>
        /// Retrieve an item from any folder
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType</param>
        /// <param name="itemId">RDO entry id</param>
        /// <param name="fields">The interested fields</param>
        /// <returns>IOLRecord Contact or Event</returns>
        IOLRecord Retrieve(OLRecordId folder, OLRecordId store, OLEntityType entityType, OLRecordId itemId, IEnumerable<string> fields);

        /// <summary>
        /// Retrieve records from OL folder (used internally only). If the folder contains items, which are of another type than specified in the filter
        /// these items will be skipped.
        /// NOTE: The fields of returned records are inlcuding subset of additional Native and UserDefined Fields suitable
        /// for Record Matching.
        /// Only native Contact/Event fields included as well as any additionaly specified by the caller.
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType</param>
        /// <param name="fields">The interested Field list, This can be null or empty</param>
        /// <param name="filter">Filter query string(SQL 'Like' expression). This should not include the WHERE clause. Examples of expressions are "startswith($Subject$,\"'12-16-2008'\")" for Outlook.
        /// This can be null or empty.</param>
        /// <returns>IOLRecord list</returns>
        IList<IOLRecord> QueryFolderWithType(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<string> fields, string filter);

        /// <summary>
        /// Retrieve records from OL folder (used internally only).
        /// NOTE: The fields of returned records are minimal suitable
        /// for Analytics.
        ///  
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType</param>
        /// <param name="fields">The interested Field list, This can be null or empty</param>
        /// <param name="filter">Filter query string(SQL 'Like' expression). This should not include the WHERE clause. Examples of expressions are "startswith($Subject$,\"'12-16-2008'\")" for Outlook.
        /// This can be null or empty.</param>
        /// <returns>IOLRecord list</returns>
        IList<IOLRecord> QueryFolderWithMinFields(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<string> fields, string filter);

        /// <summary>
        /// Retrieve records from OL folder (used internally only).
        /// NOTE : This function is not responsible for querying MESSAGE_CLASS field.  
        /// </summary>
        /// <param name="folder">RDO folder URI, could be null if entities are not contact or events.</param>
        /// <param name="store">store id</param>
        /// <param name="entityType">OLEntityType</param>
        /// <param name="fields">The interested Field list, This can be null or empty</param>
        /// <param name="filter">Filter query string(SQL 'Like' expression). This should not include the WHERE clause. Examples of expressions are "startswith($Subject$,\"'12-16-2008'\")" for Outlook.
        /// This can be null or empty.</param>
        /// <returns>ADODB RecordSet</returns>
        Recordset QueryFolderRaw(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<string> fields, string filter);

        /// <summary>
        /// Gets raw RDO item
        /// </summary>
        /// <param name="folderId">Determines the folder to look in.</param>
        /// <param name="storeId">Determines the store to look in.</param>
        /// <param name="entityType">Determines the folder type to look in.</param>
        /// <param name="itemId">ItemId to find.</param>
        /// <returns>RDO Item.</returns>
        IRDOMail GetRawItem(OLRecordId folderId, OLRecordId storeId, OLEntityType entityType, OLRecordId itemId);

        /// <summary>
        /// Gets raw RDO item
        /// </summary>
        /// <param name="folder">RDO folder object</param>
        /// <param name="entityType">Determines the folder type the folder belongs to.</param>
        /// <param name="itemId">ItemId to find.</param>
        /// <returns>RDO Item.</returns>
        IRDOMail GetRawItem(IRDOFolder folder, OLEntityType entityType, OLRecordId itemId);

        /// <summary>
        /// Gets raw RDO item
        /// </summary>
        /// <param name="folder">RDO folder object</param>
        /// <param name="identifierProperty">Property on which ID is operating.</param>
        /// <param name="itemId">ItemId to find.</param>
        /// <returns>RDO Item.</returns>
        IRDOMail GetRawItem(IRDOFolder folder, OLPropertyInfo identifierProperty, OLRecordId itemId);

        /// <summary>
        /// Gets raw RDO item.
        /// </summary>
        /// <param name="folderId">ID of the RDO folder the item belongs to.</param>
        /// <param name="storeId">Store ID where the folder is</param>
        /// <param name="identifierProperty">Property on which ID is operating.</param>
        /// <param name="itemId">ID of the item we're looking for.</param>
        /// <returns>RDO Item</returns>
        IRDOMail GetRawItem(OLRecordId folderId, OLRecordId storeId, OLPropertyInfo identifierProperty, OLRecordId itemId);

        /// <summary>
        /// Gets raw RDO folder.
        /// </summary>
        /// <param name="folderId">Default Folder ID</param>
        /// <param name="storeId">Default Store ID</param>
        /// <returns>RDO Folder</returns>
        IRDOFolder GetRawFolder(OLRecordId folderId, OLRecordId storeId);

        /// <summary>
        /// Checks if Folder exist
        /// </summary>
        /// <param name="folderEntryId">Folder EntryId</param>
        /// <param name="storeEntryId">Store EntryId</param>
        /// <returns>True if success</returns>
        bool IsFolderValid(OLRecordId folderEntryId, OLRecordId storeEntryId);

        /// <summary>
        /// Gets the users default folder of the passed in entity type.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <param name="defaultFolderEntryId">EntryId of the users default folder for entityType</param>
        /// <param name="defaultStoreEntryId">EntryId of the store containing the defaultFolderEntryId</param>
        void GetDefaultFolder(OLEntityType entityType, out OLRecordId defaultFolderEntryId, out OLRecordId defaultStoreEntryId);

        /// <summary>
        /// Opens the Outlook Item UI
        /// </summary>
        /// <param name="entityType">The entityType</param>
        /// <param name="folderId">Folder containing the item.</param>
        /// <param name="storeId">Store containing the item.</param>
        /// <param name="itemId">ItemId to show..</param>
        /// <param name="parentHwnd">The parent window to set all dialogs to be a child of</param>
        void ShowItemInUI(OLEntityType entityType, OLRecordId folderId, OLRecordId storeId, OLRecordId itemId, IntPtr parentHwnd);

        /// <summary>
        /// Gets the Outlook <see cref="OutlookPickFolderUI"/>.
        /// </summary>
        /// <returns>The Outlook Folder Selection UI</returns>
        OutlookPickFolderUI GetFolderSelectionUI();

        /// <summary>
        /// Gets categories either from the store, or from category backup for the session.
        /// </summary>
        /// <param name="storeId">Store Id</param>
        /// <returns>CategoriesWrapper</returns>
        CategoriesWrapper GetCategoriesFromStoreOrSession(OLRecordId storeId);

        /// <summary>
        /// Adds a new category to the Store, or session.
        /// </summary>
        /// <param name="storeId">Store Id</param>
        /// <param name="categoryName">Name of category.</param>
        /// <param name="color">What color category.</param>
        /// <param name="shortcutKey">What shortcutkey.</param>
        /// <param name="categoriesWrapper">Session Categories.</param>
        /// <returns>LocalizedCategoryName</returns>
        string AddCategoryToStoreOrSession(OLRecordId storeId, string categoryName, object color, object shortcutKey, CategoriesWrapper categoriesWrapper);
        
        /// <summary>
        /// Gets the RAW category object from the store.
        /// </summary>
        /// <param name="storeId">Store Id</param>
        /// <returns>Raw Categories</returns>
        categories GetRawCategoriesFromStore(OLRecordId storeId);

        /// <summary>
        /// Writes the raw categories object to the store.
        /// </summary>
        /// <param name="categories">Categories</param>
        void WriteRawCategoriesToStore(categories categories);

        /// <summary>
        /// Updates the category in the store, or session.
        /// </summary>
        /// <param name="storeId">Store Id</param>
        /// <param name="categoriesWrapper">Session Categories</param>
        /// <param name="categoryWrapper">CategoryWrapper to update</param>
        /// <returns>Whether or not a update was needed.</returns>
        bool UpdateCategoryInStoreOrSession(OLRecordId storeId, CategoriesWrapper categoriesWrapper, CategoryWrapper categoryWrapper);

        /// <summary>
        /// Deletes the given category in the store, or session.
        /// </summary>
        /// <param name="storeId">Store Id</param>
        /// <param name="categoriesWrapper">Session Categories</param>
        /// <param name="categoryWrapper">CategoryWrapper to delete</param>
        /// <returns>Whether or not a deletion was needed.</returns>
        bool DeleteCategoryInStoreOrSession(OLRecordId storeId, CategoriesWrapper categoriesWrapper, CategoryWrapper categoryWrapper);
    }
}
