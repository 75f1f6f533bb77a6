/*
 * Stores a Uri in a WebException's Data dictionary under a fixed key and reads it back, so code
 * that catches the exception can tell which address was involved; both methods pass the exception
 * through ErrorCheck.NotNull first.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Permissions;
using Tellerix.Util.Common;
using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Common
{
    public static class ExceptionParamDataHelper
    {
        private const string WebExceptionUriDataKey = "Uri";

        public static void AddUriToWebException(WebException ex, Uri uri)
        {
            ErrorCheck.NotNull(ex, "ex");

            ex.Data[WebExceptionUriDataKey] = uri;
        }

        public static Uri GetUriFromWebException(WebException ex)
        {
            ErrorCheck.NotNull(ex, "ex");

            if (ex.Data.Contains(WebExceptionUriDataKey))
            {
                // The as cast yields null when the entry holds something other than a Uri, so a
                // missing key and a wrong type look alike to callers.
                return ex.Data[WebExceptionUriDataKey] as Uri;
            }

            return null;
        }        
    }
}
