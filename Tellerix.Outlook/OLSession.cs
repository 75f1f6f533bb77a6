/*
 * Gives the sync code one entry point to Outlook and sends all Outlook access through one
 * RdoHelper, which the session owns. Each public operation runs inside Call, which throws once the
 * session is disposed and turns COM failures into Outlook session exceptions. When either the
 * folder id or the store id is null, ResolveFolder replaces both with the default folder of the
 * entity type. The batch create, update and delete overloads build lists of pairs, pass them to
 * one private method each, and raise the matching event only after Outlook returns. Category
 * methods find their store through WithStore, and a raw category list must come from
 * GetRawCategoriesFromStore before WriteRawCategoriesToStore can write it back.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using ADODB;
    using SolmeVan;
    using Tellerix.Outlook.Properties;
    using Tellerix.Util.Common;

    /// <summary>
    /// The Outlook session: record queries, creates, updates, deletes and categories on the folders
    /// of the current Outlook profile, through one RdoHelper. A null folder or store id stands for
    /// the default folder of the entity type.
    /// </summary>
    public sealed class OLSession : IOLSession
    {
        /// <summary>
        /// The session creates this helper and releases it in Dispose; every query, change and
        /// category call goes through it.
        /// </summary>
        private readonly RdoHelper rdoHelper;

        /// <summary>
        /// Remembers the store each raw category list was read from, so it can be written back.
        /// </summary>
        private readonly ConditionalWeakTable<categories, string> rawCategoryStores = new ConditionalWeakTable<categories, string>();

        /// <summary>
        /// Set once by Dispose; after that, CheckDisposed makes every Call and GetFolderSelectionUI
        /// throw ObjectDisposedException.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Watches the Outlook process and logs on whenever it runs; Outlook need not run yet.
        /// </summary>
        public OLSession() : this(true)
        {
        }

        /// <summary>
        /// With watchOutlookProcess false, Outlook must be running already (OLNotRunningException).
        /// </summary>
        public OLSession(bool watchOutlookProcess)
        {
            // When watchOutlookProcess is false, the helper needs Outlook to be running already.
            rdoHelper = new RdoHelper(watchOutlookProcess);
            // The helper's event is raised again with the session as sender. The handler is copied
            // to a local first, so an unsubscribe between the null check and the call cannot make
            // it null.
            rdoHelper.OutlookRunningStatusChanged += (sender, e) =>
            {
                var handler = OutlookRunningStatusChanged;
                if (handler != null)
                {
                    handler(this, e);
                }
            };
        }

        public event EventHandler<OutlookRunningStatusChangeEventArgs> OutlookRunningStatusChanged;

        /// <summary>
        /// The three change events are raised after the Outlook call returns without throwing,
        /// outside Call. They are not raised for empty input, and an exception thrown by a
        /// subscriber reaches the caller unchanged.
        /// </summary>
        public event EventHandler<OlSessionCreateReturnedEventArgs> CreatedEvent;

        public event EventHandler<OlSessionUpdateReturnedEventArgs> UpdatedEvent;

        public event EventHandler<OlSessionDeleteReturnedEventArgs> DeletedEvent;

        /// <summary>
        /// Because it goes through Call, even this check throws ObjectDisposedException after
        /// Dispose.
        /// </summary>
        public bool OutlookRunning
        {
            get { return Call(() => rdoHelper.OutlookRunning); }
        }

        public string ProfileName
        {
            get { return Call(() => rdoHelper.ProfileName); }
        }

        /// <summary>
        /// Rethrows a COM failure as the matching Outlook session exception; returns for any other.
        /// </summary>
        internal static void TranslateException(Exception e)
        {
            // Only COM failures are mapped. For any other exception the method returns, so that
            // Call's bare throw rethrows the original exception with its stack trace.
            var comException = e as COMException;
            if (comException != null)
            {
                throw MapiErrors.AnalyzeOutlookException(comException);
            }
        }

        public IList<OutlookCudResult> Create(OLRecordId folder, OLRecordId store, IEnumerable<IOLRecord> records)
        {
            // The records are copied to a list once, so the sequence is read only one time and can
            // be indexed below.
            ErrorCheck.NotNull(records, "records");
            var list = records.ToList();
            // An empty batch returns an empty list without resolving a folder, calling Outlook or
            // raising CreatedEvent.
            if (list.Count == 0)
            {
                return new List<OutlookCudResult>();
            }

            var results = Call(() =>
            {
                // The first record's entity type chooses the default folder for the whole batch,
                // so a batch should hold one entity type when no folder is given.
                ResolveFolder(list[0].EntityType, ref folder, ref store);
                return rdoHelper.CreateRecords(folder.ToString(), store.ToString(), list);
            });
            Raise(CreatedEvent, new OlSessionCreateReturnedEventArgs(results, list));
            return results;
        }

        public OutlookCudResult Create(OLRecordId folder, OLRecordId store, IOLRecord record)
        {
            // The record goes in as a one-element batch, and the first result of that batch is
            // returned.
            return Create(folder, store, new[] { record })[0];
        }

        public IList<OutlookCudResult> Update(OLRecordId folder, OLRecordId store, IEnumerable<Pair<IOLRecord, DateTime>> recordsData)
        {
            ErrorCheck.NotNull(recordsData, "recordsData");
            // Each date becomes a nullable date for the private Update; the overloads without a
            // date pass null instead.
            return Update(folder, store, recordsData.Select(p => new Pair<IOLRecord, DateTime?>(p.First, p.Second)).ToList());
        }

        public OutlookCudResult Update(OLRecordId folder, OLRecordId store, IOLRecord record, DateTime modifiedBefore)
        {
            // A Pair<IOLRecord, DateTime?> array already fits the private IList overload, so this
            // call skips the conversion overloads.
            return Update(folder, store, new[] { new Pair<IOLRecord, DateTime?>(record, modifiedBefore) })[0];
        }

        public IList<OutlookCudResult> Update(OLRecordId folder, OLRecordId store, IEnumerable<IOLRecord> records)
        {
            ErrorCheck.NotNull(records, "records");
            return Update(folder, store, records.Select(r => new Pair<IOLRecord, DateTime?>(r, null)).ToList());
        }

        public OutlookCudResult Update(OLRecordId folder, OLRecordId store, IOLRecord record)
        {
            // new[] { record } is an IOLRecord array, so this calls the sequence overload, which
            // passes a null date.
            return Update(folder, store, new[] { record })[0];
        }

        public IList<OutlookCudResult> Delete(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<OLRecordId> recordIds)
        {
            ErrorCheck.NotNull(recordIds, "recordIds");
            // The ids without dates get null as their date; the private Delete then does the work
            // for every delete overload.
            return Delete(folder, store, entityType, recordIds.Select(id => new Pair<OLRecordId, DateTime?>(id, null)).ToList());
        }

        public IList<OutlookCudResult> Delete(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<Pair<OLRecordId, DateTime>> recordsData)
        {
            ErrorCheck.NotNull(recordsData, "recordsData");
            return Delete(folder, store, entityType, recordsData.Select(p => new Pair<OLRecordId, DateTime?>(p.First, p.Second)).ToList());
        }

        public OutlookCudResult Delete(OLRecordId folder, OLRecordId store, OLEntityType entityType, OLRecordId recordId, DateTime modifiedBefore)
        {
            // As with Update, a nullable-pair array binds directly to the private Delete.
            return Delete(folder, store, entityType, new[] { new Pair<OLRecordId, DateTime?>(recordId, modifiedBefore) })[0];
        }

        public OutlookCudResult Delete(OLRecordId folder, OLRecordId store, OLEntityType entityType, OLRecordId recordId)
        {
            return Delete(folder, store, entityType, new[] { recordId })[0];
        }

        public IList<IOLRecord> Retrieve(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<OLRecordId> itemsIds, IEnumerable<string> fields)
        {
            // The entity type's usual identifier property is used to match the ids.
            return Retrieve(folder, store, entityType, RdoHelper.GetIdentifierForEntityType(entityType), itemsIds, fields);
        }

        public IList<IOLRecord> Retrieve(OLRecordId folder, OLRecordId store, OLEntityType entityType, OLPropertyInfo identifierProperty, IEnumerable<OLRecordId> itemsIds, IEnumerable<string> fields)
        {
            ErrorCheck.NotNull(itemsIds, "itemsIds");
            // Every id is turned into its string form before the query, so the sequence must not
            // hold null.
            var ids = itemsIds.Select(id => id.ToString()).ToList();
            // An empty id list returns an empty list without resolving a folder or calling
            // Outlook.
            if (ids.Count == 0)
            {
                return new List<IOLRecord>();
            }

            return Call(() =>
            {
                ResolveFolder(entityType, ref folder, ref store);
                // The standard fields of the entity type are always queried, besides the fields
                // the caller asks for.
                var fieldList = GetQueryFields(entityType, GetStandardFieldNames(entityType), fields);
                return ReadRecords(folder, store, entityType, fieldList, true,
                    () => rdoHelper.GetOutlookItemsDataForIds(folder.ToString(), store.ToString(), entityType, identifierProperty, ids, fieldList));
            });
        }

        public IOLRecord Retrieve(OLRecordId folder, OLRecordId store, OLEntityType entityType, OLRecordId itemId, IEnumerable<string> fields)
        {
            ErrorCheck.NotNull(itemId, "itemId");
            // Only the first record returned is used. If no record comes back,
            // OLRecordNotFoundException is thrown with the id in the message.
            var records = Retrieve(folder, store, entityType, new[] { itemId }, fields);
            if (records.Count == 0)
            {
                throw new OLRecordNotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.OLRecordNotFoundFormat, itemId));
            }

            return records[0];
        }

        public IList<IOLRecord> QueryFolderWithType(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<string> fields, string filter)
        {
            // This uses the full standard field set; QueryFolderWithMinFields below uses the
            // entity's minimum set as the base instead.
            return QueryFolder(folder, store, entityType, GetStandardFieldNames(entityType), fields, filter);
        }

        public IList<IOLRecord> QueryFolderWithMinFields(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<string> fields, string filter)
        {
            return QueryFolder(folder, store, entityType, GetMinFieldNames(entityType), fields, filter);
        }

        /// <summary>
        /// Returns the ADO recordset as it is, without turning it into records and without
        /// releasing it, so the caller owns that COM object.
        /// </summary>
        public Recordset QueryFolderRaw(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<string> fields, string filter)
        {
            return Call(() =>
            {
                ResolveFolder(entityType, ref folder, ref store);
                // Only the long-term and short-term entry id columns form the base set here,
                // besides the fields GetQueryFields always adds.
                var fieldList = GetQueryFields(entityType, new[] { RDORecordConverter.OLLongTermEntryID, RDORecordConverter.OLShortTermEntryID }, fields);
                return rdoHelper.GetOutlookItemsData(folder.ToString(), store.ToString(), entityType, fieldList, filter);
            });
        }

        /// <summary>
        /// The returned COM item belongs to the caller, who must release it, as ShowItemInUI does.
        /// </summary>
        public IRDOMail GetRawItem(OLRecordId folderId, OLRecordId storeId, OLEntityType entityType, OLRecordId itemId)
        {
            return Call(() =>
            {
                ResolveFolder(entityType, ref folderId, ref storeId);
                return (IRDOMail)rdoHelper.GetItemFromFolder(folderId.ToString(), storeId.ToString(), entityType, itemId.ToString());
            });
        }

        public IRDOMail GetRawItem(IRDOFolder folder, OLEntityType entityType, OLRecordId itemId)
        {
            return Call(() => (IRDOMail)rdoHelper.GetItemFromFolder(folder, entityType, itemId.ToString()));
        }

        public IRDOMail GetRawItem(IRDOFolder folder, OLPropertyInfo identifierProperty, OLRecordId itemId)
        {
            return Call(() => (IRDOMail)rdoHelper.GetItemFromFolder(folder, identifierProperty, itemId.ToString()));
        }

        /// <summary>
        /// Unlike the overload taking an entity type, this one does not resolve a default folder,
        /// so folderId and storeId must both be set.
        /// </summary>
        public IRDOMail GetRawItem(OLRecordId folderId, OLRecordId storeId, OLPropertyInfo identifierProperty, OLRecordId itemId)
        {
            return Call(() => (IRDOMail)rdoHelper.GetItemFromFolder(folderId.ToString(), storeId.ToString(), identifierProperty, itemId.ToString()));
        }

        public IRDOFolder GetRawFolder(OLRecordId folderId, OLRecordId storeId)
        {
            ErrorCheck.NotNull(folderId, "folderId");
            ErrorCheck.NotNull(storeId, "storeId");
            return Call(() => rdoHelper.GetFolderFromId(folderId.ToString(), storeId.ToString()));
        }

        public bool IsFolderValid(OLRecordId folderEntryId, OLRecordId storeEntryId)
        {
            // The ids are passed as objects, not as strings.
            return Call(() => rdoHelper.IsFolderValid(folderEntryId, storeEntryId));
        }

        public void GetDefaultFolder(OLEntityType entityType, out OLRecordId defaultFolderEntryId, out OLRecordId defaultStoreEntryId)
        {
            // Out parameters cannot be used inside a lambda, so the results are first written to
            // locals and copied out after Call. The lambda returns true only because Call needs a
            // result.
            OLRecordId folder = null, store = null;
            Call(() =>
            {
                rdoHelper.GetDefaultFolder(entityType, out folder, out store);
                return true;
            });
            defaultFolderEntryId = folder;
            defaultStoreEntryId = store;
        }

        public void ShowItemInUI(OLEntityType entityType, OLRecordId folderId, OLRecordId storeId, OLRecordId itemId, IntPtr parentHwnd)
        {
            Call(() =>
            {
                // This nested call runs its own Call; the exception it throws is no longer a
                // COMException, so the outer Call passes it on unchanged.
                var item = GetRawItem(folderId, storeId, entityType, itemId);
                try
                {
                    item.Display(false, parentHwnd);
                }
                finally
                {
                    // The item is released even when Display throws.
                    COMHelper.FinalReleaseComObject(ref item);
                }

                return true;
            });
        }

        public OutlookPickFolderUI GetFolderSelectionUI()
        {
            // No COM call happens here, so the disposal check is made directly. The picker shares
            // this session's helper.
            CheckDisposed();
            return new OutlookPickFolderUI(rdoHelper);
        }

        public CategoriesWrapper GetCategoriesFromStoreOrSession(OLRecordId storeId)
        {
            // A null storeId matches no store, so WithStore throws OLFolderInvalidException.
            return WithStore(storeId, store => new CategoriesWrapper(store.Categories));
        }

        /// <summary>
        /// Returns the id of the category; a category of that name that exists already is reused.
        /// </summary>
        public string AddCategoryToStoreOrSession(OLRecordId storeId, string categoryName, object color, object shortcutKey, CategoriesWrapper categoriesWrapper)
        {
            ErrorCheck.NotEmpty(categoryName, "categoryName");
            return WithStore(storeId, store =>
            {
                try
                {
                    IRDOCategories categories = store.Categories;
                    // Names are matched without regard to case; for example, asking for "Sync"
                    // reuses an existing "SYNC", and color and shortcutKey are then ignored.
                    var category = FindCategory(categories, c => string.Equals(c.Name, categoryName, StringComparison.OrdinalIgnoreCase));
                    var id = category != null ? category.CategoryID : categories.Add(categoryName, color, shortcutKey).CategoryID;
                    // The wrapper is refreshed only when one is passed.
                    Refresh(categoriesWrapper, categories);
                    return id;
                }
                catch (COMException ex)
                {
                    // Only COM errors raised here are wrapped, with the category name and the
                    // store name. Call receives an OLCategoryException and lets it through
                    // unchanged.
                    throw new OLCategoryException(categoryName, store.Name, ex);
                }
            });
        }

        /// <summary>
        /// The category is found by id; its name and color are set from categoryWrapper.
        /// </summary>
        public bool UpdateCategoryInStoreOrSession(OLRecordId storeId, CategoriesWrapper categoriesWrapper, CategoryWrapper categoryWrapper)
        {
            ErrorCheck.NotNull(categoryWrapper, "categoryWrapper");
            return WithStore(storeId, store =>
            {
                IRDOCategories categories = store.Categories;
                // The category is looked up by its id, so a name change in the wrapper can be
                // applied.
                var category = FindCategory(categories, categoryWrapper.Id);
                var updated = false;
                // An empty name in the wrapper leaves the stored name as it is.
                if (category != null && !string.IsNullOrEmpty(categoryWrapper.Name) && category.Name != categoryWrapper.Name)
                {
                    category.Name = categoryWrapper.Name;
                    updated = true;
                }

                // Colors are compared as integers, so a boxed enum and a boxed int with the same
                // value count as equal. A null color leaves the stored color as it is.
                if (category != null && categoryWrapper.Color != null && Convert.ToInt32(category.Color, CultureInfo.InvariantCulture) != Convert.ToInt32(categoryWrapper.Color, CultureInfo.InvariantCulture))
                {
                    category.Color = (rdoCategoryColor)Convert.ToInt32(categoryWrapper.Color, CultureInfo.InvariantCulture);
                    updated = true;
                }

                // The wrapper is refreshed even when nothing changed; false means the category was
                // not found or already matched.
                Refresh(categoriesWrapper, categories);
                return updated;
            });
        }

        public bool DeleteCategoryInStoreOrSession(OLRecordId storeId, CategoriesWrapper categoriesWrapper, CategoryWrapper categoryWrapper)
        {
            ErrorCheck.NotNull(categoryWrapper, "categoryWrapper");
            return WithStore(storeId, store =>
            {
                IRDOCategories categories = store.Categories;
                var category = FindCategory(categories, categoryWrapper.Id);
                if (category != null)
                {
                    // Removal is by name, using the name read from the category found by id.
                    categories.Remove(category.Name);
                }

                Refresh(categoriesWrapper, categories);
                return category != null;
            });
        }

        /// <summary>
        /// Reads the store's categories as a raw category list; WriteRawCategoriesToStore writes it
        /// back to the same store.
        /// </summary>
        public categories GetRawCategoriesFromStore(OLRecordId storeId)
        {
            return WithStore(storeId, store =>
            {
                // Each call makes a new list object, so it can always be added as a new key below.
                var raw = new categories();
                foreach (IRDOCategory c in store.Categories)
                {
                    raw.AddCategory(new categoriesCategory(c.Name, c.Color, c.ShortcutKey) { guid = c.CategoryID });
                }

                // The table holds its key weakly, so this entry lasts only as long as the caller
                // keeps the list.
                rawCategoryStores.Add(raw, store.EntryID);
                return raw;
            });
        }

        /// <summary>
        /// Makes the store's categories equal to the raw list: matched by id, added, renamed,
        /// recolored, and those missing from the list removed.
        /// </summary>
        public void WriteRawCategoriesToStore(categories categories)
        {
            ErrorCheck.NotNull(categories, "categories");
            string storeId;
            // The table compares keys by reference, so only the same object returned by
            // GetRawCategoriesFromStore is accepted. A copy of it throws ArgumentException.
            if (!rawCategoryStores.TryGetValue(categories, out storeId))
            {
                throw new ArgumentException("The categories were not read from a store", "categories");
            }

            // The store is looked up again by the entry id saved earlier; if it is gone,
            // OLFolderInvalidException is thrown.
            WithStore(new OLRecordId(storeId), store =>
            {
                IRDOCategories stored = store.Categories;
                // A list with no category array counts as empty, so every category in the store is
                // then removed.
                var wanted = categories.category ?? new categoriesCategory[0];
                var names = new List<string>();
                // The names to remove are collected first, so the store's collection is not
                // changed while it is being enumerated.
                foreach (IRDOCategory c in stored)
                {
                    if (!wanted.Any(w => string.Equals(w.guid, c.CategoryID, StringComparison.OrdinalIgnoreCase)))
                    {
                        names.Add(c.Name);
                    }
                }

                names.ForEach(name => stored.Remove(name));

                // Ids are compared without regard to case. An entry with no match in the store is
                // added with its name, color and shortcut; a matched entry only gets its name and
                // color set.
                foreach (var w in wanted)
                {
                    var color = w.GetColor<rdoCategoryColor>();
                    var category = FindCategory(stored, w.guid);
                    if (category == null)
                    {
                        stored.Add(w.name, color, (int)w.keyboardShortcut);
                    }
                    else
                    {
                        category.Name = w.name;
                        category.Color = color;
                    }
                }

                return true;
            });
        }

        public void Dispose()
        {
            // Dispose can be called more than once; only the first call releases the helper.
            if (!disposed)
            {
                rdoHelper.Dispose();
                disposed = true;
            }
        }

        /// <summary>
        /// Entity types other than contact, event and task get the base record's standard field
        /// list.
        /// </summary>
        private static IList<string> GetStandardFieldNames(OLEntityType entityType)
        {
            switch (entityType)
            {
                case OLEntityType.Contact:
                    return OLContact.GetStandardFieldNames();
                case OLEntityType.Event:
                    return OLEvent.GetStandardFieldNames();
                case OLEntityType.Task:
                    return OLTask.GetStandardFieldNames();
                default:
                    return OLRecord.GetStandardFieldNames();
            }
        }

        /// <summary>
        /// Entity types other than contact, event and task get the base record's standard field
        /// list, not a smaller set.
        /// </summary>
        private static IList<string> GetMinFieldNames(OLEntityType entityType)
        {
            switch (entityType)
            {
                case OLEntityType.Contact:
                    return OLContact.GetMinFieldNames();
                case OLEntityType.Event:
                    return OLEvent.GetMinFieldNames();
                case OLEntityType.Task:
                    return OLTask.GetMinFieldNames();
                default:
                    return OLRecord.GetStandardFieldNames();
            }
        }

        private static IRDOCategory FindCategory(IRDOCategories categories, string id)
        {
            return FindCategory(categories, c => string.Equals(c.CategoryID, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A linear scan that returns the first match, or null when none matches.
        /// </summary>
        private static IRDOCategory FindCategory(IRDOCategories categories, Func<IRDOCategory, bool> match)
        {
            foreach (IRDOCategory category in categories)
            {
                if (match(category))
                {
                    return category;
                }
            }

            return null;
        }

        private static void Refresh(CategoriesWrapper categoriesWrapper, IRDOCategories categories)
        {
            if (categoriesWrapper != null)
            {
                categoriesWrapper.RefreshFromRdoCategories(categories);
            }
        }

        /// <summary>
        /// The caller passes the event field's current value, so the handler list is fixed for this
        /// raise.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The fields a query selects: the record id and message class columns, the entity's id
        /// (global appointment id for events), the given names and the fields these require; each
        /// name once.
        /// </summary>
        private IList<string> GetQueryFields(OLEntityType entityType, IEnumerable<string> baseFields, IEnumerable<string> fields)
        {
            // The order is kept: the other fixed columns, then the identifier, then the base
            // fields, then the requested ones. Empty names are dropped, and repeats are dropped
            // without regard to case. For example, base "Subject" with requested "subject", "Body"
            // and "" adds only "Subject" and "Body".
            var names = new List<string>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var all = RDORecordConverter.OLOtherFieldsList.Concat(new[] { RdoHelper.GetIdentifierForEntityType(entityType).PropName })
                .Concat(baseFields).Concat(fields ?? Enumerable.Empty<string>());
            foreach (var name in all.Where(n => !string.IsNullOrEmpty(n) && seen.Add(n)))
            {
                names.Add(name);
            }

            // The helper may add the fields that the chosen ones depend on; the result is copied
            // to a list.
            return rdoHelper.UpdateFieldForRequiredFields(entityType, names).ToList();
        }

        private IList<IOLRecord> QueryFolder(OLRecordId folder, OLRecordId store, OLEntityType entityType, IEnumerable<string> baseFields, IEnumerable<string> fields, string filter)
        {
            return Call(() =>
            {
                ResolveFolder(entityType, ref folder, ref store);
                var fieldList = GetQueryFields(entityType, baseFields, fields);
                return ReadRecords(folder, store, entityType, fieldList, true,
                    () => rdoHelper.GetOutlookItemsData(folder.ToString(), store.ToString(), entityType, fieldList, filter));
            });
        }

        private IList<IOLRecord> ReadRecords(OLRecordId folder, OLRecordId store, OLEntityType entityType, IList<string> fieldList, bool useType, Func<Recordset> query)
        {
            // The folder is opened before the query, because the conversion needs it together with
            // the recordset.
            IRDOFolder rdoFolder = rdoHelper.GetFolderFromId(folder.ToString(), store.ToString());
            Recordset dataSet = null;
            try
            {
                dataSet = query();
                return rdoHelper.ConvertADORecordsetToOLRecord(rdoFolder, entityType, dataSet, fieldList, store, useType);
            }
            finally
            {
                // Both COM objects are released whether the query or the conversion succeeds or
                // fails.
                COMHelper.FinalReleaseComObject(ref dataSet);
                COMHelper.FinalReleaseComObject(ref rdoFolder);
            }
        }

        private void ResolveFolder(OLEntityType entityType, ref OLRecordId folder, ref OLRecordId store)
        {
            // If either id is missing, both are replaced. For example, a folder id given with a
            // null store id is dropped in favour of the default folder.
            if (folder == null || store == null)
            {
                rdoHelper.GetDefaultFolder(entityType, out folder, out store);
                if (folder == null)
                {
                    // Only a missing default folder is reported; the store id is not checked.
                    throw new OLFolderInvalidException(Resources.OLFolderNotFound);
                }
            }
        }

        private T WithStore<T>(OLRecordId storeId, Func<RDOStore, T> action)
        {
            return Call(() =>
            {
                RDOStore store = null;
                try
                {
                    foreach (RDOStore candidate in rdoHelper.RdoSession.Stores)
                    {
                        // Store ids are compared through the RDO session, not as OLRecordId
                        // strings. Only the first match is kept, and every other store, later
                        // matches included, is released at once.
                        if (store == null && storeId != null && rdoHelper.RdoSession.CompareEntryIDs(candidate.EntryID, storeId.ToString()))
                        {
                            store = candidate;
                        }
                        else
                        {
                            COMHelper.FinalReleaseComObject(candidate);
                        }
                    }

                    // A null storeId, or one that matches no store, ends up here.
                    if (store == null)
                    {
                        throw new OLFolderInvalidException(Resources.OLFolderNotFound);
                    }

                    // The action runs inside Call, so COM failures in it are translated, and the
                    // store is released after it returns.
                    return action(store);
                }
                finally
                {
                    COMHelper.FinalReleaseComObject(ref store);
                }
            });
        }

        private T Call<T>(Func<T> action)
        {
            // The disposal check comes before the action, so a disposed session throws
            // ObjectDisposedException and never reaches Outlook.
            CheckDisposed();
            try
            {
                return action();
            }
            catch (Exception e)
            {
                TranslateException(e);
                // When TranslateException does not throw, the original exception is rethrown with
                // its stack trace.
                throw;
            }
        }

        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("OLSession");
            }
        }

        private IList<OutlookCudResult> Update(OLRecordId folder, OLRecordId store, IList<Pair<IOLRecord, DateTime?>> recordsData)
        {
            if (recordsData.Count == 0)
            {
                return new List<OutlookCudResult>();
            }

            var results = Call(() =>
            {
                // The first record's entity type chooses the default folder for the whole batch.
                ResolveFolder(recordsData[0].First.EntityType, ref folder, ref store);
                return rdoHelper.UpdateRecords(folder.ToString(), store.ToString(), recordsData);
            });
            // The event gets the records without their dates, in the same order as the results.
            Raise(UpdatedEvent, new OlSessionUpdateReturnedEventArgs(results, recordsData.Select(p => p.First).ToList()));
            return results;
        }

        private IList<OutlookCudResult> Delete(OLRecordId folder, OLRecordId store, OLEntityType entityType, IList<Pair<OLRecordId, DateTime?>> recordsData)
        {
            if (recordsData.Count == 0)
            {
                return new List<OutlookCudResult>();
            }

            var results = Call(() =>
            {
                // Ids do not carry a type, so the entity type passed in chooses the default
                // folder.
                ResolveFolder(entityType, ref folder, ref store);
                return rdoHelper.DeleteRecords(folder.ToString(), store.ToString(), entityType, recordsData);
            });
            // The event carries only the results, not the ids that were deleted.
            Raise(DeletedEvent, new OlSessionDeleteReturnedEventArgs(results));
            return results;
        }
    }
}
