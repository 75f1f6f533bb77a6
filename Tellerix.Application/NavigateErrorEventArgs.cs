namespace Tellerix.Application
{
    using System;

    /// <summary> Event arguments for recieving object for the NavigateErrorEvent.
    /// </summary>
    public class NavigateErrorEventArgs : System.EventArgs
    {
        /// <summary> Initializes a new instance of the NavigateErrorEventArgs class that allows recieving
        /// a url that caused a navigate error to occur shall navigating. 
        /// In addtion the associated status code is also passed.
        /// </summary>
        /// <param name="url">URL of request</param>
        /// <param name="frame">Frame</param>
        /// <param name="statusCode">HTTP status code of navigation error</param>
        public NavigateErrorEventArgs(Uri url, string frame, string statusCode)
        {
            // No argument is checked, so any of the three values may be null.
            this.Url = url;
            this.Frame = frame;
            this.StatusCode = statusCode;
        }

        /// <summary> Gets or sets the URL being navigated to that caused the NavigateErrorEvent to get fired.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary> Gets or sets the HTML target or framename that the resource will be printed to.
        /// </summary>
        public string Frame { get; set; }

        /// <summary> Gets or sets the status code of the navigate error.
        /// </summary>
        public string StatusCode { get; set; } 
    }
}
