using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Tellerix.Application
{
    /// <summary>
    /// A WebBrowser that also reports failed navigations, which the plain control swallows,
    /// through the browser's IDWebBrowserEvents2 connection point.
    /// </summary>
    public class OAuthWebBrowser : WebBrowser
    {
        private AxHost.ConnectionPointCookie cookie;

        public event EventHandler<NavigateErrorEventArgs> NavigateError;

        protected override void CreateSink()
        {
            base.CreateSink();
            // The browser object exists only where a browser engine is installed.
            object browser = this.ActiveXInstance;
            if (browser != null)
            {
                this.cookie = new AxHost.ConnectionPointCookie(browser, new EventSink(this), typeof(IDWebBrowserEvents2));
            }
        }

        protected override void DetachSink()
        {
            if (this.cookie != null)
            {
                this.cookie.Disconnect();
                this.cookie = null;
            }

            base.DetachSink();
        }

        private void OnNavigateError(string url, string frame, string statusCode)
        {
            Uri uri;
            Uri.TryCreate(url, UriKind.Absolute, out uri);
            EventHandler<NavigateErrorEventArgs> handler = this.NavigateError;
            if (handler != null)
            {
                handler(this, new NavigateErrorEventArgs(uri, frame, statusCode));
            }
        }

        /// <summary>
        /// Receives the browser's events; only NavigateError is declared, the others are ignored.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        public sealed class EventSink : StandardOleMarshalObject, IDWebBrowserEvents2
        {
            private readonly OAuthWebBrowser browser;

            internal EventSink(OAuthWebBrowser browser)
            {
                this.browser = browser;
            }

            public void NavigateError(object dispatchInterface, ref string url, ref string frame, ref string statusCode, ref bool cancel)
            {
                this.browser.OnNavigateError(url, frame, statusCode);
            }
        }
    }
}
