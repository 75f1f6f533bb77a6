/*
 * Hosts a web panel inside one Outlook explorer window as a right-docked custom task pane, and
 * ties it to the mail item selected in that window. The constructor takes a per-instance id, wires
 * a 400 ms resize timer, calls SetUpExplorer, and then navigates either to the container URL or to
 * a bundled offline page, depending on the MAPI namespace's Offline flag. Public methods,
 * reachable through COM from the hosted page, read and write user properties and categories on the
 * first selected MailItem. After each save they call SetLastSelection, so IsLastSelection reports
 * that item as already handled for two seconds. Menu button faces follow the pane's visibility,
 * and resize events are debounced so the width is pinned to 30 when collapsed or kept at 240 or
 * more.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using Tellerix.Localization;
using log4net;
using Microsoft.Win32;
using Tellerix.Util.Common;
using System.IO;
using System.Reflection;
using Timer = System.Timers.Timer;
using Exception = System.Exception;
using _Explorer = Microsoft.Office.Interop.Outlook._Explorer;
using _Selection = Microsoft.Office.Interop.Outlook._Selection;

namespace AddInWebPanel
{
    /// <summary>
    /// Carries the error kind for a failed navigation; OnNavigationErrorOccurred only checks
    /// whether this text contains "ChangePassword" to pick the change-password page over the
    /// offline page.
    /// </summary>
    public class NavigationErrorEventArgs : EventArgs
    {
        public string ErrorType { get; set; }
    }

    [ComVisible(true)]
    public sealed partial class AddInWebPanelExplorer : IDisposable
    {
        /// <summary>
        /// Shared by every instance and pre-incremented under instanceCounterLockObj in the
        /// constructor, so ids start at 1 and no two instances get the same id.
        /// </summary>
        private static int instanceCounter;
        private static int lastUsedInstanceId;
        private static readonly object instanceCounterLockObj = new object();
        private static readonly object selectionChangeLockObj = new object();
        /// <summary>
        /// Debounce timer: every resize restarts it, so OnResizeTimerElapsed runs only once 400 ms
        /// pass with no further resize event.
        /// </summary>
        private readonly Timer resizeTimer = new Timer();
        /// <summary>
        /// Guards the Stop/Start pairs so the resize handler's restart and the elapsed handler's
        /// stop cannot interleave.
        /// </summary>
        private readonly object resizeTimerLock = new object();

        TellerixPaneAddIn theParentAddin;
        Explorer theExplorer;

        CommandBar outlookMenu;
        UserControl thisParentPane;
        CommandBarPopup thisTellerixPanelMenu;
        CommandBarButton thisShowNormalItem;
        CommandBarButton thisShowHiddenItem;
        AddinWebPanelControl thisAddinWebPanelControl;
        CustomTaskPane thisTaskPane;
        /// <summary>
        /// Set from the left mouse button state on each resize; while true, the timer keeps ticking
        /// without enforcing any width.
        /// </summary>
        bool userIsCurrentlyResizingThisPane;
        /// <summary>
        /// Set by DoTellerixPaneCollapse and cleared only by DoTellerixPaneExpand; while true, the
        /// resize timer pins the width to 30 and the bundled pages run the processCollapse script
        /// after they load.
        /// </summary>
        bool paneIsCollapsed;

        LocalizedStringDictionary labels;
        LocalizedStringDictionary sidepanelLabels;
        ILog logger;

        bool prevWasNonEmptyEmail = true;
        /// <summary>
        /// Polled without blocking in DoTellerixPaneShow, which builds the menu whenever this event
        /// is not yet signalled.
        /// </summary>
        ManualResetEvent menuIsSetUp = new ManualResetEvent(false);

        string containerUrl;
        /// <summary>
        /// Cleared again by Navigate, NavigateToOfflinePage and NavigateToChangePasswordPage, but
        /// only after DoNavigate returns without throwing.
        /// </summary>
        bool containerUrlWasReset; // when we test or set a value for containerUrl, it gets reset automatically
        readonly int instanceId;

        /// <summary>
        /// Kept so that DoTellerixPaneShow can read Offline again each time the pane is shown.
        /// </summary>
        NameSpace myOutlookNamespace;
        bool isOffline;

        /// <summary>
        /// Together with selectionHandleNextAfterDT, this forms a two-second window written by
        /// SetLastSelection and read by IsLastSelection; with the initial MinValue, IsLastSelection
        /// returns false until the first stamp.
        /// </summary>
        private string selectionLastEntryId = String.Empty;
        private System.DateTime selectionHandleNextAfterDT = System.DateTime.MinValue;
        private System.DateTime selectionLastWithBadContainerDT = System.DateTime.MinValue;

        /// <summary>
        /// Captured in SetupUI; GetBrowserControlMajorVersion dereferences it, so SetupUI must have
        /// run first.
        /// </summary>
        private Version browserControlVersion;

        /// <summary>
        /// Order matters: myOutlookNamespace.Offline and the web control are used after
        /// SetUpExplorer, so that call must leave both assigned, or the navigation step throws.
        /// </summary>
        public AddInWebPanelExplorer(TellerixPaneAddIn theAddin, Explorer thisExplorer, ILog thisLogger, string containerUrl)
        {
            lock (instanceCounterLockObj)
            {
                instanceId = ++instanceCounter;
            }

            this.theParentAddin = theAddin;
            this.theExplorer = thisExplorer;
            this.logger = thisLogger;
            lock (resizeTimerLock)
            {
                resizeTimer.Elapsed += OnResizeTimerElapsed;
                // Quiet period before widths are enforced; the timer keeps this interval for each
                // later restart.
                resizeTimer.Interval = 400; // ms
            }

            SetUpExplorer();

            this.ContainerUrl = containerUrl;

            labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANOR);

            sidepanelLabels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.outlooksidepanel);

            // Assigns and tests at once, so isOffline holds the state that was used to choose the
            // first page.
            if (isOffline = myOutlookNamespace.Offline) {
                NavigateToOfflinePage();
            } else {
                Navigate();
            }
        }
 
        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization; it
        /// unregisters from the parent add-in and fully releases the Explorer COM reference before
        /// disposing.
        /// </summary>
        ~AddInWebPanelExplorer()
        {
            theParentAddin.UnregisterExplorer(this);
            Marshal.FinalReleaseComObject(this.theExplorer);
            this.theExplorer = null;
            Dispose();
        }

        #region BEGIN Public API

        /// <summary>
        /// The setter always marks the URL as reset, even when the new value equals the old one.
        /// </summary>
        public string ContainerUrl
        {
            get { return containerUrl; }
            set { containerUrlWasReset = true; containerUrl = value; }
        }

        /// <summary>
        /// Disposes the timer and the web control, then suppresses the finalizer, so disposing
        /// skips the finalizer's unregister and COM release steps.
        /// </summary>
        public void Dispose()
        {
            resizeTimer.Dispose();
            thisAddinWebPanelControl.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting Connector to this lets the hosted page call back into this object's public
        /// methods; the browser version is cached for GetBrowserControlMajorVersion.
        /// </summary>
        public void SetupUI()
        {
            thisAddinWebPanelControl.SetupUI();
            thisAddinWebPanelControl.Connector = this;
            browserControlVersion = thisAddinWebPanelControl.BrowserControlVersion;
        }

        public void TearDownUI() //This gets called through Com interop
        {
            thisAddinWebPanelControl.TeardownUI();         
        }

        public int GetBrowserControlMajorVersion()
        {
            return browserControlVersion.Major;
        }

        /// <summary>
        /// A null or empty lookup yields a placeholder rather than nothing; for example, label
        /// "title" becomes "&lt;UNKNOWN_LABEL_TITLE&gt;", upper-cased with invariant rules.
        /// </summary>
        public String GetLabel(String label)
        {
            string result = sidepanelLabels[label];
            if (String.IsNullOrEmpty(result)) {
                return String.Format(CultureInfo.InvariantCulture, "<UNKNOWN_LABEL_{0}>", label.ToUpperInvariant());
            }
            return result;
        }

        //Sets and saves the single field specified of the currently selected Outlook item
        public void SetFieldValueOnCurrentlySelectedRecord(string field, string value)
        {
            // Failures are logged and rethrown to the caller, unlike the getter below, which
            // swallows them.
            try
            {
                // Only the first selected item is touched, since Outlook collections are 1-based;
                // an empty selection or a non-mail item makes the call a no-op.
                if (theExplorer != null && theExplorer.Selection != null && theExplorer.Selection.Count > 0)
                {
                    object item = theExplorer.Selection[1];
                    if (item is MailItem)
                    {
                        var eMailItem = item as MailItem;
                        // A missing property is created as text first, so the indexer on the next
                        // assignment finds it.
                        if (eMailItem.UserProperties.Find(field, Missing.Value) == null)
                        {
                            eMailItem.UserProperties.Add(field, OlUserPropertyType.olText, Missing.Value, Missing.Value);
                        }
                        eMailItem.UserProperties[field].Value = value;
                        eMailItem.Save();
                        SetLastSelection(eMailItem); // guard against selection change messing up our plans                         
                    }
                }
            }
            catch (Exception exc)
            {
                //not finding the field isn't really an exception - just a condition that this function was built to compensate for
                logger.Error("Error setting field on record", exc);
                throw;
            }
        }

        //Returns the value of the field specified from the currently selected Outlook item
        public String GetFieldValueFromCurrentlySelectedRecord(string field)
        {
            // Returns an empty string for no selection, a non-mail item, a missing property, or
            // any exception, which is only logged.
            try
            {
                if (theExplorer != null && theExplorer.Selection != null && theExplorer.Selection.Count > 0)
                {
                    object item = theExplorer.Selection[1];
                    if (item is MailItem)
                    {
                        var eMailItem = item as MailItem;
                        if (eMailItem.UserProperties.Find(field, Missing.Value) == null)
                        {
                            return string.Empty;
                        }
                        return eMailItem.UserProperties[field].Value;
                    }
                }
            }
            catch (Exception exc)
            {
                //not finding the field isn't really an exception - just a condition that this function was built to compensate for
                logger.Error("Error getting field from record", exc);
            }
            return string.Empty;
        }

        /// <summary>
        /// Moves focus to the web control and then to the task pane's hosting control;
        /// thisParentPane was taken from thisTaskPane.Control in SetUpAddinPane.
        /// </summary>
        public void FocusContainer()
        {
            thisAddinWebPanelControl.Focus();
            thisParentPane.Focus();
            thisTaskPane.Control.Focus();
        }
        #endregion END Public API
        #region BEGIN Tellerix menu stuff

        /// <summary>
        /// Builds the menu on first use, reads the offline state again, and refreshes content only
        /// when online with a non-empty container URL; it then shows the pane and updates the menu
        /// faces.
        /// </summary>
        public void DoTellerixPaneShow()
        {
            // WaitOne(0) only polls the event and never waits.
            if (!menuIsSetUp.WaitOne(0))
            {
                SetUpOutlookMenu();
            }
            if (isOffline = myOutlookNamespace.Offline) {
                NavigateToOfflinePage();
            } else if (!String.IsNullOrEmpty(ContainerUrl)) {
                OnSelectionChange();
            }

            thisTaskPane.Visible = true;
            SyncMenuState();
        }

        public void DoTellerixPaneHide()
        {
            thisTaskPane.Visible = false;
            SyncMenuState();
        }

        /// <summary>
        /// Sets the flag before the width so the resize timer that this width change triggers keeps
        /// the width at 30.
        /// </summary>
        public void DoTellerixPaneCollapse()
        {
            logger.Debug("AddinWebPanel: DoTellerixPaneCollapse");
            paneIsCollapsed = true;
            thisTaskPane.Width = 30;
        }

        /// <summary>
        /// Only restores 240 from the collapsed state; an expanded pane keeps whatever width the
        /// user chose.
        /// </summary>
        public void DoTellerixPaneExpand()
        {
            logger.Debug("AddinWebPanel: DoTellerixPaneExpand");
            if (paneIsCollapsed) {
                thisTaskPane.Width = 240;
                paneIsCollapsed = false;
            }
        }

        /// <summary>
        /// Finds the default handler for https in HKCR and takes the first quote-delimited segment
        /// as the executable; for example, the command "\"C:\B\b.exe\" -- \"%1\"" splits into
        /// ["C:\B\b.exe", " -- ", "%1"], so path[0] is the exe. The method always returns true.
        /// </summary>
        public bool DoBrowse(string url)
        {
            var baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);
            var commandKey = baseKey.OpenSubKey("https\\shell\\open\\command");
            var command = (string)commandKey.GetValue(String.Empty);
            var path = command.Split(new[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);
            // Embedded quotes become %22 and the whole URL is quoted, so it arrives as one
            // argument; for example, a"b becomes "a%22b". A null url passes null arguments.
            var arguments = url == null ? null : "\"" + url.Replace("\"", "%22") + "\"";
            var process = System.Diagnostics.Process.Start(path[0], arguments);
            // Bringing the browser window to the front is best-effort; any exception here is
            // ignored.
            try
            {
                if(process != null)
                    WindowsHelper.ForceForegroundWindow(process.MainWindowHandle);
            }
            catch (Exception)
            {}

            return true;
        }

        /// <summary>
        /// Ensures the status category exists in the session's master list, then prepends it to the
        /// first selected mail's categories using the culture's list separator; for example, with
        /// separator ";", label M and categories "A;B" give "M;A;B".
        /// </summary>
        public void AddSalesforceStatusMessage(EmailFeature addEmailToSalesforce)
        {
            logger.Debug("Adding category to email...");

            var msg = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANOR)["AddEmailStatusMsg"];
            var color = OlCategoryColor.olCategoryColorBlue;

            // Only EmailFeature.AddEmailToCase changes the default label and blue colour.
            AdjustCategoryVisualForFeature(addEmailToSalesforce, ref msg, ref color);

            try
            {
                if (theExplorer != null && theExplorer.Selection != null && theExplorer.Selection.Count > 0)
                {
                    object item = theExplorer.Selection[1];
                    if (item is MailItem)
                    {
                        var currentMessage = item as MailItem;
                        string[] delimiter = new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator };
                        var GREENBARcategories = currentMessage.Application.Session.Categories;

                        if (GREENBARcategories[msg] == null)
                        {
                            logger.Debug("Category doesn't exist - adding it");
                            GREENBARcategories.Add(msg, color);
                        }
                        if (String.IsNullOrEmpty(currentMessage.Categories))
                        {
                            // If there are no categories, just set our one as the total category value:
                            currentMessage.Categories = msg;
                        }
                        else if (!currentMessage.Categories.Contains(msg, delimiter))
                        {
                            // Otherwise, add "our" category to the current ones:
                            currentMessage.Categories = msg + CultureInfo.CurrentCulture.TextInfo.ListSeparator + currentMessage.Categories;
                        }
                        else
                        {
                            logger.Debug("Category already exists on item - no action performed");
                            // Returning here skips Save and the selection stamp, so an item that
                            // already has the category is not written again.
                            return;
                        }

                        currentMessage.Save();
                        SetLastSelection(currentMessage); // guard against selection change messing up our plans
                    }
                }
            }
            catch (Exception exc)
            {
                logger.Error("Error setting category on message", exc);
            }
        }

        /// <summary>
        /// Locates the category with the delimiter-aware IndexOf and removes the label plus one
        /// separator when more text follows; for example, with ";" and "M;A", idx is 0 and the
        /// length check 3 &gt; 1 holds, so Remove(0, 2) leaves "A".
        /// </summary>
        public void RemoveSalesforceStatusMessage(EmailFeature addEmailToSalesforce)
        {
            logger.Debug("Removing category from email...");

            var msg = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANOR)["AddEmailStatusMsg"];
            var color = OlCategoryColor.olCategoryColorBlue;

            AdjustCategoryVisualForFeature(addEmailToSalesforce, ref msg, ref color);

            try
            {
                if (theExplorer != null && theExplorer.Selection != null && theExplorer.Selection.Count > 0)
                {
                    object item = theExplorer.Selection[1];
                    if (item is MailItem)
                    {
                        var currentMessage = item as MailItem;
                        string[] delimiter = new string[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator };
                        if (String.IsNullOrEmpty(currentMessage.Categories) || !currentMessage.Categories.Contains(msg, delimiter, StringComparison.CurrentCulture))
                        {
                            logger.Debug("Category doesn't exist on item - no action performed");
                            return;
                        }
                        int idx = currentMessage.Categories.IndexOf(msg, delimiter, StringComparison.CurrentCulture);
                        if (idx >= 0)
                        {
                            // This value is passed to Remove as a character count, not as an end
                            // position.
                            int endIdx = msg.Length;
                            if(currentMessage.Categories.Length > idx + msg.Length)
                            {
                                endIdx += CultureInfo.CurrentCulture.TextInfo.ListSeparator.Length;
                            }
           
                            var removed = currentMessage.Categories.Remove(idx, endIdx);   
                            currentMessage.Categories = removed;
                        }
                        currentMessage.Save();
                        SetLastSelection(currentMessage); // guard against selection change messing up our plans                        
                    }
                }
            }
            catch (Exception exc)
            {
                logger.Error("Error setting category on message", exc);
            }
        }

        /// <summary>
        /// Shared by Add and Remove so both use the same label and colour for a given feature; any
        /// value other than AddEmailToCase leaves the defaults unchanged.
        /// </summary>
        private void AdjustCategoryVisualForFeature(EmailFeature addEmailToSalesforce, ref string msg, ref OlCategoryColor color)
        {
            switch (addEmailToSalesforce)
            {
                case EmailFeature.AddEmailToCase:
                    msg = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANOR)["AddCaseEmailStatusMsg"];
                    color = OlCategoryColor.olCategoryColorDarkBlue;
                    break;
            }
        }

        private void OnNavigationErrorOccurred(object sender, NavigationErrorEventArgs e)
        {
            // If the failing page is already the bundled sidepanelcontainer.htm, the pane is
            // hidden, so a failure of the fallback page does not lead to another navigation to it.
            if (thisAddinWebPanelControl.Url.ToString().Contains("sidepanelcontainer.htm"))
            {
                DoTellerixPaneHide();
            }
            else
            {
                if (e.ErrorType.Contains("ChangePassword"))
                {
                    NavigateToChangePasswordPage();
                }
                else
                {
                    NavigateToOfflinePage();
                }
            }
        }
        #endregion END Sdfc menu stuff

        #region BEGIN Private helpers
        private void SetUpAddinPane()
        {
            // Set up a CustomTaskPane that contains a Windows Form and a WebBrowser Control:
            this.thisAddinWebPanelControl = new AddinWebPanelControl();
            this.thisAddinWebPanelControl.SetNavigationErrorHandler(OnNavigationErrorOccurred);
            // The pane is created for this explorer window only, so each explorer wrapper owns its
            // own pane.
            thisTaskPane = theParentAddin.CustomTaskPanes.Add(thisAddinWebPanelControl, "Salesforce", theExplorer);
            thisTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            // Locks the right-hand dock so the user cannot move the pane elsewhere.
            thisTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
            thisTaskPane.VisibleChanged += ThisTaskPaneVisibleChanged;
            thisParentPane = thisTaskPane.Control;
            this.thisAddinWebPanelControl.Resize += ThisAddinWebPanelControlResize;
            // The resize timer fires on the pane's UI thread, which owns the task pane.
            resizeTimer.SynchronizingObject = thisAddinWebPanelControl;

            // We need to keep track of the namespace in case we go offline on the fly.
            myOutlookNamespace = this.theExplorer.Application.GetNamespace("MAPI");
        }

        /// <summary>
        /// An invalid URL throws in the Uri constructor and is only logged; containerUrlWasReset
        /// then stays true and the panel stays blank.
        /// </summary>
        private void Navigate()
        {
            if (!String.IsNullOrEmpty(containerUrl))
            {
                try
                {
                    Uri ourUri = new Uri(ContainerUrl);
                    thisAddinWebPanelControl.DoNavigate(ourUri);
                    containerUrlWasReset = false;
                }
                catch (Exception ex)
                {
                    // Just drop it - sidepanel will remain blank.
                    logger.Warn("Error navigating to Uri.", ex);
                }
            }
        }

        private void NavigateToOfflinePage()
        {
            try
            {
                // CodeBase is a file URI; UriBuilder.Path plus unescaping gives a local path whose
                // directory holds the bundled page.
                var path = System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
                var ourUri = new Uri(@"file:///" + path + @"/" + @"sidepanelcontainer.htm?noMatchingContactsLabel=" + labels["salesforceUnreachable"]);
                // The load callback runs processCollapse when the pane is collapsed, so the
                // freshly loaded page matches the narrow width.
                thisAddinWebPanelControl.DoNavigate(ourUri, ((sender, e) => { if(paneIsCollapsed) { thisAddinWebPanelControl.InvokeScript("processCollapse", new object[] { }); }; return true; }));
                containerUrlWasReset = false;
            }
            catch (Exception ex)
            {
                // Just drop it - sidepanel will remain blank.
                logger.Warn("Error navigating to Offline Page.", ex);
            }
        }

        private void NavigateToChangePasswordPage()
        {
            try
            {
                var path = System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
                // Same bundled page as the offline case, but it receives the two password-reset
                // labels as query values instead.
                var ourUri = new Uri(@"file:///" + path + @"/" + @"sidepanelcontainer.htm?passwordResetLabel=" + labels["passwordReset"] + "&passwordResetLinkLabel=" + labels["passwordResetLink"]);
                thisAddinWebPanelControl.DoNavigate(ourUri, ((sender, e) => { if (paneIsCollapsed) { thisAddinWebPanelControl.InvokeScript("processCollapse", new object[] { }); }; return true; }));
                containerUrlWasReset = false;
            }
            catch (Exception ex)
            {
                // Just drop it - sidepanel will remain blank.
                logger.Warn("Error navigating to Change Password Page.", ex);
            }
        }

        /// <summary>
        /// Keeps the menu faces consistent whenever the pane's visibility changes, not only through
        /// the menu buttons.
        /// </summary>
        private void ThisTaskPaneVisibleChanged(Object sender, EventArgs e)
        {
            SyncMenuState();
        }

        private void ThisShowHiddenItemClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DoTellerixPaneHide();
        }

        private void ThisShowNormalItemClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DoTellerixPaneShow();
        }

        /// <summary>
        /// Swaps FaceId 1087 onto the button that matches the current visibility and 0 onto the
        /// other; failures are only logged.
        /// </summary>
        private void SyncMenuState()
        {
            try
            {
                if (this.thisTaskPane.Visible)
                {
                    thisShowHiddenItem.FaceId = 0;
                    thisShowNormalItem.FaceId = 1087;
                }
                else
                {
                    thisShowHiddenItem.FaceId = 1087;
                    thisShowNormalItem.FaceId = 0;
                }
            } 
            catch (Exception ex)
            {
                logger.Info("Error setting menu state (control may be going away).", ex);
            }
        }

        // This function handles resizing of the panel containing the Connector - not
        // the Connector itself.
        private void ThisAddinWebPanelControlResize(Object sender, EventArgs e)
        {
            // The hosting pane's width follows the control, then the control adjusts its inner
            // sizing.
            thisParentPane.Width = thisAddinWebPanelControl.Width;
            thisAddinWebPanelControl.SetControlSizing();
            // Records whether this resize happened during a left-button drag, which decides
            // whether the timer will enforce widths yet.
            userIsCurrentlyResizingThisPane = (System.Windows.Forms.Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left;

            lock (resizeTimerLock)
            {
                // Stop then Start resets the countdown, so a stream of resize events gives one
                // elapsed call after the last one.
                resizeTimer.Stop();
                resizeTimer.Start();
            }
        }

        /// <summary>
        /// Runs on the control's thread because the timer's SynchronizingObject is the control; for
        /// example, a user who drags to 150 and releases gets the width raised to 240 on the next
        /// tick after release.
        /// </summary>
        private void OnResizeTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (userIsCurrentlyResizingThisPane)
                {
                    if ((System.Windows.Forms.Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
                    {
                        // Returning leaves the timer running, so the check repeats after each
                        // interval until the button is released.
                        return; // still resizing
                    }
                    // else user is not resizing, but this event happened while they were resizing... assume it's the last resize event
                }
                
                userIsCurrentlyResizingThisPane = false;
                // sometimes when user resizes, the resize comes through as a continuous stream of resize events,
                // but only sets the final resize value when the stream is complete.

                if (paneIsCollapsed)
                {
                    thisTaskPane.Width = 30;
                }
                else
                {
                    // stop the panel from getting so narrow that it can't be seen
                    if (thisTaskPane.Width < 240)
                    {
                        thisTaskPane.Width = 240;
                    }
                }
            }
            finally
            {
                // The early return keeps the resizing flag true, so only completed passes stop the
                // timer.
                if (!userIsCurrentlyResizingThisPane)
                {
                    lock (resizeTimerLock)
                    {
                        resizeTimer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// True only inside the two-second window and for the same EntryID; stamped at time t, the
        /// same item gives true at t+1 and false at t+3.
        /// </summary>
        private bool IsLastSelection(MailItem item)
        {
            if (System.DateTime.Now.CompareTo(selectionHandleNextAfterDT) < 0) {
                if (selectionLastEntryId.Equals(item.EntryID)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts a fresh two-second window, replacing any earlier stamp.
        /// </summary>
        private void SetLastSelection(MailItem item) {
            selectionLastEntryId = item.EntryID;
            selectionHandleNextAfterDT = System.DateTime.Now.AddSeconds(2);
        }
        #endregion END Private helpers
    }
}
