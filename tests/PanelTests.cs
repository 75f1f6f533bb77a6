/*
 * Drives the side panel add-in through its non-public startup and shutdown handlers, called by
 * reflection, on an Outlook application object and an explorer over the Inbox. Tests reach the
 * pane, its web control and the control's page through the explorer's single pane. They move the
 * selection, switch the namespace's Offline flag and set the page's ContainerUrl. They then check
 * the control's Url, the pane's visibility and width, and what was saved on the mail. Each test
 * builds its add-in with Start, and Dispose shuts it down only if one was built.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AddInWebPanel;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using SolmeVan.Store;
using Tellerix.Localization;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// The side panel add-in started the way the Outlook stand-in starts it, over a seeded store
    /// with one mail and one appointment in the Inbox; the page's calls go to the control's
    /// Connector, its window.external. The tray application cannot be reached (named pipes), so
    /// the panel has no container address until a test gives one. WinForms needs a display: an
    /// Xvfb is started when there is none.
    /// </summary>
    [Collection("Process-wide state")]
    public sealed class PanelTests : IDisposable
    {
        /// <summary>
        /// Address handed to the page as ContainerUrl; tests compare Control.Url with it, and a
        /// ?reset query tells a reload apart.
        /// </summary>
        private const string Container = "http://127.0.0.1:9/clients/sidepanel/sidepanelcontainer.apexp";
        private readonly StandIns standIns = new StandIns();
        private readonly ApplicationClass app;
        private readonly ExplorerClass explorer;
        private readonly MapiItem mail, appointment;
        /// <summary>
        /// Set only by Start, so Dispose knows whether a shutdown is due.
        /// </summary>
        private TellerixPaneAddIn addIn;

        public PanelTests()
        {
            // The display has to exist before anything touches WinForms, hence first.
            EnsureDisplay();
            TestEnvironment.UseFreshDatabase();
            standIns.StartOutlook();
            // Fixes labels to language 1033, which GetLabel in the first test reads from.
            LocalizedStringProviderFactory.SetLocalizedStringsLanguageId("http://127.0.0.1:9", 1033);
            var inbox = MapiStore.Open().GetDefaultFolder(6);
            // A mail and an appointment share the Inbox so tests can switch between a mail and a
            // non-mail selection.
            mail = inbox.CreateItem("IPM.Note");
            mail.Set(PropTags.Resolve("Subject").Value, "Quote for June");
            mail.Set(PropTags.Resolve("SenderSMTPAddress").Value, "bob@example.com");
            mail.Save();
            appointment = inbox.CreateItem("IPM.Appointment");
            appointment.Save();
            app = new ApplicationClass();
            explorer = new ExplorerClass(app, app.Store.GetDefaultFolder(6));
        }

        public void Dispose()
        {
            if (addIn != null)
                Call(addIn, "_Shutdown");
            standIns.Dispose();
        }

        private void Start(bool offline = false)
        {
            // Offline is set before startup so the add-in sees it on its first load.
            app.Ns.Offline = offline;
            addIn = new TellerixPaneAddIn { Application = app, CustomTaskPanes = new CustomTaskPaneCollection(app) };
            Call(addIn, "_Startup");
        }

        /// <summary>
        /// Looks up the non-public handler named after the add-in type plus the suffix and calls it
        /// with the add-in as sender, as an event would. A wrong suffix leaves GetMethod null and
        /// the Invoke throws NullReferenceException.
        /// </summary>
        private static void Call(TellerixPaneAddIn addIn, string suffix)
        {
            typeof(TellerixPaneAddIn).GetMethod("TellerixPaneAddIn" + suffix, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(addIn, new object[] { addIn, EventArgs.Empty });
        }

        /// <summary>
        /// Single throws unless the explorer holds exactly one pane, which also checks that startup
        /// added one.
        /// </summary>
        private CustomTaskPane Pane => explorer.Panes.Single();
        private AddinWebPanelControl Control => (AddinWebPanelControl)Pane.Control;
        private AddInWebPanelExplorer Page => (AddInWebPanelExplorer)Control.Connector;

        /// <summary>
        /// Selects through the application's store by EntryID, so the explorer holds an
        /// object-model item, not the raw MapiItem.
        /// </summary>
        private void Select(MapiItem item)
        {
            explorer.Select(new[] { app.Store.GetItem(item.EntryID) });
        }

        /// <summary>
        /// Reopens the store to see what was saved, not the item object the test holds.
        /// </summary>
        private static MapiItem Stored(MapiItem item)
        {
            return MapiStore.Open().GetItem(item.EntryID);
        }

        [Fact]
        public void ScriptApiActsOnTheSelectedMail()
        {
            Start();
            Select(mail);
            Assert.Equal("Hide", Page.GetLabel("SidePanelHide"));

            Page.SetFieldValueOnCurrentlySelectedRecord("SalesforceTaskId", "00T42");
            Assert.Equal("00T42", Page.GetFieldValueFromCurrentlySelectedRecord("SalesforceTaskId"));
            // A new MailItemClass over the stored mail shows the value was saved as a user
            // property.
            Assert.Equal("00T42", new MailItemClass(app, Stored(mail)).UserProperties["SalesforceTaskId"].Value);
            Assert.Equal(string.Empty, Page.GetFieldValueFromCurrentlySelectedRecord("Missing"));

            // Three adds end with two categories: adding the first feature again leaves no
            // duplicate and moves its category after the case one.
            Page.AddSalesforceStatusMessage(EmailFeature.AddEmailToSalesforce);
            Page.AddSalesforceStatusMessage(EmailFeature.AddEmailToCase);
            Page.AddSalesforceStatusMessage(EmailFeature.AddEmailToSalesforce);
            Assert.Equal(new[] { "Added to Tellerix Case", "Added to Tellerix" }, (string[])Stored(mail).Get(PropTags.Resolve("Categories").Value));
            Assert.NotNull(app.Session.Categories["Added to Tellerix Case"]);
            Page.RemoveSalesforceStatusMessage(EmailFeature.AddEmailToSalesforce);
            Assert.Equal(new[] { "Added to Tellerix Case" }, (string[])Stored(mail).Get(PropTags.Resolve("Categories").Value));

            Page.DoTellerixPaneCollapse();
            Assert.Equal(30, Pane.Width);
            Page.DoTellerixPaneExpand();
            Assert.Equal(240, Pane.Width);
        }

        [Fact]
        public void CallsOnNoMailSelectedChangeNothing()
        {
            Start();
            // Called with no selection and again with the appointment selected; neither may leave
            // a property or a category behind.
            Page.SetFieldValueOnCurrentlySelectedRecord("SalesforceTaskId", "00T1");
            Select(appointment);
            Page.SetFieldValueOnCurrentlySelectedRecord("SalesforceTaskId", "00T1");
            Page.AddSalesforceStatusMessage(EmailFeature.AddEmailToSalesforce);
            Assert.Equal(string.Empty, Page.GetFieldValueFromCurrentlySelectedRecord("SalesforceTaskId"));
            Assert.Null(Stored(appointment).Get(PropTags.Resolve("Categories").Value));
            // Removing with no mail selected must not throw.
            Page.RemoveSalesforceStatusMessage(EmailFeature.AddEmailToCase);
        }

        [Fact]
        public void MenuShowsAndHidesThePaneOnTheRight()
        {
            Start();
            Assert.True(Pane.Visible);
            Assert.Equal(Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight, Pane.DockPosition);
            var menu = (Microsoft.Office.Core.CommandBarPopup)explorer.CommandBars.ActiveMenuBar.Controls["Tellerix Side Panel"];
            var show = (Microsoft.Office.Core.CommandBarButton)menu.Controls["Show"];
            var hide = (Microsoft.Office.Core.CommandBarButton)menu.Controls["Hide"];
            hide.Execute();
            Assert.False(Pane.Visible);
            // FaceId marks the button for the pane's current state: only Hide has one after
            // hiding, only Show after showing.
            Assert.True(hide.FaceId != 0 && show.FaceId == 0);
            show.Execute();
            Assert.True(Pane.Visible);
            Assert.True(show.FaceId != 0 && hide.FaceId == 0);

            explorer.Closed();
            Assert.Empty(explorer.Panes);
        }

        [Fact]
        public void OfflineModeShowsTheOfflinePage()
        {
            Start(true);
            // Offline at startup, the control shows the local sidepanelcontainer.htm, with label
            // text URL-encoded in its query.
            Assert.EndsWith("sidepanelcontainer.htm", Control.Url.AbsolutePath);
            Assert.Contains("noMatchingContactsLabel=The%20Tellerix%20server", Control.Url.AbsoluteUri);
            Assert.True(File.Exists(Control.Url.LocalPath));
            Page.ContainerUrl = Container;
            app.Ns.Offline = false;
            Select(mail);
            Assert.Equal(new Uri(Container), Control.Url);
        }

        [Fact]
        public void UnreachableTrayApplicationShowsTheOfflinePage()
        {
            Start();
            // With the tray unreachable there is no page at startup; the first selection loads the
            // offline page.
            Assert.Null(Control.Url);
            Select(mail);
            Assert.EndsWith("sidepanelcontainer.htm", Control.Url.AbsolutePath);
        }

        [Fact]
        public void SelectionChangeLoadsTheContainerOnceAndSkipsOwnWrites()
        {
            Start();
            Page.ContainerUrl = Container;
            Select(mail);
            Assert.Equal(new Uri(Container), Control.Url);

            // The page writes to the mail and then the address changes. Reselecting that mail
            // keeps the loaded page, while selecting the appointment loads the new ?reset address.
            Page.SetFieldValueOnCurrentlySelectedRecord("SalesforceTaskId", "00T7");
            Page.ContainerUrl = Container + "?reset";
            Select(mail);
            Assert.Equal(new Uri(Container), Control.Url);
            Select(appointment);
            Assert.Equal(new Uri(Container + "?reset"), Control.Url);

            // Offline turns the next selection into the local file page; once online again, the
            // container returns.
            app.Ns.Offline = true;
            Select(mail);
            Assert.True(Control.Url.IsFile);
            app.Ns.Offline = false;
            Select(appointment);
            Assert.Equal(new Uri(Container + "?reset"), Control.Url);
        }

        [Fact]
        public void NavigationErrorFallsBackToTheOfflinePageAndThenHidesThePane()
        {
            Start();
            // A random folder that is never created, so navigating to this file fails.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "container.htm");
            Page.ContainerUrl = new Uri(missing).AbsoluteUri;
            Select(mail);
            Assert.EndsWith("sidepanelcontainer.htm", Control.Url.AbsolutePath);
            Assert.True(Pane.Visible);

            // Moving the offline page aside makes the fallback fail too, which hides the pane;
            // finally puts the file back.
            string offlinePage = Control.Url.LocalPath, aside = offlinePage + ".aside";
            File.Move(offlinePage, aside);
            try
            {
                Page.ContainerUrl = new Uri(missing).AbsoluteUri;
                Select(appointment);
                Assert.False(Pane.Visible);
            }
            finally
            {
                File.Move(aside, offlinePage);
            }
        }

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// Starts an Xvfb when no display is set, watched by a shell that ends it when the test
        /// process ends; DISPLAY is set natively, where the WinForms driver reads it.
        /// </summary>
        private static void EnsureDisplay()
        {
            if (Environment.GetEnvironmentVariable("DISPLAY") != null)
                return;
            // First display number from 150 to 249 with neither a lock file nor a socket; First
            // throws InvalidOperationException if all 100 are taken.
            int display = Enumerable.Range(150, 100).First(n => !File.Exists("/tmp/.X" + n + "-lock") && !File.Exists("/tmp/.X11-unix/X" + n));
            // kill -0 checks every second whether this process id still lives; -nolisten tcp
            // leaves Xvfb with only its local socket.
            string watch = string.Format("Xvfb :{0} -nolisten tcp 2>/dev/null & x=$!; while kill -0 {1} 2>/dev/null; do sleep 1; done; kill $x",
                display, Process.GetCurrentProcess().Id);
            Process.Start(new ProcessStartInfo("sh", "-c \"" + watch + "\"") { UseShellExecute = false });
            // Waits up to 100 times 50 ms, about 5 seconds, for the X socket to appear.
            for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                Thread.Sleep(50);
            Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
            setenv("DISPLAY", ":" + display, 1);
        }
    }
}
