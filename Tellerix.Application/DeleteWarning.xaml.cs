using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Tellerix.Localization;
using Tellerix.Util.Common;

namespace Tellerix.Application
{
	/// <summary>
	/// Delete Warning User Control Implementation
	/// </summary>
    public partial class DeleteWarning : IDeleteWarningView
	{
        #region Private member variables

        // Labels
        private readonly LocalizedStringDictionary labels;

        // Collection of error items
        private ObservableCollection<ErrorItem> records;

        // Column header
        private string displayNameColumnHeader;
        private string syncEntityColumnHeader;

        #endregion

        #region Constructor

		/// <summary>
        /// Constructor for the DeleteWarning
		/// </summary>
		public DeleteWarning(IErrorList suspiciousDeletes)
		{
            // Only accept non-null error collections
            ErrorCheck.Assert(suspiciousDeletes != null, "suspiciousDeletes");

            // Initialize member variables
            this.records = new ObservableCollection<ErrorItem>();

            // Add a new record for each suspicious delete
            for (int i = 0; i < suspiciousDeletes.Count; i++)
            {
                // Items are copied into a separate observable collection, so later changes to the
                // source error list are not reflected in the list view.
                this.records.Add(suspiciousDeletes[i]);
            }

			// Records are filled before InitializeComponent, so the list view's ItemsSource
			// binding already sees every record on its first read.
			InitializeComponent();

            // Setup labels
            this.labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORMassDeleteWarning);
            // The column header fields are assigned only after InitializeComponent and raise no
            // change notification, so the header bindings depend on being evaluated after this
            // runs; setting them later would leave the headers blank.
            this.SetupLabels();
		}

        #endregion

        #region IDeleteWarningView Implementation
        
        /// <summary>
        /// Triggered close clicked event handler
        /// </summary>
        public event EventHandler CloseClickedEvent;

        /// <summary>
        /// Triggered when Yes clicked event handler
        /// </summary>
        public event EventHandler YesClickedEvent;

        /// <summary>
        /// Triggered when No clicked event handler
        /// </summary>
        public event EventHandler NoClickedEvent;

        /// <summary>
        /// Triggered when Ask me later clicked event handler
        /// </summary>
        public event EventHandler AskMeLaterClickedEvent;

        /// <summary>
        /// Error collection for Delete Warning Dialog box
        /// </summary>
        public ObservableCollection<ErrorItem> ErrorCollection
        {
            get
            {
                return this.records;
            }
        }

        /// <summary>
        /// The header to use for display name
        /// </summary>
        public string DisplayNameColumnHeader
        {
            get
            {
                return this.displayNameColumnHeader;
            }
        }

        /// <summary>
        /// The header to use for entity
        /// </summary>
        public string SyncEntityColumnHeader
        {
            get
            {
                return this.syncEntityColumnHeader;
            }
        }

        /// <summary>
        /// Exit the view
        /// </summary>
        public void ExitView()
        {
            // The control is only hidden, not removed or closed, so its records and event
            // subscriptions remain in place.
            this.Visibility = Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Setup labels for the dialog box
        /// </summary>
        private void SetupLabels()
        {
            this.warningMessageTextBlock.Text = this.labels["MassDeleteHeader"];
            this.yesButton.Content = this.labels["YesButton"];
            this.noButton.Content = this.labels["NoButton"];
            this.askMeLaterButton.Content = this.labels["AskMeLaterButton"];
            this.displayNameColumnHeader = this.labels["DisplayNameColumnHeader"];
            this.syncEntityColumnHeader = this.labels["SyncEntityColumnHeader"];
        }

        #region UI Event Handlers

        /// <summary>
        /// Invoked when dialog box is loaded
        /// </summary>
        /// <param name="sender">source of the message</param>
        /// <param name="e">event arguments</param>
        private void UserControl_Loaded(object sender, System.EventArgs e)
        { }

        /// <summary>
        /// Invoked when Yes button of the Warning dialog is clicked
        /// </summary>
        /// <param name="sender">source of the message</param>
        /// <param name="e">event arguments</param>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // Invoke the close event
            if (this.YesClickedEvent != null)
            {
                // Handlers receive null event arguments rather than EventArgs.Empty; a handler
                // must not read members of its second argument.
                this.YesClickedEvent(this, null);
            }
        }

        /// <summary>
        /// Invoked when No button of the warning dialog is clicked
        /// </summary>
        /// <param name="sender">source of the message</param>
        /// <param name="e">event arguments</param>
        private void No_Click(object sender, RoutedEventArgs e)
        {
            // Invoke the close event
            if (this.NoClickedEvent != null)
            {
                // Each button raises only its own event, and when nothing is subscribed the click
                // does nothing, so the view never hides itself on a click.
                this.NoClickedEvent(this, null);
            }
        }

        /// <summary>
        /// Invoked when Ask Me Later Button of warning dialog is clicked
        /// </summary>
        /// <param name="sender">source of the message</param>
        /// <param name="e">event arguments</param>
        private void AskMeLater_Click(object sender, RoutedEventArgs e)
        {
            // Invoke the close event
            if (this.AskMeLaterClickedEvent != null)
            {
                // Ask Me Later is a separate event from No, so the caller can defer the decision
                // without treating it as a refusal.
                this.AskMeLaterClickedEvent(this, null);
            }
        }

        /// <summary>
        /// Invoked when item selection is changed in the warning dialog
        /// </summary>
        /// <param name="sender">source of the message</param>
        /// <param name="e">event arguments</param>
        private void WarningsView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { }

        #endregion
    }
}
