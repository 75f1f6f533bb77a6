using System;
using System.Security;
using log4net;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;

namespace Tellerix.Application
{
    /// <summary>
    /// Presenter for the custom OAuth Endpoint view
    /// </summary>
    internal class CustomOAuthEndpointPresenter
    {
        #region private members

        private readonly ILog logger;
        private readonly ICustomOAuthEndpointView view;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the CustomOAuthEndpointPresenter
        /// </summary>
        public CustomOAuthEndpointPresenter(ICustomOAuthEndpointView view)
        {
            ErrorCheck.NotNull(view, "view");

            logger = LoggerFactory.GetLogger(LoggerType.UI);
            this.view = view;
            // The presenter subscribes to the view's events and never unsubscribes, so the view
            // keeps the presenter alive for as long as the view exists.
            this.view.OkClicked += OkClicked;
            this.view.CancelClicked += CancelClicked;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Invoked when OK is clicked on the OAuth Endpoint Dialog
        /// </summary>
        /// <param name="sender">source of the message</param>
        /// <param name="e">event arguments</param>
        private void OkClicked(object sender, EventArgs e)
        {
            // On success the error flag is cleared before closing, so a flag set by an earlier
            // failed attempt does not survive into the closed dialog.
            if (ValidateEndpoint())
            {
                view.HasError = false;
                view.Close();
                return;
            }

            // On failure the dialog stays open with the error flag set, so the user can correct
            // the endpoint and press OK again.
            logger.DebugFormat("Endpoint failed validation: {0}", view.Endpoint);
            view.HasError = true;
        }

        /// <summary>
        /// Invoked when Cancel is clicked on the OAuth Endpoint Dialog
        /// </summary>
        /// <param name="sender">source of the message</param>
        /// <param name="e">event arguments</param>
        private void CancelClicked(object sender, EventArgs e)
        {
            // Cancel never validates; it clears any earlier error so a dismissed dialog is not
            // reported as having failed.
            view.HasError = false;
            view.Close();
        }

        #endregion

        #region private methods

        private bool ValidateEndpoint()
        {
            Uri uri;

            // endpoint must be a valid https uri
            if (Uri.TryCreate(view.Endpoint, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttps))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
