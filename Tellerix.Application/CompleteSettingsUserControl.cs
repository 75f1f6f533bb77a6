/*
 * Builds the final wizard page: a bold title, a message that depends on whether sync is enabled,
 * and a finish button. The finish button is the only way forward, exposed as NextClicked, and the
 * page has no cancel path. The host sets SyncEnabled to switch the message between two localized
 * strings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Tellerix.Localization;

namespace Tellerix.Application
{
    /// <summary>
    /// The last page of the first-run wizard, shown once the settings are saved.
    /// </summary>
    public class CompleteSettingsUserControl : SettingsViewControl, ICompleteSettingsView
    {
        private readonly LocalizedStringDictionary labels;
        private readonly Label messageLabel = new Label { AutoSize = true, MaximumSize = new Size(520, 0), Margin = new Padding(3, 12, 3, 3) };
        private readonly Button finishButton = new Button { AutoSize = true, Anchor = AnchorStyles.Right };
        private bool syncEnabled = true;

        public CompleteSettingsUserControl()
        {
            this.labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIWizardCompleteStep);
            // Four rows: title, message, a filler row that takes the remaining height, and the
            // finish button pinned at the bottom.
            TableLayoutPanel table = new BufferedTableLayoutPanel { Dock = DockStyle.Fill, RowCount = 4, ColumnCount = 1, Padding = new Padding(24, 12, 24, 12) };
            table.RowStyles.Add(new RowStyle());
            table.RowStyles.Add(new RowStyle());
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            table.RowStyles.Add(new RowStyle());
            // The title uses the control's own font family, three points larger and bold.
            table.Controls.Add(new Label { AutoSize = true, Text = this.labels["Title"], Font = new Font(this.Font.FontFamily, this.Font.Size + 3, FontStyle.Bold) }, 0, 0);
            table.Controls.Add(this.messageLabel, 0, 1);
            this.finishButton.Text = this.labels["FinishButton"];
            table.Controls.Add(this.finishButton, 0, 3);
            this.Controls.Add(table);
            this.AcceptButton = this.finishButton;
            // Runs the setter so the message label gets its first text; assigning the field alone
            // would leave the label empty.
            this.SyncEnabled = true;
        }

        public event EventHandler NextClicked
        {
            // Handlers go straight onto the button's Click, so the sender they receive is the
            // button, not this page.
            add { this.finishButton.Click += value; }
            remove { this.finishButton.Click -= value; }
        }

        /// <summary>
        /// The page has no cancel button: the settings are already saved when it shows.
        /// </summary>
        public event EventHandler CancelClicked
        {
            add { }
            remove { }
        }

        public bool SyncEnabled
        {
            get
            {
                return this.syncEnabled;
            }
            set
            {
                this.syncEnabled = value;
                // The lambda captures value, so the text matches this assignment even if the
                // update runs later.
                this.InvokeOnUIThread(() => this.messageLabel.Text = this.labels[value ? "SyncEnabledMessage" : "SyncNotEnabledMessage"]);
            }
        }

        /// <summary>
        /// Hides Control.Focus with a new member that only forwards to it.
        /// </summary>
        public new bool Focus()
        {
            return base.Focus();
        }
    }
}
