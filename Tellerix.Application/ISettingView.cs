using System;

namespace Tellerix.Application
{
    /// <summary>
    /// Base contract of a settings page view.
    /// </summary>
    public interface ISettingView
    {
        /// <summary>
        /// Fired when the cancel button is clicked.
        /// </summary>
        event EventHandler CancelClicked;

        /// <summary>
        /// Whether the view is visible.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Sets the focus on the view.
        /// </summary>
        /// <returns>True if the focus was set</returns>
        bool Focus();
    }
}
