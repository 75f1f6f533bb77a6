#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Tellerix.Common.Factories;
using Tellerix.Server;
using Tellerix.Configuration.Server;
using Tellerix.Localization;
using Tellerix.Util.Common;

using log4net;

#endregion

namespace Tellerix.Application
{
    /// <summary>
    /// Presenter component for About Box dialog
    /// </summary>    
    internal class AboutBoxPresenter
    {
        private readonly ILog logger;
        private readonly SyncApplication application;
        private readonly IAboutBoxView aboutBoxView;

        /// <summary>
        /// Constructs the AboutBoxPresenter instance
        /// </summary>
        /// <param name="application"> The syncApplication.</param>
        /// <param name="aboutBoxView"> The implementation of the view specific interface </param>
        /// <exception cref="ArgumentNullException"> When aboutBoxView is null </exception>
        public AboutBoxPresenter(SyncApplication application, IAboutBoxView aboutBoxView)
        {
            // Both arguments are validated before any state is assigned, so a half-built presenter
            // is never created.
            ErrorCheck.NotNull(aboutBoxView, "aboutBoxView");
            ErrorCheck.NotNull(application, "application");

            logger = LoggerFactory.GetLogger(LoggerType.UI);
            logger.Debug("About form opened");

            this.aboutBoxView = aboutBoxView;
            this.application = application;

            // Labels are filled before the handlers are attached, so the view shows its text
            // before any button can reach the presenter.
            SetupLabels();

            // Set up event handlers
            this.aboutBoxView.OkClicked += OkClicked;
            this.aboutBoxView.HelpClicked += HelpClicked;
            this.aboutBoxView.TermsofUseClicked += TermsofUseClicked;
        }

        /// <summary>
        /// Setup the labels in the page
        /// </summary>
        private void SetupLabels()
        {
            // Get the localized strings
            LocalizedStringDictionary strings =
                LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIAboutBox);

            // Each localized string is a format template with one placeholder for an assembly
            // attribute. InvariantCulture keeps the placement of those values independent of the
            // user's locale.
            aboutBoxView.Header = string.Format(CultureInfo.InvariantCulture, strings["Caption"],
                                                SyncApplication.AssemblyProduct);
            aboutBoxView.ProductName = SyncApplication.AssemblyProduct;
            aboutBoxView.Version = string.Format(CultureInfo.InvariantCulture,
                                                 strings["VersionMessage"],
                                                 SyncApplication.AssemblyVersion);
            aboutBoxView.Copyright = string.Format(CultureInfo.InvariantCulture,
                                                    strings["AllRightsReservedMessage"],
                                                    SyncApplication.AssemblyCopyright);
            // The trademark text is used as is, with no format arguments.
            aboutBoxView.OutlookTrademark = strings["OutlookTrademarkMessage"];
        }


        /// <summary>
        /// Launch the browser with the terms of use page.
        /// If errors occur while launching the browswer, an error message will be displayed.
        /// </summary>
        /// <param name="sender"> The parameters as passed by the event.</param>
        /// <param name="e"> Additional parameters as passed by the event. </param>
        private void TermsofUseClicked(object sender, EventArgs e)
        {
            try
            {
                var helpUri = WebBrowserHelper.GetTermsofUseUri();
                aboutBoxView.LaunchBrowser(helpUri);
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    // Non-continuable errors are rethrown so they reach the caller. Only
                    // recoverable failures become a popup.
                    throw;
                }
                logger.ErrorFormat("An error occurred in showing terms of use: {0}",
                    ex.ToString());
                aboutBoxView.ShowErrorPopupMessage(PresenterHelper.GetErrorMessage(ex));
            }
        }


        /// <summary>
        /// Launch the browser with the help page.
        /// If the user is logged in, then the page with the service url
        /// is launched, else the page with the community url is launched.
        /// If errors occur while launching the browswer, an error message will be displayed.
        /// </summary>
        /// <param name="sender"> The parameters as passed by the event.</param>
        /// <param name="e"> Additional parameters as passed by the event. </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We know that we want to catch this exception and display to user")]
        private void HelpClicked(object sender, EventArgs e)
        {
            try
            {
                // The help link depends on the logged-in session. A missing logon configuration or
                // a failed server logon is not reported as an error; both fall back to the
                // configured server URL.
                var helpUri = WebBrowserHelper.GetHelpUri(application.LoggedTellerixSession);
                aboutBoxView.LaunchBrowser(helpUri);
            }
            catch (TellerixLogOnConfigurationAbsentException)
            {
                ShowHelpWithoutLogin();
            }
            catch (TellerixServerLogOnException)
            {
                ShowHelpWithoutLogin();
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }
                logger.ErrorFormat("An error occurred in showing help: {0}",
                    ex.ToString());
                aboutBoxView.ShowErrorPopupMessage(PresenterHelper.GetErrorMessage(ex));
            }
        }


        /// <summary>
        /// Exit the about box form
        /// </summary>
        /// <param name="sender"> The parameters as passed by the event.</param>
        /// <param name="e"> Additional parameters as passed by the event. </param>
        private void OkClicked(object sender, EventArgs e)
        {
            // Closing is left to the view; the presenter keeps no state that needs cleanup.
            aboutBoxView.ExitView();
        }

        /// <summary>
        /// When help is clicked on the version form and the settings file does not exist
        /// then use the default url to load the login page
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We know that we want to catch this exception and display to user")]
        private void ShowHelpWithoutLogin()
        {
            try
            {
                // The logon settings are disposable and are released once the URL is built,
                // whether or not the browser launches.
                using (ITellerixLogOnConfiguration configuration = application.GetLogOnSettings())
                {
                    var helpUri = WebBrowserHelper.GetHelpUri(configuration.ServerUrl);
                    aboutBoxView.LaunchBrowser(helpUri);
                }
            }
            catch (Exception ex)
            {
                // The same split applies here: non-continuable errors propagate. Anything else is
                // only shown to the user and, unlike the other handlers, is not logged.
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }
                aboutBoxView.ShowErrorPopupMessage(PresenterHelper.GetErrorMessage(ex));
            }
        }

    }
}
