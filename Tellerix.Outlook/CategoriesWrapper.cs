/*
 * Holds a snapshot list of CategoryWrapper values copied from one of three category sources
 * (Outlook interop, raw profile categories, or SolmeVan.IRDOCategories), and keeps the source
 * object in originalCategories. Each constructor calls the matching Refresh method, which clears
 * the list and rebuilds it by copying name, id, color and shortcut from every source item. Count
 * and enumeration read only the copied list, so callers see the state as of the last refresh.
 * Dispose passes the stored source to COMHelper.FinalReleaseComObject.
 */
using System;
using System.Collections.Generic;
using Tellerix.Util.Common;

namespace Tellerix.Outlook {
    /// <summary>
    /// Wraps a Outlook.Categories collection.  We also can create one based on
    /// raw Settings.category/categories (mapi based categories from the
    /// profile).  Wrapping allows us to return a subset of the properties,
    /// which can in turn be serialized across wire boundaries, such as JS
    /// to .NET.  Use it as much as possible in preference to
    /// raw categories.
    /// </summary>
    /// <remarks>
    /// If there are no raw categories, rather than throw
    /// errors when iterating, we'll simply return an empty list
    /// here.
    /// </remarks>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710",
         Justification="Wrapped classes aren't called Collection either."
     )]
    public class CategoriesWrapper : IEnumerable<CategoryWrapper>, IDisposable {
        /// <summary>
        /// The source last passed to a Refresh method, typed as object so any of the three source
        /// types fits; the Outlook and RDO refreshes and Dispose pass it to
        /// COMHelper.FinalReleaseComObject.
        /// </summary>
        private object originalCategories = null;
        /// <summary>
        /// Initialized here and never reassigned, so every Refresh clears and refills this same
        /// list instance.
        /// </summary>
        private IList<CategoryWrapper> categoryList = new List<CategoryWrapper>();

        public CategoriesWrapper(Microsoft.Office.Interop.Outlook.Categories categories) {
            RefreshFromOutlookCategories(categories);
        }

        public CategoriesWrapper(categories categories) {
            RefreshFromRawCategories(categories);
        }

        public CategoriesWrapper(SolmeVan.IRDOCategories categories) {
            RefreshFromRdoCategories(categories);
        }

        public object OriginalCategories {
            get { return originalCategories; }
        }

        public int Count {
            get {
                return categoryList != null ? categoryList.Count : 0;
            }
        }

        #region IEnumerable<Category> Members

        public IEnumerator<CategoryWrapper> GetEnumerator() {
            return categoryList.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator
        System.Collections.IEnumerable.GetEnumerator() {
            return categoryList.GetEnumerator();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// GC.SuppressFinalize runs after the release; this class declares no finalizer of its own.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region
        public void RefreshFromOutlookCategories(Microsoft.Office.Interop.Outlook.Categories categories) {
            // The previous source goes to COMHelper before the new collection replaces it, and the
            // list is then cleared so entries from the earlier source are not mixed with the new
            // ones.
            COMHelper.FinalReleaseComObject(ref originalCategories);
            originalCategories = categories;
            this.categoryList.Clear();
            foreach (Microsoft.Office.Interop.Outlook.Category c in categories) {
                this.categoryList.Add(new CategoryWrapper {
                    Name = c.Name, Id = c.CategoryID,
                    Color = c.Color,
                    KeyboardShortcut = c.ShortcutKey
                }
                );
            }
        }

        #endregion

        #region
        public void RefreshFromRawCategories(categories categories) {
            this.originalCategories = categories;
            this.categoryList.Clear();
            // A null categories object or a null category array still stores the source but leaves
            // Count at 0, so enumeration yields nothing.
            if (categories != null && categories.category != null) {
                foreach (categoriesCategory c in categories.category) {
                    // GetColor converts the raw entry's color to the Outlook OlCategoryColor enum,
                    // so raw entries carry the same color type as the interop and RDO sources.
                    Microsoft.Office.Interop.Outlook.OlCategoryColor color = 
                        c.GetColor<Microsoft.Office.Interop.Outlook.OlCategoryColor>();
                    
                    this.categoryList.Add(new CategoryWrapper { Name = c.name, Id = c.guid, 
                        Color = color, KeyboardShortcut = c.keyboardShortcut });
                }
            }
        }
        #endregion

        #region
        public void RefreshFromRdoCategories(SolmeVan.IRDOCategories categories) {
            // Follows the same order as the Outlook refresh: release the old source, store the new
            // one, clear, then copy.
            COMHelper.FinalReleaseComObject(ref originalCategories);
            originalCategories = categories;
            this.categoryList.Clear();
            foreach (SolmeVan.IRDOCategory c in categories) {
                this.categoryList.Add(new CategoryWrapper {
                    Name = c.Name, Id = c.CategoryID,
                    Color = c.Color,
                    KeyboardShortcut = c.ShortcutKey
                }
                );
            }
        }
        #endregion

        /// <summary>
        /// The disposing flag is not consulted, so the stored source is released whichever way this
        /// is called.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            COMHelper.FinalReleaseComObject(ref originalCategories);
        }
    }
}
