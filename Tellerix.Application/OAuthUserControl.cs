/*
 * Runs the OAuth authorization-code sign-in inside an embedded browser. ShowSignInPage loads the
 * server's authorize path with the client id and a redirect address on the same server.
 * BrowserNavigating catches navigation to that redirect path and cancels it. It then either
 * reports the error from the query or posts the code to the token endpoint on a worker task.
 * Complete runs on the UI thread, stores the result and raises OAuthFlowCompleted. The server
 * link's menu switches to the default or a custom server, which restarts sign-in.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using log4net;
using Tellerix.Common.Factories;
using Tellerix.Localization;
using Tellerix.Server;

namespace Tellerix.Application
{
    /// <summary>
    /// The sign-in page: the authorization page of the chosen server in a browser. The server
    /// sends the browser to the redirect address with a code (or an error), and the code is
    /// exchanged at the token endpoint for the tokens and the instance URL.
    /// </summary>
    public class OAuthUserControl : SettingsViewControl, IOAuthView
    {
        /// <summary>
        /// Both paths are relative to the chosen server's root, so switching server moves the whole
        /// flow with it.
        /// </summary>
        private const string AuthorizePath = "/services/oauth2/authorize";
        private const string RedirectPath = "/services/oauth2/success";

        private readonly ILog logger = LoggerFactory.GetLogger(LoggerType.UI);
        private readonly LocalizedStringDictionary labels;
        private readonly string clientId;
        private readonly Uri defaultServer;
        /// <summary>
        /// Kept as a field of the delegate type, so the token call goes through makeHttpPostRequest
        /// rather than naming OAuthHelper at the call site.
        /// </summary>
        private readonly MakeHttpPostRequestMethod makeHttpPostRequest = OAuthHelper.MakeHttpPostRequest;
        private readonly OAuthWebBrowser browser = new OAuthWebBrowser { Dock = DockStyle.Fill };
        private readonly Label transitionLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Label errorLabel = new Label { AutoSize = true, MaximumSize = new Size(520, 0), Margin = new Padding(3, 3, 3, 12) };
        /// <summary>
        /// The browser, the transition label and the error panel share one fill-docked panel, and
        /// ShowContent picks which one is visible.
        /// </summary>
        private readonly FlowLayoutPanel errorPanel = new BufferedFlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(20) };
        private readonly Button tryAgainButton = new Button { AutoSize = true };
        private readonly LinkLabel serverLink = new LinkLabel { AutoSize = true, Anchor = AnchorStyles.Right };
        private readonly Button cancelButton = new Button { AutoSize = true, Anchor = AnchorStyles.Right };
        private readonly ContextMenuStrip serverMenu = new ContextMenuStrip();
        /// <summary>
        /// The current server as scheme and authority only; it starts as defaultServer.
        /// </summary>
        private Uri server;
        private bool inputEnabled = true;
        /// <summary>
        /// Null until the first Complete; UserOAuthRefreshToken and OAuthResult read through it.
        /// </summary>
        private OAuthResult oauthResult;

        /// <param name="clientId">Client id sent with the authorization and token requests</param>
        /// <param name="defaultServer">Server offered first (the configured server URL)</param>
        public OAuthUserControl(string clientId, Uri defaultServer)
        {
            this.labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIWizardLoginStep);
            this.clientId = clientId;
            // GetLeftPart drops the path, query and fragment and keeps the scheme, host and any
            // port.
            this.defaultServer = new Uri(defaultServer.GetLeftPart(UriPartial.Authority));
            this.server = this.defaultServer;

            Label titleLabel = new Label { AutoSize = true, Text = this.labels["Title"], Font = new Font(this.Font.FontFamily, this.Font.Size + 3, FontStyle.Bold) };
            this.transitionLabel.Text = this.labels["ConnectingMessage"];
            this.tryAgainButton.Text = this.labels["TryAgainButton"];
            this.cancelButton.Text = this.labels["CancelButton"];
            this.errorPanel.Controls.AddRange(new Control[] { this.errorLabel, this.tryAgainButton });
            // The first menu entry shows the default server's authority and switches back to that
            // server.
            this.serverMenu.Items.Add(this.defaultServer.Authority, null, (s, e) => this.ChangeServer(this.defaultServer));
            this.serverMenu.Items.Add(this.labels["CustomServerMenu"], null, this.CustomServerClicked);

            Panel content = new Panel { Dock = DockStyle.Fill };
            content.Controls.AddRange(new Control[] { this.browser, this.transitionLabel, this.errorPanel });
            // Three rows: the title with the server link, the content, and the cancel button.
            TableLayoutPanel table = new BufferedTableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(12) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            table.ColumnStyles.Add(new ColumnStyle());
            table.RowStyles.Add(new RowStyle());
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            table.RowStyles.Add(new RowStyle());
            table.Controls.Add(titleLabel, 0, 0);
            table.Controls.Add(this.serverLink, 1, 0);
            table.Controls.Add(content, 0, 1);
            table.SetColumnSpan(content, 2);
            table.Controls.Add(this.cancelButton, 1, 2);
            this.Controls.Add(table);
            this.CancelButton = this.cancelButton;

            this.serverLink.LinkClicked += this.ServerLinkClicked;
            this.tryAgainButton.Click += (s, e) => this.ShowSignInPage();
            this.browser.Navigating += this.BrowserNavigating;
            this.browser.Navigated += this.BrowserNavigated;
            this.browser.NavigateError += this.BrowserNavigateError;
            // Sets only the link text; the sign-in page first loads when InputEnabled is set to
            // true or a server is chosen.
            this.UpdateServerLink();
        }

        public event EventHandler ServerClicked;

        public event EventHandler<OAuthEventArgs> OAuthFlowCompleted;

        public event EventHandler<OAuthPageChangeEventArgs> OAuthPageChanged;

        public event EventHandler CancelClicked
        {
            add { this.cancelButton.Click += value; }
            remove { this.cancelButton.Click -= value; }
        }

        /// <summary>
        /// False while the log-on is checked; true starts over on the sign-in page.
        /// </summary>
        public bool InputEnabled
        {
            get
            {
                return this.inputEnabled;
            }
            set
            {
                this.inputEnabled = value;
                this.serverLink.Enabled = value;
                this.Cursor = value ? Cursors.Default : Cursors.WaitCursor;
                // Setting true reloads the sign-in page every time, dropping whatever the browser
                // showed; setting false leaves the visible content as it is.
                if (value)
                {
                    this.ShowSignInPage();
                }
            }
        }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public string UserOAuthRefreshToken
        {
            // Null before any result exists and whenever the result has no refresh token.
            get { return this.oauthResult == null ? null : this.oauthResult.RefreshToken; }
        }

        public string InstanceUrl { get; set; }

        public OAuthResult OAuthResult
        {
            get { return this.oauthResult; }
        }

        private Uri RedirectUri
        {
            // Keeps the server's scheme, host and port and replaces only the path, so the redirect
            // always points at the current server.
            get { return new UriBuilder(this.server) { Path = RedirectPath }.Uri; }
        }

        public new bool Focus()
        {
            return base.Focus();
        }

        public void ShowErrorView(string errorMessage)
        {
            this.errorLabel.Text = errorMessage;
            // Re-enables the server link and resets the cursor, so the user can switch server from
            // the error view even after input was turned off.
            this.serverLink.Enabled = true;
            this.Cursor = Cursors.Default;
            this.ShowContent(this.errorPanel);
        }

        public void ShowTransitionView()
        {
            this.ShowContent(this.transitionLabel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The menu is not in the control tree, so base disposal does not reach it.
                this.serverMenu.Dispose();
            }

            base.Dispose(disposing);
        }

        private void ShowContent(Control visible)
        {
            // Passing one of the three controls shows only that one; passing any other control
            // hides all three.
            this.browser.Visible = visible == this.browser;
            this.transitionLabel.Visible = visible == this.transitionLabel;
            this.errorPanel.Visible = visible == this.errorPanel;
        }

        private void ShowSignInPage()
        {
            // The client id and redirect address are escaped as data, so characters such as ":"
            // and "/" in the redirect are percent-encoded.
            Uri signInUri = new UriBuilder(this.server)
            {
                Path = AuthorizePath,
                Query = string.Format(
                    CultureInfo.InvariantCulture,
                    "response_type=code&client_id={0}&redirect_uri={1}&display=popup",
                    Uri.EscapeDataString(this.clientId),
                    Uri.EscapeDataString(this.RedirectUri.AbsoluteUri))
            }.Uri;
            this.logger.DebugFormat("Opening the sign-in page of {0}", this.server.Host);
            this.ShowContent(this.browser);
            this.browser.Navigate(signInUri);
        }

        private void BrowserNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Only the path is compared, ignoring case; host and query do not matter, so the
            // success path on any host counts.
            if (e.Url == null || !string.Equals(e.Url.AbsolutePath, RedirectPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The redirect address is not loaded: its query carries the outcome of the sign-in.
            e.Cancel = true;
            // The connecting label covers the browser while the code is exchanged.
            this.ShowTransitionView();
            NameValueCollection query = HttpUtility.ParseQueryString(e.Url.Query);
            string code = query["code"];
            if (string.IsNullOrEmpty(code))
            {
                // Without a code, the error parameter is used, or "invalid_request" when the
                // server sent none.
                this.Complete(new OAuthResult { ErrorCode = query["error"] ?? "invalid_request", ErrorDescription = query["error_description"], ServerHostName = this.server.Host });
                return;
            }

            NameValueCollection args = new NameValueCollection
            {
                { "grant_type", "authorization_code" },
                { "code", code },
                { "client_id", this.clientId },
                { "redirect_uri", this.RedirectUri.AbsoluteUri },
                { "format", "json" }
            };
            Uri tokenUri = new UriBuilder(this.server) { Path = OAuthHelper.TokenPath }.Uri;
            // The POST runs on a pool thread, and the continuation is scheduled on the
            // synchronization context captured here, so Complete runs where the controls live. A
            // faulted task becomes a "connection_error" result with the innermost exception's
            // message, and t.Result is read only when the task did not fault.
            Task.Factory.StartNew(() => this.makeHttpPostRequest(tokenUri, args, null)).ContinueWith(
                t => this.Complete(t.IsFaulted
                    ? new OAuthResult { ErrorCode = "connection_error", ErrorDescription = t.Exception.GetBaseException().Message, ServerHostName = tokenUri.Host }
                    : t.Result),
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Complete(OAuthResult result)
        {
            // The page may be disposed while the request runs; in that case the result is dropped
            // and no event is raised.
            if (this.IsDisposed)
            {
                return;
            }

            // A failed result always carries a non-null description, which is empty when the
            // server gave none.
            if (!result.Success && result.ErrorDescription == null)
            {
                result.ErrorDescription = string.Empty;
            }

            this.oauthResult = result;
            // InstanceUrl is overwritten on failure too, with whatever the result holds.
            this.InstanceUrl = result.InstanceUrl;
            EventHandler<OAuthEventArgs> handler = this.OAuthFlowCompleted;
            if (handler != null)
            {
                handler(this, new OAuthEventArgs(result));
            }
        }

        private void BrowserNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            EventHandler<OAuthPageChangeEventArgs> handler = this.OAuthPageChanged;
            if (handler != null && e.Url != null)
            {
                // Reports every finished navigation, including pages inside the sign-in flow.
                handler(this, new OAuthPageChangeEventArgs(e.Url.ToString()));
            }
        }

        private void BrowserNavigateError(object sender, NavigateErrorEventArgs e)
        {
            // Errors of frames inside the page, and of the redirect address, are not the page's.
            if (!string.IsNullOrEmpty(e.Frame) || (e.Url != null && string.Equals(e.Url.AbsolutePath, RedirectPath, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            this.logger.InfoFormat("Sign-in page navigation failed with status {0}", e.StatusCode);
            this.ShowErrorView(string.Format(CultureInfo.CurrentCulture, this.labels["NavigationErrorMessage"], e.Url == null ? this.server.Host : e.Url.Host));
        }

        private void ServerLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            EventHandler handler = this.ServerClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            // The menu opens just below the link, after the ServerClicked handlers have run.
            this.serverMenu.Show(this.serverLink, new Point(0, this.serverLink.Height));
        }

        private void CustomServerClicked(object sender, EventArgs e)
        {
            using (CustomOAuthEndpointForm dialog = new CustomOAuthEndpointForm())
            {
                // The dialog starts empty for the default server and shows the current custom
                // address otherwise.
                dialog.Endpoint = this.server == this.defaultServer ? string.Empty : this.server.AbsoluteUri;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Only the scheme and authority of the entered address are kept, as in the
                    // constructor.
                    this.ChangeServer(new Uri(new Uri(dialog.Endpoint).GetLeftPart(UriPartial.Authority)));
                }
            }
        }

        private void ChangeServer(Uri newServer)
        {
            this.server = newServer;
            this.UpdateServerLink();
            // Every server change reloads the sign-in page and starts the flow over.
            this.ShowSignInPage();
        }

        private void UpdateServerLink()
        {
            this.serverLink.Text = string.Format(CultureInfo.CurrentCulture, this.labels["ServerLink"], this.server.Authority);
        }
    }
}
