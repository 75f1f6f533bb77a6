/*
 * Collects a custom sign-in address in a small auto-sized dialog with an error line and OK and
 * Cancel buttons. The constructor first attaches its own click handlers. It then creates a
 * CustomOAuthEndpointPresenter on the form, which subscribes to OkClicked and CancelClicked and
 * drives HasError and the interface Close. Close turns the last button pressed into the
 * DialogResult, so a ShowDialog caller sees OK only after an OK click followed by the presenter
 * closing the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Tellerix.Localization;

namespace Tellerix.Application
{
    /// <summary>
    /// Dialog asking for the sign-in address of a custom domain. Shown modally; its DialogResult
    /// is OK when the presenter accepted the address.
    /// </summary>
    public class CustomOAuthEndpointForm : Form, ICustomOAuthEndpointView
    {
        private readonly TextBox endpointTextBox = new TextBox { Width = 360, Anchor = AnchorStyles.Left | AnchorStyles.Right };
        /// <summary>
        /// Hidden until HasError is set; MaximumSize wraps long text at 380 pixels.
        /// </summary>
        private readonly Label errorLabel = new Label { AutoSize = true, ForeColor = Color.DarkRed, Visible = false, MaximumSize = new Size(380, 0) };
        private readonly Button okButton = new Button { AutoSize = true };
        private readonly Button cancelButton = new Button { AutoSize = true };
        private bool okClicked;
        private bool hasError;

        public CustomOAuthEndpointForm()
        {
            LocalizedStringDictionary labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUICustomOAuthEndpoint);
            this.Text = labels["Caption"];
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.errorLabel.Text = labels["ErrorMessage"];
            this.okButton.Text = labels["OkButton"];
            this.cancelButton.Text = labels["CancelButton"];

            FlowLayoutPanel buttons = new BufferedFlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
            // With right-to-left flow, Cancel is added first and sits at the far right, with OK to
            // its left.
            buttons.Controls.AddRange(new Control[] { this.cancelButton, this.okButton });
            TableLayoutPanel table = new BufferedTableLayoutPanel { AutoSize = true, ColumnCount = 1, Padding = new Padding(12) };
            table.Controls.Add(new Label { AutoSize = true, Text = labels["EndpointLabel"] });
            table.Controls.Add(this.endpointTextBox);
            table.Controls.Add(this.errorLabel);
            table.Controls.Add(buttons);
            this.Controls.Add(table);
            // Enter presses OK and Escape presses Cancel.
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;

            // Attached before the presenter's handlers (which live as long as the form), so Close
            // knows which button closes.
            this.okButton.Click += (s, e) => this.okClicked = true;
            this.cancelButton.Click += (s, e) => this.okClicked = false;
            // No field keeps the presenter; only the handlers it attaches to this form hold it.
            new CustomOAuthEndpointPresenter(this);
        }

        public event EventHandler OkClicked
        {
            add { this.okButton.Click += value; }
            remove { this.okButton.Click -= value; }
        }

        public event EventHandler CancelClicked
        {
            add { this.cancelButton.Click += value; }
            remove { this.cancelButton.Click -= value; }
        }

        public string Endpoint
        {
            // Leading and trailing whitespace is removed, so a pasted address with stray spaces
            // still reads cleanly.
            get { return this.endpointTextBox.Text.Trim(); }
            set { this.endpointTextBox.Text = value; }
        }

        public bool HasError
        {
            get { return this.hasError; }
            // One chained assignment sets both the field and the label's visibility.
            set { this.errorLabel.Visible = this.hasError = value; }
        }

        void ICustomOAuthEndpointView.Close()
        {
            // Cancel also covers a close with no button clicked, since okClicked starts false.
            this.DialogResult = this.okClicked ? DialogResult.OK : DialogResult.Cancel;
            // On a modal form, setting DialogResult already ends ShowDialog, so Close is called
            // only when the form was shown modelessly.
            if (!this.Modal)
            {
                this.Close();
            }
        }
    }
}
