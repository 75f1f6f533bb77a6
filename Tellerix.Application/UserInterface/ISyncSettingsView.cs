using System;
using Tellerix.Common.Configuration;

namespace Tellerix.Application.UserInterface
{
    /// <summary>
    /// Contract of the sync settings view.
    /// </summary>
    public interface ISyncSettingsView : ISettingView
    {
        /// <summary>
        /// Fired when next is clicked.
        /// </summary>
        event EventHandler NextClicked;

        /// <summary>
        /// Fired when back is clicked.
        /// </summary>
        event EventHandler BackClicked;

        /// <summary>
        /// Fired when learn more is clicked.
        /// </summary>
        event EventHandler LearnMoreClicked;

        /// <summary>
        /// Whether next is enabled.
        /// </summary>
        bool NextEnabled { get; set; }

        /// <summary>
        /// Whether input is enabled.
        /// </summary>
        bool InputEnabled { get; set; }

        /// <summary>
        /// Checks whether the controls of an entity are enabled.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <returns>True if enabled</returns>
        bool AreControlsEnabledForEntity(TellerixOlEntityType entityType);

        /// <summary>
        /// Enables or disables the controls of an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <param name="enabled">Whether enabled</param>
        /// <param name="enableNonControls">Whether non-controls are enabled</param>
        void SetControlsEnabledForEntity(TellerixOlEntityType entityType, bool enabled, bool enableNonControls);

        /// <summary>
        /// Sets the private record sync configuration of an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <param name="syncPrivateRecords">Whether private records sync</param>
        void SetPrivateRecordSyncConfiguration(TellerixOlEntityType entityType, bool syncPrivateRecords);

        /// <summary>
        /// Gets the private record sync configuration of an entity.
        /// </summary>
        /// <param name="entityType">Entity type</param>
        /// <returns>Whether private records sync</returns>
        bool GetPrivateRecordSyncConfiguration(TellerixOlEntityType entityType);
    }
}
