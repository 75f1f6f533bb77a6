/*
 * Shows the About box, built in code as a single-column, auto-sized table of labels, links and an
 * OK button. Its text is exposed as settable properties and its clicks as events, both for the
 * AboutBoxPresenter created in the constructor. The box reopens where it last closed: OnLoad
 * restores the saved location when it lies in the working area, and OnFormClosed saves the
 * location while the window is normal.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Localization;

namespace Tellerix.Application
{
    /// <summary>
    /// The About box: product, version, copyright and trademark lines, the help and terms of use
    /// links, and OK.
    /// </summary>
    public class AboutBoxForm : Form, IAboutBoxView
    {
        private readonly Label productNameLabel = new Label { AutoSize = true };
        private readonly Label versionLabel = new Label { AutoSize = true };
        private readonly Label copyrightLabel = new Label { AutoSize = true };
        /// <summary>
        /// The trademark text wraps at 360 pixels wide with no height limit, and its 12-pixel top
        /// margin sets it apart from the lines above.
        /// </summary>
        private readonly Label trademarkLabel = new Label { AutoSize = true, MaximumSize = new Size(360, 0), Margin = new Padding(3, 12, 3, 3) };
        private readonly LinkLabel helpLink = new LinkLabel { AutoSize = true };
        private readonly LinkLabel termsOfUseLink = new LinkLabel { AutoSize = true };
        /// <summary>
        /// The right anchor puts OK at the right edge of its table cell.
        /// </summary>
        private readonly Button okButton = new Button { AutoSize = true, Anchor = AnchorStyles.Right };

        /// <summary>
        /// Creates the About box and its presenter; show it with ShowDialog or Show.
        /// </summary>
        public AboutBoxForm(SyncApplication application)
        {
            LocalizedStringDictionary labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIAboutBox);
            this.Icon = Properties.Resources.SysTrayIconDefault;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // The product name is bold and three points larger than the form's font, for example
            // 8.25 becomes 11.25.
            this.productNameLabel.Font = new Font(this.Font.FontFamily, this.Font.Size + 3, FontStyle.Bold);
            this.helpLink.Text = labels["HelpLink"];
            this.termsOfUseLink.Text = labels["TermsOfUseLink"];
            this.okButton.Text = labels["OkButton"];

            FlowLayoutPanel links = new BufferedFlowLayoutPanel { AutoSize = true, Margin = new Padding(0, 12, 0, 0) };
            links.Controls.AddRange(new Control[] { this.helpLink, this.termsOfUseLink });
            // With a single column the controls stack in the order they are added, and the minimum
            // width keeps short texts from shrinking the box below 380 pixels.
            TableLayoutPanel table = new BufferedTableLayoutPanel { AutoSize = true, ColumnCount = 1, Padding = new Padding(16), MinimumSize = new Size(380, 0) };
            table.Controls.AddRange(new Control[] { this.productNameLabel, this.versionLabel, this.copyrightLabel, this.trademarkLabel, links, this.okButton });
            this.Controls.Add(table);
            // Enter and Esc both press OK.
            this.AcceptButton = this.CancelButton = this.okButton;

            // The presenter lives as long as the form through its event handlers.
            new AboutBoxPresenter(application, this);
        }

        public event EventHandler OkClicked
        {
            add { this.okButton.Click += value; }
            remove { this.okButton.Click -= value; }
        }

        public event EventHandler HelpClicked
        {
            // LinkClicked has its own handler type, so value.Invoke wraps the EventHandler. A new
            // wrapper over the same value compares equal, so removing it works.
            add { this.helpLink.LinkClicked += value.Invoke; }
            remove { this.helpLink.LinkClicked -= value.Invoke; }
        }

        public event EventHandler TermsofUseClicked
        {
            add { this.termsOfUseLink.LinkClicked += value.Invoke; }
            remove { this.termsOfUseLink.LinkClicked -= value.Invoke; }
        }

        public string Header
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        /// <summary>
        /// This hides Control.ProductName so that the view's ProductName sets the label rather than
        /// the form's own product name.
        /// </summary>
        public new string ProductName
        {
            get { return this.productNameLabel.Text; }
            set { this.productNameLabel.Text = value; }
        }

        public string Version
        {
            get { return this.versionLabel.Text; }
            set { this.versionLabel.Text = value; }
        }

        public string Copyright
        {
            get { return this.copyrightLabel.Text; }
            set { this.copyrightLabel.Text = value; }
        }

        public string OutlookTrademark
        {
            get { return this.trademarkLabel.Text; }
            set { this.trademarkLabel.Text = value; }
        }

        public void LaunchBrowser(Uri uri)
        {
            ViewHelper.LaunchBrowser(uri);
        }

        public void ShowErrorPopupMessage(string message)
        {
            ViewHelper.ShowErrorPopupMessage(this, message);
        }

        public void ExitView()
        {
            this.Close();
        }

        protected override void OnLoad(EventArgs e)
        {
            using (ILocalUserInterfaceOptionsConfigurationSetter config = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                Point? location = config.AboutBoxLocation;
                // When the point is not accepted, the CenterScreen position set in the constructor
                // stays.
                if (ViewHelper.IsPointInWorkingArea(location))
                {
                    // WinForms uses Location on first show only when StartPosition is Manual.
                    this.StartPosition = FormStartPosition.Manual;
                    this.Location = location.Value;
                }
            }

            // The base call comes last, so Load handlers see the final position.
            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // A minimized or maximized window's location is not saved, so the next open does not
            // start there.
            if (this.WindowState == FormWindowState.Normal)
            {
                using (ILocalUserInterfaceOptionsConfigurationSetter config = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
                {
                    config.AboutBoxLocation = this.Location;
                }
            }

            base.OnFormClosed(e);
        }
    }
}
