using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace AddInWebPanel
{
    /// <summary>
    /// The task pane's control: a WebBrowser showing the panel page, whose script reaches
    /// <see cref="Connector"/> as window.external.
    /// </summary>
    public class AddinWebPanelControl : UserControl
    {
        private WebBrowser browser;
        private object connector;
        private Func<object, WebBrowserDocumentCompletedEventArgs, bool> whenLoaded;
        private EventHandler<NavigationErrorEventArgs> navigationError;
        private readonly Dictionary<string, object[]> pendingScripts = new Dictionary<string, object[]>();

        /// <summary>The address last navigated to.</summary>
        public Uri Url { get; private set; }

        public Version BrowserControlVersion
        {
            get { return browser == null ? new Version() : browser.Version; }
        }

        public object Connector
        {
            get { return connector; }
            set
            {
                connector = value;
                if (browser != null)
                {
                    browser.ObjectForScripting = value;
                }
            }
        }

        public void SetNavigationErrorHandler(EventHandler<NavigationErrorEventArgs> handler)
        {
            navigationError = handler;
        }

        public void SetupUI()
        {
            if (browser != null)
            {
                return;
            }
            browser = new WebBrowser { AllowWebBrowserDrop = false, IsWebBrowserContextMenuEnabled = false, ScriptErrorsSuppressed = true, ObjectForScripting = connector };
            browser.Navigated += OnNavigated;
            browser.DocumentCompleted += OnDocumentCompleted;
            Controls.Add(browser);
            SetControlSizing();
        }

        public void TeardownUI()
        {
            if (browser == null)
            {
                return;
            }
            Controls.Remove(browser);
            browser.Dispose();
            browser = null;
        }

        public void SetControlSizing()
        {
            if (browser != null)
            {
                browser.SetBounds(0, 0, ClientSize.Width, ClientSize.Height);
            }
        }

        /// <summary>
        /// Navigates to the address; once the page has loaded, <paramref name="loaded"/> is called
        /// until it returns true. A local page that does not exist is a navigation error.
        /// </summary>
        public void DoNavigate(Uri url, Func<object, WebBrowserDocumentCompletedEventArgs, bool> loaded = null)
        {
            Url = url;
            whenLoaded = loaded;
            if (url.IsFile && !File.Exists(url.LocalPath))
            {
                OnNavigationError("FileNotFound");
                return;
            }
            browser.Navigate(url);
        }

        /// <summary>
        /// Calls the page's script function; until the page has loaded, the latest call of each
        /// function waits and runs once it has.
        /// </summary>
        public object InvokeScript(string name, object[] args)
        {
            if (browser == null || browser.Document == null || browser.ReadyState != WebBrowserReadyState.Complete)
            {
                pendingScripts[name] = args;
                return null;
            }
            return browser.Document.InvokeScript(name, args);
        }

        /// <summary>
        /// The browser's own error pages (res: addresses) and the server's change-password page
        /// are navigation errors, typed by their path.
        /// </summary>
        private void OnNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            if (e.Url.Scheme == "res" || e.Url.AbsolutePath.IndexOf("ChangePassword", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OnNavigationError(e.Url.AbsolutePath);
            }
        }

        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (whenLoaded != null && whenLoaded(sender, e))
            {
                whenLoaded = null;
            }
            foreach (var call in pendingScripts.ToList())
            {
                pendingScripts.Remove(call.Key);
                InvokeScript(call.Key, call.Value);
            }
        }

        private void OnNavigationError(string errorType)
        {
            var handler = navigationError;
            if (handler != null)
            {
                handler(this, new NavigationErrorEventArgs { ErrorType = errorType });
            }
        }
    }
}
