using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Tellerix.Application;
using Tellerix.Application.Remoting;
using Tellerix.Application.Upgrades;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Configuration;
using Tellerix.Configuration.Server;
using Tellerix.Server;
using Tellerix.Util.Common;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// The tray application's jobs that need no display: start-up (sign-in with the stored
    /// settings, upgrades, sync folders), the service for the add-ins, the presenters of the
    /// About box and the custom sign-in address dialog, the system opener and single instance.
    /// </summary>
    [Collection("Process-wide state")]
    public sealed class ApplicationTests : IDisposable
    {
        private const string User = "user@example.test";
        private readonly StandIns standIns = new StandIns();

        public ApplicationTests()
        {
            standIns.StartCrmServer();
            TestEnvironment.UseFreshDatabase();
            standIns.StartOutlook();
        }

        public void Dispose()
        {
            standIns.Dispose();
        }

        private void StoreSignIn(string refreshToken)
        {
            using (var setter = new ConfigurationProvider().GetTellerixLogOnConfigurationSetter())
            {
                setter.UserName = User;
                setter.UserOAuthRefreshToken = SecureStringHelper.ToSecureString(refreshToken);
                setter.ServerUrl = standIns.ServerUrl;
            }
        }

        [Fact]
        public void StartSignsInSilentlyWithTheStoredSettingsAndReportsTheStatus()
        {
            StoreSignIn(standIns.IssueRefreshToken(User));
            using (var application = new SyncApplication(false))
            {
                Assert.Equal(User, application.LoggedTellerixSession.UserName);
                // The AND keeps only the log-on and Outlook-connection flags, so unrelated flags
                // such as Syncing do not affect the check. The result must be None, meaning no
                // sign-in problem and Outlook connected.
                Assert.Equal(ApplicationStatus.None, application.ApplicationStatus & (ApplicationStatus.SalesforceLogOnStates | ApplicationStatus.OutlookNotConnected));
                Assert.True(application.CanSyncNow);
            }
        }

        [Fact]
        public void SignInCodeIsExchangedForATokenThatTheApplicationStoresAndSignsInWith()
        {
            // The sign-in page (no browser engine here) ends at the redirect address with a code.
            string redirect = new Uri(standIns.ServerUrl, "/services/oauth2/success").AbsoluteUri;
            var page = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(new Uri(standIns.ServerUrl, "/services/oauth2/authorize?response_type=code&client_id=c&redirect_uri="
                + Uri.EscapeDataString(redirect) + "&username=" + Uri.EscapeDataString(User) + "&password=password"));
            // The redirect must not be followed, because the code is read from the Location header
            // of this response.
            page.AllowAutoRedirect = false;
            string code;
            using (var response = page.GetResponse())
                code = System.Web.HttpUtility.ParseQueryString(new Uri(response.Headers["Location"]).Query)["code"];
            var args = new System.Collections.Specialized.NameValueCollection { { "grant_type", "authorization_code" }, { "code", code }, { "client_id", "c" }, { "redirect_uri", redirect }, { "format", "json" } };
            OAuthResult result = OAuthHelper.MakeHttpPostRequest(new Uri(standIns.ServerUrl, OAuthHelper.TokenPath), args, null);
            Assert.True(result.Success);
            // Sending the same code a second time fails, so each code can be exchanged for a token
            // only once.
            Assert.False(OAuthHelper.MakeHttpPostRequest(new Uri(standIns.ServerUrl, OAuthHelper.TokenPath), args, null).Success);
            using (var application = new SyncApplication(false))
            {
                // result.Id is a URL; only its last path segment is passed, e.g. "…/id/A/B" gives
                // "B". First is true when the settings were accepted and the sign-in succeeded.
                Assert.True(application.SetLogOnConfiguration(User, string.Empty, result.Id.Substring(result.Id.LastIndexOf('/') + 1), result.RefreshToken, standIns.ServerUrl).First);
                Assert.Equal(User, application.LoggedTellerixSession.UserName);
                Assert.False(application.ApplicationStatus.Has(ApplicationStatus.SalesforceCredentialsNotEntered));
            }
        }

        [Fact]
        public void MissingOrRefusedCredentialsSetTheirStatus()
        {
            using (var application = new SyncApplication(false))
            {
                // With nothing stored, the status reports missing credentials, syncing is refused
                // and asking for the session throws.
                Assert.True(application.ApplicationStatus.Has(ApplicationStatus.SalesforceCredentialsNotEntered));
                Assert.False(application.CanSyncNow);
                Assert.Throws<TellerixLogOnConfigurationAbsentException>(() => application.LoggedTellerixSession);
            }
            // A refresh token the server rejects gets past the "not entered" state, but signing in
            // then fails.
            StoreSignIn("not-a-token");
            using (var application = new SyncApplication(false))
            {
                var refused = Assert.ThrowsAny<TellerixServerLogOnException>(() => application.LoggedTellerixSession);
                Assert.True(application.ApplicationStatus.Has(ApplicationStatus.SalesforceCredentialsInvalid));
                // The exception the session getter throws is the same object the application keeps
                // as its top-level sync error.
                Assert.Same(refused, application.SyncTopLevelException);
            }
        }

        [Fact]
        public void StartFromAnOlderDatabaseVersionRunsTheUpgradeSteps()
        {
            var version = new DatabaseVersion();
            // Marks the fresh database as written by an older product version, so the start has
            // upgrade steps to run.
            version.UpdateVersion(new ProductVersionInfo("1.6.0.0"));
            // The manager is one per process and keeps the database it first saw; here it gets this test's.
            typeof(UpgradeManager).GetField("databaseVersion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(UpgradeManager.Instance, version);
            // Waits at most 100 × 100 ms (10 s) for the stored version to reach the running
            // product's version.
            using (new SyncApplication(false))
            {
                // The upgrades run at start, or once the Outlook watcher has seen Outlook.
                for (int i = 0; i < 100 && version.GetCurrentDatabaseVersion().ToString() != DatabaseVersion.GetProductVersion(); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.Equal(DatabaseVersion.GetProductVersion(), version.GetCurrentDatabaseVersion().ToString());
                // At least one upgrade step must have run; matching versions alone would not prove
                // that.
                Assert.True(UpgradeManager.Instance.UpgradesFinished > 0);
            }
        }

        [Fact]
        public void SyncFolderIsOutlooksDefaultFolderUntilOneIsStored()
        {
            using (var application = new SyncApplication(false))
            {
                var contacts = application.GetClientSyncFolder(TellerixOlEntityType.Contact);
                var tasks = application.GetClientSyncFolder(TellerixOlEntityType.Task);
                Assert.NotNull(contacts);
                // The contact and task defaults are different folders, so setting one type to the
                // other's folder is a real change.
                Assert.NotEqual(contacts.FolderId.ToString(), tasks.FolderId.ToString());
                // Setting a folder returns true only when the stored folder changes. The second
                // call sets the same folder again and returns false.
                Assert.True(application.SetClientSyncFolder(TellerixOlEntityType.Contact, tasks));
                Assert.False(application.SetClientSyncFolder(TellerixOlEntityType.Contact, tasks));
                Assert.Equal(tasks.FolderId.ToString(), application.GetClientSyncFolder(TellerixOlEntityType.Contact).FolderId.ToString());
            }
        }

        [Fact]
        public void ServiceForTheAddInsAnswersFromTheStoredSettings()
        {
            // The service is created before any settings exist and is asked again after they are
            // stored, so it reads the stored settings on each call.
            var service = new TellerixApplicationService();
            Assert.False(service.CanAddEmail());
            Assert.Empty(service.EmailToCaseRoutingAddresses());
            StoreSignIn(standIns.IssueRefreshToken(User));
            using (var session = new TellerixSession())
            {
                using (var logOn = new ConfigurationProvider().GetTellerixLogOnConfiguration(false))
                    session.LogOn(logOn);
                // Logs on with the stored settings and persists the configuration the server
                // returns; the service answers below come from this persisted copy.
                EmailClientConfigHelper.GetAndPersistTellerixConfiguration(session, null);
            }
            Assert.True(service.CanAddEmail());
            Assert.True(service.CanAddCase());
            Assert.Equal(5000, service.EmailAttachmentsSizeLimit());
            var routing = service.EmailToCaseRoutingAddresses();
            // The routing addresses come back in the server's order, and only the second one
            // carries a sender-domain filter.
            Assert.Equal(new[] { "support@cases.example.test", "sales@cases.example.test" }, routing.Select(r => r.emailAddress));
            Assert.Equal(new[] { "example.test" }, routing[1].fromAddressFilter);
            Assert.False(service.LaunchFirstTimeWizard());
        }

        [Fact]
        public void AboutBoxShowsTheVersionAndOpensItsLinks()
        {
            var view = new AboutView();
            using (var application = new SyncApplication(false))
            {
                // The presenter fills the view's texts as it is constructed; the assertions read
                // them straight afterwards.
                new AboutBoxPresenter(application, view);
                Assert.Contains("Tellerix", view.Header);
                Assert.Contains(SyncApplication.AssemblyVersion, view.Version);
                Assert.Contains(SyncApplication.AssemblyCopyright, view.Copyright);
                // Terms of use opens a local file, so the launched URI must point to a file that
                // exists.
                view.TermsofUseClicked(null, EventArgs.Empty);
                Assert.True(File.Exists(view.Launched.LocalPath));
                // Not signed in: help falls back to the address of the configured server.
                view.HelpClicked(null, EventArgs.Empty);
                Assert.Null(view.Error);
                // The expected help address is built from the stored server URL, because no user
                // is signed in here.
                using (var logOn = application.GetLogOnSettings())
                    Assert.Equal(WebBrowserHelper.GetHelpUri(logOn.ServerUrl), view.Launched);
            }
        }

        [Fact]
        public void MassDeleteDecisionFromTheWarningReachesTheSyncManager()
        {
            using (var application = new SyncApplication(false))
            {
                // Status changes are collected in a concurrent queue because the handler may run
                // on another thread while the test polls the queue.
                var statuses = new System.Collections.Concurrent.ConcurrentQueue<ApplicationStatus>();
                bool warnedAgain = false;
                application.ApplicationStatusChangedEvent += (s, e) => statuses.Enqueue(e.NewStatus);
                // Set if the application raises the mass-delete warning again after the user has
                // already answered it.
                application.MassDeleteWarning += (s, e) => warnedAgain = true;
                var view = new DeleteView();
                new DeleteWarningsPresenter(application, application.DeleteWarnings, view);
                // Clicking Yes should close the warning and let the held deletes run as a sync.
                view.YesClickedEvent(null, EventArgs.Empty);
                // Waits at most 5 s until a Syncing status has been seen and is no longer current,
                // i.e. a sync has both started and finished.
                for (int i = 0; i < 50 && !(statuses.Any(x => x.Has(ApplicationStatus.Syncing)) && !application.ApplicationStatus.Has(ApplicationStatus.Syncing)); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.True(view.Exited);
                Assert.Contains(statuses, x => x.Has(ApplicationStatus.Syncing));
                Assert.False(application.ApplicationStatus.Has(ApplicationStatus.Syncing));
                Assert.False(warnedAgain);
            }
        }

        [Fact]
        public void TrayStartsDuringASyncAndAScheduledSyncWithoutUnresolvedChangesShowsNoBalloon()
        {
            StoreSignIn(standIns.IssueRefreshToken(User));
            // Marks the first-sync message as already shown, so a balloon from that path cannot
            // hide or mimic the one checked below.
            using (var options = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
                options.FirstTimeSyncMessageShown = true;
            using (var application = new SyncApplication(false))
            {
                var view = new TrayView();
                // Stores each default folder explicitly, so the sync below has a configured folder
                // for contacts, events and tasks.
                foreach (var type in new[] { TellerixOlEntityType.Contact, TellerixOlEntityType.Event, TellerixOlEntityType.Task })
                    application.SetClientSyncFolder(type, application.GetClientSyncFolder(type));
                // The sync is started before the tray presenter exists; the assertion confirms it
                // is already running when the tray is built.
                application.Synchronize(false);
                Assert.True(application.ApplicationStatus.Has(ApplicationStatus.Syncing));
                using (new SystemTrayFormPresenter(application, view))
                {
                    for (int i = 0; i < 100 && application.ApplicationStatus.Has(ApplicationStatus.Syncing); i++)
                        System.Threading.Thread.Sleep(100);
                    // The tray handles the completion once its icon animation is back at the start.
                    System.Threading.Thread.Sleep(2000);
                    Assert.False(application.ApplicationStatus.Has(ApplicationStatus.Syncing));
                    // No balloon may carry the sync-complete text for the case with no pending
                    // associations.
                    Assert.DoesNotContain(new AssociationQueueInfoManager().GetSyncCompleteWithAQMessage(Configuration.Client.AssociationQueueLinkState.None, false), view.Balloons);
                }
            }
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("http://127.0.0.1:8790", true)]
        [InlineData("https://login.example.test", false)]
        public void CustomSignInAddressMustBeHttps(string endpoint, bool refused)
        {
            // Empty and plain http addresses are refused; only the https address is accepted.
            var view = new EndpointView { Endpoint = endpoint };
            new CustomOAuthEndpointPresenter(view);
            view.OkClicked(null, EventArgs.Empty);
            // A refused address sets the error flag and leaves the dialog open; an accepted one
            // closes it without an error.
            Assert.Equal(refused, view.HasError);
            Assert.Equal(!refused, view.Closed);
        }

        [Fact]
        public void BrowserAddressesAndTheSyncLogGoToTheSystemOpener()
        {
            string folder = TestEnvironment.UseFreshUserFolders(), opened = Path.Combine(folder, "opened.txt");
            // A shell script named xdg-open appends its first argument as one line to opened.txt,
            // recording each address or file the helpers pass to the system opener.
            File.WriteAllText(Path.Combine(folder, "xdg-open"), "#!/bin/sh\necho \"$1\" >> \"" + opened + "\"\n");
            // The script must be executable, or it would not be run when found on PATH.
            Process.Start("chmod", "+x " + Path.Combine(folder, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting the folder first on PATH makes this script shadow any installed xdg-open;
            // the separator is ':', as on Unix.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                ViewHelper.LaunchBrowser(new Uri("https://example.test/help?a=1&b=2#top"));
                ViewHelper.LaunchTextFile(Path.Combine(folder, "Sync log.log"));
                // The opener may run after the helpers return, so this waits at most 5 s for two
                // recorded lines.
                for (int i = 0; i < 50 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 2); i++)
                    System.Threading.Thread.Sleep(100);
                // The lines are sorted before comparing, because the two launches may finish in
                // either order.
                Assert.Equal(new[] { Path.Combine(folder, "Sync log.log"), "https://example.test/help?a=1&b=2#top" }, File.ReadAllLines(opened).OrderBy(l => l));
            }
            finally
            {
                // PATH is restored even when an assertion fails, so later tests in the process see
                // the usual opener.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void SecondStartReturnsAtOnce()
        {
            string home = TestEnvironment.UseFreshUserFolders(), folder = Path.Combine(home, "Tellerix");
            Directory.CreateDirectory(folder);
            // Holding a lock on the first byte of Instance.lock makes the process started below
            // find another instance already running.
            using (var first = new FileStream(Path.Combine(folder, "Instance.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                first.Lock(0, 1);
                // Starts the built program under mono with its config home set to the fresh
                // folder, so it finds the lock file held above.
                var start = new ProcessStartInfo("mono", "TellerixMsOl.exe") { UseShellExecute = false, WorkingDirectory = StandIns.BuildFolder };
                start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
                // With no DISPLAY the program has no screen to use, so the check relies only on
                // the instance lock.
                start.EnvironmentVariables.Remove("DISPLAY");
                using (var second = Process.Start(start))
                {
                    // The second instance must exit within 5 s with code 0.
                    Assert.True(second.WaitForExit(5000));
                    Assert.Equal(0, second.ExitCode);
                }
            }
            // No Logs folder is created, so the second instance returned before setting up
            // logging.
            Assert.False(Directory.Exists(Path.Combine(folder, "Logs")));
        }

        /// <summary>
        /// Keeps the Help and Terms-of-use handlers in public fields so the test can raise them,
        /// and records the launched URI and any error text. Removing a handler does nothing, and
        /// OkClicked is never stored.
        /// </summary>
        private sealed class AboutView : IAboutBoxView
        {
            public EventHandler HelpClicked, TermsofUseClicked;
            public Uri Launched;
            public string Error;
            public event EventHandler OkClicked { add { } remove { } }
            event EventHandler IAboutBoxView.HelpClicked { add { HelpClicked += value; } remove { } }
            event EventHandler IAboutBoxView.TermsofUseClicked { add { TermsofUseClicked += value; } remove { } }
            public string Header { get; set; }
            public string ProductName { get; set; }
            public string Version { get; set; }
            public string Copyright { get; set; }
            public string OutlookTrademark { get; set; }
            public void LaunchBrowser(Uri uri) { Launched = uri; }
            public void ShowErrorPopupMessage(string message) { Error = message; }
            public void ExitView() { }
        }

        /// <summary>
        /// Keeps the Yes handler so the test can click it, and records that the presenter closed
        /// the view; the other buttons are never wired.
        /// </summary>
        private sealed class DeleteView : IDeleteWarningView
        {
            public EventHandler YesClickedEvent;
            public bool Exited;
            event EventHandler IDeleteWarningView.YesClickedEvent { add { YesClickedEvent += value; } remove { } }
            public event EventHandler CloseClickedEvent { add { } remove { } }
            public event EventHandler NoClickedEvent { add { } remove { } }
            public event EventHandler AskMeLaterClickedEvent { add { } remove { } }
            public void ExitView() { Exited = true; }
        }

        /// <summary>
        /// Records every balloon message. Every other member does nothing, and the events are never
        /// raised by the tests.
        /// </summary>
        private sealed class TrayView : ISysTrayView
        {
            /// <summary>
            /// Concurrent because balloons may be shown from a thread other than the test's own.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Balloons = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public event EventHandler ExitClicked, SettingsClicked, BalloonTipClicked, SyncNowClicked, ViewLogClicked, AboutClicked, HelpClicked,
                HideAlertsClicked, SyncStatusClicked, ViewMyConfigurationClicked, OutlookQueueClicked, SystemTrayIconDoubleClicked;
            public bool AlertsEnabled { set { } }
            public bool SyncNowEnabled { set { } }
            public bool SyncMenuVisible { set { } }
            public bool SettingsEnabled { set { } }
            public object BalloonTipTag { get { return null; } }
            public void ActivateOpenForms() { }
            public IntPtr ShowSettings() { return IntPtr.Zero; }
            public void ExitView() { }
            public void SetLastSyncStatus(string value, string toolTipText, bool clickActionEnabled) { }
            public void ShowAbout() { }
            public void UpdateHideAlertsToolTip(bool alertsEnabled) { }
            public void ShowBalloonMessage(AlertType alertType, string caption, string message, object tag) { Balloons.Enqueue(message); }
            public void ShowPopupErrorMessage(string message) { }
            public void ShowErrorList(SyncApplication application) { }
            public void LaunchBrowser(Uri url) { }
            public void LaunchTextFile(string path) { }
            public void SetHoverText(string message) { }
            public void SetSysTrayIcon(System.Drawing.Icon icon) { }
        }

        /// <summary>
        /// Keeps the OK handler so the test can click it; Close only records that the dialog was
        /// closed, and HasError is written by the presenter.
        /// </summary>
        private sealed class EndpointView : ICustomOAuthEndpointView
        {
            public EventHandler OkClicked;
            public bool Closed;
            event EventHandler ICustomOAuthEndpointView.OkClicked { add { OkClicked += value; } remove { } }
            public event EventHandler CancelClicked { add { } remove { } }
            public string Endpoint { get; set; }
            public bool HasError { get; set; }
            public void Close() { Closed = true; }
        }
    }
}
