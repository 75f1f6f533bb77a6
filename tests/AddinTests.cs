/*
 * Drives the add-in's toolbar controls and explorer button through an in-process Outlook object
 * model, checking what they forward and which errors they report. Each test instance starts from a
 * fresh database, a new item store directory and the permissive admin options that Allow writes.
 * Tests then narrow those options where they need to. Mail builds and saves messages, the explorer
 * selects them, and the controls are executed. Sent reads the forwarded copies back, and Messages
 * collects every error popup instead of showing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SolmeVan.Store;
using Tellerix.Addin;
using Tellerix.AddinCommon;
using Tellerix.Common.Configuration;
using Tellerix.Configuration;
using Tellerix.Configuration.Server;
using Tellerix.Localization;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// The toolbar add-in in the Outlook stand-in's object model, over a fresh item store. Its
    /// permissions and settings come from the tray application's service object, called in process
    /// (the add-in's named-pipe client cannot connect under Mono), over settings stored through
    /// ConfigurationProvider.
    /// </summary>
    [Collection("Process-wide state")]
    public class AddinTests
    {
        /// <summary>
        /// Allow stores this as the forwarding address, and the add-email tests expect every
        /// forwarded copy to be sent to it.
        /// </summary>
        private const string ForwardingAddress = "add@crm.example.test";

        // The add-in shares one button per feature and routing name in the process, made with the
        // provider it is first asked with: these tests ask first, with the service.
        private static IAddinConfigProvider service;

        private readonly ApplicationClass app;
        private readonly ExplorerClass explorer;
        private readonly CommandBarWrapper toolbar;
        private readonly ExplorerWrapper explorerWrapper;
        /// <summary>
        /// Receives the texts the controls would show in error popups; tests clear it before each
        /// action they check.
        /// </summary>
        private readonly Messages messages = new Messages();
        private readonly ILog logger;

        /// <summary>
        /// The order matters: the database is reset first, the shared button is requested before
        /// anything else asks for it, the store directory is named before the application object is
        /// built, and the options are written before the explorer wrapper is made over the toolbar.
        /// </summary>
        public AddinTests()
        {
            TestEnvironment.UseFreshDatabase();
            logger = ThisAddIn.InitializeLoggerFactory();
            service = service ?? new ServiceProvider();
            AddExplorerButton.GetExplorerButton(service, logger, EmailFeature.AddEmailToSalesforce, null);
            // Each test instance gets its own directory name under the temp folder for the item
            // store.
            Environment.SetEnvironmentVariable("TELLERIX_OUTLOOK_STORE", Path.Combine(Path.GetTempPath(), "tellerix-tests", Guid.NewGuid().ToString("N")));
            app = new ApplicationClass();
            explorer = new ExplorerClass(app, app.Store.GetDefaultFolder(6));
            toolbar = new CommandBarWrapper(explorer.CommandBars, "Tellerix", true);
            Allow();
            explorerWrapper = new ExplorerWrapper(explorer, 1, null, toolbar);
        }

        /// <summary>
        /// The localized texts of the add-in's section; collected messages are compared against
        /// these rather than against literal strings.
        /// </summary>
        private static LocalizedStringDictionary Labels
        {
            get { return LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORAddin); }
        }

        [Fact]
        public void AddEmailForwardsEachSelectedMailWithTheAttachmentsWithinTheLimit()
        {
            var addEmail = AddEmailControl();
            // Allow sets the size limit to 1000, so First's 10-byte attachment is under it and its
            // 5000-byte one is over it; only one attachment should travel.
            explorer.Select(new[] { Mail("First", 10, 5000), Mail("Second") });
            var button = (CommandBarButton)addEmail.CommandBarControl;
            // The button is executed twice, yet the assertions below expect exactly one forward
            // per selected mail.
            button.Execute();
            button.Execute();

            Assert.Empty(messages);
            var sent = Sent();
            Assert.Equal(new[] { "FW: First", "FW: Second" }, sent.Select(m => m.Subject).OrderBy(s => s));
            Assert.All(sent, m => Assert.Equal(ForwardingAddress, m.To));
            var attachments = sent.Single(m => m.Subject == "FW: First").Attachments;
            Assert.Equal(1, attachments.Count);
            // Attachment indexes start at 1, as in the Outlook collections.
            Assert.Equal(10, attachments[1].Size);
        }

        [Fact]
        public void AddEmailToCaseOffersOneItemPerRoutingAddress()
        {
            Allow(routes: new[] { "Support", "Billing" });
            var popup = new AddCasePopupControl(explorerWrapper, service, logger, messages);
            popup.RefreshConfiguration();

            var menu = (CommandBarPopup)popup.CommandBarControl;
            // Menu items keep the order the routes were stored in and are captioned with the route
            // names.
            Assert.Equal(new[] { "Support", "Billing" }, menu.Controls.List.Select(c => c.Caption));
            Assert.True(menu.Enabled && menu.Visible);
            explorer.Select(new[] { Mail("Broken printer") });
            ((CommandBarButton)menu.Controls["Billing"]).Execute();
            Assert.Equal("billing@cases.example.test", Sent().Single().To);
        }

        [Fact]
        public void ButtonsFollowThePermissionsAndTheFolder()
        {
            var addEmail = AddEmailControl();
            var popup = new AddCasePopupControl(explorerWrapper, service, logger, messages);
            // With the add-email permission off and one route left, the add-email control must be
            // disabled and hidden, while the case popup stays enabled and the toolbar stays shown.
            Allow(addEmail: false, routes: new[] { "Support" });
            popup.RefreshConfiguration();
            Assert.False(addEmail.CommandBarControl.Enabled || addEmail.CommandBarControl.Visible);
            Assert.True(popup.CommandBarControl.Enabled && toolbar.CommandBar.Visible);

            // RefreshUI(true) rereads the options, and the two permissions swap their states.
            Allow(addCase: false, routes: new[] { "Support" });
            toolbar.RefreshUI(true);
            Assert.True(addEmail.CommandBarControl.Enabled);
            Assert.False(popup.CommandBarControl.Enabled);

            // Each of these two settings, changed on its own, is enough to switch add-email off
            // and hide the toolbar.
            foreach (var setting in new Action<ITellerixAdminOptionsConfigurationSetter>[] { s => s.CanUseSidePanel = true, s => s.AddEmailForwardingAddress = "" })
            {
                // The options are reset first so that only the one setting under test differs from
                // the permissive defaults.
                Allow();
                using (var setter = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
                    setting(setter);
                // RefreshUI reports false here.
                Assert.False(toolbar.RefreshUI(false));
                Assert.False(addEmail.CommandBarControl.Enabled || toolbar.CommandBar.Visible);
            }

            Allow();
            // Moving the explorer to folder 10, where the contact in
            // AddEmailTellsWhatCouldNotBeAdded is created, switches add-email off and hides the
            // toolbar even with full permissions.
            explorer.SwitchFolder(app.Store.GetDefaultFolder(10));
            Assert.False(addEmail.CommandBarControl.Enabled || toolbar.CommandBar.Visible);
        }

        [Fact]
        public void AddEmailTellsWhatCouldNotBeAdded()
        {
            var button = AddExplorerButton.GetExplorerButton(service, logger, EmailFeature.AddEmailToSalesforce, null);
            var contact = app.Store.GetDefaultFolder(10).CreateItem();
            contact.Save();
            // Each selection maps to the one message it must produce: nothing selected, only a
            // non-mail item, eleven mails against a limit of ten, and a non-mail item beside a
            // valid mail.
            var cases = new Dictionary<MapiItem[], string>
            {
                { new MapiItem[0], Labels["NoEmailSelected"] },
                { new[] { contact }, Labels["NoValidEmailsSelected"] },
                { Enumerable.Range(0, 11).Select(i => Mail("Mail " + i)).ToArray(), string.Format(Labels["TooManyEmailsSelected"], 10) },
                { new[] { contact, Mail("Good") }, Labels["OneInvalidEmailSelected"] },
            };
            foreach (var selection in cases)
            {
                messages.Clear();
                explorer.Select(selection.Key);
                button.Execute(explorer, messages);
                Assert.Equal(new[] { selection.Value }, messages);
            }

            // Across the four selections, only the mixed one forwards anything, and it forwards
            // only its valid mail.
            Assert.Equal("FW: Good", Sent().Single().Subject);
            // With the permission off, the button reports that instead, whatever is still
            // selected.
            Allow(addEmail: false);
            messages.Clear();
            button.Execute(explorer, messages);
            Assert.Equal(new[] { Labels["AddEmailPermOff"] }, messages);
        }

        [Fact]
        public void WithoutTheServiceAddEmailIsOffAndAttachmentsAreNotJudged()
        {
            explorer.Select(new[] { Mail("Unanswered", 5000) });
            using (var client = new AddinConfigurationProvider())
            {
                // The client reports -1 as the attachment size limit.
                Assert.Equal(-1, client.Configuration.EmailAttachmentsSizeLimit());
                new AddEmailExplorerButton(client, logger).Execute(explorer, messages);
            }

            Assert.Equal(new[] { Labels["AddEmailPermOff"] }, messages);
            Assert.Empty(Sent());
            // The control client likewise answers false when asked to launch the first-time
            // wizard.
            using (var control = new ApplicationControlClient())
                Assert.False(control.LaunchFirstTimeWizard());
            var mail = (MailItem)explorer.Selection[1];
            // An empty forwarding address makes adding the mail throw.
            using (var item = new OLMailItem(mail, "", true, EmailFeature.AddEmailToSalesforce, -1))
                Assert.Throws<BadMailItemException>(() => item.AddToSalesforce(EmailFeature.AddEmailToSalesforce));
            // With an address and a limit of -1, the 5000-byte attachment is forwarded rather than
            // dropped, so the single sent copy carries one attachment.
            using (var item = new OLMailItem(mail, ForwardingAddress, true, EmailFeature.AddEmailToSalesforce, -1))
                item.AddToSalesforce(EmailFeature.AddEmailToSalesforce);
            Assert.Equal(1, Sent().Single().Attachments.Count);
        }

        /// <summary>
        /// Rewrites every admin option on each call, so a later call undoes whatever an earlier one
        /// narrowed; with no routes given, it stores an empty routing list.
        /// </summary>
        private static void Allow(bool addEmail = true, bool addCase = true, string[] routes = null)
        {
            using (var setter = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
            {
                setter.CanAddEmail = addEmail;
                setter.CanAddCase = addCase;
                setter.CanUseSidePanel = false;
                setter.AddEmailForwardingAddress = ForwardingAddress;
                setter.CanAddEmailAttachments = true;
                setter.EmailAttachmentsSizeLimit = 1000;
                setter.SetEmailToCaseRoutingAddresses((routes ?? new string[0]).Select(r => (IEmailToCaseRoutingAddress)new EmailToCaseRoutingAddressClass
                    { name = r, emailAddress = r.ToLowerInvariant() + "@cases.example.test" }).ToList());
            }
        }

        /// <summary>
        /// Adds the control to the toolbar and refreshes the toolbar once, so the control's state
        /// matches the current options before a test inspects it.
        /// </summary>
        private AddEmailControl AddEmailControl()
        {
            var control = new AddEmailControl(explorerWrapper, service, logger, messages);
            toolbar.AddControl(control, false, false);
            toolbar.RefreshUI(false);
            return control;
        }

        /// <summary>
        /// Creates an IPM.Note item in folder 6 with one zero-filled attachment for each size
        /// given, named after its size (5000 gives 5000.bin). The item is saved only after all
        /// attachments are added.
        /// </summary>
        private MapiItem Mail(string subject, params int[] attachmentSizes)
        {
            var mail = app.Store.GetDefaultFolder(6).CreateItem("IPM.Note");
            mail.Set(PropTags.Subject, subject);
            foreach (int size in attachmentSizes)
            {
                var attachment = new MapiProps();
                attachment[PropTags.Resolve("AttachFileName").Value] = size + ".bin";
                attachment[PropTags.Resolve("AttachData").Value] = new byte[size];
                mail.Table("attachment").Add(attachment);
            }

            mail.Save();
            return mail;
        }

        /// <summary>
        /// Wraps every item in folder 5 as a MailItem, so subjects, recipients and attachments can
        /// be checked through the object model.
        /// </summary>
        private List<MailItem> Sent()
        {
            return app.Store.GetDefaultFolder(5).Items().Select(m => (MailItem)app.Wrap(m)).ToList();
        }

        /// <summary>
        /// Hands the add-in the tray application's service object directly. The type is loaded by
        /// name from the executable, and creation fails if the type is missing.
        /// </summary>
        private sealed class ServiceProvider : IAddinConfigProvider
        {
            // The tray application's service, from the build folder (the launcher test replaces the copy here).
            public IAddInConfiguration Configuration { get; } = (IAddInConfiguration)Activator.CreateInstance(Assembly.LoadFrom(
                Path.Combine(StandIns.BuildFolder, "TellerixMsOl.exe")).GetType("Tellerix.Application.Remoting.TellerixApplicationService", true));

            /// <summary>
            /// Left empty, since Configuration holds the in-process service object and is never
            /// replaced.
            /// </summary>
            public void RefreshConfiguration()
            {
            }
        }

        /// <summary>
        /// Acts as the UI helper by appending each error message to the list instead of displaying
        /// it.
        /// </summary>
        private sealed class Messages : List<string>, IUIHelper
        {
            /// <summary>
            /// No owner window is returned.
            /// </summary>
            public IWin32Window GetOutlookWindow(Explorer explorer)
            {
                return null;
            }

            public void ShowErrorPopupMessage(IWin32Window owner, string message)
            {
                Add(message);
            }
        }
    }
}
