namespace Tellerix.Outlook
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Tellerix.Util.Common;

    /// <summary>
    /// This UI just pops up the folder manager.
    /// </summary>
    public sealed class OutlookPickFolderUI
    {
        /// <summary>
        /// Helper that gives access to the Redemption session.
        /// </summary>
        private readonly RdoHelper rdoHelper;

        internal OutlookPickFolderUI(RdoHelper rdoHelper)
        {
            // The helper is required because every dialog and path lookup goes through its
            // Redemption session.
            ErrorCheck.NotNull(rdoHelper, "rdoHelper");

            this.rdoHelper = rdoHelper;
            // Single selection is the default; callers can change it through PickFolderFlags
            // before calling ShowDialog.
            PickFolderFlags = SolmeVan.rdoPickFolderFlags.rdPF_SingleSelect;
        }

        /// <summary>
        /// Gets or Sets ID of the parent folder to pick the folder from.
        /// </summary>
        public OLRecordId SelectedFolderEntryId { get; set; }

        /// <summary>
        /// Gets or Sets ID of the store to select the parent folder to pick
        /// the folder from.
        /// </summary>
        public OLRecordId SelectedStoreEntryId { get; set; }

        /// <summary>
        /// Gets or sets the test for the diaglog title.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the handle of the parent windows.
        /// If user supplies a value other than 0, this will force the dialog to be modal.
        /// </summary>
        public IntPtr ParentWindow { get; set; }

        /// <summary>
        /// Gets or sets a flag that can be used to control certain aspects of dialog box behavior.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = "Need same as Redemption name")]
        public SolmeVan.rdoPickFolderFlags PickFolderFlags { get; set; }

        /// <summary>
        /// Gets or sets a folder type that filters which folders are displayed in the dialog.
        /// The folder manager paragraph provides a list of possible Entry Type values.
        /// </summary>
        public OLEntityType? AllowedFolderType { get; set; }

        /// <summary>
        /// Returns the path of the folder named by both selected IDs, or an empty string when
        /// either ID is null or no folder is found; unlike ShowDialog, it does not log on first.
        /// </summary>
        public string GetFolderPath()
        {
            SolmeVan.IRDOFolder sourceFolder = null;
            SolmeVan.IRDOFolder2 folder2 = null;

            try
            {
                // Find out which folder to use as a parent folder to show the picker
                if (SelectedFolderEntryId != null && SelectedStoreEntryId != null)
                {
                    // A folder can only be resolved when both the folder ID and the store ID are
                    // set; with either one null, the lookup is skipped.
                    sourceFolder = rdoHelper.RdoSession.GetFolderFromID(SelectedFolderEntryId.ToString(), SelectedStoreEntryId.ToString());
                }

                if (sourceFolder != null)
                {
                    folder2 = sourceFolder as SolmeVan.IRDOFolder2;
                    // The path is read through IRDOFolder2; if the cast yields null, this line
                    // throws and the exception goes through the catch below.
                    return folder2.FolderPath;
                }
            }
            catch (Exception e)
            {
                // The exception is translated first and then rethrown unchanged, so callers still
                // see the original exception type and stack.
                OLSession.TranslateException(e);

                throw;
            }
            finally
            {
                // Releases the COM folder on every path, including early return and rethrow, so no
                // Redemption object stays alive.
                COMHelper.FinalReleaseComObject(sourceFolder);
            }

            // if no folder was found, returns empty string.
            return string.Empty;
        }

        /// <summary>
        ///  Pops up the folder picker dialog.
        /// </summary>
        public void ShowDialog()
        {
            SolmeVan.IRDOFolder sourceFolder = null;
            SolmeVan.RDOFolder rdoFolder = null;

            try
            {
                // Logs on before any session call, because both the folder lookup and the picker
                // need an open session.
                rdoHelper.LogOnWithCurrentProfile();

                // Find the folder we want to use as a parent folder to show the picker
                if (SelectedFolderEntryId != null && SelectedStoreEntryId != null)
                {
                    // When no folder is resolved, the picker receives null and opens without a
                    // preset parent folder.
                    sourceFolder = rdoHelper.RdoSession.GetFolderFromID(
                        SelectedFolderEntryId.ToString(), SelectedStoreEntryId.ToString());
                }

                // Pops up the folder manager
                rdoFolder = rdoHelper.RdoSession.PickFolder(
                    sourceFolder,
                    Caption,
                    ParentWindow,
                    PickFolderFlags,
                    AllowedFolderType != null ? (object)RdoHelper.GetRDOEntityTypeFromOLEntityType((OLEntityType)AllowedFolderType) : null); // empty value = folders of any type.

                // User clicked OK
                if (rdoFolder != null)
                {
                    // Both IDs are replaced together so they always refer to the same store; a
                    // cancel leaves the earlier selection as it was.
                    SelectedFolderEntryId = new OLRecordId(rdoFolder.EntryID);
                    SelectedStoreEntryId = new OLRecordId(rdoFolder.StoreID);                    
                }
            }
            catch (Exception e)
            {
                OLSession.TranslateException(e);

                throw;
            }
            finally
            {
                // Both COM objects are released whether the user picked, cancelled or an error
                // occurred; the IDs have already been copied out.
                COMHelper.FinalReleaseComObject(sourceFolder);
                COMHelper.FinalReleaseComObject(rdoFolder);
            }           
        }
    }   
}
