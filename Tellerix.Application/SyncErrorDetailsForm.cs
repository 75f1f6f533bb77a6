/*
 * Shows sync errors in a read-only grid, one bound ErrorRow per error, for a presenter that is
 * built in the constructor with this form as its view. The presenter's calls (AddNewErrorItem,
 * RemoveErrorAtIndex, ClearErrors, TryAgainEnabled) are posted to the UI thread's synchronization
 * context captured at construction, so they take effect later on that thread. When rows are added,
 * any row with LinkInfo has its record-name cell swapped for a link cell tagged with that
 * LinkInfo, and clicking it raises RecordLinkClicked. Window state and position are restored from
 * local configuration on load and written back on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Localization;
using Tellerix.Util.Common;

namespace Tellerix.Application
{
    public class SyncErrorDetailsForm : Form, ISyncErrorDetailsView
    {
        /// <summary>
        /// Captured from SynchronizationContext.Current in the constructor, so the form must be
        /// built on a thread whose current context is a WindowsFormsSynchronizationContext; any
        /// other context makes the cast throw, and no context leaves this null so every later post
        /// fails.
        /// </summary>
        private readonly WindowsFormsSynchronizationContext mainThreadContext;
        private readonly SyncApplication application;
        [SuppressMessage(
          "Microsoft.Performance",
          "CA1823",
          Justification = "Presenter is used through Events")]
        private readonly SyncErrorDetailsPresenter presenter;
        /// <summary>
        /// Localized captions read by SetupLabels; ErrorRow looks up the same section on its own.
        /// </summary>
        private readonly LocalizedStringDictionary labels;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dataGridViewErrors;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.BindingSource errorRowBindingSource;
        private System.Windows.Forms.Label topLabel;
        private System.Windows.Forms.DataGridViewTextBoxColumn objectTypeDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn recordNameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn errorTypeDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn messageDataGridViewTextBoxColumn;
        private System.Windows.Forms.Button buttonTryAgain;

        // This is a row in the DataGridView
        private class ErrorRow
        {
            /// <summary>
            /// Runs on the thread that calls AddNewErrorItem, before anything is posted to the UI
            /// thread, so the string lookups and message truncation happen there.
            /// </summary>
            public ErrorRow(ErrorItem errorItem, LinkInfo linkInfo)
            {
                this.RecordName = errorItem.DisplayName;
                this.ObjectType = errorItem.SyncEntity.ToString();
                this.ErrorItem = errorItem;
                this.LinkInfo = linkInfo;

                LocalizedStringDictionary labels = LocalizedStringProviderFactory
                    .Instance.GetStrings(LocalizedSection.SFOUISyncErrorDetails);

                // An error type not listed here leaves ErrorType null, and its cell shows empty.
                switch (errorItem.ErrorType)
                {
                    case Tellerix.Application.ErrorType.FullSyncFailure:
                        ErrorType = labels["FullSyncFailureDisplayString"];
                        break;
                    case Tellerix.Application.ErrorType.OutlookCreate:
                        ErrorType = labels["OutlookCreateErrorDisplayString"];
                        break;
                    case Tellerix.Application.ErrorType.OutlookUpdate:
                        ErrorType = labels["OutlookUpdateErrorDisplayString"];
                        break;
                    case Tellerix.Application.ErrorType.OutlookDelete:
                        ErrorType = labels["OutlookDeleteErrorDisplayString"];
                        break;
                    case Tellerix.Application.ErrorType.OutlookRead:
                        ErrorType = labels["OutlookReadErrorDisplayString"];
                        break;
                    case Tellerix.Application.ErrorType.TellerixRead:
                        ErrorType = labels["SalesforceComReadErrorDisplayString"];
                        break;
                    case Tellerix.Application.ErrorType.TellerixCreate:
                        ErrorType = labels["SalesforceComCreateErrorDisplayString"];
                        break;
                    case Tellerix.Application.ErrorType.TellerixUpdate:
                        ErrorType = labels["SalesforceComUpdateErrorDisplayString"];
                        break;
                    case Tellerix.Application.ErrorType.TellerixDelete:
                        ErrorType = labels["SalesforceComDeleteErrorDisplayString"];
                        break;
                    case Tellerix.Application.ErrorType.Match:
                        ErrorType = labels["MatchErrorDisplayString"];
                        break;
                }

                // Messages are joined with no separator, so the end of one runs straight into the
                // start of the next. A held-back delete has none.
                StringBuilder message = new StringBuilder();
                foreach (string m in errorItem.Messages ?? new string[0])
                {
                    message.Append(m);
                }
                // Truncation runs on the joined text, so a long message keeps its head and tail
                // even if they come from different source messages.
                this.Message = this.GetMessageForDisplay(message).ToString();
            }

            public string ObjectType { get; set; }
            public string RecordName { get; set; }
            public string ErrorType { get; set; }
            public string Message { get; set; }
            public ErrorItem ErrorItem { get; set; }
            public LinkInfo LinkInfo { get; set; }

            // if the error message is too long, truncate it and add '...' to fit it on the GUI window
            // while still allowing the user to see the most crucial part of the message
            private StringBuilder GetMessageForDisplay(StringBuilder strIn)
            {
                // A 319-character message comes back unchanged. A 500-character one becomes its
                // first 200 characters, "\n...\n", then its last 80, 285 characters in all; from
                // 320 up, the two parts never overlap, since 200 + 80 is less than 320.
                if (strIn.Length < 320)
                    return strIn;

                StringBuilder localBuilder = new StringBuilder();
                String currentMessage = strIn.ToString();
                localBuilder.Append(currentMessage.Substring(0, 200));
                localBuilder.Append("\n...\n");
                localBuilder.Append(currentMessage.Substring(currentMessage.Length-80));
                return localBuilder;
            }

        }

        /// <summary>
        /// InitializeComponent must run before SetupLabels and before the presenter is created,
        /// because both use the controls it creates, and the event forwarders below attach to those
        /// controls.
        /// </summary>
        public SyncErrorDetailsForm(SyncApplication application)
        {
            ErrorCheck.NotNull(application, "application");
            this.application = application;
            this.mainThreadContext = (WindowsFormsSynchronizationContext)SynchronizationContext.Current;
            this.labels = LocalizedStringProviderFactory.Instance
                .GetStrings(LocalizedSection.SFOUISyncErrorDetails);

            this.Icon = Properties.Resources.SysTrayIconDefault;
            this.InitializeComponent();
            this.SetupLabels();

            this.presenter = new SyncErrorDetailsPresenter(this.application, this);

            this.dataGridViewErrors.CellContentClick += this.OnCellContentClick;
            this.dataGridViewErrors.RowsAdded += this.OnRowsAdded;
        }

        /// <summary>
        /// Subscriptions go straight onto the Close button. ButtonCloseClick was attached first in
        /// InitializeComponent, so it runs and closes the form before any handler added here.
        /// </summary>
        public event EventHandler CloseClicked
        {
            add
            {
                this.buttonClose.Click += value;
            }
            remove
            {
                this.buttonClose.Click -= value;
            }
        }

        /// <summary>
        /// Subscriptions go straight onto the Try Again button's Click event.
        /// </summary>
        public event EventHandler TryAgainClicked
        {
            add
            {
                this.buttonTryAgain.Click += value;
            }
            remove
            {
                this.buttonTryAgain.Click -= value;
            }
        }

        /// <summary>
        /// Raised only by OnCellContentClick, for a link cell whose Tag is a LinkInfo.
        /// </summary>
        public event EventHandler<RecordLinkClickedEventArgs> RecordLinkClicked;

        /// <summary>
        /// Forwards to the grid's RowsAdded, which also carries this form's own OnRowsAdded handler
        /// attached in the constructor.
        /// </summary>
        public event DataGridViewRowsAddedEventHandler RowsAdded
        {
            add
            {
                this.dataGridViewErrors.RowsAdded += value;
            }
            remove
            {
                this.dataGridViewErrors.RowsAdded -= value;
            }
        }

        /// <summary>
        /// The getter reads the button directly, but the setter is posted, so a read right after a
        /// set can still return the old value until the UI thread runs the posted change.
        /// </summary>
        public bool TryAgainEnabled
        {
            get
            {
                return this.buttonTryAgain.Enabled;
            }
            set
            {
                this.ExecuteInMainThread(() =>
                {
                    this.buttonTryAgain.Enabled = value;
                });
            }
        }

        public void ExitView()
        {
            this.Close();
        }

        /// <summary>
        /// For an Outlook link, the folder and store come from the client sync folder configured
        /// for the record's entity type. The item is shown through the Outlook session, with this
        /// form's window handle passed along.
        /// </summary>
        public void OpenLink(LinkInfo linkInfo)
        {
            ErrorCheck.NotNull(linkInfo, "linkInfo");
            // Not handling RecordLocation.None since it would not be linked anyway
            switch (linkInfo.OpenLinkIn)
            {
                case RecordLocation.Outlook:
                    IOLSyncFolderConfiguration folderConfig =
                        this.application.GetClientSyncFolder(linkInfo.EntityType);
                    Outlook.OLEntityType outlookEntityType =
                        Outlook.OutlookEntityMapping.GetOutlookEntityType(linkInfo.EntityType);
                    this.application.OLSession.ShowItemInUI(outlookEntityType,
                        folderConfig.FolderId, folderConfig.StoreId,
                        new Outlook.OLRecordId(linkInfo.RecordId), this.Handle);
                    break;
                case RecordLocation.Salesforce:
                    throw new NotImplementedException(
                        "Opening records in Salesforce is not implemented yet");
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the Add is posted; the lock on the binding source's SyncRoot wraps each change to
        /// the list.
        /// </summary>
        public void AddNewErrorItem(ErrorItem errorItem, LinkInfo linkInfo)
        {
            ErrorCheck.NotNull(errorItem, "errorItem");
            ErrorRow errorRow = new ErrorRow(errorItem, linkInfo);

            this.ExecuteInMainThread(() =>
            {
                lock (this.errorRowBindingSource.SyncRoot)
                {
                    this.errorRowBindingSource.Add(errorRow);
                }
            });
        }

        /// <summary>
        /// The index is applied when the posted work runs, so it counts positions after every
        /// earlier posted add or remove. An index out of range throws there, on the UI thread, not
        /// in the caller.
        /// </summary>
        public void RemoveErrorAtIndex(int index)
        {
            this.ExecuteInMainThread(() =>
            {
                lock (this.errorRowBindingSource.SyncRoot)
                {
                    this.errorRowBindingSource.RemoveAt(index);
                }
            });
        }

        public void ClearErrors()
        {
            this.ExecuteInMainThread(() =>
            {
                lock (this.errorRowBindingSource.SyncRoot)
                {
                    this.errorRowBindingSource.Clear();
                }
            });
        }

        public void ShowErrorPopupMessage(string message)
        {
            ViewHelper.ShowErrorPopupMessage(this, message);
        }

        /// <summary>
        /// The saved placement is applied before base.OnLoad raises Load.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            this.SetWindowLocation();

            base.OnLoad(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            this.SaveWindowLocation();

            base.OnClosed(e);
        }

        /// <summary>
        /// Header clicks arrive with index -1, so the bounds check drops them, as it does any cell
        /// outside the grid. Plain text cells and link cells without a LinkInfo tag are ignored
        /// too.
        /// </summary>
        private void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= this.dataGridViewErrors.RowCount ||
                e.ColumnIndex < 0 || e.ColumnIndex >= this.dataGridViewErrors.ColumnCount)
            {
                return;
            }

            DataGridViewLinkCell linkCell =
                this.dataGridViewErrors[e.ColumnIndex, e.RowIndex] as DataGridViewLinkCell;
            if (linkCell == null)
            {
                return;
            }

            LinkInfo linkInfo = linkCell.Tag as LinkInfo;
            if (linkInfo == null)
            {
                return;
            }

            EventHandler<RecordLinkClickedEventArgs> handler;
            // The handler is copied under the lock and invoked outside it, so a handler that
            // subscribes or unsubscribes does not change the call in progress.
            lock (this)
            {
                handler = this.RecordLinkClicked;
            }
            if (handler != null)
            {
                handler(this, new RecordLinkClickedEventArgs(linkInfo));
            }
        }

        /// <summary>
        /// Covers rows e.RowIndex to e.RowIndex + e.RowCount - 1. The cell swap is posted, so it
        /// happens after the grid finishes adding rather than inside this notification. Row is
        /// declared inside the loop, so each posted action keeps its own row and reads row.Index
        /// when it runs.
        /// </summary>
        private void OnRowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            for (int i = 0; i < e.RowCount; i++)
            {
                DataGridViewRow row = this.dataGridViewErrors.Rows[i + e.RowIndex];
                ErrorRow errorRow = (ErrorRow)row.DataBoundItem;
                if (errorRow.LinkInfo != null)
                {
                    DataGridViewLinkCell linkCell = new DataGridViewLinkCell();
                    linkCell.Tag = errorRow.LinkInfo;
                    this.ExecuteInMainThread(() =>
                    {
                        this.dataGridViewErrors[this.recordNameDataGridViewTextBoxColumn.Index, row.Index] = linkCell;
                    });
                }
            }
        }

        /// <summary>
        /// A maximized window gets back only its state. A normal one gets location and size only if
        /// the saved point lies in a screen's working area. Otherwise, or with nothing saved, the
        /// designer defaults stay.
        /// </summary>
        private void SetWindowLocation()
        {
            using (ILocalUserInterfaceOptionsConfigurationSetter config =
                new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                WindowsLocation location = config.ErrorDetailsWindowsLocation;
                if (location != null)
                {
                    if (location.WindowState == FormWindowState.Maximized)
                    {
                        this.WindowState = location.WindowState;
                    }
                    else if (location.WindowState == FormWindowState.Normal &&
                        ViewHelper.IsPointInWorkingArea(location.Location))
                    {
                        this.Location = location.Location;
                        this.Size = location.Size;
                    }
                }
            }
        }

        /// <summary>
        /// A minimized window matches neither case, so null is written and the saved placement is
        /// cleared. When maximized, only the state is kept.
        /// </summary>
        private void SaveWindowLocation()
        {
            using (ILocalUserInterfaceOptionsConfigurationSetter config =
                new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                WindowsLocation location = null;
                switch (this.WindowState)
                {
                    case FormWindowState.Normal:
                        location = new WindowsLocation();
                        location.WindowState = this.WindowState;
                        location.Location = this.Location;
                        location.Size = this.Size;
                        break;
                    case FormWindowState.Maximized:
                        location = new WindowsLocation();
                        location.WindowState = this.WindowState;
                        break;
                }
                config.ErrorDetailsWindowsLocation = location;
            }
        }

        private void ButtonCloseClick(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Post is asynchronous: this returns before the action runs, and any exception from the
        /// action is raised on the UI thread, not to the caller.
        /// </summary>
        private void ExecuteInMainThread(Action function)
        {
            this.mainThreadContext.Post(x =>
            {
                function();
            }, null);
        }

        private void SetupLabels()
        {
            this.Text = this.labels["ErrorDetailsCaption"];
            this.objectTypeDataGridViewTextBoxColumn.HeaderText = this.labels["ObjectTypeColumn"];
            this.recordNameDataGridViewTextBoxColumn.HeaderText = this.labels["RecordNameColumn"];
            this.errorTypeDataGridViewTextBoxColumn.HeaderText = this.labels["ErrorTypeColumn"];
            this.messageDataGridViewTextBoxColumn.HeaderText = this.labels["MessageColumn"];
            this.buttonClose.Text = this.labels["CloseButton"];
            this.buttonTryAgain.Text = this.labels["TryAgainButton"];
            this.topLabel.Text = this.labels["TopLabel"];
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns errorRowBindingSource.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // The presenter is disposed on every call, not only when disposing is true; it is
            // missing when the constructor failed before creating it.
            if (this.presenter != null)
            {
                this.presenter.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The layout panel has five rows: a 9-pixel gap, the top label, a 7-pixel gap, the grid
        /// taking all remaining height, and the button row. The two 50 percent outer columns center
        /// Try Again (column 1) and Close (column 2). AutoGenerateColumns is off, so only the four
        /// columns declared here appear, each bound by a DataPropertyName that must match an
        /// ErrorRow property name; the binding source is typed to ErrorRow for that reason.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dataGridViewErrors = new System.Windows.Forms.DataGridView();
            this.objectTypeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.recordNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.errorTypeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.messageDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.errorRowBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.topLabel = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonTryAgain = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewErrors)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorRowBindingSource)).BeginInit();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridViewErrors
            // 
            this.dataGridViewErrors.AllowUserToAddRows = false;
            this.dataGridViewErrors.AllowUserToDeleteRows = false;
            this.dataGridViewErrors.AllowUserToOrderColumns = true;
            this.dataGridViewErrors.AutoGenerateColumns = false;
            this.dataGridViewErrors.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridViewErrors.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewErrors.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewErrors.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.objectTypeDataGridViewTextBoxColumn,
            this.recordNameDataGridViewTextBoxColumn,
            this.errorTypeDataGridViewTextBoxColumn,                
            this.messageDataGridViewTextBoxColumn});
            this.tableLayoutPanel.SetColumnSpan(this.dataGridViewErrors, 4);
            this.dataGridViewErrors.DataSource = this.errorRowBindingSource;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 9F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewErrors.DefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewErrors.Location = new System.Drawing.Point(3, 34);
            this.dataGridViewErrors.MultiSelect = false;
            this.dataGridViewErrors.Name = "dataGridViewErrors";
            this.dataGridViewErrors.ReadOnly = true;
            this.dataGridViewErrors.RowHeadersVisible = false;
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.NullValue = null;
            dataGridViewCellStyle2.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0); // vertical padding hides the text under Mono
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewErrors.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridViewErrors.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewErrors.ShowEditingIcon = false;
            this.dataGridViewErrors.ShowRowErrors = false;
            this.dataGridViewErrors.Size = new System.Drawing.Size(609, 253);
            this.dataGridViewErrors.StandardTab = true;
            this.dataGridViewErrors.TabIndex = 0;
            // 
            // objectTypeDataGridViewTextBoxColumn
            // 
            this.objectTypeDataGridViewTextBoxColumn.DataPropertyName = "ObjectType";
            this.objectTypeDataGridViewTextBoxColumn.HeaderText = "Object";
            this.objectTypeDataGridViewTextBoxColumn.MinimumWidth = 20;
            this.objectTypeDataGridViewTextBoxColumn.Name = "objectTypeDataGridViewTextBoxColumn";
            this.objectTypeDataGridViewTextBoxColumn.ReadOnly = true;
            this.objectTypeDataGridViewTextBoxColumn.Width = 60;
            // 
            // recordNameDataGridViewTextBoxColumn
            // 
            this.recordNameDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.recordNameDataGridViewTextBoxColumn.DataPropertyName = "RecordName";
            this.recordNameDataGridViewTextBoxColumn.HeaderText = "Record";
            this.recordNameDataGridViewTextBoxColumn.MinimumWidth = 20;
            this.recordNameDataGridViewTextBoxColumn.Name = "recordNameDataGridViewTextBoxColumn";
            this.recordNameDataGridViewTextBoxColumn.ReadOnly = true;            
            // 
            // errorTypeDataGridViewTextBoxColumn
            // 
            this.errorTypeDataGridViewTextBoxColumn.DataPropertyName = "ErrorType";
            this.errorTypeDataGridViewTextBoxColumn.HeaderText = "Error Type";
            this.errorTypeDataGridViewTextBoxColumn.MinimumWidth = 20;
            this.errorTypeDataGridViewTextBoxColumn.Name = "errorTypeDataGridViewTextBoxColumn";
            this.errorTypeDataGridViewTextBoxColumn.ReadOnly = true;
            this.errorTypeDataGridViewTextBoxColumn.Width = 160;
            // 
            // messageDataGridViewTextBoxColumn
            // 
            this.messageDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.messageDataGridViewTextBoxColumn.DataPropertyName = "Message";
            this.messageDataGridViewTextBoxColumn.HeaderText = "Message";
            this.messageDataGridViewTextBoxColumn.Name = "messageDataGridViewTextBoxColumn";
            this.messageDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // errorRowBindingSource
            // 
            this.errorRowBindingSource.AllowNew = false;
            this.errorRowBindingSource.DataSource = typeof(SyncErrorDetailsForm.ErrorRow);
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.CausesValidation = false;
            this.tableLayoutPanel.ColumnCount = 4;
            Array.ForEach(new System.Windows.Forms.ColumnStyle[] {
            new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F),
            new System.Windows.Forms.ColumnStyle(),
            new System.Windows.Forms.ColumnStyle(),
            new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F)}, style => this.tableLayoutPanel.ColumnStyles.Add(style));
            this.tableLayoutPanel.Controls.Add(this.dataGridViewErrors, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.topLabel, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.buttonClose, 2, 4);
            this.tableLayoutPanel.Controls.Add(this.buttonTryAgain, 1, 4);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(9, 9);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 5;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 9F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 7F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.Size = new System.Drawing.Size(615, 321);
            this.tableLayoutPanel.TabIndex = 1;
            // 
            // topLabel
            // 
            this.topLabel.AutoSize = true;
            this.tableLayoutPanel.SetColumnSpan(this.topLabel, 4);
            this.topLabel.Location = new System.Drawing.Point(3, 9);
            this.topLabel.Name = "topLabel";
            this.topLabel.Size = new System.Drawing.Size(559, 15);
            this.topLabel.TabIndex = 2;
            this.topLabel.Text = "Salesforce.com found errors while syncing your data. Edit either version of the re" +
    "cord to resolve the error.";
            // 
            // buttonClose
            // 
            this.buttonClose.AutoSize = true;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(310, 293);
            this.buttonClose.MinimumSize = new System.Drawing.Size(81, 0);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(81, 25);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "&Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += this.ButtonCloseClick;
            // 
            // buttonTryAgain
            // 
            this.buttonTryAgain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonTryAgain.AutoSize = true;
            this.buttonTryAgain.DialogResult = DialogResult.Retry;
            this.buttonTryAgain.Location = new System.Drawing.Point(223, 293);
            this.buttonTryAgain.MinimumSize = new System.Drawing.Size(81, 0);
            this.buttonTryAgain.Name = "buttonTryAgain";
            this.buttonTryAgain.Size = new System.Drawing.Size(81, 25);
            this.buttonTryAgain.TabIndex = 3;
            this.buttonTryAgain.Text = "Try &Again";
            this.buttonTryAgain.UseVisualStyleBackColor = true;
            // 
            // SyncErrorDetailsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(633, 339);
            this.Controls.Add(this.tableLayoutPanel);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Name = "SyncErrorDetailsForm";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewErrors)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorRowBindingSource)).EndInit();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
