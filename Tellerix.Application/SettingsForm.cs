/*
 * Builds the settings wizard window. The constructor reads the client id and server URL once from
 * the log-on settings, creates the four page controls (docked to fill and hidden) and the
 * signed-in user strip, then passes the pages and the form itself to a SettingFormPresenter. The
 * form exposes its closing, closed and change-user link events through ISettingNavigationView and
 * forwards message boxes and browser launches to ViewHelper. Enter and Escape are routed to
 * whichever page is visible. The window position is read from the local interface options on load
 * and written back on close, and the presenter is disposed before the base close handling runs.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Localization;

namespace Tellerix.Application
{
    /// <summary>
    /// The settings wizard window: hosts the sign-in, folder, private items and completion pages,
    /// one visible at a time, and the signed-in user line with its change user link.
    /// </summary>
    public class SettingsForm : Form, ISettingNavigationView
    {
        private readonly LocalizedStringDictionary labels;
        private readonly SettingsViewControl[] pages;
        private readonly Label userLabel = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
        private readonly LinkLabel changeUserLink = new LinkLabel { AutoSize = true, Anchor = AnchorStyles.Left };
        private readonly FlowLayoutPanel userPanel = new BufferedFlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(12, 6, 12, 0), Visible = false };
        private readonly SettingFormPresenter presenter;
        private bool changeUserEnabled;

        /// <summary>
        /// Creates the wizard and its presenter; create it on the UI thread, then Show it.
        /// </summary>
        public SettingsForm(SyncApplication application)
        {
            this.labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIWizard);
            this.Text = string.Format(CultureInfo.CurrentCulture, this.labels["WizardCaption"], SyncApplication.AssemblyProduct);
            this.Icon = Properties.Resources.SysTrayIconDefault;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(600, 390);

            string clientId;
            Uri serverUrl;
            // The log-on configuration is disposable, so only the two values the sign-in page
            // needs are copied out before it is closed.
            using (ITellerixLogOnConfiguration logOn = application.GetLogOnSettings())
            {
                clientId = logOn.ClientId;
                serverUrl = logOn.ServerUrl;
            }

            OAuthUserControl oauthView = new OAuthUserControl(clientId, serverUrl);
            FolderSelectionUserControl folderView = new FolderSelectionUserControl(application);
            SyncSettingsUserControl syncSettingsView = new SyncSettingsUserControl();
            CompleteSettingsUserControl completeView = new CompleteSettingsUserControl();
            // The order of this array is the order in which ProcessDialogKey asks the pages about
            // Enter and Escape.
            this.pages = new SettingsViewControl[] { oauthView, folderView, syncSettingsView, completeView };
            foreach (SettingsViewControl page in this.pages)
            {
                page.Dock = DockStyle.Fill;
                // Every page starts hidden, so nothing shows until a page is made visible
                // elsewhere.
                page.Visible = false;
                this.Controls.Add(page);
            }

            // Added last, so it docks first, above the pages.
            this.changeUserLink.Text = this.labels["ChangeUserLink"];
            this.userPanel.Controls.AddRange(new Control[] { this.userLabel, this.changeUserLink });
            this.Controls.Add(this.userPanel);

            // Created last because it receives every page and this form, and those must already
            // exist.
            this.presenter = new SettingFormPresenter(application, oauthView, folderView, syncSettingsView, completeView, this);
        }

        public event FormClosingEventHandler CancelClicked
        {
            // Cancel is the closing of the form itself, so handlers get FormClosingEventArgs and
            // can set Cancel to keep the window open.
            add { this.FormClosing += value; }
            remove { this.FormClosing -= value; }
        }

        public event EventHandler ChangeUserClicked
        {
            // value.Invoke adapts the EventHandler to the link's own handler type. Remove works
            // because a delegate made from value.Invoke again compares equal to the one made when
            // it was added, having the same target and method.
            add { this.changeUserLink.LinkClicked += value.Invoke; }
            remove { this.changeUserLink.LinkClicked -= value.Invoke; }
        }

        event FormClosedEventHandler ISettingNavigationView.Closed
        {
            add { this.FormClosed += value; }
            remove { this.FormClosed -= value; }
        }

        public string UserName { get; set; }

        public Uri ServerUrl { get; set; }

        public void ShowErrorPopupMessage(string message)
        {
            ViewHelper.ShowErrorPopupMessage(this, message);
        }

        public bool ShowOkCancelMessage(string message)
        {
            return ViewHelper.ShowOkCancelMessage(this, message);
        }

        public void ExitViews()
        {
            this.Close();
        }

        public void LaunchBrowser(Uri url)
        {
            ViewHelper.LaunchBrowser(url);
        }

        public void Flash()
        {
            this.Activate();
        }

        public bool IsChangeUserEnabled()
        {
            return this.changeUserEnabled;
        }

        public void SetChangeUserEnabled(string currentUser, Uri currentUrl)
        {
            this.UserName = currentUser;
            this.ServerUrl = currentUrl;
            // The format gets the user name first and the server host second; a null URL gives an
            // empty host rather than an exception.
            this.userLabel.Text = string.Format(CultureInfo.CurrentCulture, this.labels["SignedInAs"], currentUser, currentUrl == null ? string.Empty : currentUrl.Host);
            // One chained assignment keeps the flag and the strip's visibility in step, so
            // IsChangeUserEnabled always matches what the user sees.
            this.changeUserEnabled = this.userPanel.Visible = true;
        }

        public void SetChangeUserDisabled()
        {
            this.changeUserEnabled = this.userPanel.Visible = false;
        }

        /// <summary>
        /// Enter and Escape go to the visible page's accept and cancel buttons.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Only visible pages are asked. When OnAcceptEvent or OnCancelEvent returns false, or
            // another key is pressed, the loop goes on and the key falls through to the default
            // dialog handling.
            foreach (SettingsViewControl page in this.pages)
            {
                if (page.Visible && ((keyData == Keys.Enter && page.OnAcceptEvent()) || (keyData == Keys.Escape && page.OnCancelEvent())))
                {
                    return true;
                }
            }

            return base.ProcessDialogKey(keyData);
        }

        protected override void OnLoad(EventArgs e)
        {
            // A saved location is used only if ViewHelper finds it inside a working area, so a
            // position on a screen that is no longer attached falls back to centering.
            using (ILocalUserInterfaceOptionsConfigurationSetter config = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                Point? location = config.SettingsWizardLocation;
                if (ViewHelper.IsPointInWorkingArea(location))
                {
                    // StartPosition must become Manual, otherwise the CenterScreen set in the
                    // constructor would override the stored Location when the form is shown.
                    this.StartPosition = FormStartPosition.Manual;
                    this.Location = location.Value;
                }
            }

            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // A minimized or maximized window does not report its normal position in Location, so
            // the position is saved only in the Normal state and the last good one is kept
            // otherwise.
            if (this.WindowState == FormWindowState.Normal)
            {
                using (ILocalUserInterfaceOptionsConfigurationSetter config = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
                {
                    config.SettingsWizardLocation = this.Location;
                }
            }

            // The presenter stops listening to the views first; the Closed event then starts the
            // sync, whose status changes must not reach the closed window.
            this.presenter.Dispose();
            base.OnFormClosed(e);
        }
    }
}
