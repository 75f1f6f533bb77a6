/*
 * Shows one wizard step where the user picks, separately for contacts, events and tasks, whether
 * private records are included in sync. The constructor loads the step's localized strings, builds
 * the controls and then fills in their text. A caller drives the view through events that forward
 * straight to the buttons and link, and through per-entity methods. SetControlsEnabledForEntity
 * records an enabled flag per entity, and SetPrivateRecordSyncConfiguration checks that flag
 * before touching a checkbox. Loading the view marks this settings page as visited in the local
 * configuration.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Tellerix.Application.Properties;
using Tellerix.Application.UserInterface;
using Tellerix.Common.Configuration;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Localization;

namespace Tellerix.Application
{
    // This view displays the private records sync settings option page.

    public class SyncSettingsUserControl : SettingsViewControl, ISyncSettingsView
    {
        /// <summary>
        /// Strings for this wizard step, fetched once in the constructor and looked up by key in
        /// SetTextAndTooltips.
        /// </summary>
        private readonly LocalizedStringDictionary localizedStrings;
        /// <summary>
        /// Per-entity flags written by SetControlsEnabledForEntity and read by
        /// AreControlsEnabledForEntity and SetPrivateRecordSyncConfiguration. They start false, so
        /// an entity's checkbox cannot be set until that entity has been enabled.
        /// </summary>
        private bool contactsEnabled;
        private bool eventsEnabled;
        private bool tasksEnabled;

        private Button backButton;
        private Button cancelButton;
        private Button nextButton;
        private ToolTip toolTip;
        /// <summary>
        /// Owns the tooltip and the buffered layout panels created with it, and is disposed in
        /// Dispose.
        /// </summary>
        private IContainer components;
        private BufferedTableLayoutPanel tableLayoutPanel;
        private BufferedFlowLayoutPanel bannerLayoutPanel;
        private BufferedFlowLayoutPanel privateItemsInformationLayoutPanel;
        private BufferedFlowLayoutPanel contactsLayoutPanel;
        private BufferedFlowLayoutPanel contactsOptionLayoutPanel;
        private BufferedFlowLayoutPanel eventsLayoutPanel;
        private BufferedFlowLayoutPanel eventsOptionLayoutPanel;
        private BufferedFlowLayoutPanel tasksLayoutPanel;
        private BufferedFlowLayoutPanel tasksOptionLayoutPanel;
        private BufferedFlowLayoutPanel navigationButtonLayoutPanel;
        private BufferedFlowLayoutPanel backButtonLayoutPanel;
        private LinkLabel learnMoreLabel;
        private Label bannerTitleLabel;
        private Label privateItemsInformationLabel;
        private Label contactsLabel;
        private Label eventsLabel;
        private Label tasksLabel;
        private CheckBox includePrivateContactsCheckBox;
        private CheckBox includePrivateEventsCheckBox;
        private CheckBox includePrivateTasksCheckBox;
        private PictureBox contactsPictureBox;
        private PictureBox eventsPictureBox;
        private PictureBox tasksPictureBox;

        public SyncSettingsUserControl()
        {
            localizedStrings = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIWizardSyncPrivateItemsSelectionStep);

            // Order matters: InitializeComponent creates the controls that SetTextAndTooltips
            // dereferences, and localizedStrings must already be set for the text lookups.
            InitializeComponent();
            SetTextAndTooltips();
        }

        /// <summary>
        /// Add and remove go straight to the button's Click event, so the button holds the handlers
        /// and passes itself as the sender, not this control.
        /// </summary>
        public event EventHandler NextClicked
        {
            add
            {
                nextButton.Click += value;
            }
            remove
            {
                nextButton.Click -= value;
            }
        }

        public event EventHandler BackClicked
        {
            add
            {
                backButton.Click += value;
            }
            remove
            {
                backButton.Click -= value;
            }
        }

        public event EventHandler CancelClicked
        {
            add
            {
                cancelButton.Click += value;
            }
            remove
            {
                cancelButton.Click -= value;
            }
        }

        /// <summary>
        /// LinkClicked expects a LinkLabelLinkClickedEventHandler, so the EventHandler is adapted
        /// through a delegate over value.Invoke. Handlers receive the link label as sender and
        /// LinkLabelLinkClickedEventArgs as the arguments.
        /// </summary>
        public event EventHandler LearnMoreClicked
        {
            add
            {
                learnMoreLabel.LinkClicked += value.Invoke;
            }
            remove
            {
                learnMoreLabel.LinkClicked -= value.Invoke;
            }
        }

        /// <summary>
        /// Reads happen on the calling thread, while writes are marshalled to the UI thread through
        /// ExecuteInMainThread.
        /// </summary>
        public bool NextEnabled
        {
            get
            {
                return nextButton.Enabled;
            }
            set
            {
                ExecuteInMainThread( () => { nextButton.Enabled = value; } );
            }
        }

        /// <summary>
        /// Hides the base Focus with a public method that only forwards to it and returns whether
        /// focus was taken.
        /// </summary>
        public new bool Focus()
        {
            return base.Focus();
        }

        /// <summary>
        /// The getter always reports true. The setter disables nothing; it only switches to the
        /// wait cursor when input is turned off and back to the default cursor when it is turned
        /// on.
        /// </summary>
        public bool InputEnabled
        {
            get
            {
                return true;
            }
            set
            {
                if (value)
                    Cursor = Cursors.Default;
                else
                    Cursor = Cursors.WaitCursor;
            }
        }

        /// <summary>
        /// Returns the last enabled value passed to SetControlsEnabledForEntity for that entity, or
        /// false if none was passed. Any other entity type throws NotImplementedException.
        /// </summary>
        public bool AreControlsEnabledForEntity( TellerixOlEntityType entityType )
        {
            switch( entityType )
            {
                case TellerixOlEntityType.Contact:
                    return contactsEnabled;
                case TellerixOlEntityType.Event:
                    return eventsEnabled;
                case TellerixOlEntityType.Task:
                    return tasksEnabled;
                default:
                    throw new NotImplementedException( "Only Contacts, Tasks, and Events are supported." );
            }
        }
        /// <summary>
        /// Enables or disables controls in the GUI.
        /// </summary>
        /// <param name="entityType">Type of entity.</param>
        /// <param name="enabled">If true, the controls are enabled.  If false, the controls are disabled.</param>
        /// <param name="enableNonControls">If true, the controls that are not checkboxes are enabled.  If false, they are disabled.</param>
        public void SetControlsEnabledForEntity( TellerixOlEntityType entityType, bool enabled, bool enableNonControls )
        {
            // The whole switch runs on the UI thread, so the flag and the control changes from one
            // call land together. An unsupported entity type throws inside the delegate, and
            // Invoke rethrows that exception to the caller.
            ExecuteInMainThread(
                () =>
                {
                    switch( entityType )
                    {
                        case TellerixOlEntityType.Contact:
                            // The checkbox follows enabled, while the label and icon follow
                            // enableNonControls. For example, enabled false with enableNonControls
                            // true shows an active-looking row whose checkbox is greyed out. The
                            // icon switches to a separate disabled image.
                            contactsEnabled = enabled;
                            includePrivateContactsCheckBox.Enabled = enabled;
                            contactsLabel.Enabled = enableNonControls;
                            contactsPictureBox.Enabled = enableNonControls;
                            contactsPictureBox.Image = enableNonControls
                                                              ? Resources.PrivateContact
                                                              : Resources.PrivateContactDisabled;
                            break;
                        case TellerixOlEntityType.Event:
                            eventsEnabled = enabled;
                            includePrivateEventsCheckBox.Enabled = enabled;
                            eventsLabel.Enabled = enableNonControls;
                            eventsPictureBox.Enabled = enableNonControls;
                            eventsPictureBox.Image = enableNonControls
                                                             ? Resources.PrivateEvent
                                                             : Resources.PrivateEventDisabled;
                            break;
                        case TellerixOlEntityType.Task:
                            tasksEnabled = enabled;
                            includePrivateTasksCheckBox.Enabled = enabled;
                            tasksLabel.Enabled = enableNonControls;
                            tasksPictureBox.Enabled = enableNonControls;
                            tasksPictureBox.Image = enableNonControls
                                                            ? Resources.PrivateTask
                                                            : Resources.PrivateTaskDisabled;
                            break;
                        default:
                            throw new NotImplementedException( "Only Contacts, Tasks and Events are supported." );
                    }
                } );
        }

        /// <summary>
        /// Set sync configuration for private records including contacts, events and tasks.
        /// </summary>
        /// <param name="entityType">Type of entity.</param>
        /// <param name="syncPrivateRecords">True if the sync configuration selects private records to be synced.
        /// False if the sync configuration excludes private records.
        /// </param>
        public void SetPrivateRecordSyncConfiguration( TellerixOlEntityType entityType, bool syncPrivateRecords )
        {
            // Runs on the calling thread without marshalling. If the entity's flag is false, the
            // checkbox is left unchanged; for example, setting contacts to true before
            // SetControlsEnabledForEntity(Contact, true, …) has no effect.
            switch( entityType )
            {
                case TellerixOlEntityType.Contact:
                    if (contactsEnabled)
                        includePrivateContactsCheckBox.Checked = syncPrivateRecords;
                    break;

                case TellerixOlEntityType.Event:
                    if( eventsEnabled )
                        includePrivateEventsCheckBox.Checked = syncPrivateRecords;
                    break;

                case TellerixOlEntityType.Task:
                    if( tasksEnabled )
                        includePrivateTasksCheckBox.Checked = syncPrivateRecords;
                    break;

                default:
                    throw new NotImplementedException( "Only Contacts, Tasks, and Events are supported." );
            }
        }

        /// <summary>
        /// Gets private record sync configuration checkbox value for contacts, events and tasks.
        /// </summary>
        /// <returns>
        /// True if the box is checked, false otherwise.
        /// </returns>
        public bool GetPrivateRecordSyncConfiguration( TellerixOlEntityType entityType )
        {
            // Reads the checkbox whatever the enabled flag says, so a disabled row still reports
            // the state it last held.
            switch( entityType )
            {
                case TellerixOlEntityType.Contact:
                    return includePrivateContactsCheckBox.Checked;

                case TellerixOlEntityType.Event:
                    return includePrivateEventsCheckBox.Checked;

                case TellerixOlEntityType.Task:
                    return includePrivateTasksCheckBox.Checked;

                default:
                    throw new NotImplementedException( "Only Contacts, Tasks, and Events are supported." );
            }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
                components.Dispose();

            base.Dispose( disposing );
        }

        protected override void OnLoad( EventArgs e )
        {
            // Bold and three units larger than this control's font, keeping its family, unit and
            // character set.
            var boldFont = new Font(
                Font.FontFamily,
                Font.Size + 3,
                FontStyle.Bold,
                Font.Unit,
                Font.GdiCharSet,
                Font.GdiVerticalFont );

            bannerTitleLabel.Font = boldFont;

            // The setter is scoped by using, so it is disposed right after the flag is written.
            using ( var localConfig = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter() )
            {
                localConfig.PrivateRecordSyncSettingVisited = true;
            }

            // Called last, so Load subscribers see the new banner font and the recorded visit.
            base.OnLoad( e );
        }

        /// <summary>
        /// If the calling thread is the main thread, execute the function directly.  If the calling thread is not the 
        /// main thread, explicitly call the function in the main thread.
        /// </summary>
        /// <param name="function">The function to execute.</param>
        private void ExecuteInMainThread( Action function )
        {
            // InvokeRequired is true off the thread that created the control's handle. Invoke
            // blocks until the delegate has run on that thread, so the changes are already applied
            // when this method returns.
            if( InvokeRequired )
                Invoke( function );
            else
                function.Invoke();
        }

        /// <summary>
        /// This method sets text and tooltips on the controls.
        /// </summary>
        private void SetTextAndTooltips()
        {
            // The next button gets its label from the SaveButton key, and it is the only control
            // given a tooltip.
            backButton.Text = localizedStrings[ "BackButton" ];
            cancelButton.Text = localizedStrings[ "CancelButton" ];
            nextButton.Text = localizedStrings[ "SaveButton" ];
            toolTip.SetToolTip( nextButton, localizedStrings[ "SaveButtonTooltip" ] );

            includePrivateContactsCheckBox.Text = localizedStrings[ "PrivateContactCheckbox" ];
            includePrivateEventsCheckBox.Text = localizedStrings[ "PrivateEventCheckbox" ];
            includePrivateTasksCheckBox.Text = localizedStrings[ "PrivateTaskCheckbox" ];
            contactsLabel.Text = localizedStrings[ "PrivateContactLabel" ];
            eventsLabel.Text = localizedStrings[ "PrivateEventLabel" ];
            tasksLabel.Text = localizedStrings[ "PrivateTaskLabel" ];
            learnMoreLabel.Text = localizedStrings[ "LearnMoreLink" ];
            privateItemsInformationLabel.Text = localizedStrings[ "PrivateSyncDescription" ];
            bannerTitleLabel.Text = localizedStrings[ "PrivateSyncLabel" ];
        }

        /// <summary>
        /// Lays out a five-column, sixteen-row table with a fixed size. The two 50% columns share
        /// the width left after 39 + 40 + 39 pixels: at 600 wide each gets (600 − 118) / 2 = 241,
        /// and at the 450 minimum each gets 166. Each entity has a label row and a checkbox row
        /// beside an icon that spans three rows in column 1, and the 7.5% rows space the entities
        /// apart. Next is the accept button and Cancel the cancel button.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager( typeof( SyncSettingsUserControl ) );
            this.toolTip = new ToolTip( this.components );
            this.nextButton = new Button();
            this.cancelButton = new Button();
            this.tableLayoutPanel = new BufferedTableLayoutPanel( this.components );
            this.bannerLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.bannerTitleLabel = new Label();
            this.privateItemsInformationLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.privateItemsInformationLabel = new Label();
            this.learnMoreLabel = new LinkLabel();
            this.contactsLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.contactsLabel = new Label();
            this.contactsOptionLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.includePrivateContactsCheckBox = new CheckBox();
            this.eventsLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.eventsLabel = new Label();
            this.eventsOptionLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.includePrivateEventsCheckBox = new CheckBox();
            this.tasksLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.tasksLabel = new Label();
            this.tasksOptionLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.includePrivateTasksCheckBox = new CheckBox();
            this.navigationButtonLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.backButtonLayoutPanel = new BufferedFlowLayoutPanel( this.components );
            this.backButton = new Button();
            this.contactsPictureBox = new PictureBox();
            this.eventsPictureBox = new PictureBox();
            this.tasksPictureBox = new PictureBox();
            this.tableLayoutPanel.SuspendLayout();
            this.bannerLayoutPanel.SuspendLayout();
            this.privateItemsInformationLayoutPanel.SuspendLayout();
            this.contactsLayoutPanel.SuspendLayout();
            this.contactsOptionLayoutPanel.SuspendLayout();
            this.eventsLayoutPanel.SuspendLayout();
            this.eventsOptionLayoutPanel.SuspendLayout();
            this.tasksLayoutPanel.SuspendLayout();
            this.tasksOptionLayoutPanel.SuspendLayout();
            this.navigationButtonLayoutPanel.SuspendLayout();
            this.backButtonLayoutPanel.SuspendLayout();
            ( (ISupportInitialize)( this.contactsPictureBox ) ).BeginInit();
            ( (ISupportInitialize)( this.eventsPictureBox ) ).BeginInit();
            ( (ISupportInitialize)( this.tasksPictureBox ) ).BeginInit();
            this.SuspendLayout();
            //
            // nextButton
            //
            this.nextButton.Anchor = AnchorStyles.Right;
            this.nextButton.AutoSize = true;
            this.nextButton.Location = new Point( 90, 3 );
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new Size( 81, 24 );
            this.nextButton.TabIndex = 2;
            this.nextButton.UseVisualStyleBackColor = true;
            //
            // cancelButton
            //
            this.cancelButton.Anchor = AnchorStyles.Right;
            this.cancelButton.AutoSize = true;
            this.cancelButton.Location = new Point( 3, 3 );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size( 81, 24 );
            this.cancelButton.TabIndex = 1;
            this.cancelButton.UseVisualStyleBackColor = true;
            //
            // tableLayoutPanel
            //
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.ColumnCount = 5;
            this.tableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 39F ) );
            this.tableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 40F ) );
            this.tableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 50F ) );
            this.tableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 50F ) );
            this.tableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 39F ) );
            this.tableLayoutPanel.Controls.Add( this.bannerLayoutPanel, 1, 1 );
            this.tableLayoutPanel.Controls.Add( this.privateItemsInformationLayoutPanel, 1, 2 );
            this.tableLayoutPanel.Controls.Add( this.contactsLayoutPanel, 2, 4 );
            this.tableLayoutPanel.Controls.Add( this.contactsOptionLayoutPanel, 2, 5 );
            this.tableLayoutPanel.Controls.Add( this.eventsLayoutPanel, 2, 7 );
            this.tableLayoutPanel.Controls.Add( this.eventsOptionLayoutPanel, 2, 8 );
            this.tableLayoutPanel.Controls.Add( this.tasksLayoutPanel, 2, 10 );
            this.tableLayoutPanel.Controls.Add( this.tasksOptionLayoutPanel, 2, 11 );
            this.tableLayoutPanel.Controls.Add( this.navigationButtonLayoutPanel, 3, 14 );
            this.tableLayoutPanel.Controls.Add( this.backButtonLayoutPanel, 1, 14 );
            this.tableLayoutPanel.Controls.Add( this.contactsPictureBox, 1, 4 );
            this.tableLayoutPanel.Controls.Add( this.eventsPictureBox, 1, 7 );
            this.tableLayoutPanel.Controls.Add( this.tasksPictureBox, 1, 10 );
            this.tableLayoutPanel.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
            this.tableLayoutPanel.Location = new Point( 0, 0 );
            this.tableLayoutPanel.MaximumSize = new Size( 600, 350 );
            this.tableLayoutPanel.MinimumSize = new Size( 450, 350 );
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 16;
            this.tableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Absolute, 15F ) );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle() );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle() );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Percent, 7.5F ) );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle() );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle() );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Percent, 7.5F ) );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle() );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle() );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Percent, 7.5F ) );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle() );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle() );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Percent, 7.5F ) );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Percent, 7.5F ) );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle() );
            this.tableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Absolute, 18F ) );
            this.tableLayoutPanel.Size = new Size( 600, 350 );
            this.tableLayoutPanel.TabIndex = 0;
            this.tableLayoutPanel.TabStop = true;
            //
            // bannerLayoutPanel
            //
            this.bannerLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.SetColumnSpan( this.bannerLayoutPanel, 3 );
            this.bannerLayoutPanel.Controls.Add( this.bannerTitleLabel );
            this.bannerLayoutPanel.Dock = DockStyle.Fill;
            this.bannerLayoutPanel.Location = new Point( 42, 18 );
            this.bannerLayoutPanel.Name = "bannerLayoutPanel";
            this.bannerLayoutPanel.Size = new Size( 516, 33 );
            this.bannerLayoutPanel.TabIndex = 0;
            //
            // bannerTitleLabel
            //
            this.bannerTitleLabel.Anchor = AnchorStyles.Left;
            this.bannerTitleLabel.AutoSize = true;
            this.bannerTitleLabel.Location = new Point( 3, 0 );
            this.bannerTitleLabel.Name = "bannerTitleLabel";
            this.bannerTitleLabel.Size = new Size( 0, 13 );
            this.bannerTitleLabel.TabIndex = 0;
            this.bannerTitleLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // privateItemsInformationLayoutPanel
            //
            this.privateItemsInformationLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.SetColumnSpan( this.privateItemsInformationLayoutPanel, 3 );
            this.privateItemsInformationLayoutPanel.Controls.Add( this.privateItemsInformationLabel );
            this.privateItemsInformationLayoutPanel.Controls.Add( this.learnMoreLabel );
            this.privateItemsInformationLayoutPanel.Dock = DockStyle.Fill;
            this.privateItemsInformationLayoutPanel.Location = new Point( 42, 57 );
            this.privateItemsInformationLayoutPanel.Name = "privateItemsInformationLayoutPanel";
            this.privateItemsInformationLayoutPanel.Size = new Size( 516, 13 );
            this.privateItemsInformationLayoutPanel.TabIndex = 1;
            //
            // privateItemsInformationLabel
            //
            this.privateItemsInformationLabel.Anchor = AnchorStyles.Left;
            this.privateItemsInformationLabel.AutoSize = true;
            this.privateItemsInformationLabel.Location = new Point( 3, 0 );
            this.privateItemsInformationLabel.Name = "privateItemsInformationLabel";
            this.privateItemsInformationLabel.Size = new Size( 0, 13 );
            this.privateItemsInformationLabel.TabIndex = 0;
            this.privateItemsInformationLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // learnMoreLabel
            //
            this.learnMoreLabel.Anchor = AnchorStyles.Left;
            this.learnMoreLabel.AutoSize = true;
            this.learnMoreLabel.Location = new Point( 9, 0 );
            this.learnMoreLabel.Name = "learnMoreLabel";
            this.learnMoreLabel.Size = new Size( 0, 13 );
            this.learnMoreLabel.TabIndex = 1;
            this.learnMoreLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // contactsLayoutPanel
            //
            this.contactsLayoutPanel.AutoSize = true;
            this.contactsLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.SetColumnSpan( this.contactsLayoutPanel, 2 );
            this.contactsLayoutPanel.Controls.Add( this.contactsLabel );
            this.contactsLayoutPanel.Dock = DockStyle.Fill;
            this.contactsLayoutPanel.Location = new Point( 107, 100 );
            this.contactsLayoutPanel.Name = "contactsLayoutPanel";
            this.contactsLayoutPanel.Size = new Size( 450, 15 );
            this.contactsLayoutPanel.TabIndex = 0;
            //
            // contactsLabel
            //
            this.contactsLabel.AutoSize = true;
            this.contactsLabel.Dock = DockStyle.Fill;
            this.contactsLabel.Font = new Font( "Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.contactsLabel.Location = new Point( 3, 0 );
            this.contactsLabel.Name = "contactsLabel";
            this.contactsLabel.Size = new Size( 0, 15 );
            this.contactsLabel.TabIndex = 0;
            this.contactsLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // contactsOptionLayoutPanel
            //
            this.contactsOptionLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.SetColumnSpan( this.contactsOptionLayoutPanel, 2 );
            this.contactsOptionLayoutPanel.Controls.Add( this.includePrivateContactsCheckBox );
            this.contactsOptionLayoutPanel.Dock = DockStyle.Fill;
            this.contactsOptionLayoutPanel.Location = new Point( 82, 121 );
            this.contactsOptionLayoutPanel.Name = "contactsOptionLayoutPanel";
            this.tableLayoutPanel.SetRowSpan( this.contactsOptionLayoutPanel, 2 );
            this.contactsOptionLayoutPanel.Size = new Size( 476, 31 );
            this.contactsOptionLayoutPanel.TabIndex = 1;
            //
            // includePrivateContactsCheckBox
            //
            this.includePrivateContactsCheckBox.AutoSize = true;
            this.includePrivateContactsCheckBox.Location = new Point( 6, 3 );
            this.includePrivateContactsCheckBox.Margin = new Padding( 6, 3, 3, 3 );
            this.includePrivateContactsCheckBox.Name = "includePrivateContactsCheckBox";
            this.includePrivateContactsCheckBox.Size = new Size( 15, 14 );
            this.includePrivateContactsCheckBox.TabIndex = 0;
            this.includePrivateContactsCheckBox.UseVisualStyleBackColor = true;
            //
            // eventsLayoutPanel
            //
            this.eventsLayoutPanel.AutoSize = true;
            this.eventsLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.SetColumnSpan( this.eventsLayoutPanel, 2 );
            this.eventsLayoutPanel.Controls.Add( this.eventsLabel );
            this.eventsLayoutPanel.Dock = DockStyle.Fill;
            this.eventsLayoutPanel.Location = new Point( 107, 158 );
            this.eventsLayoutPanel.Name = "eventsLayoutPanel";
            this.eventsLayoutPanel.Size = new Size( 450, 15 );
            this.eventsLayoutPanel.TabIndex = 0;
            //
            // eventsLabel
            //
            this.eventsLabel.AutoSize = true;
            this.eventsLabel.Dock = DockStyle.Fill;
            this.eventsLabel.Font = new Font( "Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.eventsLabel.Location = new Point( 3, 0 );
            this.eventsLabel.Name = "eventsLabel";
            this.eventsLabel.Size = new Size( 0, 15 );
            this.eventsLabel.TabIndex = 0;
            //
            // eventsOptionLayoutPanel
            //
            this.eventsOptionLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.SetColumnSpan( this.eventsOptionLayoutPanel, 2 );
            this.eventsOptionLayoutPanel.Controls.Add( this.includePrivateEventsCheckBox );
            this.eventsOptionLayoutPanel.Dock = DockStyle.Fill;
            this.eventsOptionLayoutPanel.Location = new Point( 82, 179 );
            this.eventsOptionLayoutPanel.Name = "eventsOptionLayoutPanel";
            this.tableLayoutPanel.SetRowSpan( this.eventsOptionLayoutPanel, 2 );
            this.eventsOptionLayoutPanel.Size = new Size( 476, 31 );
            this.eventsOptionLayoutPanel.TabIndex = 2;
            //
            // includePrivateEventsCheckBox
            //
            this.includePrivateEventsCheckBox.AutoSize = true;
            this.includePrivateEventsCheckBox.Location = new Point( 6, 3 );
            this.includePrivateEventsCheckBox.Margin = new Padding( 6, 3, 3, 3 );
            this.includePrivateEventsCheckBox.Name = "includePrivateEventsCheckBox";
            this.includePrivateEventsCheckBox.Size = new Size( 15, 14 );
            this.includePrivateEventsCheckBox.TabIndex = 0;
            this.includePrivateEventsCheckBox.UseVisualStyleBackColor = true;
            //
            // tasksLayoutPanel
            //
            this.tasksLayoutPanel.AutoSize = true;
            this.tasksLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.SetColumnSpan( this.tasksLayoutPanel, 2 );
            this.tasksLayoutPanel.Controls.Add( this.tasksLabel );
            this.tasksLayoutPanel.Dock = DockStyle.Fill;
            this.tasksLayoutPanel.Location = new Point( 107, 216 );
            this.tasksLayoutPanel.Name = "tasksLayoutPanel";
            this.tasksLayoutPanel.Size = new Size( 450, 15 );
            this.tasksLayoutPanel.TabIndex = 0;
            //
            // tasksLabel
            //
            this.tasksLabel.AutoSize = true;
            this.tasksLabel.Dock = DockStyle.Fill;
            this.tasksLabel.Font = new Font( "Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.tasksLabel.Location = new Point( 3, 0 );
            this.tasksLabel.Name = "tasksLabel";
            this.tasksLabel.Size = new Size( 0, 15 );
            this.tasksLabel.TabIndex = 0;
            //
            // tasksOptionLayoutPanel
            //
            this.tasksOptionLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.SetColumnSpan( this.tasksOptionLayoutPanel, 2 );
            this.tasksOptionLayoutPanel.Controls.Add( this.includePrivateTasksCheckBox );
            this.tasksOptionLayoutPanel.Dock = DockStyle.Fill;
            this.tasksOptionLayoutPanel.Location = new Point( 82, 237 );
            this.tasksOptionLayoutPanel.Name = "tasksOptionLayoutPanel";
            this.tableLayoutPanel.SetRowSpan( this.tasksOptionLayoutPanel, 2 );
            this.tasksOptionLayoutPanel.Size = new Size( 476, 31 );
            this.tasksOptionLayoutPanel.TabIndex = 3;
            //
            // includePrivateTasksCheckBox
            //
            this.includePrivateTasksCheckBox.AutoSize = true;
            this.includePrivateTasksCheckBox.Location = new Point( 6, 3 );
            this.includePrivateTasksCheckBox.Margin = new Padding( 6, 3, 3, 3 );
            this.includePrivateTasksCheckBox.Name = "includePrivateTasksCheckBox";
            this.includePrivateTasksCheckBox.Size = new Size( 15, 14 );
            this.includePrivateTasksCheckBox.TabIndex = 0;
            this.includePrivateTasksCheckBox.UseVisualStyleBackColor = true;
            //
            // navigationButtonLayoutPanel
            //
            this.navigationButtonLayoutPanel.Anchor = AnchorStyles.Right;
            this.navigationButtonLayoutPanel.AutoSize = true;
            this.navigationButtonLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.navigationButtonLayoutPanel.Controls.Add( this.nextButton );
            this.navigationButtonLayoutPanel.Controls.Add( this.cancelButton );
            this.navigationButtonLayoutPanel.FlowDirection = FlowDirection.RightToLeft;
            this.navigationButtonLayoutPanel.WrapContents = false;
            this.navigationButtonLayoutPanel.Location = new Point( 384, 298 );
            this.navigationButtonLayoutPanel.Name = "navigationButtonLayoutPanel";
            this.navigationButtonLayoutPanel.Size = new Size( 174, 30 );
            this.navigationButtonLayoutPanel.TabIndex = 1;
            //
            // backButtonLayoutPanel
            //
            this.backButtonLayoutPanel.AutoSize = true;
            this.backButtonLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.SetColumnSpan( this.backButtonLayoutPanel, 2 );
            this.backButtonLayoutPanel.Controls.Add( this.backButton );
            this.backButtonLayoutPanel.Dock = DockStyle.Fill;
            this.backButtonLayoutPanel.Location = new Point( 42, 298 );
            this.backButtonLayoutPanel.Name = "backButtonLayoutPanel";
            this.backButtonLayoutPanel.Size = new Size( 275, 30 );
            this.backButtonLayoutPanel.TabIndex = 2;
            //
            // backButton
            //
            this.backButton.Anchor = AnchorStyles.Left;
            this.backButton.AutoSize = true;
            this.backButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.backButton.Location = new Point( 3, 3 );
            this.backButton.Name = "backButton";
            this.backButton.Size = new Size( 6, 6 );
            this.backButton.TabIndex = 0;
            this.backButton.UseVisualStyleBackColor = true;
            //
            // contactsPictureBox
            //
            this.contactsPictureBox.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.contactsPictureBox.Image = Resources.PrivateContact;
            this.contactsPictureBox.Location = new Point( 42, 100 );
            this.contactsPictureBox.Name = "contactsPictureBox";
            this.tableLayoutPanel.SetRowSpan( this.contactsPictureBox, 3 );
            this.contactsPictureBox.Size = new Size( 34, 36 );
            this.contactsPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.contactsPictureBox.TabIndex = 4;
            this.contactsPictureBox.TabStop = false;
            //
            // eventsPictureBox
            //
            this.eventsPictureBox.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.eventsPictureBox.Image = Resources.PrivateEvent;
            this.eventsPictureBox.Location = new Point( 44, 158 );
            this.eventsPictureBox.Name = "eventsPictureBox";
            this.tableLayoutPanel.SetRowSpan( this.eventsPictureBox, 3 );
            this.eventsPictureBox.Size = new Size( 32, 32 );
            this.eventsPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.eventsPictureBox.TabIndex = 5;
            this.eventsPictureBox.TabStop = false;
            //
            // tasksPictureBox
            //
            this.tasksPictureBox.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.tasksPictureBox.Image = Resources.PrivateTask;
            this.tasksPictureBox.Location = new Point( 44, 216 );
            this.tasksPictureBox.Name = "tasksPictureBox";
            this.tableLayoutPanel.SetRowSpan( this.tasksPictureBox, 3 );
            this.tasksPictureBox.Size = new Size( 32, 32 );
            this.tasksPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.tasksPictureBox.TabIndex = 6;
            this.tasksPictureBox.TabStop = false;
            //
            // SyncSettingsUserControl
            //
            this.AcceptButton = this.nextButton;
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.cancelButton;
            this.Controls.Add( this.tableLayoutPanel );
            this.Margin = new Padding( 0 );
            this.MaximumSize = new Size( 600, 350 );
            this.MinimumSize = new Size( 450, 350 );
            this.Name = "SyncSettingsUserControl";
            this.Size = new Size( 600, 350 );
            this.tableLayoutPanel.ResumeLayout( false );
            this.tableLayoutPanel.PerformLayout();
            this.bannerLayoutPanel.ResumeLayout( false );
            this.bannerLayoutPanel.PerformLayout();
            this.privateItemsInformationLayoutPanel.ResumeLayout( false );
            this.privateItemsInformationLayoutPanel.PerformLayout();
            this.contactsLayoutPanel.ResumeLayout( false );
            this.contactsLayoutPanel.PerformLayout();
            this.contactsOptionLayoutPanel.ResumeLayout( false );
            this.contactsOptionLayoutPanel.PerformLayout();
            this.eventsLayoutPanel.ResumeLayout( false );
            this.eventsLayoutPanel.PerformLayout();
            this.eventsOptionLayoutPanel.ResumeLayout( false );
            this.eventsOptionLayoutPanel.PerformLayout();
            this.tasksLayoutPanel.ResumeLayout( false );
            this.tasksLayoutPanel.PerformLayout();
            this.tasksOptionLayoutPanel.ResumeLayout( false );
            this.tasksOptionLayoutPanel.PerformLayout();
            this.navigationButtonLayoutPanel.ResumeLayout( false );
            this.navigationButtonLayoutPanel.PerformLayout();
            this.backButtonLayoutPanel.ResumeLayout( false );
            this.backButtonLayoutPanel.PerformLayout();
            ( (ISupportInitialize)( this.contactsPictureBox ) ).EndInit();
            ( (ISupportInitialize)( this.eventsPictureBox ) ).EndInit();
            ( (ISupportInitialize)( this.tasksPictureBox ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
