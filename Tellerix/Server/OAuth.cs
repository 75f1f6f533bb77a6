using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Tellerix.Server
{
    /// <summary>
    /// Answer of the OAuth token endpoint: the tokens and instance on success, the error code and
    /// description otherwise.
    /// </summary>
    public class OAuthResult
    {
        public bool Success { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorDescription { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string InstanceUrl { get; set; }

        /// <summary>
        /// The identity URL; its last segment is the user id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Host of the token endpoint that answered, named in error messages.
        /// </summary>
        public string ServerHostName { get; set; }
    }

    public static class OAuthHelper
    {
        /// <summary>
        /// Path of the token endpoint on the sign-in host.
        /// </summary>
        public const string TokenPath = "/services/oauth2/token";

        private const string FrontDoorPath = "/secur/frontdoor.jsp";

        /// <summary>
        /// Wraps url in the front-door page of the instance so that it opens signed in with the
        /// session id; without an instance URL the url is returned as it is.
        /// </summary>
        public static Uri AccessTokenAssertionFlowGenerateFrontDoorUrl(string authenticationUrl, string sessionId, Uri url)
        {
            if (string.IsNullOrEmpty(authenticationUrl) || string.IsNullOrEmpty(sessionId))
            {
                return url;
            }
            UriBuilder builder = new UriBuilder(authenticationUrl) { Path = FrontDoorPath };
            builder.Query = "sid=" + Uri.EscapeDataString(sessionId) + "&retURL=" + Uri.EscapeDataString(url.PathAndQuery);
            return builder.Uri;
        }

        /// <summary>
        /// Posts the form to the token endpoint (a MakeHttpPostRequestMethod). A refresh grant
        /// answers without a refresh token, so the one sent is kept in the result.
        /// </summary>
        public static OAuthResult MakeHttpPostRequest(Uri uri, NameValueCollection args, string oauthUserRefreshToken)
        {
            StringBuilder form = new StringBuilder();
            foreach (string key in args)
            {
                form.Append(form.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(key)).Append('=').Append(HttpUtility.UrlEncode(args[key]));
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Accept = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(form.ToString());
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            string json;
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    json = reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    throw;
                }
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    json = reader.ReadToEnd();
                }
            }
            OAuthResult result = new OAuthResult
            {
                ServerHostName = uri.Host,
                AccessToken = JsonValue(json, "access_token"),
                RefreshToken = JsonValue(json, "refresh_token") ?? oauthUserRefreshToken,
                InstanceUrl = JsonValue(json, "instance_url"),
                Id = JsonValue(json, "id"),
                ErrorCode = JsonValue(json, "error"),
                ErrorDescription = JsonValue(json, "error_description")
            };
            result.Success = result.ErrorCode == null && result.AccessToken != null;
            if (!result.Success && result.ErrorCode == null)
            {
                result.ErrorCode = "invalid_response";
                result.ErrorDescription = json;
            }
            return result;
        }

        private static string JsonValue(string json, string name)
        {
            System.Text.RegularExpressions.Match match = Regex.Match(json, "\"" + name + "\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
            return match.Success ? Regex.Unescape(match.Groups[1].Value) : null;
        }
    }
}
