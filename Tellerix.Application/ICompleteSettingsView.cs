using System;

namespace Tellerix.Application
{
    /// <summary>
    /// Contract of the view shown when the settings are complete.
    /// </summary>
    public interface ICompleteSettingsView : ISettingView
    {
        /// <summary>
        /// Fired when the next button is clicked.
        /// </summary>
        event EventHandler NextClicked;

        /// <summary>
        /// Whether sync is enabled.
        /// </summary>
        bool SyncEnabled { get; set; }
    }
}
