/*
 * Event data that holds a page URL as a plain string rather than a Uri. Unlike OAuthEventArgs, the
 * property has a public setter, so a handler can replace the URL after construction.
 */
using System;

namespace Tellerix.Application {
    public class OAuthPageChangeEventArgs : EventArgs {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1054",
            Justification = "as designed, using strings instead of the System.Uri class"
        )]
        public OAuthPageChangeEventArgs(string pageUrl) {
            PageUrl = pageUrl;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1056",
            Justification = "The page url is exposed as a string in the OAuth classes."
        )]
        public string PageUrl { get; set; }
    }
}
