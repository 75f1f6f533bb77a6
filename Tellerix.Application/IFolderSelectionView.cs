using System;
using Tellerix.Common.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;

namespace Tellerix.Application
{
    /// <summary>
    /// Contract of the folder selection view.
    /// </summary>
    public interface IFolderSelectionView : ISettingView
    {
        /// <summary>
        /// Fired when the next button is clicked.
        /// </summary>
        event EventHandler NextClicked;

        /// <summary>
        /// Fired when a folder selection is clicked.
        /// </summary>
        event EventHandler<FolderSelectionEventArgs> FolderSelectionClicked;

        /// <summary>
        /// Fired when the view configuration link is clicked.
        /// </summary>
        event EventHandler ViewConfigurationClicked;

        /// <summary>
        /// Whether input is enabled.
        /// </summary>
        bool InputEnabled { get; set; }

        /// <summary>
        /// Whether the next button is enabled.
        /// </summary>
        bool NextEnabled { get; set; }

        /// <summary>
        /// Checks whether folder selection is enabled for an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <returns>True if enabled</returns>
        bool IsFolderSelectionEnabled(TellerixOlEntityType entityType);

        /// <summary>
        /// Enables or disables the next button.
        /// </summary>
        /// <param name="nextButtonField">Next button state</param>
        /// <param name="syncEnabled">Whether sync is enabled</param>
        void EnableDisableNextButton(bool nextButtonField, bool syncEnabled);

        /// <summary>
        /// Sets the sync folder configuration of an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <param name="syncFolderConfiguration">Folder configuration</param>
        void SetSyncFolderConfiguration(TellerixOlEntityType entityType, IOLSyncFolderConfiguration syncFolderConfiguration);

        /// <summary>
        /// Gets the sync folder configuration of an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <returns>Folder configuration</returns>
        IOLSyncFolderConfiguration GetSyncFolderConfiguration(TellerixOlEntityType entityType);

        /// <summary>
        /// Shows the selection of an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        void ShowSelection(TellerixOlEntityType entityType);

        /// <summary>
        /// Sets the sync direction of an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <param name="syncDirection">Sync direction</param>
        void SetSyncDirection(TellerixOlEntityType entityType, SyncDirection syncDirection);

        /// <summary>
        /// Sets the folder name of an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <param name="folderPath">Folder path</param>
        void SetFolderName(TellerixOlEntityType entityType, string folderPath);

        /// <summary>
        /// Gets the selected folder path of an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <returns>Folder path</returns>
        string GetSelectedFolderPath(TellerixOlEntityType entityType);

        /// <summary>
        /// Enables or disables folder selection for an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <param name="enabled">Whether enabled</param>
        void SetFolderSelectionEnabledForEntity(TellerixOlEntityType entityType, bool enabled);
    }
}
