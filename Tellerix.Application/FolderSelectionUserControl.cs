/*
 * Lays out the folder page as a four-column table with one row each for contacts, events and
 * tasks. Each row holds a name, a sync-direction label, the folder path and a change button. The
 * rows dictionary, keyed by entity type, keeps each row's controls together with its chosen folder
 * and a selection-enabled flag. Every per-entity method looks its row up there, so an entity type
 * without a row throws KeyNotFoundException. A change button only raises FolderSelectionClicked.
 * ShowSelection opens an Outlook folder picker from the application's session and stores the
 * folder picked. Most setters that touch controls pass the update to InvokeOnUIThread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Tellerix.Common.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Localization;
using Tellerix.Outlook;

namespace Tellerix.Application
{
    /// <summary>
    /// The folder page: for contacts, events and tasks the sync direction the server allows and
    /// the Outlook folder they sync with, chosen through the Outlook folder picker.
    /// </summary>
    public class FolderSelectionUserControl : SettingsViewControl, IFolderSelectionView
    {
        /// <summary>
        /// Gives access to the Outlook session that supplies the folder pickers.
        /// </summary>
        private readonly SyncApplication application;
        private readonly LocalizedStringDictionary labels;
        /// <summary>
        /// Filled by AddRow in the constructor, with one entry each for Contact, Event and Task.
        /// </summary>
        private readonly Dictionary<TellerixOlEntityType, EntityRow> rows = new Dictionary<TellerixOlEntityType, EntityRow>();
        private readonly Label noSyncLabel = new Label { AutoSize = true, Visible = false, ForeColor = Color.DarkRed };
        private readonly LinkLabel viewConfigurationLink = new LinkLabel { AutoSize = true, Anchor = AnchorStyles.Left };
        private readonly Button nextButton = new Button { AutoSize = true };
        private readonly Button cancelButton = new Button { AutoSize = true };
        private bool inputEnabled = true;

        public FolderSelectionUserControl(SyncApplication application)
        {
            this.application = application;
            this.labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIWizardFolderSelectionStep);

            // Columns hold the name, the direction, the path (which takes all spare width) and the
            // button.
            TableLayoutPanel table = new BufferedTableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, Padding = new Padding(24, 12, 24, 12) };
            table.ColumnStyles.Add(new ColumnStyle());
            table.ColumnStyles.Add(new ColumnStyle());
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            table.ColumnStyles.Add(new ColumnStyle());
            Label titleLabel = new Label { AutoSize = true, Text = this.labels["Title"], Font = new Font(this.Font.FontFamily, this.Font.Size + 3, FontStyle.Bold) };
            table.Controls.Add(titleLabel, 0, 0);
            table.SetColumnSpan(titleLabel, 4);
            Label descriptionLabel = new Label { AutoSize = true, Text = this.labels["Description"], Margin = new Padding(3, 6, 3, 18) };
            table.Controls.Add(descriptionLabel, 0, 1);
            table.SetColumnSpan(descriptionLabel, 4);

            // Rows 0 and 1 hold the title and description, so the entity rows take rows 2 to 4.
            this.AddRow(table, TellerixOlEntityType.Contact, "ContactsLabel", 2);
            this.AddRow(table, TellerixOlEntityType.Event, "EventsLabel", 3);
            this.AddRow(table, TellerixOlEntityType.Task, "TasksLabel", 4);

            this.noSyncLabel.Text = this.labels["NoSyncEnabledMessage"];
            table.Controls.Add(this.noSyncLabel, 0, 5);
            table.SetColumnSpan(this.noSyncLabel, 4);
            // Eight rows: title, description, three entity rows, the no-sync message, a filler and
            // the bottom bar.
            table.RowCount = 8;
            for (int i = 0; i < 8; i++)
            {
                // Row 6 is empty and takes all spare height, which pushes the link and buttons in
                // row 7 to the bottom.
                table.RowStyles.Add(i == 6 ? new RowStyle(SizeType.Percent, 100F) : new RowStyle());
            }

            this.viewConfigurationLink.Text = this.labels["ViewConfigurationLink"];
            table.Controls.Add(this.viewConfigurationLink, 0, 7);
            table.SetColumnSpan(this.viewConfigurationLink, 2);
            this.nextButton.Text = this.labels["NextButton"];
            this.cancelButton.Text = this.labels["CancelButton"];
            FlowLayoutPanel buttons = new BufferedFlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
            // With right-to-left flow, Next sits at the far right and Cancel to its left.
            buttons.Controls.AddRange(new Control[] { this.nextButton, this.cancelButton });
            table.Controls.Add(buttons, 2, 7);
            table.SetColumnSpan(buttons, 2);
            this.Controls.Add(table);
            this.AcceptButton = this.nextButton;
            this.CancelButton = this.cancelButton;
        }

        public event EventHandler NextClicked
        {
            add { this.nextButton.Click += value; }
            remove { this.nextButton.Click -= value; }
        }

        public event EventHandler CancelClicked
        {
            add { this.cancelButton.Click += value; }
            remove { this.cancelButton.Click -= value; }
        }

        public event EventHandler ViewConfigurationClicked
        {
            // LinkClicked has a different delegate type, so the handler's Invoke method is
            // attached instead; the sender is the link label and the arguments are
            // LinkLabelLinkClickedEventArgs. Removal builds a delegate on the same target and
            // method, which compares equal, so -= detaches it.
            add { this.viewConfigurationLink.LinkClicked += value.Invoke; }
            remove { this.viewConfigurationLink.LinkClicked -= value.Invoke; }
        }

        public event EventHandler<FolderSelectionEventArgs> FolderSelectionClicked;

        public bool InputEnabled
        {
            get
            {
                return this.inputEnabled;
            }
            set
            {
                this.inputEnabled = value;
                this.InvokeOnUIThread(() =>
                {
                    // Shows a wait cursor while input is off; the row buttons and Next keep their
                    // own enabled state.
                    this.Cursor = value ? Cursors.Default : Cursors.WaitCursor;
                    this.viewConfigurationLink.Enabled = value;
                });
            }
        }

        public bool NextEnabled
        {
            get { return this.nextButton.Enabled; }
            // The getter reads the button directly, while the setter goes through
            // InvokeOnUIThread.
            set { this.InvokeOnUIThread(() => this.nextButton.Enabled = value); }
        }

        public new bool Focus()
        {
            return base.Focus();
        }

        public bool IsFolderSelectionEnabled(TellerixOlEntityType entityType)
        {
            // Reads the stored flag, not the button's Enabled, so it does not touch the control.
            return this.rows[entityType].SelectionEnabled;
        }

        public void EnableDisableNextButton(bool nextButtonField, bool syncEnabled)
        {
            this.InvokeOnUIThread(() =>
            {
                this.nextButton.Enabled = nextButtonField;
                // The no-sync message shows exactly when syncEnabled is false, whatever the Next
                // button state.
                this.noSyncLabel.Visible = !syncEnabled;
            });
        }

        /// <summary>
        /// Only kept here (workers call it); saving is the presenter's.
        /// </summary>
        public void SetSyncFolderConfiguration(TellerixOlEntityType entityType, IOLSyncFolderConfiguration syncFolderConfiguration)
        {
            // Stores the folder only; the path label changes through SetFolderName.
            this.rows[entityType].Folder = syncFolderConfiguration;
        }

        public IOLSyncFolderConfiguration GetSyncFolderConfiguration(TellerixOlEntityType entityType)
        {
            return this.rows[entityType].Folder;
        }

        /// <summary>
        /// Opens the Outlook folder picker on the current folder, showing folders of the entity's
        /// kind; a picked folder replaces the current one.
        /// </summary>
        public void ShowSelection(TellerixOlEntityType entityType)
        {
            EntityRow row = this.rows[entityType];
            // The picker opens on the row's current folder when one is set.
            OutlookPickFolderUI picker = this.CreatePicker(row.Folder);
            // Example: with a template "Choose a folder for {0}" and the row name "Contacts", the
            // caption reads "Choose a folder for Contacts".
            picker.Caption = string.Format(CultureInfo.CurrentCulture, this.labels["FolderPickerCaption"], row.Name.Text);
            // The control's window handle becomes the owner of the picker.
            picker.ParentWindow = this.Handle;
            picker.AllowedFolderType = OutlookEntityMapping.GetOutlookEntityType(entityType);
            picker.ShowDialog();
            // A pick counts only when both ids are set; if either is null, the row's folder and
            // path label stay as they were.
            if (picker.SelectedFolderEntryId != null && picker.SelectedStoreEntryId != null)
            {
                row.Folder = new OLSyncFolderConfiguration(picker.SelectedFolderEntryId, picker.SelectedStoreEntryId);
                this.SetFolderName(entityType, picker.GetFolderPath());
            }
        }

        public void SetSyncDirection(TellerixOlEntityType entityType, SyncDirection syncDirection)
        {
            // The label key is "SyncDirection" followed by the enum value's name, so each
            // SyncDirection value needs its own localized string.
            this.InvokeOnUIThread(() => this.rows[entityType].Direction.Text = this.labels["SyncDirection" + syncDirection]);
        }

        public void SetFolderName(TellerixOlEntityType entityType, string folderPath)
        {
            this.InvokeOnUIThread(() => this.rows[entityType].FolderName.Text = folderPath);
        }

        public string GetSelectedFolderPath(TellerixOlEntityType entityType)
        {
            IOLSyncFolderConfiguration folder = this.rows[entityType].Folder;
            // With no folder the result is an empty string; otherwise a new picker set to the
            // folder's ids reports the path without being shown.
            return folder == null ? string.Empty : this.CreatePicker(folder).GetFolderPath();
        }

        public void SetFolderSelectionEnabledForEntity(TellerixOlEntityType entityType, bool enabled)
        {
            EntityRow row = this.rows[entityType];
            // The flag changes right away, and the button follows when the UI call runs.
            row.SelectionEnabled = enabled;
            this.InvokeOnUIThread(() => row.SelectButton.Enabled = enabled);
        }

        private OutlookPickFolderUI CreatePicker(IOLSyncFolderConfiguration folder)
        {
            // Each call gets a new picker from the application's Outlook session.
            OutlookPickFolderUI picker = this.application.OLSession.GetFolderSelectionUI();
            if (folder != null)
            {
                picker.SelectedFolderEntryId = folder.FolderId;
                picker.SelectedStoreEntryId = folder.StoreId;
            }

            return picker;
        }

        private void AddRow(TableLayoutPanel table, TellerixOlEntityType entityType, string labelKey, int rowIndex)
        {
            EntityRow row = new EntityRow
            {
                Name = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = this.labels[labelKey], Font = new Font(this.Font, FontStyle.Bold) },
                Direction = new Label { AutoSize = true, Anchor = AnchorStyles.Left, ForeColor = SystemColors.GrayText },
                FolderName = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true },
                SelectButton = new Button { AutoSize = true, Enabled = false, Text = this.labels["ChangeFolderButton"] }
            };
            row.SelectButton.Click += (s, e) =>
            {
                // Copying the delegate first means an unsubscription between the null check and
                // the call cannot leave a null handler.
                EventHandler<FolderSelectionEventArgs> handler = this.FolderSelectionClicked;
                if (handler != null)
                {
                    // entityType is captured for each row, so each button reports its own entity
                    // type.
                    handler(this, new FolderSelectionEventArgs(entityType));
                }
            };
            // Add throws on a duplicate key, so each entity type can have only one row.
            this.rows.Add(entityType, row);
            table.Controls.Add(row.Name, 0, rowIndex);
            table.Controls.Add(row.Direction, 1, rowIndex);
            table.Controls.Add(row.FolderName, 2, rowIndex);
            table.Controls.Add(row.SelectButton, 3, rowIndex);
        }

        /// <summary>
        /// Holds one row's controls and state; Folder stays null until a folder is set or picked.
        /// </summary>
        private sealed class EntityRow
        {
            public Label Name;
            public Label Direction;
            public Label FolderName;
            public Button SelectButton;
            public IOLSyncFolderConfiguration Folder;
            public bool SelectionEnabled;
        }
    }
}
