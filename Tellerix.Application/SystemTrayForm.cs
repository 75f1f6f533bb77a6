/*
 * Runs the application's tray icon as a hidden form that implements ISysTrayView. The constructor
 * builds the context menu, and each menu item, the icon's double-click and the balloon click raise
 * a parameterless event for SystemTrayFormPresenter to handle. The presenter and other threads
 * drive the view through setters and Show methods. Most of these go through OnUiThread, so they
 * run at once on the UI thread or are queued to it and the caller does not wait. Secondary windows
 * sit in fields and go through Open, which keeps one live instance of each.
 */
namespace Tellerix.Application
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using log4net;
    using Tellerix.Common.Factories;
    using Tellerix.Localization;
    using Tellerix.Util.Common;

    /// <summary>
    /// The tray icon with its menu and balloons, and the windows opened from it. Never shown
    /// itself; its window handle carries calls from other threads to the UI thread.
    /// </summary>
    public class SystemTrayForm : Form, ISysTrayView
    {
        /// <summary>
        /// How long a balloon stays up, passed to every ShowBalloonTip call.
        /// </summary>
        private const int BalloonTimeout = 10000;   // milliseconds
        /// <summary>
        /// SetHoverText cuts longer hover texts to this many characters.
        /// </summary>
        private const int HoverTextMaxLength = 63;

        private readonly SyncApplication application;
        private readonly ILog logger;
        private readonly LocalizedStringDictionary labels;
        private readonly NotifyIcon notifyIcon;
        private readonly ContextMenuStrip menu;
        private readonly ToolStripMenuItem statusItem, syncNowItem, settingsItem, hideAlertsItem;
        private readonly ToolStripSeparator statusSeparator = new ToolStripSeparator { Visible = false };
        private readonly SystemTrayFormPresenter presenter;
        /// <summary>
        /// Each holds the last window Open returned. It may be disposed after the user closes it,
        /// and Open then replaces it.
        /// </summary>
        private Form settingsForm, aboutForm, errorListForm, deleteWarningForm;
        /// <summary>
        /// Written only on the UI thread by ShowBalloonMessage, so a click handler reading
        /// BalloonTipTag sees the tag of the latest balloon.
        /// </summary>
        private object balloonTipTag;

        public SystemTrayForm(SyncApplication application)
        {
            ErrorCheck.NotNull(application, "application");
            this.application = application;
            this.logger = LoggerFactory.GetLogger(LoggerType.UI);
            this.labels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUISysTray);
            // The form is never shown, so its handle would not exist otherwise. InvokeRequired and
            // BeginInvoke in OnUiThread need it to reach the UI thread.
            this.CreateHandle();

            this.menu = new ContextMenuStrip();
            // The empty key gives an empty label. SetLastSyncStatus fills in the text later and
            // shows the item.
            this.statusItem = this.AddItem("", (s, e) => Raise(this.SyncStatusClicked));
            this.menu.Items.Add(this.statusSeparator);
            this.syncNowItem = this.AddItem("SyncNowMenuItem", (s, e) => Raise(this.SyncNowClicked));
            this.settingsItem = this.AddItem("SettingsMenuItem", (s, e) => Raise(this.SettingsClicked));
            this.AddItem("ViewMyConfigurationMenuItem", (s, e) => Raise(this.ViewMyConfigurationClicked));
            this.AddItem("MyUnresolvedItemsMenuItem", (s, e) => Raise(this.OutlookQueueClicked));
            this.AddItem("ViewSyncLogMenuItem", (s, e) => Raise(this.ViewLogClicked));
            this.hideAlertsItem = this.AddItem("HideAlertsMenuItem", (s, e) => Raise(this.HideAlertsClicked));
            this.AddItem("HelpMenuItem", (s, e) => Raise(this.HelpClicked));
            this.AddItem("AboutMenuItem", (s, e) => Raise(this.AboutClicked));
            this.menu.Items.Add(new ToolStripSeparator());
            this.AddItem("ExitMenuItem", (s, e) => Raise(this.ExitClicked));
            this.statusItem.Visible = false;
            this.menu.ShowItemToolTips = true;

            // The saved setting is read statically because the presenter does not exist yet. It
            // sets the item's check mark and tooltip before the menu can open.
            bool alertsEnabled = SystemTrayFormPresenter.ShowAlerts();
            this.AlertsEnabled = alertsEnabled;
            this.UpdateHideAlertsToolTip(alertsEnabled);

            this.notifyIcon = new NotifyIcon { ContextMenuStrip = this.menu, Icon = Properties.Resources.SysTrayIconDefault, Text = SyncApplication.AssemblyProduct, Visible = true };
            this.notifyIcon.DoubleClick += (s, e) => Raise(this.SystemTrayIconDoubleClicked);
            this.notifyIcon.BalloonTipClicked += (s, e) => Raise(this.BalloonTipClicked);

            this.presenter = new SystemTrayFormPresenter(application, this);
            // This subscription is removed in Dispose.
            this.application.MassDeleteWarning += this.OnMassDeleteWarning;
        }

        public event EventHandler ExitClicked;

        public event EventHandler SettingsClicked;

        public event EventHandler BalloonTipClicked;

        public event EventHandler SyncNowClicked;

        public event EventHandler ViewLogClicked;

        public event EventHandler AboutClicked;

        public event EventHandler HelpClicked;

        public event EventHandler HideAlertsClicked;

        public event EventHandler SyncStatusClicked;

        public event EventHandler ViewMyConfigurationClicked;

        public event EventHandler OutlookQueueClicked;

        public event EventHandler SystemTrayIconDoubleClicked;

        public bool AlertsEnabled
        {
            // The menu item means "hide", so it is checked when alerts are off. For example, true
            // leaves it unchecked.
            set { this.OnUiThread(() => this.hideAlertsItem.Checked = !value); }
        }

        public bool SyncNowEnabled
        {
            set { this.OnUiThread(() => this.syncNowItem.Enabled = value); }
        }

        public bool SyncMenuVisible
        {
            set { this.OnUiThread(() => this.syncNowItem.Visible = value); }
        }

        public bool SettingsEnabled
        {
            set { this.OnUiThread(() => this.settingsItem.Enabled = value); }
        }

        public object BalloonTipTag
        {
            get { return this.balloonTipTag; }
        }

        public void ActivateOpenForms()
        {
            this.OnUiThread(() =>
            {
                // Skips invisible forms, which also excludes this tray form. ToList copies the
                // open forms first, so the loop does not enumerate the live collection while
                // activating.
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible && !(f is HiddenMainForm)).ToList())
                {
                    form.Activate();
                }
            });
        }

        public IntPtr ShowSettings()
        {
            // Unlike the other members, this one waits with Invoke, because the caller needs the
            // settings window's handle as the return value.
            if (this.InvokeRequired)
            {
                return (IntPtr)this.Invoke(new Func<IntPtr>(this.ShowSettings));
            }

            this.settingsForm = Open(this.settingsForm, () => new SettingsForm(this.application));
            return this.settingsForm.Handle;
        }

        public void ExitView()
        {
            this.OnUiThread(() =>
            {
                this.notifyIcon.Visible = false;
                System.Windows.Forms.Application.Exit();
            });
        }

        public void SetLastSyncStatus(string value, string toolTipText, bool clickActionEnabled)
        {
            this.OnUiThread(() =>
            {
                this.statusItem.Text = value;
                this.statusItem.ToolTipText = toolTipText;
                this.statusItem.Enabled = clickActionEnabled;
                // A null or empty status hides both the item and its separator, so no blank line
                // is left at the top of the menu.
                this.statusItem.Visible = this.statusSeparator.Visible = !string.IsNullOrEmpty(value);
            });
        }

        public void ShowAbout()
        {
            this.OnUiThread(() => this.aboutForm = Open(this.aboutForm, () => new AboutBoxForm(this.application)));
        }

        public void UpdateHideAlertsToolTip(bool alertsEnabled)
        {
            // The tooltip text comes from one of two localized keys, chosen by the current alert
            // state.
            this.OnUiThread(() => this.hideAlertsItem.ToolTipText = this.labels[alertsEnabled ? "HideAlertsMenuItemToolTipAlertsOn" : "HideAlertsMenuItemToolTipAlertsOff"]);
        }

        public void ShowBalloonMessage(AlertType alertType, string caption, string message, object tag)
        {
            this.OnUiThread(() =>
            {
                // Set before the balloon shows. A newer balloon overwrites the tag, so a click
                // reports the latest one.
                this.balloonTipTag = tag;
                // Any alert type other than Error, Warning or Info shows without an icon.
                ToolTipIcon icon = alertType == AlertType.Error ? ToolTipIcon.Error : alertType == AlertType.Warning ? ToolTipIcon.Warning : alertType == AlertType.Info ? ToolTipIcon.Info : ToolTipIcon.None;
                this.notifyIcon.ShowBalloonTip(BalloonTimeout, caption, message, icon);
            });
        }

        public void ShowPopupErrorMessage(string message)
        {
            this.OnUiThread(() => ViewHelper.ShowErrorPopupMessage(null, message));
        }

        public void ShowErrorList(SyncApplication application)
        {
            // The form is built from the application passed in, not from the field.
            this.OnUiThread(() => this.errorListForm = Open(this.errorListForm, () => new SyncErrorDetailsForm(application)));
        }

        public void LaunchBrowser(Uri url)
        {
            // Runs on the caller's thread, not through OnUiThread.
            ViewHelper.LaunchBrowser(url);
        }

        public void LaunchTextFile(string path)
        {
            try
            {
                ViewHelper.LaunchTextFile(path);
            }
            catch (Win32Exception)
            {
                // No text editor of that name here: open the file with the one the desktop chooses.
                Process.Start(path);
            }
        }

        public void SetHoverText(string message)
        {
            // A 70-character message keeps only its first 63 characters. Shorter ones pass
            // unchanged.
            this.OnUiThread(() => this.notifyIcon.Text = message.Length > HoverTextMaxLength ? message.Substring(0, HoverTextMaxLength) : message);
        }

        public void SetSysTrayIcon(Icon icon)
        {
            this.OnUiThread(() => this.notifyIcon.Icon = icon);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing first stops the application from raising into this form after its
                // parts are disposed.
                this.application.MassDeleteWarning -= this.OnMassDeleteWarning;
                this.presenter.Dispose();
                this.notifyIcon.Dispose();
                this.menu.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Brings the window to the front if it is open, otherwise opens a new one.
        /// </summary>
        private static Form Open(Form current, Func<Form> create)
        {
            // A closed modeless form is disposed, so its stale reference fails this test and a new
            // window is created.
            if (current != null && !current.IsDisposed)
            {
                current.Activate();
                return current;
            }

            Form form = create();
            form.Show();
            return form;
        }

        private static void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                // Handlers always get a null sender and empty args. They tell events apart only by
                // which event fired.
                handler(null, EventArgs.Empty);
            }
        }

        private ToolStripMenuItem AddItem(string labelKey, EventHandler click)
        {
            // Empty keys skip the lookup in the localized dictionary.
            var item = new ToolStripMenuItem(labelKey.Length == 0 ? string.Empty : this.labels[labelKey], null, click);
            this.menu.Items.Add(item);
            return item;
        }

        private void OnMassDeleteWarning(object sender, EventArgs e)
        {
            this.OnUiThread(() =>
            {
                try
                {
                    // The form takes the application's DeleteWarnings at the moment it is created.
                    // If the form is already open, it is only brought forward.
                    this.deleteWarningForm = Open(this.deleteWarningForm, () => new DeleteWarningForm(this.application, this.application.DeleteWarnings));
                }
                catch (Exception ex)
                {
                    // This catch runs on the UI thread inside the queued action. Non-continuable
                    // errors are rethrown there, and anything else is logged.
                    if (ExceptionAnalyzer.IsNonContinuableError(ex))
                    {
                        throw;
                    }

                    this.logger.Error("The mass delete warning could not be shown; the deletes stay held back", ex);
                }
            });
        }

        /// <summary>
        /// Runs the action on the UI thread: now when called there, else queued to it.
        /// </summary>
        private void OnUiThread(Action action)
        {
            // After disposal, calls are dropped quietly instead of being queued to a disposed
            // control.
            if (this.IsDisposed)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                // BeginInvoke returns at once, so the caller does not wait, and the action runs
                // later on the UI thread.
                this.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
