using System;

namespace Tellerix.Application
{
    /// <summary>
    /// Contract of the sync error details view.
    /// </summary>
    public interface ISyncErrorDetailsView
    {
        /// <summary>
        /// Fired when close is clicked.
        /// </summary>
        event EventHandler CloseClicked;

        /// <summary>
        /// Fired when try again is clicked.
        /// </summary>
        event EventHandler TryAgainClicked;

        /// <summary>
        /// Fired when a record link is clicked.
        /// </summary>
        event EventHandler<RecordLinkClickedEventArgs> RecordLinkClicked;

        /// <summary>
        /// Whether try again is enabled.
        /// </summary>
        bool TryAgainEnabled { get; set; }

        /// <summary>
        /// Opens a link.
        /// </summary>
        /// <param name="linkInfo">Link information</param>
        void OpenLink(LinkInfo linkInfo);

        /// <summary>
        /// Closes the view.
        /// </summary>
        void ExitView();

        /// <summary>
        /// Adds an error item.
        /// </summary>
        /// <param name="errorItem">Error item</param>
        /// <param name="linkInfo">Link information</param>
        void AddNewErrorItem(ErrorItem errorItem, LinkInfo linkInfo);

        /// <summary>
        /// Removes the error at the given index.
        /// </summary>
        /// <param name="index">Index</param>
        void RemoveErrorAtIndex(int index);

        /// <summary>
        /// Clears the errors.
        /// </summary>
        void ClearErrors();

        /// <summary>
        /// Shows a popup error message.
        /// </summary>
        /// <param name="message">Message</param>
        void ShowErrorPopupMessage(string message);
    }
}
