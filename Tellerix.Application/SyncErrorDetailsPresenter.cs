/*
 * Keeps a sync-error view in step with an error list and the application's status. The constructor
 * copies the list's current items into the view under the list's SyncRoot lock. It also subscribes
 * to list changes, status changes and the view's close, try-again and link events, and Dispose
 * removes those subscriptions. totalErrorCount mirrors how many rows the view holds, and together
 * with the status flags it decides whether try-again is enabled. A try-again click starts at most
 * one background synchronization at a time, guarded by syncNowRunning.
 */
using System;
using Tellerix.Util.Common;
using Tellerix.Common;
using System.ComponentModel;
using log4net;
using Tellerix.Common.Factories;
using System.Globalization;
using System.Threading;
namespace Tellerix.Application
{
    internal class SyncErrorDetailsPresenter : IDisposable
    {
        #region Private Fields

        readonly ISyncErrorDetailsView errorView;
        readonly ILog logger;
        readonly SyncApplication application;
        readonly IErrorList errorSource;

        /// <summary>
        /// Set to 1 by an atomic compare-exchange when a try-again synchronization is queued, and
        /// back to 0 by the worker when it returns; it is an int so Interlocked can operate on it.
        /// </summary>
        int syncNowRunning = 0;
        /// <summary>
        /// Raised for each item added to the view, reset to zero on a list reset and lowered on a
        /// deletion; try-again is enabled only while it is above zero.
        /// </summary>
        int totalErrorCount = 0;

        #endregion Private Fields

        #region .ctor

        public SyncErrorDetailsPresenter(SyncApplication application, IErrorList errorSource,
            ISyncErrorDetailsView syncErrorDetailsView)
        {
            ErrorCheck.NotNull(application, "application");
            ErrorCheck.NotNull(errorSource, "errorSource");
            ErrorCheck.NotNull(syncErrorDetailsView, "syncErrorDetailsView");

            logger = LoggerFactory.GetLogger(LoggerType.UI);
            logger.Debug("Sync Error View started");

            this.application = application;
            this.application.ApplicationStatusChangedEvent += ApplicationStatusChangedEvent;

            this.errorView = syncErrorDetailsView;

            this.errorSource = errorSource;
            errorSource.ListChanged += ErrorListChanged;

            this.errorView.CloseClicked += OnCloseClicked;
            this.errorView.TryAgainClicked += OnTryAgainClicked;
            this.errorView.RecordLinkClicked += OnRecordLinkClicked;

            // Reading Count and each item under the list's SyncRoot keeps this loop consistent
            // with writers that lock the same object.
            lock (errorSource.SyncRoot)
            {
                for (int i = 0; i < errorSource.Count; i++)
                {
                    ErrorItem errorItem = errorSource[i];
                    logger.DebugFormat("Adding error item to view: {0} Error: {1}", errorItem.DisplayName, errorItem.ErrorType.ToString());
                    this.errorView.AddNewErrorItem(errorItem, DetermineLinkInfo(errorItem));
                    totalErrorCount++;
                }
            }

            // For example, three errors with the syncing flag set gives false, while three errors
            // with no blocking flag gives true.
            this.errorView.TryAgainEnabled = totalErrorCount > 0 && IsEnabledBasedOnApplicationStatus(this.application.ApplicationStatus);
            
            
        }

        /// <summary>
        /// Takes the error list from application.SyncErrors.DataSource and delegates to the full
        /// constructor.
        /// </summary>
        public SyncErrorDetailsPresenter(SyncApplication application, ISyncErrorDetailsView syncErrorDetailsView)
            : this(application, application.SyncErrors.DataSource, syncErrorDetailsView)
        {
        }


        #endregion .ctor


        public bool SyncNowRunning
        {
            // True from the moment a try-again synchronization is queued until its worker returns.
            get { return this.syncNowRunning != 0; }
        }
        #region IDisposable Members
        
        public void Dispose()
        {
            // After these removals the presenter no longer updates the view or reacts to its
            // buttons.
            this.application.ApplicationStatusChangedEvent -= ApplicationStatusChangedEvent;
            this.errorView.CloseClicked -= OnCloseClicked;
            this.errorView.TryAgainClicked -= OnTryAgainClicked;
            this.errorView.RecordLinkClicked -= OnRecordLinkClicked;
            this.errorSource.ListChanged -= ErrorListChanged;
            // There is no finalizer work. Dispose only detaches the handlers that were attached to
            // the application, the error list and the view.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        #region Private Methods

        /// <summary>
        /// Items with a non-empty ErrorItemId and one of the five listed error types link by that
        /// id. Other items get null, which the view receives as the row's link info.
        /// </summary>
        static LinkInfo DetermineLinkInfo(ErrorItem errorItem)
        {
            if (!string.IsNullOrEmpty(errorItem.ErrorItemId))
            {
                if (errorItem.ErrorType == ErrorType.TellerixCreate || errorItem.ErrorType == ErrorType.TellerixUpdate ||
                    errorItem.ErrorType == ErrorType.OutlookRead || errorItem.ErrorType == ErrorType.OutlookUpdate ||
                    errorItem.ErrorType == ErrorType.OutlookDelete)
                {
                    return new LinkInfo(errorItem.ErrorItemId, errorItem.SyncEntity, RecordLocation.Outlook);
                }
            }

            // Reached when the id is empty or the type is not one of those five; a Match error
            // links by OutlookRecordId instead, whatever ErrorItemId holds.
            if (errorItem.ErrorType == ErrorType.Match)
            {
                return new LinkInfo(errorItem.OutlookRecordId, errorItem.SyncEntity, RecordLocation.Outlook);
            }
            return null;
        }

        /// <summary>
        /// Status is a flag set, so each test masks one flag. Any blocking flag, or upgrades
        /// running, returns false; for example, SyncedWithErrors combined with Syncing returns
        /// false because the syncing flag is present.
        /// </summary>
        static bool IsEnabledBasedOnApplicationStatus(ApplicationStatus status)
        {
            if ((status & ApplicationStatus.OutlookNotConnected) == ApplicationStatus.OutlookNotConnected
               || (status & ApplicationStatus.SalesforceCredentialsNotEntered) == ApplicationStatus.SalesforceCredentialsNotEntered
               || (status & ApplicationStatus.SalesforceCredentialsInvalid) == ApplicationStatus.SalesforceCredentialsInvalid
               || (status & ApplicationStatus.SalesforceLogOnRestricted) == ApplicationStatus.SalesforceLogOnRestricted
               || (status & ApplicationStatus.SalesforceNotConnected) == ApplicationStatus.SalesforceNotConnected
               || (status & ApplicationStatus.SyncNotAllowed) == ApplicationStatus.SyncNotAllowed
               || (status & ApplicationStatus.Syncing) == ApplicationStatus.Syncing
               || (status & ApplicationStatus.SettingsOpen) == ApplicationStatus.SettingsOpen || Upgrades.UpgradeManager.Instance.UpgradesRunning)
            {
                return false;
            }
            else if ((status & ApplicationStatus.SyncedWithErrors) == ApplicationStatus.SyncedWithErrors
                || (status & ApplicationStatus.SyncFailed) == ApplicationStatus.SyncFailed)
            {
                //don't log here as this gets called repeatedly
            }
            // The SyncedWithErrors and SyncFailed branch also ends here, so those states do not
            // block try-again.
            return true;
        }

        #endregion Private Methods

        #region Event Handlers

        void ErrorListChanged(object sender, ListChangedEventArgs e)
        {
            // The sender is cast so the added item can be read at e.NewIndex.
            ErrorCollection col = sender as ErrorCollection;

            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:

                    ErrorItem errorItem = col[e.NewIndex];
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Adding error item to view: {0} Error: {1}", errorItem.DisplayName, errorItem.ErrorType.ToString());
                    this.errorView.AddNewErrorItem(errorItem, DetermineLinkInfo(errorItem));
                    totalErrorCount++;
                    break;
                // A reset empties the view and restarts the count at zero; the rows are not
                // rebuilt from the list here.
                case ListChangedType.Reset:
                    this.errorView.ClearErrors();
                    totalErrorCount = 0;
                    break;
                case ListChangedType.ItemDeleted:
                    // Removes the view row at the same index, relying on the view's rows staying
                    // in list order.
                    this.errorView.RemoveErrorAtIndex(e.NewIndex);
                    totalErrorCount--;
                    break;
            }

            // Recomputed after every notification, including change types the switch ignores.
            this.errorView.TryAgainEnabled = totalErrorCount > 0 && SyncErrorDetailsPresenter.IsEnabledBasedOnApplicationStatus(application.ApplicationStatus);
        }

        void OnRecordLinkClicked(object sender, RecordLinkClickedEventArgs e)
        {
            try
            {
                this.errorView.OpenLink(e.LinkInfo);

            }
            catch (System.Exception ex)
            {
                // Non-continuable errors are rethrown; any other failure to open the link is
                // logged and shown to the user as a popup.
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                logger.DebugFormat("An error record has been clicked with LinkInfo: {0} Error:{1}", e.LinkInfo, ex.ToString());
                this.errorView.ShowErrorPopupMessage(PresenterHelper.GetErrorMessage(ex));

                //popup the error if the linking fails
            }

        }

        void OnCloseClicked(object sender, EventArgs e)
        {
            this.errorView.ExitView();
        }

        void OnTryAgainClicked(object sender, EventArgs e)
        {
            logger.Debug("Try again clicked in the error viewer");

            // Prevent double clicking of SyncNow control to generate multiple SyncNows.
            if (Interlocked.CompareExchange(ref this.syncNowRunning, 1, 0) == 0)
            {
                // The synchronization runs on a thread-pool thread so the click handler returns at
                // once; the flag is cleared after Synchronize(true) returns.
                ThreadPool.QueueUserWorkItem(x =>
                {
                    application.Synchronize(true);
                    System.Threading.Interlocked.Exchange(ref this.syncNowRunning, 0);

                });
            }
            else
            {
                logger.Debug("Try again click ignored: command is already running");
            }
        }

        void ApplicationStatusChangedEvent(object sender, SyncApplicationStatusChangeEventArgs e)
        {
            // The status is read from the application, not from the event arguments.
            ApplicationStatus status = application.ApplicationStatus;

            // When the status allows it, try-again depends only on whether any errors are shown;
            // otherwise it is disabled.
            if (SyncErrorDetailsPresenter.IsEnabledBasedOnApplicationStatus(status))
            {
                this.errorView.TryAgainEnabled = totalErrorCount > 0;
            }
            else
            {
                this.errorView.TryAgainEnabled = false;
            }
        }
        #endregion Event Handlers

    }
}
