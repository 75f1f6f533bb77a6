/*
 * Builds an explorer's side panel and keeps it in step with the mail selection. SetUpExplorer
 * builds the pane and its UI, attaches the selection and close handlers, then adds the show/hide
 * menu. Each selection change runs under a lock and ends in one of four outcomes: the offline
 * page, a wait between requests for the container address, a page reload, or the selected mail
 * sent as JSON to the page's processSelectionChange script. Closing the explorer detaches both
 * handlers, unregisters the panel from the add-in, removes its task pane and disposes it.
 */
using System;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Tellerix.AddinCommon;
using Tellerix.Localization;
using Exception = System.Exception;
using _Explorer = Microsoft.Office.Interop.Outlook._Explorer;
using _Selection = Microsoft.Office.Interop.Outlook._Selection;

namespace AddInWebPanel
{
    public sealed partial class AddInWebPanelExplorer
    {
        /// <summary>
        /// Seconds between two requests for the container address while the tray application
        /// gives none.
        /// </summary>
        private const int BadContainerRetrySeconds = 30;

        private void SetUpExplorer()
        {
            SetUpAddinPane();
            SetupUI();
            // The handlers are attached only after the pane and its UI exist, so a selection event
            // always finds the web control built.
            theExplorer.SelectionChange += OnSelectionChange;
            theExplorer.Close += OnExplorerClose;
            // The menu comes last, and it catches its own errors, so a menu failure leaves the
            // pane and its handlers working.
            SetUpOutlookMenu();
        }

        /// <summary>
        /// A menu on the explorer's menu bar with the items that show and hide the pane; the one
        /// matching the pane's state is checked.
        /// </summary>
        private void SetUpOutlookMenu()
        {
            try
            {
                var menuLabels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.outlooksidepanel);
                outlookMenu = theExplorer.CommandBars.ActiveMenuBar;
                // The final true adds the popup as temporary, so Office does not keep it on the
                // menu bar between sessions.
                thisTellerixPanelMenu = (CommandBarPopup)outlookMenu.Controls.Add(MsoControlType.msoControlPopup, Missing.Value, Missing.Value, Missing.Value, true);
                thisTellerixPanelMenu.Caption = menuLabels["SidePanelMenu"];
                thisShowNormalItem = (CommandBarButton)thisTellerixPanelMenu.Controls.Add(MsoControlType.msoControlButton, Missing.Value, Missing.Value, Missing.Value, true);
                thisShowNormalItem.Caption = menuLabels["SidePanelShow"];
                thisShowNormalItem.Click += ThisShowNormalItemClick;
                thisShowHiddenItem = (CommandBarButton)thisTellerixPanelMenu.Controls.Add(MsoControlType.msoControlButton, Missing.Value, Missing.Value, Missing.Value, true);
                thisShowHiddenItem.Caption = menuLabels["SidePanelHide"];
                thisShowHiddenItem.Click += ThisShowHiddenItemClick;
                // This is set only once both items exist and have their click handlers.
                menuIsSetUp.Set();
                SyncMenuState();
            }
            catch (Exception ex)
            {
                // A failure at any step is only logged, and the menu may then be partly built or
                // missing.
                logger.Warn("Error setting up the side panel menu.", ex);
            }
        }

        /// <summary>
        /// Offline, the offline page is shown. Online, the container page is loaded when its
        /// address was reset or a local page is shown, and the page is given the selected mail as
        /// JSON. Events raised by our own writes to the selected mail are skipped.
        /// </summary>
        private void OnSelectionChange()
        {
            // The lock makes overlapping selection events run one at a time over
            // prevWasNonEmptyEmail, ContainerUrl and the retry timestamp.
            lock (selectionChangeLockObj)
            {
                try
                {
                    // This is an assignment, not a comparison: it records the current offline
                    // state and branches on it.
                    if (isOffline = myOutlookNamespace.Offline)
                    {
                        // The offline page is loaded only when a local page isn't already shown,
                        // so repeated selections while offline do not reload it.
                        if (thisAddinWebPanelControl.Url == null || !thisAddinWebPanelControl.Url.IsFile)
                        {
                            NavigateToOfflinePage();
                        }
                        return;
                    }

                    _Selection selection = ((_Explorer)theExplorer).Selection;
                    // Outlook's Selection is 1-based. Only the first item is used, and a selected
                    // item that is not a mail becomes null, the same as no selection.
                    var mail = selection != null && selection.Count > 0 ? selection[1] as MailItem : null;
                    if (mail != null && IsLastSelection(mail))
                    {
                        return;
                    }

                    if (String.IsNullOrEmpty(ContainerUrl))
                    {
                        // With a 30-second gap, an attempt at time t makes every selection before
                        // t+30 return at once, without asking the tray application again.
                        if (System.DateTime.Now < selectionLastWithBadContainerDT.AddSeconds(BadContainerRetrySeconds))
                        {
                            return;
                        }
                        // The time is stored before the request, so the wait counts from the
                        // attempt, not from its result.
                        selectionLastWithBadContainerDT = System.DateTime.Now;
                        ContainerUrl = theParentAddin.SidePanelContainerLocation();
                        if (String.IsNullOrEmpty(ContainerUrl))
                        {
                            logger.Info("No side panel container address (the tray application cannot be reached); showing the offline page.");
                            NavigateToOfflinePage();
                            return;
                        }
                    }

                    // A reload is needed when the address was reset, when nothing has loaded yet,
                    // or when an offline or error file is showing.
                    bool reload = containerUrlWasReset || thisAddinWebPanelControl.Url == null || thisAddinWebPanelControl.Url.IsFile;
                    // A run of empty selections reaches the page only once. For mail, none, none,
                    // the first none is passed on and the second returns here.
                    if (mail == null && !prevWasNonEmptyEmail && !reload)
                    {
                        return;
                    }
                    prevWasNonEmptyEmail = mail != null;
                    if (reload)
                    {
                        // The script call below can follow straight after navigating, because the
                        // control holds the latest call for each function until the page
                        // completes.
                        Navigate();
                    }

                    var configuration = theParentAddin.Configuration;
                    // Attachments are allowed only for a mail when the configuration permits them.
                    // Without a mail the size limit is passed as -1.
                    var json = AddinMailMessageHelper.LoadJsonObjectFromSelection(mail, sidepanelLabels, myOutlookNamespace,
                        mail != null && configuration.CanAddEmailAttachments(), mail == null ? -1 : configuration.EmailAttachmentsSizeLimit()).ToJson();
                    logger.Debug("AddinWebPanel: selection change " + (mail == null ? "(no mail)" : mail.EntryID));
                    thisAddinWebPanelControl.InvokeScript("processSelectionChange", new object[] { json });
                }
                catch (Exception ex)
                {
                    // A failed selection is dropped after logging, and the next selection change
                    // tries again.
                    logger.Warn("Error passing the selection to the side panel.", ex);
                }
            }
        }

        private void OnExplorerClose()
        {
            // The handlers are detached first so that no event reaches the panel while it is being
            // torn down.
            theExplorer.SelectionChange -= OnSelectionChange;
            theExplorer.Close -= OnExplorerClose;
            theParentAddin.UnregisterExplorer(this);
            theParentAddin.CustomTaskPanes.Remove(thisTaskPane);
            Dispose();
        }
    }
}
