/*
 * Signature for a call that takes a URI, name-value arguments and a user refresh token and returns
 * an OAuthResult.
 */
using System;
using System.Collections.Specialized;

namespace Tellerix.Server
{
    public delegate OAuthResult MakeHttpPostRequestMethod(Uri uri, NameValueCollection args, string oauthUserRefreshToken);
}
