using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Tellerix.Server;
using Tellerix.Util.Common;

namespace Tellerix.Application
{
    /// <summary>
    /// Helper class to interact with Web Browser control.
    /// </summary>
    public static class WebBrowserHelper
    {
        private const string SalesforceFrontDoorPath = "/secur/frontdoor.jsp";

        /// <summary>
        /// Gets the URL of the view configuration page for the current session.
        /// </summary>
        /// <param name="session">Session object</param>
        /// <returns>A URL to the view configuration page</returns>
        public static Uri GetViewConfigurationUri(ITellerixSession session)
        {
            ErrorCheck.NotNull(session, "session");
            // Null when the instance URL cannot be read or built; callers must handle a missing
            // link.
            Uri url = GetSafeSessionLocation(
                session,
                "/mobile/emailsync/emailSyncUserSettings.apexp");

            if (url == null)
            {
                return null;
            }

            return url;
        }

        /// <summary>
        /// Gets the URL of the learn more help document for the current session.
        /// </summary>
        /// <param name="session">Session object</param>
        /// <returns>A URL to the current session's Learn More help document</returns>
        public static Uri GetLearnMoreUri(ITellerixSession session)
        {
            ErrorCheck.NotNull(session, "session");
            // This path has no leading slash; UriBuilder still yields a rooted path on the
            // instance host.
            Uri url = GetSafeSessionLocation(
                session,
                "help/doc/user_ed.jsp",
                "section=help&target=faq_landanor_private_items.htm&loc=help&hash=topic-title");
            if (url == null)
            {
                return null;
            }

            return url;
        }

        /// <summary>
        /// Gets the URL of the association queue
        /// </summary>
        /// <param name="session">Session</param>
        /// <param name="endPoint">Association queue endpoint</param>
        /// <returns>URI to the association queue page</returns>
        public static Uri GetAssociationQueueUri(ITellerixSession session, string endPoint)
        {
            ErrorCheck.NotNull(session, "session");
            ErrorCheck.NotNull(endPoint, "endPoint");

            // The endpoint becomes the path, e.g. "abc" gives "/abc?src=2" on the instance host.
            Uri url = GetSafeSessionLocation(
                session,
                string.Format(CultureInfo.InvariantCulture, "/{0}", endPoint),
                "src=2");

            if (url == null)
            {
                return null;
            }

            return url;
        }

        /// <summary>
        /// Gets the URL of the Tellerix Product download page for the current session.
        /// </summary>
        /// <param name="session">Session object</param>
        /// <returns>A URL to the product download page</returns>
        public static Uri GetProductDownloadPageUri(ITellerixSession session)
        {
            ErrorCheck.NotNull(session, "session");

            Uri url = GetSafeSessionLocation(
                session,
                "/setup/crmforoutlook/crmforoutlooksetup.apexp");
            if (url == null)
            {
                return null;
            }

            return url;
        }

        /// <summary>
        /// Gets the URL of the Sidepanel Container URL for the current session.
        /// </summary>
        /// <param name="session">Session object</param>
        /// <returns>A URL to the Sidepanel container page</returns>
        public static Uri GetSidePanelContainerUrl(ITellerixSession session)
        {
            ErrorCheck.NotNull(session, "session");

            Uri url = GetSafeSessionLocation(
                session,
                "/clients/sidepanel/sidepanelcontainer.apexp");
            
            if (url == null)
            {
                return null;
            }
            
            // The page is wrapped in a front-door URL built from the instance root and the session
            // id, so the side panel opens already signed in.
            var uriPiggybackingFrontdoor = OAuthHelper.AccessTokenAssertionFlowGenerateFrontDoorUrl(GetOAuthAuthenticationUrl(session), session.SessionId, url);

            return uriPiggybackingFrontdoor;
        }

        /// <summary>
        /// Gets the URL of the help document for the current session.
        /// </summary>
        /// <param name="session">Session object</param>
        /// <returns>A URL to the current session's help document</returns>
        public static Uri GetHelpUri(ITellerixSession session)
        {
            ErrorCheck.NotNull(session, "session");

            Uri url = GetSafeSessionLocation(
                session,
                "/help/doc/user_ed.jsp",
                "loc=help&body=/help/doc/en/help2.jsp&target=outlookcrm_system_tray.htm&section=OutlookCRM");

            if (url == null)
            {
                return null;
            }

            return url;
        }

        /// <summary>
        /// Gets the URL of the help document for the given residing server
        /// </summary>
        /// <param name="serverUrl">help Url of the server where the org is</param>
        /// <returns>URL to respective help document</returns>
        public static Uri GetHelpUri(Uri serverUrl)
        {
            ErrorCheck.NotNull(serverUrl, "serverUrl");
            // Maps the API host to its web host before switching to the help subdomain.
            UriBuilder url = new UriBuilder(GenerateTELLERIXWebUrlFromApiUrl(serverUrl));
            url.Host = url.Host.Replace("www.", "help.");
            url.Path = "/apex/HTViewHelpDoc";
            url.Query = "language=en&id=outlookcrm_landanor_about.htm";
            return url.Uri;
        }

        /// <summary>
        /// Gets the URL of the Terms of Use for the current session.
        /// </summary>
        /// <returns>A URL to the Terms Of Use document file</returns>
        public static Uri GetTermsofUseUri()
        {
            // Resolved beside the running assembly, so the file must ship in the application
            // folder.
            return new Uri(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TermsofUse.htm"));
        }

        /// <summary>
        /// Gets the given session path with no query parameters.
        /// </summary>
        /// <param name="session">Session</param>
        /// <param name="thePath">Path to navigate to</param>
        /// <returns>Null if an error occurred, the URL otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
        private static Uri GetSafeSessionLocation(ITellerixSession session, string thePath)
        {
            // An empty query keeps whatever query the instance URL already has.
            return GetSafeSessionLocation(session, thePath, string.Empty);
        }

        /// <summary>
        /// Gets the given session path with a given query. If given path or query is null or empty, it uses 
        /// pre-exisiting path or query
        /// </summary>
        /// <param name="session">Session</param>
        /// <param name="thePath">Path to navigate to</param>
        /// <param name="theQuery">Query to add</param>
        /// <returns>Null if an error occurred, the URL otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
        private static Uri GetSafeSessionLocation(ITellerixSession session, string thePath, string theQuery)
        {
            try
            {
                // Any failure while reading the instance URL or building the URI returns null
                // instead of throwing.
                UriBuilder url = new UriBuilder(session.GetInstanceUrl());

                // Empty path or query leaves the instance URL's own part in place, as the summary
                // states.
                if (!string.IsNullOrEmpty(thePath))
                {
                    url.Path = thePath;
                }

                if (!string.IsNullOrEmpty(theQuery))
                {
                    url.Query = theQuery;
                }

                return url.Uri;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the OAuth authentication URL from a session object..
        /// </summary>
        /// <param name="session">Session object</param>
        /// <returns>The OAuth authentication URL for the session, empty on invalid session data</returns>
        private static string GetOAuthAuthenticationUrl(ITellerixSession session)
        {
            // An empty path keeps the instance URL path, giving the session's base address.
            Uri authenticationUrl = GetSafeSessionLocation(session, string.Empty);
            if (authenticationUrl == null)
            {
                // An empty string signals unusable session data to the front-door builder.
                return string.Empty;
            }

            return authenticationUrl.AbsoluteUri;
        }

        private static Uri GenerateTELLERIXWebUrlFromApiUrl(Uri apiUrl)
        {
            UriBuilder returnVal = new UriBuilder(apiUrl);
            // Upper-cased so the host match ignores case, and "-API" is dropped, e.g.
            // "na0-api.salesforce.com" becomes "NA0.SALESFORCE.COM".
            string tellerixHost = returnVal.Host.ToUpperInvariant().Replace("-API", string.Empty);

            // Listed pod hosts map to a shared web host; any other host passes through unchanged,
            // in upper case.
            switch (tellerixHost)
            {
                case "NA0.SALESFORCE.COM":
                    tellerixHost = "SSL.SALESFORCE.COM";
                    break;
                case "AP0.SALESFORCE.COM":
                case "AP2.SALESFORCE.COM":
                    tellerixHost = "AP.SALESFORCE.COM";
                    break;
                case "EU0.SALESFORCE.COM":
                case "EU2.SALESFORCE.COM":
                    tellerixHost = "EMEA.SALESFORCE.COM";
                    break;
            }

            returnVal.Host = tellerixHost;
            // Path and query are cleared so callers start from the bare host.
            returnVal.Path = string.Empty;
            returnVal.Query = string.Empty;

            return returnVal.Uri;
        }
    }
}
