/*
 * A Windows Forms dialog that hosts a WPF DeleteWarning control inside an ElementHost and passes
 * that control's Close, Yes, No and Ask Me Later clicks on as its own events, with the form as
 * sender. The constructor builds the host and attaches the control. It then creates a
 * DeleteWarningsPresenter, which subscribes to the form's events, so a click travels from the
 * control to the form and on to the presenter. The presenter closes the dialog through ExitView.
 * Dispose unhooks the control's handlers and disposes the presenter.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Tellerix.Common;
using Tellerix.Common.Factories;
using Tellerix.Common.Utilities;
using Tellerix.Localization;
using Cursors = System.Windows.Input.Cursors;
using WinCursors = System.Windows.Forms.Cursors;
using Tellerix.Util.Common;

#endregion

namespace Tellerix.Application {
    public class DeleteWarningForm : Form, IDeleteWarningView, IDisposable {
        private readonly Localization.LocalizedStringDictionary labels;
        private ElementHost ctrlHost;
        private IErrorList deleteWarnings;
        private DeleteWarningsPresenter presenter;
        private SyncApplication application;
        private DeleteWarning deleteWarning;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;

        public DeleteWarningForm(SyncApplication application, IErrorList deleteWarnings) {
            ErrorCheck.NotNull(application, "application");
            ErrorCheck.NotNull(deleteWarnings, "deleteWarnings");
            // The dialog requires at least one warning to show; an empty list fails this check
            // before anything is built.
            ErrorCheck.Assert(deleteWarnings.Count > 0, "deleteWarnings count must be greater than 0");
            this.deleteWarnings = deleteWarnings;

            // This must run before the host is created, because it creates panel1, which the host
            // is added to next.
            InitializeComponent();

            ctrlHost = new System.Windows.Forms.Integration.ElementHost();
            ctrlHost.Dock = System.Windows.Forms.DockStyle.Fill;
            // 610x391 matches the minimum size of the panel and of the form set in
            // InitializeComponent, so none of them can shrink below the others.
            ctrlHost.MinimumSize = new System.Drawing.Size(610, 391);
            this.panel1.Controls.Add(ctrlHost);

            deleteWarning = new DeleteWarning(this.deleteWarnings);
            ctrlHost.Child = this.deleteWarning;

            this.application = application;
            FormBorderStyle = FormBorderStyle.FixedSingle;

            // The presenter subscribes to this form's four events in its own constructor, so it
            // must be created after the form is otherwise set up.
            presenter = new DeleteWarningsPresenter(this.application, deleteWarnings, this);

            deleteWarning.CloseClickedEvent += OnCloseClicked;
            deleteWarning.YesClickedEvent += OnYesClicked;
            deleteWarning.NoClickedEvent += OnNoClicked;
            deleteWarning.AskMeLaterClickedEvent += OnAskMeLaterClicked;

            // SetupLabels replaces the designer's default title "Warning" with the localized
            // "Title" string from this section.
            labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORMassDeleteWarning);
            SetupLabels();
        }

        public event EventHandler CloseClickedEvent;

        public event EventHandler YesClickedEvent;
        public event EventHandler NoClickedEvent;
        public event EventHandler AskMeLaterClickedEvent;

        public void ExitView() {
            Close();
        }

        /// <summary>
        /// Removes this form's four handlers from the hosted control before the standard dispose
        /// path runs, so the control no longer holds references to the form.
        /// </summary>
        public void Dispose() {
            deleteWarning.CloseClickedEvent -= OnCloseClicked;
            deleteWarning.YesClickedEvent -= OnYesClicked;
            deleteWarning.NoClickedEvent -= OnNoClicked;
            deleteWarning.AskMeLaterClickedEvent -= OnAskMeLaterClicked;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void OnAskMeLaterClicked(object sender, EventArgs e) {
            // Each relay handler raises the form's event with the form as sender and null event
            // data, whatever sender the control passed.
            if (AskMeLaterClickedEvent != null) {
                AskMeLaterClickedEvent(this, null);
            }
        }

        private void OnNoClicked(object sender, EventArgs e) {
            if (NoClickedEvent != null) {
                NoClickedEvent(this, null);
            }
        }

        private void OnYesClicked(object sender, EventArgs e) {
            if (YesClickedEvent != null) {
                YesClickedEvent(this, null);
            }
        }

        private void OnCloseClicked(object sender, EventArgs e) {
            if (CloseClickedEvent != null) {
                CloseClickedEvent(this, null);
            }
        }

        #region Private/Protected - Helpers

        private void SetupLabels() {
            Text = labels["Title"];
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // Disposing the presenter unsubscribes it from this form's events.
            if (disposing && presenter != null) {
                presenter.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Private/Protected - Helpers

        #region Windows Form Designer generated code

        /// <summary>
        /// There is no control box, minimize or maximize button, and the form is TopMost, so the
        /// user answers through the hosted control's buttons.
        /// </summary>
        private void InitializeComponent() {
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.MinimumSize = new Size(610, 391);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(610, 391);
            this.panel1.TabIndex = 0;
            // 
            // DeleteWarningForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.ClientSize = new Size(610, 391);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.DoubleBuffered = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(610, 391);
            this.Name = "DeleteWarningForm";
            this.ShowIcon = false;
            this.Text = "Warning";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
