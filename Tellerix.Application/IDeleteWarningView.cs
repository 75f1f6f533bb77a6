namespace Tellerix.Application
{
    using System;

    /// <summary>
    /// Abstract the view that shows user deleted alert to be controlled by the controller.  This is the interface contract of the view.
    /// </summary>
    public interface IDeleteWarningView
    {
        /// <summary>
        /// Fired when the close view button is clicked.
        /// </summary>
        event EventHandler CloseClickedEvent;

        /// <summary>
        /// Fired when the Yes button is clicked.
        /// </summary>
        event EventHandler YesClickedEvent;

        /// <summary>
        /// Fired when the No button is clicked.
        /// </summary>
        event EventHandler NoClickedEvent;

        /// <summary>
        /// Fired when the Ask me Later button is clicked
        /// </summary>
        event EventHandler AskMeLaterClickedEvent;

        /// <summary>
        /// Used to control the closing of the current view.
        /// </summary>
        void ExitView();
    }
}
