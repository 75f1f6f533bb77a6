/*
 * Shows an error in a fixed-size, topmost dialog with an error icon, a read-only multi-line text
 * box for the message, and an OK button. SetStartupErrorMessage formats the message through a
 * localized template and appends the stack trace after a blank line. The labels are loaded when an
 * instance is created. If loading fails with a continuable error, a built-in two-entry dictionary
 * stands in, so the box can still be shown.
 */
namespace Tellerix.Application
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using Tellerix.Localization;
    using Tellerix.Util.Common;

    /// <summary>
    /// Error box for start-up and upgrade failures: the message (and stack) in a text box the user
    /// can copy from.
    /// </summary>
    public class CustomErrorMessageBox : Form
    {
        /// <summary>
        /// This is a field initializer, so it runs before the constructor body reads OkButton from
        /// it.
        /// </summary>
        private readonly LocalizedStringDictionary labels = GetLabels();
        private readonly TextBox messageTextBox;

        public CustomErrorMessageBox()
        {
            var errorPictureBox = new PictureBox { Image = SystemIcons.Error.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize, Location = new Point(12, 12) };
            // The text box is anchored on all four sides, but with the fixed dialog border it
            // keeps its 400 by 180 size.
            this.messageTextBox = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Location = new Point(60, 12),
                Size = new Size(400, 180),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            var okButton = new Button
            {
                Text = this.labels["OkButton"],
                DialogResult = DialogResult.OK,
                Location = new Point(385, 205),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };

            this.Text = SyncApplication.AssemblyProduct;
            this.Icon = Properties.Resources.SysTrayIconDefault;
            this.ClientSize = new Size(472, 240);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            // TopMost keeps the box in front of other windows.
            this.TopMost = true;
            this.AcceptButton = okButton;
            this.Controls.AddRange(new Control[] { errorPictureBox, this.messageTextBox, okButton });
            // The OK button has the first focus, so Enter closes the dialog with DialogResult.OK.
            this.ActiveControl = okButton;
        }

        public string ErrorMessage
        {
            get { return this.messageTextBox.Text; }
            set { this.messageTextBox.Text = value; }
        }

        public void SetStartupErrorMessage(string message, string stackTrace)
        {
            // Example: with the fallback template "{0}" and the message "Access denied", the text
            // is "Access denied", two line breaks, then the stack trace.
            this.ErrorMessage = string.Format(CultureInfo.CurrentCulture, this.labels["StartupErrorMessage"], message) +
                Environment.NewLine + Environment.NewLine + stackTrace;
        }

        /// <summary>
        /// A start-up failure may come from the labels themselves; the box then falls back to the
        /// bare message.
        /// </summary>
        private static LocalizedStringDictionary GetLabels()
        {
            try
            {
                return LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIErrorMessageBox);
            }
            catch (Exception ex)
            {
                // Errors that ExceptionAnalyzer counts as non-continuable are rethrown with their
                // stack intact; every other error yields the fallback labels.
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                // The fallback holds only the two keys this class reads.
                return new LocalizedStringDictionary(new Dictionary<string, string> { { "StartupErrorMessage", "{0}" }, { "OkButton", "OK" } });
            }
        }
    }
}
