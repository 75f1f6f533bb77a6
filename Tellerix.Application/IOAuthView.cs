using System;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Server;

namespace Tellerix.Application
{
    /// <summary>
    /// Contract of the OAuth log on view.
    /// </summary>
    public interface IOAuthView : ISettingView
    {
        /// <summary>
        /// Fired when the server link is clicked.
        /// </summary>
        event EventHandler ServerClicked;

        /// <summary>
        /// Fired when the OAuth flow completes.
        /// </summary>
        event EventHandler<OAuthEventArgs> OAuthFlowCompleted;

        /// <summary>
        /// Fired when the OAuth page changes.
        /// </summary>
        event EventHandler<OAuthPageChangeEventArgs> OAuthPageChanged;

        /// <summary>
        /// Whether input is enabled.
        /// </summary>
        bool InputEnabled { get; set; }

        /// <summary>
        /// User id.
        /// </summary>
        string UserId { get; set; }

        /// <summary>
        /// User name.
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// OAuth refresh token of the user.
        /// </summary>
        string UserOAuthRefreshToken { get; }

        /// <summary>
        /// Instance url.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1056", Justification = "UI Cannot return Uri Type")]
        string InstanceUrl { get; set; }

        /// <summary>
        /// Result of the OAuth flow.
        /// </summary>
        OAuthResult OAuthResult { get; }

        /// <summary>
        /// Shows the error view.
        /// </summary>
        /// <param name="errorMessage">Error message</param>
        void ShowErrorView(string errorMessage);

        /// <summary>
        /// Shows the transition view.
        /// </summary>
        void ShowTransitionView();
    }
}
