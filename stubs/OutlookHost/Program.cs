// Stand-in for the mail client's program (a plain host): opens the item store, starts the add-ins named
// on the command line the way the add-in framework does, and shows an explorer window with the
// folder's items, the command bars and menus the add-ins add, and their task panes on the right.
// Run through the native launcher "Outlook" beside it, so that the process is named Outlook.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using SolmeVan.Store;
using Exception = System.Exception;
using WinApp = System.Windows.Forms.Application;

namespace OutlookHost
{
    static class Program
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        static readonly List<object> addIns = new List<object>();

        /// <summary>Arguments: add-in assemblies, each "path.dll" or "path.dll:Start.Class,Other.Class".</summary>
        [STAThread]
        static void Main(string[] args)
        {
            WinApp.EnableVisualStyles();
            var app = new ApplicationClass();
            var window = new ExplorerForm(app, app.Store.GetDefaultFolder((int)OlDefaultFolders.olFolderInbox));
            // Outlook finds its add-ins through their registry entries, but this stub loads only
            // the assemblies named in the arguments, in argument order, after the first window is
            // built and before it is shown.
            foreach (var a in args) Start(app, a);
            window.Show();
            WinApp.Run();
            foreach (var a in addIns)
            {
                try { Call(a, "_Shutdown"); }
                catch (TargetInvocationException e) { Console.Error.WriteLine("Add-in shutdown failed: {0}", e.InnerException); }
            }
        }

        /// <summary>Start classes are those named, else those declaring "&lt;ClassName&gt;_Startup(object,
        /// EventArgs)". Each is made with its parameterless constructor, given Application and
        /// CustomTaskPanes (field or property, of any visibility), then its _Startup is called.</summary>
        static void Start(ApplicationClass app, string arg)
        {
            try
            {
                var parts = arg.Split(new[] { ':' }, 2);
                var asm = Assembly.LoadFrom(Path.GetFullPath(parts[0]));
                Type[] all;
                try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                var types = parts.Length > 1 ? parts[1].Split(',').Select(n => asm.GetType(n.Trim(), true)) : all.Where(t => !t.IsAbstract && Handler(t, "_Startup") != null);
                foreach (var t in types)
                {
                    var addIn = Activator.CreateInstance(t, true);
                    Assign(addIn, "Application", app);
                    Assign(addIn, "CustomTaskPanes", new CustomTaskPaneCollection(app));
                    addIns.Add(addIn);
                    // The VSTO runtime raises the add-in's Startup event, which the class's
                    // generated InternalStartup wires to its handler. This stub never calls
                    // InternalStartup and instead invokes the method named after the class plus
                    // _Startup by reflection, with the add-in itself as sender and
                    // EventArgs.Empty.
                    Call(addIn, "_Startup");
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Add-in {0} failed: {1}", arg, (e as TargetInvocationException)?.InnerException ?? e);
            }
        }

        static MethodInfo Handler(Type t, string suffix) =>
            t.GetMethod(t.Name + suffix, Members & ~BindingFlags.DeclaredOnly, null, new[] { typeof(object), typeof(EventArgs) }, null);

        static void Call(object addIn, string suffix) => Handler(addIn.GetType(), suffix)?.Invoke(addIn, new[] { addIn, EventArgs.Empty });

        static void Assign(object addIn, string name, object value)
        {
            for (var t = addIn.GetType(); t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, Members);
                var f = t.GetField(name, Members) ?? t.GetField("<" + name + ">k__BackingField", Members);
                if (p?.CanWrite == true) p.SetValue(addIn, value);
                else if (f != null) f.SetValue(addIn, value);
                else continue;
                return;
            }
        }
    }

    /// <summary>An explorer window: folders, the current folder's items (the selection), the menu bar,
    /// one toolbar row with the visible command bars, and the task panes docked on the right.</summary>
    class ExplorerForm : Form
    {
        readonly ApplicationClass app;
        readonly ExplorerClass explorer;
        readonly MenuStrip menu = new MenuStrip();
        readonly ToolStrip bars = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        readonly TreeView folders = new TreeView { Dock = DockStyle.Left, Width = 180, HideSelection = false };
        readonly ListView items = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        readonly Dictionary<CustomTaskPane, Control[]> panes = new Dictionary<CustomTaskPane, Control[]>();
        readonly HashSet<Action> pending = new HashSet<Action>();
        readonly FileSystemWatcher watcher;
        string selected = "";

        public ExplorerForm(ApplicationClass app, MapiFolder folder)
        {
            this.app = app;
            explorer = new ExplorerClass(app, folder);
            explorer.Changed += (s, e) => Later(Redraw);
            Size = new Size(1000, 640);
            items.Columns.Add("From", 200);
            items.Columns.Add("Subject", 400);
            items.Columns.Add("Received", 150);
            items.SelectedIndexChanged += (s, e) => Later(SelectionChanged);
            folders.AfterSelect += (s, e) => SwitchFolder((MapiFolder)e.Node.Tag);
            Controls.AddRange(new Control[] { items, new Splitter { Dock = DockStyle.Left }, folders, bars, menu });
            MainMenuStrip = menu;

            var file = (CommandBarPopup)explorer.Bars.ActiveMenuBar.Controls.Add(MsoControlType.msoControlPopup, Before: 1);
            file.Caption = "&File";
            Button(file, "New &Window", b => new ExplorerForm(app, explorer.Folder.F).Show());
            Button(file, "Work &Offline", b => b.FaceId = (app.Ns.Offline = !app.Ns.Offline) ? 1087 : 0).FaceId = app.Ns.Offline ? 1087 : 0;
            Button(file, "E&xit", b => { foreach (var f in OpenForms()) f.Close(); });

            watcher = new FileSystemWatcher(app.Store.Root, "*.xml") { IncludeSubdirectories = true, EnableRaisingEvents = true };
            FileSystemEventHandler reload = (s, e) => Later(LoadItems);
            watcher.Changed += reload;
            watcher.Created += reload;
            watcher.Deleted += reload;
            watcher.Renamed += (s, e) => Later(LoadItems);
        }

        static List<ExplorerForm> OpenForms() => WinApp.OpenForms.OfType<ExplorerForm>().ToList();

        static CommandBarButton Button(CommandBarPopup popup, string caption, Action<CommandBarButton> click)
        {
            var b = (CommandBarButton)popup.Controls.Add(MsoControlType.msoControlButton);
            b.Caption = caption;
            b.Click += (CommandBarButton c, ref bool cancel) => click(c);
            return b;
        }

        /// <summary>Runs the action on the window's thread, once however often it is asked for meanwhile.</summary>
        void Later(Action action)
        {
            lock (pending) if (!IsHandleCreated || !pending.Add(action)) return;
            BeginInvoke(new Action(() => { lock (pending) pending.Remove(action); action(); }));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            TreeNode Node(MapiFolder f) { var n = new TreeNode(f.Name) { Tag = f }; n.Nodes.AddRange(f.Folders.Select(Node).ToArray()); return n; }
            folders.Nodes.Add(Node(app.Store.RootFolder));
            folders.ExpandAll();
            folders.SelectedNode = Flatten(folders.Nodes).FirstOrDefault(n => ((MapiFolder)n.Tag).RelPath == explorer.Folder.F.RelPath);
            Redraw();
            LoadItems();
        }

        static IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Flatten(n.Nodes)));

        protected override void OnActivated(EventArgs e) { base.OnActivated(e); explorer.Activate(); }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            watcher.Dispose();
            explorer.Closed();
            base.OnFormClosed(e);
            if (app.ExplorerList.Count == 0) WinApp.ExitThread();
        }

        void SwitchFolder(MapiFolder f)
        {
            if (f.RelPath != explorer.Folder.F.RelPath) explorer.SwitchFolder(f);
            LoadItems();
        }

        /// <summary>Lists the folder's items, newest first, keeping the selection.</summary>
        void LoadItems()
        {
            Text = explorer.Folder.Name + " - Mail";
            string S(MapiItem m, string name) => Convert.ToString(m.Get(PropTags.Resolve(name).Value));
            var keep = new HashSet<string>(selected.Split(','));
            items.BeginUpdate();
            items.Items.Clear();
            foreach (var m in explorer.Folder.F.Items().OrderByDescending(m => m.Get(PropTags.Resolve("ReceivedTime").Value) as DateTime?))
            {
                var when = (m.Get(PropTags.Resolve("ReceivedTime").Value) as DateTime?)?.ToLocalTime().ToString("g") ?? "";
                var from = S(m, "SenderName");
                items.Items.Add(new ListViewItem(new[] { from.Length > 0 ? from : S(m, "SenderEmailAddress"), S(m, "Subject"), when })
                    { Tag = m, Selected = keep.Contains(m.EntryID) });
            }
            items.EndUpdate();
            Later(SelectionChanged);
        }

        /// <summary>Sets the explorer's selection and raises SelectionChange when the selected items changed.</summary>
        void SelectionChanged()
        {
            var now = items.SelectedItems.Cast<ListViewItem>().Select(i => (MapiItem)i.Tag).ToList();
            var ids = string.Join(",", now.Select(m => m.EntryID));
            if (ids == selected) return;
            selected = ids;
            explorer.Select(now);
        }

        void Redraw()
        {
            menu.Items.Clear();
            menu.Items.AddRange(Items(explorer.Bars.ActiveMenuBar.Controls, true));
            bars.Items.Clear();
            foreach (var b in explorer.Bars.Cast<CommandBar>().Where(b => b != explorer.Bars.ActiveMenuBar && b.Visible))
            {
                if (bars.Items.Count > 0) bars.Items.Add(new ToolStripSeparator());
                foreach (var i in Items(b.Controls, false)) { i.Enabled &= b.Enabled; bars.Items.Add(i); }
            }
            bars.Visible = bars.Items.Count > 0;

            foreach (var p in panes.Keys.Except(explorer.Panes).ToList())
            {
                foreach (var c in panes[p]) Controls.Remove(c);
                panes.Remove(p);
            }
            foreach (var p in explorer.Panes.ToList())
            {
                if (!panes.TryGetValue(p, out var c)) panes[p] = c = Pane(p);
                c[0].Visible = c[1].Visible = p.Visible;
                c[0].Width = p.Width;
            }
            bars.SendToBack();
            menu.SendToBack();
            items.BringToFront();
        }

        /// <summary>Controls drawn as tool strip items (popups as menu items also on toolbars: Mono's drop-down
        /// buttons do not open); a popup opens its controls, a click on a button raises its Click.</summary>
        static ToolStripItem[] Items(CommandBarControls controls, bool menu)
        {
            var list = new List<ToolStripItem>();
            foreach (var c in controls.List.Where(c => c.Visible))
            {
                if (c.BeginGroup && list.Count > 0) list.Add(new ToolStripSeparator());
                ToolStripItem item;
                if (c is CommandBarPopup p) item = new ToolStripMenuItem(c.Caption, null, Items(p.Controls, true));
                else
                {
                    var b = (CommandBarButton)c;
                    // A menu item shows as checked when the button's FaceId is non-zero. In
                    // Office, FaceId only picks the button's icon, and the pressed or checked look
                    // comes from the State property.
                    item = menu ? new ToolStripMenuItem(c.Caption) { Checked = b.FaceId != 0 } : (ToolStripItem)new ToolStripButton(c.Caption);
                    item.Click += (s, e) => b.Execute();
                }
                item.Enabled = c.Enabled;
                item.ToolTipText = c.TooltipText;
                list.Add(item);
            }
            return list.ToArray();
        }

        /// <summary>A docked pane: a title bar with a close box over the add-in's control, and a splitter.</summary>
        Control[] Pane(CustomTaskPane p)
        {
            var box = new Panel { Dock = DockStyle.Right, Width = p.Width };
            var title = new Panel { Dock = DockStyle.Top, Height = 22 };
            var close = new Button { Text = "x", Dock = DockStyle.Right, Width = 24, FlatStyle = FlatStyle.Flat };
            close.Click += (s, e) => p.Visible = false;
            title.Controls.AddRange(new Control[] { new Label { Text = p.Title, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, close });
            p.Control.Dock = DockStyle.Fill;
            box.Controls.AddRange(new Control[] { p.Control, title });
            var splitter = new Splitter { Dock = DockStyle.Right };
            splitter.SplitterMoved += (s, e) => p.Width = box.Width;
            Controls.AddRange(new Control[] { splitter, box });
            return new Control[] { box, splitter };
        }
    }
}
