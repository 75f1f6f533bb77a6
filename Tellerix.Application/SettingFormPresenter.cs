/*
 * Drives a four-step settings wizard made of an OAuth sign-in view, a folder selection view, a
 * sync settings view and a completion view, which SetVisibleView switches so that only one of the
 * four is visible. Sign-in and configuration work run on BackgroundWorkers whose completion
 * handlers update the views. When there is no logged-on session, ShowFolderViewAction logs in
 * through oauthVerifyTellerixLogonBackgroundWorker, and that worker's completion re-enters
 * ShowFolderView to start configRetrievalWorker. LoginAndVerify creates the shared session and
 * fills syncEnabledEntities from server metadata, and CloseTellerixSession empties both. Next on
 * the sync settings view saves credentials, folders and private-record choices inside a
 * TransactionScope. After the navigation window closes, a thread-pool item restarts or starts
 * sync.
 */
namespace Tellerix.Application
{
    #region USINGS

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using log4net;
    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Common.Factories;
    using Tellerix.Configuration.Server;
    using Tellerix.Configuration.Client;
    using Tellerix.Localization;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;
    using Ui = Tellerix.Application.UserInterface;
    using System.Transactions;
    #endregion

    /// <summary>
    /// Class to launch OAuth Setting Wizard
    /// </summary>
    internal sealed class SettingFormPresenter : IDisposable
    {
        #region FIELDS
        /// <summary>
        /// Wizard text, read by key for the "SyncNotEnabled", "FolderSelectionNotAvailable" and
        /// "WizardClosingUnsaved" messages.
        /// </summary>
        private readonly LocalizedStringDictionary localizedSettingWizardFormStrings;
        /// <summary>
        /// Error text, read by key for invalid-URL, revoked-token and OAuth error messages; the
        /// OAuth entries are used as format strings with two arguments.
        /// </summary>
        private readonly LocalizedStringDictionary localizedErrorStrings;
        private readonly ILog logger;
        private readonly SyncApplication application;

        private readonly IOAuthView oauthView;
        private readonly IFolderSelectionView folderSelectionView;
        private readonly Ui.ISyncSettingsView syncSettingsView;

        private readonly ICompleteSettingsView completeSettingView;
        private readonly ISettingNavigationView navigationView;

        /// <summary>
        /// Set by SaveConfigClicked when any entity's folder or the credentials changed, or a
        /// log-off was required; OnWindowClosed reads it to choose between RestartSync and
        /// SynchronizeIfPossible.
        /// </summary>
        private bool restartSync;
        /// <summary>
        /// Runs VerifyLoginInformation on a worker thread; its completion handler moves the wizard
        /// on to the folder view.
        /// </summary>
        private BackgroundWorker oauthVerifyTellerixLogonBackgroundWorker;
        /// <summary>
        /// Runs LoginAndLaunchBrowser for the view-configuration link on the folder selection view.
        /// </summary>
        private BackgroundWorker viewConfigurationWorker;
        /// <summary>
        /// Runs LoginAndLaunchLearnMoreLink for the learn-more link on the sync settings view.
        /// </summary>
        private BackgroundWorker learnMoreWorker;
        /// <summary>
        /// Runs RetrieveConfiguration; it is the only worker created with cancellation support, so
        /// it is the only one CancelWorkers can stop.
        /// </summary>
        private BackgroundWorker configRetrievalWorker;
        /// <summary>
        /// Session created by LoginAndVerify and released by CloseTellerixSession; it is null
        /// before the first login and after each close.
        /// </summary>
        private ITellerixSession tellerixSession;
        /// <summary>
        /// Set only after SaveConfigClicked finishes without an exception; ShowCompleteConfigView,
        /// CloseViewsIfSaved and the unsaved-close prompt in ViewsClosing all check it.
        /// </summary>
        private bool dataSaved;
        /// <summary>
        /// True once a browser link was launched from the current session; CloseTellerixSession
        /// then drops the reference without disposing the session.
        /// </summary>
        private bool tellerixSessionUsedInBrowser;
        /// <summary>
        /// Set when the login is started from ShowFolderViewAction rather than from OAuth
        /// completion; it only changes which message LogonVerificationCompleted logs, and it is
        /// reset after each verification.
        /// </summary>
        private bool tellerixLoginHappeningBecauseofNextClick;
        /// <summary>
        /// Next-button state saved by ViewConfigurationClicked before it disables the button, and
        /// restored by ViewConfigurationCompleted.
        /// </summary>
        private bool lastNextButtonEnableValue;

        // contains a dictionary of syncable entity types to their sync direction.
        // any entity missing from the dictionary has a direction of NoSync.
        private IDictionary<TellerixOlEntityType, SyncDirection> syncEnabledEntities = new Dictionary<TellerixOlEntityType, SyncDirection>();

        /// <summary>
        /// Stamped by ShowFolderViewAction so that ConfigRetrievalCompleted can measure how long
        /// login and retrieval took.
        /// </summary>
        private DateTime configStartTime;
        /// <summary>
        /// Minimum time, in milliseconds, the transition view stays up during configuration
        /// retrieval; ConfigRetrievalCompleted sleeps for whatever part of it is left.
        /// </summary>
        private readonly int MinTimeForConfigRetrieval = 2000;
        /// <summary>
        /// True when no refresh token is stored; it selects the first-run Next chain and keeps
        /// Change User disabled and private-record boxes cleared.
        /// </summary>
        private bool firstTimeRun;
        /// <summary>
        /// True only after the stored token passed a silent LoginAndVerify in the constructor.
        /// </summary>
        private bool validOAuthToken;
        /// <summary>
        /// Copy of the stored refresh token from the silent login; SaveConfigClicked uses it when
        /// the user did not sign in again through the OAuth view.
        /// </summary>
        private SecureString activeRefreshTokenFromSilentLogin;
        /// <summary>
        /// Server URL that goes with the silent-login token; SaveConfigClicked and the Change User
        /// link use it when there is no OAuth result.
        /// </summary>
        private Uri activeServerUrlFromSilentLogin;
        /// <summary>
        /// Set by ViewsClosing so that worker completion handlers which fire afterwards return
        /// without touching the UI.
        /// </summary>
        private bool formClosing;
        #endregion

        #region CONSTRUCTOR
        /// <summary>Initializes a new instance of the <see cref="Tellerix.Application.SettingFormPresenter"/> class.</summary>
        /// <param name="application">The Sync Application instance.</param>
        /// <param name="oauthView">The OAuth view.</param>
        /// <param name="folderSelectionView">The folder selection view.</param>
        /// <param name="syncSettingsView">The sync settings view.</param>
        /// <param name="completeSettingView">The complete setting view.</param>
        /// <param name="navigationView">The navigation view.</param>
        public SettingFormPresenter(
            SyncApplication application,
            IOAuthView oauthView,
            IFolderSelectionView folderSelectionView,
            Ui.ISyncSettingsView syncSettingsView,
            ICompleteSettingsView completeSettingView,
            ISettingNavigationView navigationView)
        {
            #region ASSERT PARAMETER NOT NULL.
            // Each collaborator is required, because the constructor subscribes to events on all
            // of them.
            ErrorCheck.NotNull(application, "application");
            ErrorCheck.NotNull(oauthView, "oauthView");
            ErrorCheck.NotNull(folderSelectionView, "folderSelectionView");
            ErrorCheck.NotNull(syncSettingsView, "syncSettingsView");
            ErrorCheck.NotNull(completeSettingView, "completeSettingView");
            ErrorCheck.NotNull(navigationView, "navigationView");
            #endregion

            // The logger and both string sections are loaded before any handler can run, since
            // handlers use them for messages.
            this.logger = LoggerFactory.GetLogger(LoggerType.UI);
            this.localizedErrorStrings = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORErrorMessages);
            this.localizedSettingWizardFormStrings = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUIWizard);

            // Each worker is paired with its DoWork and completion handlers here, so
            // RunWorkerAsync elsewhere needs no further setup.
            this.oauthVerifyTellerixLogonBackgroundWorker = new BackgroundWorker();
            this.oauthVerifyTellerixLogonBackgroundWorker.DoWork += this.VerifyLoginInformation;
            this.oauthVerifyTellerixLogonBackgroundWorker.RunWorkerCompleted += this.LogonVerificationCompleted;

            this.viewConfigurationWorker = new BackgroundWorker();
            this.viewConfigurationWorker.DoWork += this.LoginAndLaunchBrowser;
            this.viewConfigurationWorker.RunWorkerCompleted += this.ViewConfigurationCompleted;

            this.learnMoreWorker = new BackgroundWorker();
            this.learnMoreWorker.DoWork += this.LoginAndLaunchLearnMoreLink;
            this.learnMoreWorker.RunWorkerCompleted += this.LearnMoreCompleted;

            this.configRetrievalWorker = new BackgroundWorker();
            // Only this worker checks CancellationPending in its DoWork, in RetrieveConfiguration.
            this.configRetrievalWorker.WorkerSupportsCancellation = true;
            this.configRetrievalWorker.DoWork += this.RetrieveConfiguration;
            this.configRetrievalWorker.RunWorkerCompleted += this.ConfigRetrievalCompleted;

            this.application = application;

            this.oauthView = oauthView;
            this.folderSelectionView = folderSelectionView;
            this.syncSettingsView = syncSettingsView;
            this.completeSettingView = completeSettingView;
            this.navigationView = navigationView;

            // Set enabled on the sync settings model; views will set their initial state on refresh
            this.syncEnabledEntities = this.application.GetAllowedSyncEntities();

            // Cancel on the OAuth, folder and sync settings views, and Next on the completion
            // view, all end the wizard through CloseViews.
            this.oauthView.CancelClicked += this.CloseViews;
            this.oauthView.ServerClicked += this.OAuthViewChanged;
            this.oauthView.OAuthFlowCompleted += this.OAuthFlowCompleted;
            this.oauthView.OAuthPageChanged += this.OAuthPageChanged;

            this.folderSelectionView.CancelClicked += this.CloseViews;
            this.folderSelectionView.FolderSelectionClicked += this.FolderSelectionClicked;
            this.folderSelectionView.ViewConfigurationClicked += this.ViewConfigurationClicked;
            this.folderSelectionView.NextClicked += this.ShowSyncSettingsView;

            // Back returns to the folder view as it already is, without running configuration
            // retrieval again.
            this.syncSettingsView.BackClicked += this.ShowFolderViewNoConfigRetrieval;
            this.syncSettingsView.CancelClicked += this.CloseViews;
            // SaveConfigClicked is subscribed before the branch below adds a second Next handler,
            // so it runs first and has set dataSaved by the time that handler checks it.
            this.syncSettingsView.NextClicked += this.SaveConfigClicked;
            
            this.syncSettingsView.LearnMoreClicked += this.LearnMoreClicked;

            this.completeSettingView.NextClicked += this.CloseViews;

            // The navigation view's cancel carries FormClosingEventArgs, so ViewsClosing can veto
            // the close.
            this.navigationView.CancelClicked += this.ViewsClosing;
            this.navigationView.ChangeUserClicked += this.ChangeUserClicked;
            // Change User stays disabled until configuration retrieval finishes for a user who is
            // not on a first run.
            this.navigationView.SetChangeUserDisabled();

            // A change in the client's running status refills missing folder configurations and
            // refreshes the folder view.
            this.application.OLSession.OutlookRunningStatusChanged
                    += new EventHandler<OutlookRunningStatusChangeEventArgs>(this.OutlookRunningStatusChanged);

            // Status changes toggle the sync settings view's Next button while a sync is in
            // progress.
            this.application.ApplicationStatusChangedEvent
                    += new EventHandler<SyncApplicationStatusChangeEventArgs>(this.ApplicationStatusChangedEvent);

            // UI starts with OAuth view.
            this.oauthView.ShowTransitionView();
            // The OAuth view starts on its transition screen while the silent login below runs on
            // the UI thread.
            this.SetVisibleView(oauthView);

            // Sets firstTimeRun and validOAuthToken, which the branch below needs, and may replace
            // the transition screen with an error view.
            this.DetermineIfValidOAuthTokenAndFirstRun();
            if (this.firstTimeRun)
            {
                // First run: after a successful save, Next moves on to the completion view instead
                // of closing the wizard.
                this.syncSettingsView.NextClicked += this.ShowCompleteConfigView;
                this.ShowOAuthView(this, EventArgs.Empty);
                this.navigationView.Flash();
            }
            else
            {
                // Not a first run: after a successful save, Next closes the wizard directly.
                this.syncSettingsView.NextClicked += this.CloseViewsIfSaved;
                // When the token failed or a sync is running, the OAuth view stays visible,
                // showing its transition screen or the error set during verification.
                if (this.validOAuthToken && !this.IsApplicationSyncing)
                {
                    this.ShowFolderView(this, EventArgs.Empty);
                }
            }

            this.logger.Debug("Setting Wizard form opened");
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Turns the OAuth result's instance URL into the server URL, refusing any scheme other
        /// than https. When the path is empty or "/", a fixed default service path is filled in, so
        /// an instance URL with only scheme and host gets that path. A URL that already has a path
        /// is kept as it is.
        /// </summary>
        private Uri ViewServerUrl
        {
            get
            {
                UriBuilder builder = new UriBuilder(this.oauthView.OAuthResult.InstanceUrl);
                if (string.Compare(builder.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    throw new UriFormatException("Only Secure Https server connection is allowed");
                }

                if (string.IsNullOrEmpty(builder.Path) || builder.Path == "/")
                {
                    builder.Path = "/services/Soap/u/26.0";
                }

                return builder.Uri;
            }
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Compares for equality, so any other flag combined with Syncing makes this false;
        /// ApplicationStatusChangedEvent tests the flag bitwise instead.
        /// </summary>
        private bool IsApplicationSyncing
        {
            get { return this.application.ApplicationStatus == ApplicationStatus.Syncing; }
        }

        /// <summary>Releases all resources used by an instance of the <see cref="SettingFormPresenter"/> class.</summary>
        public void Dispose()
        {
            // Removes the handlers added in the constructor so the views and the application no
            // longer call into this presenter.
            this.folderSelectionView.CancelClicked -= this.CloseViews;
            this.folderSelectionView.NextClicked -= this.ShowSyncSettingsView;
            this.folderSelectionView.FolderSelectionClicked -= this.FolderSelectionClicked;
            this.folderSelectionView.ViewConfigurationClicked -= this.ViewConfigurationClicked;

            this.syncSettingsView.NextClicked -= this.ShowCompleteConfigView;
            this.syncSettingsView.NextClicked -= this.SaveConfigClicked;
            this.syncSettingsView.NextClicked -= this.CloseViewsIfSaved;
            this.syncSettingsView.CancelClicked -= this.CloseViews;
            this.syncSettingsView.LearnMoreClicked -= this.LearnMoreClicked;

            this.oauthView.CancelClicked -= this.CloseViews;
            this.oauthView.ServerClicked -= this.OAuthViewChanged;

            this.completeSettingView.CancelClicked -= this.CloseViews;
            this.completeSettingView.NextClicked -= this.CloseViews;

            this.navigationView.CancelClicked -= this.ViewsClosing;
            this.navigationView.ChangeUserClicked -= this.ChangeUserClicked;

            // The application's status event is removed unconditionally, but the OL session
            // handler only when that session is not null.
            this.application.ApplicationStatusChangedEvent -= this.ApplicationStatusChangedEvent;

            if (this.application.OLSession.IsNotNull())
            {
                this.application.OLSession.OutlookRunningStatusChanged
                    -= new EventHandler<OutlookRunningStatusChangeEventArgs>(this.OutlookRunningStatusChanged);
            }

            // Each worker is disposed only if it exists; none is cancelled here, since
            // ViewsClosing cancels them.
            if (this.oauthVerifyTellerixLogonBackgroundWorker != null)
            {
                this.oauthVerifyTellerixLogonBackgroundWorker.Dispose();
            }

            if (this.viewConfigurationWorker != null)
            {
                this.viewConfigurationWorker.Dispose();
            }

            if (this.learnMoreWorker != null)
            {
                this.learnMoreWorker.Dispose();
            }

            if (this.configRetrievalWorker != null)
            {
                this.configRetrievalWorker.Dispose();
            }

            // Sessions used in a browser are not disposed here; see CloseTellerixSession.
            this.CloseTellerixSession();
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Requests cancellation only from workers that are busy and support it; in this class that
        /// is just configRetrievalWorker. The list must be non-null and non-empty.
        /// </summary>
        private static void CancelWorkers(IEnumerable<BackgroundWorker> workers)
        {
            ErrorCheck.NotNull(workers, "workers");
            ErrorCheck.NotEmpty(workers, "workers");

            foreach (BackgroundWorker worker in workers)
            {
                if (worker.IsBusy && worker.WorkerSupportsCancellation)
                {
                    worker.CancelAsync();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "LoginAndVerify() method rethrows all exceptions so we need to catch them all")]
        private void DetermineIfValidOAuthTokenAndFirstRun()
        {
            // Both flags are reset first, so a failed or skipped verification leaves them false.
            this.firstTimeRun = false;
            this.validOAuthToken = false;

            using (ITellerixLogOnConfiguration logOnSetting = this.application.GetLogOnSettings())
            {
                // With no stored refresh token there is nothing to verify silently, so the wizard
                // is treated as a first run.
                if (logOnSetting.UserOAuthRefreshToken == null)
                {
                    this.firstTimeRun = true;
                    return;
                }

                try
                {
                    if (!this.LoginAndVerify(logOnSetting.UserOAuthRefreshToken, logOnSetting.ServerUrl))
                    {
                        return;
                    }

                    // A copy is kept because logOnSetting is disposed when the using block ends,
                    // and SaveConfigClicked may need the token later.
                    this.activeRefreshTokenFromSilentLogin = logOnSetting.UserOAuthRefreshToken.Copy();
                    this.activeServerUrlFromSilentLogin = logOnSetting.ServerUrl;

                    this.validOAuthToken = true;
                }
                catch (Exception ex)
                {
                    // Verification failures are logged at info level and shown on the OAuth view;
                    // validOAuthToken stays false, so the constructor leaves the OAuth view in
                    // place.
                    this.logger.InfoFormat("Verification completed with {0}", ex.ToString());

                    string errorMessage = PresenterHelper.GetErrorMessage(ex);
                    // A bad server URL and a rejected OAuth token get specific localized messages;
                    // other errors keep the generic one from PresenterHelper.
                    if (ex is UriFormatException)
                    {
                        errorMessage = this.localizedErrorStrings["SettingFormServerUrlNotValidErrorMessage"];
                    }
                    else if (ex is TellerixServerOAuthException)
                    {
                        errorMessage = this.localizedErrorStrings["OAuthTokenRevokedErrorMessage"];
                    }

                    this.oauthView.ShowErrorView(errorMessage);
                }
            }
        }

        /// <summary>
        /// Hides each of the four views that is not the target, then shows and focuses the target;
        /// the navigation view is not affected.
        /// </summary>
        private void SetVisibleView(ISettingView visibleView)
        {
            if (visibleView != this.oauthView)
            {
                this.oauthView.Visible = false;
            }

            if (visibleView != this.folderSelectionView)
            {
                this.folderSelectionView.Visible = false;
            }

            if (visibleView != this.syncSettingsView)
            {
                this.syncSettingsView.Visible = false;
            }

            if (visibleView != this.completeSettingView)
            {
                this.completeSettingView.Visible = false;
            }

            visibleView.Visible = true;
            visibleView.Focus();
        }

        private void CloseTellerixSession()
        {
            // The session reference is always cleared, but the session is disposed only when no
            // browser link was launched from it.
            if (this.tellerixSession != null)
            {
                // The tellerixSession can be in a browser view and not owned by this control
                // don't dispose the OAuth client in this case.
                if (!tellerixSessionUsedInBrowser)
                {
                    tellerixSession.Dispose();
                }

                this.tellerixSession = null;
            }

            // Resetting the flag means the next session is disposed normally unless it too backs a
            // browser view.
            tellerixSessionUsedInBrowser = false;

            // Emptying the entity map here means that, after any close, RefreshFoldersView and
            // RetrieveConfiguration see no syncable entity until LoginAndVerify fills the map
            // again.
            this.syncEnabledEntities.Clear();
        }

        /// <summary>
        /// Fills the view's folder configuration from the application's stored client folder when
        /// the view has none. Continuable errors are logged and swallowed so that one entity's
        /// failure does not stop the others.
        /// </summary>
        private void SetSyncFolderConfigurationIfNotSet(TellerixOlEntityType entityType)
        {
            try
            {
                IOLSyncFolderConfiguration selectedFolder = this.folderSelectionView.GetSyncFolderConfiguration(entityType);

                if (selectedFolder == null)
                {
                    /* Null FolderId means Either 
                     * a. First time, Or 
                     * b. last time, outlook was closed, (so folderView was not able to populate folder data) or 
                     * c. Last time, Server was not accessible.
                     * 
                     * Everytime you click "NEXT" if selectedFolder is null, try to find default folder selection 
                     * always (to cover use cases b or c).
                     * */
                    IOLSyncFolderConfiguration folderConfig = this.application.GetClientSyncFolder(entityType);
                    this.folderSelectionView.SetSyncFolderConfiguration(entityType, folderConfig);
                }
            }
            catch (Exception ex)
            {
                // Non-continuable errors, as ExceptionAnalyzer classifies them, are rethrown;
                // every other error is only logged.
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                // Log and continue
                this.logger.ErrorFormat("An error occurred in getting folder from Outlook: {0}", ex.ToString());
            }
        }

        private void ShowFolderView(object sender, EventArgs e)
        {
            // Used both by the constructor and by LogonVerificationCompleted, which calls it again
            // once the login has produced a logged-on session.
            this.ShowFolderViewAction();
        }

        private void ShowFolderViewNoConfigRetrieval(object sender, EventArgs e)
        {
            // Handles Back from sync settings by showing the existing folder view without new
            // retrieval.
            this.SetVisibleView(this.folderSelectionView);
        }

        /// <summary>
        /// Starts either a login or configuration retrieval. With no logged-on session it runs the
        /// login worker, whose completion calls back into ShowFolderView. On that second pass the
        /// session is logged on, so configRetrievalWorker runs. configStartTime is set on both
        /// passes, so the minimum display time counts from the last one.
        /// </summary>
        private void ShowFolderViewAction()
        {
            this.configStartTime = DateTime.Now;

            if (this.tellerixSession == null || !this.tellerixSession.LoggedOn)
            {
                this.tellerixLoginHappeningBecauseofNextClick = true;
                this.DoTellerixLogin();
            }
            else
            {
                this.configRetrievalWorker.RunWorkerAsync();
            }
        }

        private void ShowOAuthView(object sender, EventArgs eventArgs)
        {
            // Setting InputEnabled false and then true leaves input enabled, whatever state it was
            // in before.
            this.oauthView.InputEnabled = false;
            this.oauthView.InputEnabled = true;

            this.SetVisibleView(this.oauthView);
        }

        private void OutlookRunningStatusChanged(object sender, OutlookRunningStatusChangeEventArgs e)
        {
            // Missing folder configurations are filled for all three entity types before the
            // refresh, so the refresh can read folder paths the view may not have had before.
            this.SetSyncFolderConfigurationIfNotSet(TellerixOlEntityType.Contact);
            this.SetSyncFolderConfigurationIfNotSet(TellerixOlEntityType.Event);
            this.SetSyncFolderConfigurationIfNotSet(TellerixOlEntityType.Task);

            this.RefreshFoldersView(e.Running);
        }

        /// <summary>
        /// Input is disabled while the three entity rows are updated and enabled again afterwards.
        /// The Event row reads session metadata, so this needs a logged-on session.
        /// </summary>
        private void RefreshSyncSettingsView()
        {
            this.syncSettingsView.InputEnabled = false;
            this.SyncSettingsViewSetControlsAndSelections(TellerixOlEntityType.Contact);
            this.SyncSettingsViewSetControlsAndSelections(TellerixOlEntityType.Event);
            this.SyncSettingsViewSetControlsAndSelections(TellerixOlEntityType.Task);
            this.syncSettingsView.InputEnabled = true;
        }

        private void SyncSettingsViewSetControlsAndSelections(TellerixOlEntityType entityType)
        {
            SyncDirection syncDirection = SyncDirection.None;
            // An entity type missing from the map is not syncable, and syncDirection keeps None.
            bool isSyncable = this.syncEnabledEntities.TryGetValue(entityType, out syncDirection);

            // Events can still be set up for export when the IsPrivate field is updateable in the
            // Event metadata. For example, with Export and an IsPrivate field lacking the
            // Updateable flag, the controls are disabled; with Export and the flag set, they are
            // enabled. Any other entity type exported is always disabled.
            if (entityType == TellerixOlEntityType.Event)
            {
                bool isPrivateEditable = false;
                // if the Event.IsPrivate field is editable, show the check box and enable it
                SObjectMetadata metadata = this.tellerixSession.Cache.GetSObjectMetadata(TellerixEntityType.Event);
                if (metadata.Fields.ContainsKey(TellerixConstants.ApiData.IsPrivate))
                {
                    FieldMetadata field = metadata.Fields[TellerixConstants.ApiData.IsPrivate];
                    if ((field.Properties & FieldProperties.Updateable) == FieldProperties.Updateable)
                    {
                        isPrivateEditable = true;
                    }
                }
                this.syncSettingsView.SetControlsEnabledForEntity(
                        entityType,
                        isSyncable && (syncDirection != SyncDirection.None) && (isPrivateEditable || syncDirection != SyncDirection.Export),
                        isSyncable);
            }
            else
            {
                this.syncSettingsView.SetControlsEnabledForEntity(
                        entityType,
                        isSyncable && (syncDirection != SyncDirection.None) && syncDirection != SyncDirection.Export,
                        isSyncable);
            }

            // On a first run the private-record setting is shown as false, whatever the
            // application has stored.
            this.syncSettingsView.SetPrivateRecordSyncConfiguration(
                    entityType,
                    !firstTimeRun && this.application.GetSyncPrivateRecords(entityType));            
        }

        /// <summary>
        /// Updates each entity's folder row and the Next button from the entity map and the
        /// client's running state, then tells the completion view whether anything will sync. Input
        /// is disabled during the update.
        /// </summary>
        private void RefreshFoldersView(bool outlookRunning)
        {
            this.folderSelectionView.InputEnabled = false;

            SyncDirection contactSyncDirection = SyncDirection.None;
            bool contactSyncable = this.syncEnabledEntities.TryGetValue(TellerixOlEntityType.Contact, out contactSyncDirection);
            this.SetFolderSelectionEnabled(TellerixOlEntityType.Contact, contactSyncDirection, outlookRunning);

            SyncDirection eventSyncDirection = SyncDirection.None;
            bool eventSyncable = this.syncEnabledEntities.TryGetValue(TellerixOlEntityType.Event, out eventSyncDirection);
            this.SetFolderSelectionEnabled(TellerixOlEntityType.Event, eventSyncDirection, outlookRunning);

            SyncDirection taskSyncDirection = SyncDirection.None;
            bool taskSyncable = this.syncEnabledEntities.TryGetValue(TellerixOlEntityType.Task, out taskSyncDirection);
            this.SetFolderSelectionEnabled(TellerixOlEntityType.Task, taskSyncDirection, outlookRunning);

            // The conditional is true if any of the three entity types is present in the map.
            bool anySyncIsEnabled = contactSyncable || eventSyncable ? true : taskSyncable;
            this.folderSelectionView.EnableDisableNextButton(
                this.CalculateNextEnabled(outlookRunning, contactSyncable, eventSyncable, taskSyncable), anySyncIsEnabled);
            this.folderSelectionView.InputEnabled = true;

            this.completeSettingView.SyncEnabled = anySyncIsEnabled;
        }

        /// <summary>
        /// Chooses the folder label and whether folder selection is enabled. Selection is enabled
        /// only when the direction is not None, the client is running and a folder path is known.
        /// Otherwise the label explains that sync is off or that no folder is available.
        /// </summary>
        private void SetFolderSelectionEnabled(TellerixOlEntityType entityType, SyncDirection syncDirection, bool outlookRunning)
        {
            bool entitySyncEnabled = (syncDirection != SyncDirection.None);
            bool folderSelectionEnabled = false;

            string folderName = string.Empty;
            // A continuable failure to read the folder path leaves folderName empty, which leads
            // to the folder-not-available label below.
            try
            {
                folderName = this.folderSelectionView.GetSelectedFolderPath(entityType);
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }
                this.logger.Debug("Exception occurred in getting folder path [{0}]", ex);
            }

            if (entitySyncEnabled && (outlookRunning != false) && folderName.Length > 0)
            {
                folderSelectionEnabled = true;

                this.folderSelectionView.SetFolderName(entityType, folderName);
            }
            else if (!entitySyncEnabled)
            {
                this.folderSelectionView.SetFolderName(
                        entityType,
                        this.localizedSettingWizardFormStrings["SyncNotEnabled"]);
            }
            else if (!outlookRunning || folderName.Length == 0)
            {
                this.folderSelectionView.SetFolderName(
                        entityType,
                        this.localizedSettingWizardFormStrings["FolderSelectionNotAvailable"]);
            }

            this.folderSelectionView.SetSyncDirection(entityType, syncDirection);
            this.folderSelectionView.SetFolderSelectionEnabledForEntity(entityType, folderSelectionEnabled);
        }

        /// <summary>
        /// Next is allowed when nothing is syncable. Otherwise it needs the client running and
        /// folder selection enabled for every syncable entity. For example, with contacts and tasks
        /// syncable, a running client and a task folder row disabled, the result is false.
        /// </summary>
        private bool CalculateNextEnabled(
            bool outlookRunning,
            bool contactSyncEnabled,
            bool eventSyncEnabled,
            bool taskSyncEnabled)
        {
            if (!contactSyncEnabled && !eventSyncEnabled && !taskSyncEnabled)
            {
                // if we're not syncing anything, there's no reason not to let them proceed to step two
                return true;
            }
            else
            {
                bool nextEnabled = false;

                bool contactsWillSucceed = true;
                if (contactSyncEnabled && !this.folderSelectionView.IsFolderSelectionEnabled(TellerixOlEntityType.Contact))
                {
                    contactsWillSucceed = false;
                }

                bool eventsWillSucceed = true;
                if (eventSyncEnabled && !this.folderSelectionView.IsFolderSelectionEnabled(TellerixOlEntityType.Event))
                {
                    eventsWillSucceed = false;
                }

                bool tasksWillSucceed = true;
                if (taskSyncEnabled && !this.folderSelectionView.IsFolderSelectionEnabled(TellerixOlEntityType.Task))
                {
                    tasksWillSucceed = false;
                }

                if (outlookRunning && (contactsWillSucceed != false) && (eventsWillSucceed != false) && (tasksWillSucceed != false))
                {
                    nextEnabled = true;
                }
                else
                {
                    nextEnabled = false;
                }

                return nextEnabled;
            }
        }

        /// <summary>
        /// Input is enabled before the view is shown; LearnMoreClicked and LearnMoreCompleted
        /// toggle it later.
        /// </summary>
        private void ShowSyncSettingsView(object sender, EventArgs e)
        {
            this.syncSettingsView.InputEnabled = true;
            this.SetVisibleView(this.syncSettingsView);
        }

        private void ShowCompleteConfigView(object sender, EventArgs e)
        {
            // The save handler runs before this one on the same Next click; if it failed,
            // dataSaved is still false and the wizard stays on the sync settings view.
            if (!this.dataSaved)
            {
                return;
            }

            this.SetVisibleView(this.completeSettingView);
        }

        /// <summary>
        /// Closes the navigation view and reports to the application that the settings wizard has
        /// finished.
        /// </summary>
        private void CloseViews(object sender, EventArgs e)
        {
            this.logger.Debug("Closing Setting form");
            this.navigationView.ExitViews();
            this.application.OnSettingsFinished(this, null);
        }

        /// <summary>
        /// If the save on this Next click failed, the wizard stays open so the user can see the
        /// error popup.
        /// </summary>
        private void CloseViewsIfSaved(object sender, EventArgs e)
        {
            if (this.dataSaved)
            {
                this.CloseViews(sender, e);
            }
        }

        /// <summary>
        /// Runs when the navigation window is about to close. The user is asked to confirm only
        /// when the credentials-not-entered status flag is set, nothing was saved, and the close
        /// came from the user or an application exit call. Declining cancels the close and skips
        /// all cleanup.
        /// </summary>
        private void ViewsClosing(object sender, FormClosingEventArgs e)
        {
            bool exitAfterShowingOkCancel = true;

            if (this.application.ApplicationStatus.Has(ApplicationStatus.SalesforceCredentialsNotEntered) 
                    && !this.dataSaved)
            {
                if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.ApplicationExitCall)
                {
                    string unsavedMessage = this.localizedSettingWizardFormStrings["WizardClosingUnsaved"];
                    if (this.navigationView.ShowOkCancelMessage(unsavedMessage))
                    {
                        this.logger.Debug("Closing Setting form after confirmation");
                    }
                    else
                    {
                        e.Cancel = true;
                        exitAfterShowingOkCancel = false;
                    }
                }
            }

            if (exitAfterShowingOkCancel)
            {
                // The session is closed before the workers are cancelled; only
                // configRetrievalWorker can actually be stopped, and the other workers keep
                // running until they finish.
                this.CloseTellerixSession();
                CancelWorkers(new[] { 
                        this.configRetrievalWorker, 
                        this.oauthVerifyTellerixLogonBackgroundWorker, 
                        this.viewConfigurationWorker,
                        this.learnMoreWorker });

                // Set before OnSettingsFinished so that late completion handlers see it and leave
                // the views alone.
                this.formClosing = true;
                this.application.OnSettingsFinished(this, null);
            }
        }

        /// <summary>
        /// Stores the view's folder for one entity when its folder selection is enabled and a
        /// configuration exists. It returns true only when SetClientSyncFolder reports that the
        /// stored folder changed.
        /// </summary>
        private bool SaveFolderSelection(TellerixOlEntityType entityType)
        {
            bool syncFolderChanged = false;

            // Folder selection always saved, irrepective of whether
            // end user goes to Sync Sittings view or not.
            if (this.folderSelectionView.IsFolderSelectionEnabled(entityType))
            {
                IOLSyncFolderConfiguration newFolderConfig = this.folderSelectionView.GetSyncFolderConfiguration(entityType);
                if (newFolderConfig != null && this.application.SetClientSyncFolder(entityType, newFolderConfig))
                {
                    syncFolderChanged = true;
                }
            }

            return syncFolderChanged;
        }

        private void SaveSyncSettings()
        {
            // Private-record choices are written only for entity rows whose controls are enabled,
            // so a disabled row keeps its stored value.
            if (this.syncSettingsView.AreControlsEnabledForEntity(TellerixOlEntityType.Contact))
            {
                this.application.SetSyncPrivateRecords(
                        TellerixOlEntityType.Contact,
                        this.syncSettingsView.GetPrivateRecordSyncConfiguration(TellerixOlEntityType.Contact));
            }

            if (this.syncSettingsView.AreControlsEnabledForEntity(TellerixOlEntityType.Event))
            {
                this.application.SetSyncPrivateRecords(
                        TellerixOlEntityType.Event,
                        this.syncSettingsView.GetPrivateRecordSyncConfiguration(TellerixOlEntityType.Event));
            }

            if (this.syncSettingsView.AreControlsEnabledForEntity(TellerixOlEntityType.Task))
            {
                this.application.SetSyncPrivateRecords(
                        TellerixOlEntityType.Task,
                        this.syncSettingsView.GetPrivateRecordSyncConfiguration(TellerixOlEntityType.Task));
            }
        }

        /// <summary>
        /// Saves everything from the wizard when Next is clicked on the sync settings view.
        /// Credentials come from the OAuth result if the user signed in here, and from the
        /// silent-login copy otherwise. A failure shows a popup and leaves dataSaved false, so the
        /// Next handlers that run after this one do nothing.
        /// </summary>
        private void SaveConfigClicked(object sender, EventArgs e)
        {
            try
            {
                // Closing the session also empties syncEnabledEntities; the views were already
                // filled from it during retrieval.
                this.CloseTellerixSession();

                IList<TellerixOlEntityType> updatedEntityTypes = new List<TellerixOlEntityType>(
                        TellerixOlEntityTypeMetadata.TellerixSyncableEntityTypes.Count);

                Uri serverUrl = null;
                // No OAuth result means the user did not sign in again in this wizard, so the URL
                // verified silently at startup is reused.
                if (this.oauthView.OAuthResult == null)
                {
                    serverUrl = this.activeServerUrlFromSilentLogin;
                }
                else
                {
                    // ViewServerUrl throws UriFormatException for a non-https instance URL; the
                    // catch below turns that into an error popup.
                    serverUrl = this.ViewServerUrl;
                }

                string refreshToken = null;
                if (this.oauthView.OAuthResult == null)
                {
                    refreshToken = SecureStringHelper.ToDecryptedString(this.activeRefreshTokenFromSilentLogin);
                }
                else
                {
                    refreshToken = this.oauthView.OAuthResult.RefreshToken;
                }

                // Work that enlists in the ambient transaction commits only when Complete is
                // reached; an exception before that leaves it uncommitted.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    // update app configuration - set credentials
                    Pair<bool, bool> credentialChangeResult = this.application.SetLogOnConfiguration(
                        this.oauthView.UserName, 
                        string.Empty, 
                        this.oauthView.UserId,
                        refreshToken, 
                        serverUrl);

                    // First tells whether the authentication configuration changed, and Second
                    // whether the current session must be logged off.
                    bool authenticationConfigChanged = credentialChangeResult.First;
                    bool isLogoffRequired = credentialChangeResult.Second;
                    if (isLogoffRequired)
                    {
                        // A required log-off is refused while a sync runs; the resulting exception
                        // ends up in the error popup.
                        if (IsApplicationSyncing)
                        {
                            throw new ConfigurationWriteException(string.Format(
                                    CultureInfo.InvariantCulture,
                                    "Could not change configuration for {0}, because syncing is in progress.",
                                    this.oauthView.UserName));
                        }
                        // The running sync is cancelled, downloaded server configuration is
                        // deleted and the session is logged off, so the next sync starts under the
                        // new credentials.
                        this.application.CancelSynchronize();
                        this.application.DeleteServerDownloadedConfiguration();
                        this.application.LogOffTellerixSession();
                    }

                    // SaveFolderSelection is the left operand, so each entity's folder is saved
                    // even when authenticationConfigChanged is already true. When the credentials
                    // changed, all three entity types are marked as updated.
                    if (this.SaveFolderSelection(TellerixOlEntityType.Contact) || authenticationConfigChanged)
                    {
                        updatedEntityTypes.Add(TellerixOlEntityType.Contact);
                    }

                    if (this.SaveFolderSelection(TellerixOlEntityType.Event) || authenticationConfigChanged)
                    {
                        updatedEntityTypes.Add(TellerixOlEntityType.Event);
                    }

                    if (this.SaveFolderSelection(TellerixOlEntityType.Task) || authenticationConfigChanged)
                    { 
                        updatedEntityTypes.Add(TellerixOlEntityType.Task);
                    }

                    this.SaveSyncSettings();

                    // Only the entity types collected above are reset; an empty list is passed
                    // when no folder or credential changed.
                    this.application.ResetConfiguration(updatedEntityTypes);

                    this.application.SetClientProfileId(this.application.OLSession.ProfileName);

                    // Restart when anything changed or a log-off happened; for example, a changed
                    // contact folder alone gives one updated type and a restart.
                    this.restartSync = updatedEntityTypes.Count > 0 ? true : isLogoffRequired;
                
                    scope.Complete();
                }

                // Runs after the transaction scope has been disposed, so only a committed save
                // reaches this point.
                this.application.OnSettingsFinished(this, null);

                this.logger.Debug("Saved Login Wizard configuration successfully");
                // Sync restarts only after the navigation window closes; OnWindowClosed removes
                // this subscription when it runs.
                this.navigationView.Closed += this.OnWindowClosed;
                this.dataSaved = true;
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.ErrorFormat("An error occurred in saving data on close: {0}", ex.ToString());

                this.navigationView.ShowErrorPopupMessage(PresenterHelper.GetErrorMessage(ex));
            }
        }

        private void OAuthViewChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Picks the authorization message for the "access_denied" and "invalid_grant" codes and
        /// the connection message otherwise. It fills in the server host and a description with "+"
        /// and "%20" turned into spaces, so "user+denied%20access" becomes "user denied access".
        /// </summary>
        private string GetOAuthErrorMessage(OAuthResult oauthResult)
        {
            string errorMessage = string.Empty;
            string errorFormatString = string.Empty;
            if (oauthResult.ErrorCode == "access_denied" || oauthResult.ErrorCode == "invalid_grant")
            {
                errorFormatString = "OAuthAuthorizationError";
            }
            else
            {
                errorFormatString = "OAuthConnectionError";
            }

            string errorDescription = oauthResult.ErrorDescription.Replace("+", " ");
            errorDescription = errorDescription.Replace("%20", " ");

            errorMessage = string.Format(
                CultureInfo.CurrentCulture,
                this.localizedErrorStrings[errorFormatString],
                oauthResult.ServerHostName,
                errorDescription);

            return errorMessage;
        }
        
        private void OAuthFlowCompleted(object sender, OAuthEventArgs oauthEventArgs)
        {
            try
            {

                // On success the wizard goes back to its transition screen and starts the login
                // and retrieval chain through ShowFolderViewAction.
                if (oauthEventArgs.OAuthResult.Success)
                {
                    this.logger.Debug("OAuth refresh token returned.");
                    this.tellerixLoginHappeningBecauseofNextClick = false;
                    this.oauthView.ShowTransitionView();
                    this.navigationView.SetChangeUserDisabled();
                    this.ShowFolderViewAction();
                }
                else
                {
                    // Null code and description are logged as empty strings; GetOAuthErrorMessage
                    // reads the result's description directly.
                    string errorCode = oauthEventArgs.OAuthResult.ErrorCode ?? string.Empty;
                    string errorDescription = oauthEventArgs.OAuthResult.ErrorDescription ?? string.Empty;

                    this.logger.ErrorFormat("OAuth error occurred, code = {0}; description = {1}", errorCode, errorDescription);

                    this.oauthView.ShowErrorView(this.GetOAuthErrorMessage(oauthEventArgs.OAuthResult));
                }
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.ErrorFormat("An error occurred in showing OAuth UI: {0}", ex.ToString());

                this.navigationView.ShowErrorPopupMessage(PresenterHelper.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// Logs each page of the OAuth flow as scheme, host and path only, because GetLeftPart with
        /// UriPartial.Path drops the query and fragment.
        /// </summary>
        private void OAuthPageChanged(object sender, OAuthPageChangeEventArgs oauthPageChangeEventArgs)
        {
            try
            {
                Uri url = new Uri(oauthPageChangeEventArgs.PageUrl);
                this.logger.DebugFormat("OAuth page changed; url: {0}", url.GetLeftPart(UriPartial.Path));
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.ErrorFormat("An error occurred in showing OAuth UI: {0}", ex.ToString());

                this.navigationView.ShowErrorPopupMessage(PresenterHelper.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// DoWork handler. Exceptions from LoginAndVerify or ViewServerUrl are not caught here, so
        /// they reach the completion handler as e.Error. The browser workers also call it directly
        /// when no session is logged on.
        /// </summary>
        private void VerifyLoginInformation(object sender, DoWorkEventArgs e)
        {
            this.logger.InfoFormat(CultureInfo.InvariantCulture, "Verifying OAuth information for user using instance url {0}", this.oauthView.InstanceUrl);

            if (!this.LoginAndVerify(SecureStringHelper.ToSecureString(this.oauthView.OAuthResult.RefreshToken), this.ViewServerUrl))
            {
                this.logger.InfoFormat(CultureInfo.InvariantCulture, "Login or verification failed");
            }
        }

        /// <summary>
        /// Logs in and verifies that a) the server is valid for sync and b) retrieves the user id
        /// </summary>
        /// <returns>True if it was successful</returns>
        private bool LoginAndVerify(SecureString refreshToken, Uri serverUrl)
        {
            // Closes any earlier session and empties the entity map, so the map holds only what
            // this login reports.
            this.CloseTellerixSession();

            using (ITellerixLogOnConfiguration existingLogonConfig = this.application.GetLogOnSettings())
            {
                try
                {
                    this.tellerixSession = new TellerixSession();
                    // The client id comes from the stored logon settings, while the token and URL
                    // come from the caller, either stored or from the OAuth view.
                    TellerixLogOnConfigurationStruct newLogonConfig = new TellerixLogOnConfigurationStruct()
                    {
                        ClientId = existingLogonConfig.ClientId,
                        UserOAuthRefreshToken = refreshToken,
                        ServerUrl = serverUrl
                    };

                    this.tellerixSession.LogOn(newLogonConfig);
                    // User id and name are copied to the OAuth view, where SaveConfigClicked reads
                    // them.
                    this.oauthView.UserId = this.tellerixSession.UserId;
                    this.oauthView.UserName = this.tellerixSession.UserName;

                    if (!string.IsNullOrEmpty(this.oauthView.UserId))
                    {
                        this.logger.InfoFormat("Successfully requested OAuth access token for user id {0} ", this.oauthView.UserId);
                    }

                    DescribeMobileData metadata = this.tellerixSession.GetDescribeMobileData();
                    if (metadata.ClientConfiguration != null && metadata.ClientConfiguration.EntitySettings != null)
                    {
                        // Only entities whose server direction is not None are added.
                        // Dictionary.Add throws if the same entity type appears twice, and the
                        // catch below handles that like any other failure.
                        foreach (ITellerixServerSyncEntityConfiguration entityConfig in metadata.ClientConfiguration.EntitySettings)
                        {
                            if (entityConfig.SyncDirection != SyncDirection.None)
                            {
                                this.syncEnabledEntities.Add(entityConfig.SyncEntityType, entityConfig.SyncDirection);
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure disposes the half-built session and empties the map before the
                    // exception reaches the caller.
                    this.CloseTellerixSession();
                    throw;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on the UI thread after VerifyLoginInformation. An error is shown on the OAuth view,
        /// with a special message for an invalid URL. Success continues to the folder view, which
        /// starts configuration retrieval now that the session is logged on.
        /// </summary>
        private void LogonVerificationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (formClosing || e.Cancelled)
            {
                // if the form is closing, don't touch the UI
                logger.Debug("Logon verification has been cancelled or the form has been closed.");
                return;
            }

            this.logger.Info("Verification completed");

            if (e.Error != null)
            {
                this.logger.InfoFormat("Verification completed with {0}", e.Error.ToString());

                this.oauthView.ShowErrorView(
                    e.Error is UriFormatException
                    ? this.localizedErrorStrings["SettingFormServerUrlNotValidErrorMessage"]
                    : PresenterHelper.GetErrorMessage(e.Error));
            }
            else
            {
                if (this.tellerixLoginHappeningBecauseofNextClick)
                {
                    this.logger.Debug("Auto Moving View to Folder View");
                }
                else
                {
                    this.logger.Info("Verification completed without error.");
                }

                this.ShowFolderView(sender, EventArgs.Empty);
            }

            // Cleared on every non-cancelled completion, so the next login starts from the OAuth
            // default.
            this.tellerixLoginHappeningBecauseofNextClick = false;
        }

        private void DoTellerixLogin()
        {
            // OAuth input stays disabled during login; ShowOAuthView enables it again.
            this.oauthView.InputEnabled = false;
            this.oauthVerifyTellerixLogonBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Fills missing folder configurations for each entity type whose direction is not None.
        /// Cancellation is checked before and after each step, so ViewsClosing can stop it between
        /// entity types.
        /// </summary>
        private void RetrieveConfiguration(object sender, DoWorkEventArgs e)
        {
            if (this.configRetrievalWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            SyncDirection syncDirection;

            if (this.syncEnabledEntities.TryGetValue(TellerixOlEntityType.Contact, out syncDirection)
                && syncDirection != SyncDirection.None)
            {
                this.SetSyncFolderConfigurationIfNotSet(TellerixOlEntityType.Contact);
            }

            if (this.configRetrievalWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            if (this.syncEnabledEntities.TryGetValue(TellerixOlEntityType.Event, out syncDirection)
                && syncDirection != SyncDirection.None)
            {
                this.SetSyncFolderConfigurationIfNotSet(TellerixOlEntityType.Event);
            }

            if (this.configRetrievalWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            if (this.syncEnabledEntities.TryGetValue(TellerixOlEntityType.Task, out syncDirection)
                && syncDirection != SyncDirection.None)
            {
                this.SetSyncFolderConfigurationIfNotSet(TellerixOlEntityType.Task);
            }

            if (this.configRetrievalWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Runs on the UI thread after retrieval. It tells the application settings have started,
        /// refreshes both views from the entity map, keeps the transition screen up for at least
        /// MinTimeForConfigRetrieval, sets up Change User and shows the folder view.
        /// </summary>
        private void ConfigRetrievalCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (formClosing || e.Cancelled)
            {
                // if the form is closing, don't touch the UI
                logger.Debug("Config retrieval has been cancelled or the form has been closed.");
                return;
            }

            this.application.OnSettingsStarted(this, null);

            bool outlookRunning = true;

            // Only the OutlookNotConnected status flag decides whether folder rows can be enabled.
            if (this.application.ApplicationStatus.Has(ApplicationStatus.OutlookNotConnected))
            {
                outlookRunning = false;
            }

            this.RefreshFoldersView(outlookRunning);
            this.RefreshSyncSettingsView();
            // Lets pending window messages, such as repaints of the refreshed views, be processed
            // before the UI thread sleeps.
            System.Windows.Forms.Application.DoEvents();
            DateTime configEndTime = DateTime.Now;
            TimeSpan timeDiff = configEndTime - this.configStartTime;
            // For example, if login and retrieval took 500 ms since configStartTime, the thread
            // sleeps 2000 - 500 = 1500 ms; if they took 2500 ms, the value is negative and no
            // sleep happens.
            int sleepTimeMilliSeconds = this.MinTimeForConfigRetrieval - (int)timeDiff.TotalMilliseconds;
            
            if (sleepTimeMilliSeconds > 0)
            {
                Thread.Sleep(sleepTimeMilliSeconds);
            }

            if (!firstTimeRun)
            {
                // The Change User link shows the OAuth instance URL when the user signed in here,
                // and the silent-login URL otherwise.
                navigationView.SetChangeUserEnabled(
                        oauthView.UserName,
                        oauthView.OAuthResult != null && oauthView.InstanceUrl != null ? new Uri(oauthView.InstanceUrl) : this.activeServerUrlFromSilentLogin);
            }
            else
            {
                navigationView.SetChangeUserDisabled();
            }

            this.SetVisibleView(this.folderSelectionView);
        }

        private void ViewConfigurationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (formClosing || e.Cancelled)
            {
                // if the form is closing, don't touch the UI
                logger.Debug("Launching browser has been cancelled or the form has been closed.");
                return;
            }

            logger.Debug("Completed launching the browser." );
            // Restores the Next state that ViewConfigurationClicked saved, then input, so an error
            // does not leave the folder view locked.
            folderSelectionView.NextEnabled = lastNextButtonEnableValue;
            folderSelectionView.InputEnabled = true;            
            // An invalid server URL gets its own message, and other errors get PresenterHelper's
            // message.
            if (e.Error != null)
            {
                logger.DebugFormat("Completed launching the browser with {0}", e.Error.ToString());
                navigationView.ShowErrorPopupMessage(
                    e.Error is UriFormatException
                    ? this.localizedErrorStrings["SettingFormServerUrlNotValidErrorMessage"]
                    : PresenterHelper.GetErrorMessage(e.Error));
            }
            else
            {
                logger.Debug("Launched browser without error.");                
            }
        }

        private void LearnMoreCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (formClosing || e.Cancelled)
            {
                // if the form is closing, don't touch the UI
                logger.Debug("Launching browser has been cancelled or the form has been closed.");
                return;
            }

            logger.Debug("Completed launching the browser.");
            // Sync settings input is enabled again whether or not the launch failed.
            this.syncSettingsView.InputEnabled = true;
            if (e.Error != null)
            {
                logger.DebugFormat("Completed launching the browser with {0}", e.Error.ToString());
                this.navigationView.ShowErrorPopupMessage(
                    e.Error is UriFormatException
                    ? this.localizedErrorStrings["SettingFormServerUrlNotValidErrorMessage"]
                    : PresenterHelper.GetErrorMessage(e.Error));
            }
            else
            {
                this.logger.Debug("Launched browser without error.");
            }
        }

        private void LoginAndLaunchBrowser(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. Without a logged-on session it logs in first, using the
            // OAuth view's result, and any failure surfaces in ViewConfigurationCompleted as
            // e.Error.
            if (this.tellerixSession == null || !this.tellerixSession.LoggedOn)
            {
                this.VerifyLoginInformation(sender, e);
            }

            ErrorCheck.Assert(this.tellerixSession != null, "TellerixSession is still null after login");

            // The full URI is passed to the browser, but only its sanitized form is written to the
            // log.
            Uri viewConfigurationUri = WebBrowserHelper.GetViewConfigurationUri(tellerixSession);
            string sanitizedViewConfigurationUri = LogHelper.SanitizeUrl(viewConfigurationUri);
            this.logger.DebugFormat("Launching Browser: {0}", sanitizedViewConfigurationUri);
            this.navigationView.LaunchBrowser(viewConfigurationUri);
            // The session now backs a browser view, so CloseTellerixSession must drop the reference
            // without disposing it.
            this.tellerixSessionUsedInBrowser = true;
        }

        private void LoginAndLaunchLearnMoreLink(object sender, DoWorkEventArgs e)
        {
            // Same flow as LoginAndLaunchBrowser, but opens the learn-more URI; errors reach
            // LearnMoreCompleted.
            if (this.tellerixSession == null || !this.tellerixSession.LoggedOn)
            {
                this.VerifyLoginInformation(sender, e);
            }

            ErrorCheck.Assert(this.tellerixSession != null, "TellerixSession is still null after login");

            Uri viewConfigurationUri = WebBrowserHelper.GetLearnMoreUri(tellerixSession);
            string sanitizedViewConfigurationUri = LogHelper.SanitizeUrl(viewConfigurationUri);
            this.logger.DebugFormat("Launching Browser: {0}", sanitizedViewConfigurationUri);
            this.navigationView.LaunchBrowser(viewConfigurationUri);
            this.tellerixSessionUsedInBrowser = true;
        }

        private void ViewConfigurationClicked(object sender, EventArgs e)
        {
            // The current Next state is saved so that ViewConfigurationCompleted can restore it
            // once the browser launch ends.
            this.lastNextButtonEnableValue = this.folderSelectionView.NextEnabled;
            this.folderSelectionView.NextEnabled = false;
            this.folderSelectionView.InputEnabled = false;
            this.viewConfigurationWorker.RunWorkerAsync();
        }

        private void LearnMoreClicked(object sender, EventArgs e)
        {
            // Input stays disabled until LearnMoreCompleted runs.
            this.syncSettingsView.InputEnabled = false;
            this.learnMoreWorker.RunWorkerAsync();
        }

        private void FolderSelectionClicked(object sender, FolderSelectionEventArgs e)
        {
            try
            {
                // Continuable errors from the folder picker are logged and shown as a popup; the
                // wizard stays on the folder view.
                this.folderSelectionView.ShowSelection(e.EntityType);
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.ErrorFormat("An error occurred in showing folder selection UI: {0}", ex.ToString());

                this.navigationView.ShowErrorPopupMessage(PresenterHelper.GetErrorMessage(ex));
            }
        }

        private void ChangeUserClicked(object sender, EventArgs e)
        {
            // The current session is aborted and the user fields cleared, so the next OAuth
            // sign-in provides new credentials before the wizard continues.
            this.tellerixSession.Abort();
            this.oauthView.UserId = null;
            this.oauthView.UserName = null;
            this.navigationView.SetChangeUserDisabled();
            this.ShowOAuthView(sender, EventArgs.Empty);
        }

        private void OnWindowClosed(object sender, FormClosedEventArgs e)
        {
            // Unsubscribes at once, so the restart below runs once for each successful save.
            ErrorCheck.Assert(sender == this.navigationView, "Only subscribe to the navigation view closed event");
            this.navigationView.Closed -= this.OnWindowClosed;

            // restartSync is passed as the work item's state, so its value when the window closed
            // decides between restarting sync and trying to sync.
            ThreadPool.QueueUserWorkItem(delegate(Object state)
            {
                bool restart = (bool)state;
                try
                {
                    if (restart)
                    {
                        this.logger.Info("Restarting Sync");
                        this.application.RestartSync(true);
                    }
                    else
                    {
                        this.logger.Info("Trying to Sync");
                        this.application.SynchronizeIfPossible(true);
                    }
                }
                catch (Exception ex)
                {
                    // Continuable errors are only logged, since no wizard window is left to show
                    // them.
                    if (ExceptionAnalyzer.IsNonContinuableError(ex))
                    {
                        throw;
                    }

                    this.logger.ErrorFormat("An error occurred in cancel/relogin during setting change: {0}", ex);
                }
            }, this.restartSync);

        }

        /// <summary>
        /// Tests the Syncing flag bitwise, so Next is disabled whenever that flag is set, even
        /// together with other flags.
        /// </summary>
        private void ApplicationStatusChangedEvent(object sender, SyncApplicationStatusChangeEventArgs e)
        {
            // Allow next click only while not syncing.
            this.syncSettingsView.NextEnabled = !((this.application.ApplicationStatus & ApplicationStatus.Syncing) == ApplicationStatus.Syncing);
        }
        #endregion
    }
}
