// Stand-in for the office suite's command bars (Microsoft.Office.Core) and the add-in framework's
// custom task panes (Microsoft.Office.Tools) as the add-ins use them. They are models: every change
// raises the owning explorer's Changed event, and the host program draws them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Models command bars and task panes as plain objects. CommandBars holds the bars, and each
    /// bar or popup holds a CommandBarControls list. Every node keeps the root CommandBars, so an
    /// add, a delete or a change to a property's value raises that root's Changed event. Task panes
    /// instead call their explorer's OnChanged directly.
    /// </summary>
    public enum MsoBarPosition { msoBarTop = 1 }
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
    public enum MsoButtonStyle { msoButtonIconAndCaption = 3 }
    public enum MsoCTPDockPosition { msoCTPDockPositionRight = 2 }
    public enum MsoCTPDockPositionRestrict { msoCTPDockPositionRestrictNoChange = 1 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>One explorer's command bars; ActiveMenuBar is its menu bar, the others are toolbars.</summary>
    public class CommandBars : IEnumerable
    {
        readonly List<CommandBar> bars = new List<CommandBar>();
        public CommandBars() { ActiveMenuBar = Add("Menu Bar"); ActiveMenuBar.Visible = true; }
        public event EventHandler Changed;
        public CommandBar ActiveMenuBar { get; }
        public int Count => bars.Count;
        /// <summary>By name or 1-based index; null for an unknown name.</summary>
        public CommandBar this[object Index] => Index is string n ? bars.FirstOrDefault(b => b.Name == n) : bars[Convert.ToInt32(Index) - 1];

        /// <summary>A new, hidden toolbar at the top.</summary>
        public CommandBar Add(object Name = null, object Position = null, object MenuBar = null, object Temporary = null)
        {
            // Position, MenuBar and Temporary are ignored, so every bar starts hidden at the top.
            // Office instead places the bar where Position says.
            var b = new CommandBar(this, Name as string ?? "Custom " + (bars.Count + 1));
            bars.Add(b);
            OnChanged();
            return b;
        }

        internal void Remove(CommandBar b) { bars.Remove(b); OnChanged(); }
        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
        public IEnumerator GetEnumerator() => bars.ToList().GetEnumerator();
    }

    public abstract class CommandBarNode
    {
        internal CommandBars Root;
        protected void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            Root.OnChanged();
        }
        internal static int? Int(object o) => o == null || o is System.Reflection.Missing ? (int?)null : Convert.ToInt32(o);
    }

    public class CommandBar : CommandBarNode
    {
        bool enabled = true, visible;
        public CommandBar(CommandBars root, string name) { Root = root; Name = name; Controls = new CommandBarControls(root); }
        public string Name { get; }
        public CommandBarControls Controls { get; }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public bool Visible { get => visible; set => Set(ref visible, value); }
        public void Delete() => Root.Remove(this);

        /// <summary>The first control with the tag (and type, when given), searching popups when Recursive.</summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null) =>
            Controls.Find(c => (Tag == null || Tag is System.Reflection.Missing || c.Tag == (string)Tag) && (Int(Type) ?? (int)c.Type) == (int)c.Type, Recursive as bool? ?? false);
    }

    public class CommandBarControls : IEnumerable
    {
        readonly CommandBars root;
        public readonly List<CommandBarControl> List = new List<CommandBarControl>();
        public CommandBarControls(CommandBars root) { this.root = root; }
        public int Count => List.Count;
        /// <summary>By caption or 1-based index.</summary>
        public CommandBarControl this[object Index] => Index is string s ? List.FirstOrDefault(c => c.Caption == s) : List[Convert.ToInt32(Index) - 1];

        /// <summary>A button, or a popup for msoControlPopup; Before is a 1-based position.</summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            // Only the popup type gives a popup; any other type, such as an edit box, gives a
            // button, and Id, Parameter and Temporary are ignored. Office adds the control type
            // that is asked for, and a built-in control when Id is given.
            var c = CommandBarNode.Int(Type) == (int)MsoControlType.msoControlPopup ? new CommandBarPopup() : (CommandBarControl)new CommandBarButton();
            c.Root = root;
            c.Owner = this;
            List.Insert(Math.Min(Math.Max((CommandBarNode.Int(Before) ?? int.MaxValue) - 1, 0), List.Count), c);
            root.OnChanged();
            return c;
        }

        internal CommandBarControl Find(Func<CommandBarControl, bool> match, bool recursive) =>
            List.FirstOrDefault(match) ?? (recursive ? List.OfType<CommandBarPopup>().Select(p => p.Controls.Find(match, true)).FirstOrDefault(c => c != null) : null);

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class CommandBarControl : CommandBarNode
    {
        string caption, tag, tooltip;
        bool enabled = true, visible = true, beginGroup;
        internal CommandBarControls Owner;
        public virtual MsoControlType Type => MsoControlType.msoControlButton;
        public string Caption { get => caption; set => Set(ref caption, value); }
        public string Tag { get => tag; set => Set(ref tag, value); }
        public string TooltipText { get => tooltip; set => Set(ref tooltip, value); }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public bool Visible { get => visible; set => Set(ref visible, value); }
        public bool BeginGroup { get => beginGroup; set => Set(ref beginGroup, value); }
        /// <summary>The children of a popup, 1-based.</summary>
        public virtual int accChildCount => 0;
        public virtual object this[object Index] => null;
        /// <summary>Selection only moves the keyboard focus in a real bar; the host has none to move.</summary>
        public void accSelect(int flagsSelect, object varChild) { }
        public void Delete(object Temporary = null) { Owner.List.Remove(this); Root.OnChanged(); }
    }

    public class CommandBarButton : CommandBarControl
    {
        MsoButtonStyle style;
        int faceId;
        public MsoButtonStyle Style { get => style; set => Set(ref style, value); }
        /// <summary>The host shows a non-zero face as a check mark on menu items.</summary>
        public int FaceId { get => faceId; set => Set(ref faceId, value); }
        public event _CommandBarButtonEvents_ClickEventHandler Click;
        /// <summary>What a click does: raises Click.</summary>
        public void Execute() { var cancel = false; Click?.Invoke(this, ref cancel); }
    }

    public class CommandBarPopup : CommandBarControl
    {
        CommandBarControls controls;
        public override MsoControlType Type => MsoControlType.msoControlPopup;
        public CommandBarControls Controls => controls ?? (controls = new CommandBarControls(Root));
        public override int accChildCount => Controls.Count;
        public override object this[object Index] => Controls[Index];
    }
}

namespace Microsoft.Office.Tools
{
    /// <summary>A task pane of one explorer window; the host docks it on the right.</summary>
    public class CustomTaskPane
    {
        bool visible;
        int width = 240;
        internal readonly ExplorerClass Explorer;
        internal CustomTaskPane(UserControl control, string title, ExplorerClass explorer) { Control = control; Title = title; Explorer = explorer; }
        public UserControl Control { get; }
        public string Title { get; }
        public object Window => Explorer;
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        public event EventHandler VisibleChanged;

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                Explorer.OnChanged();
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Width
        {
            get => width;
            set
            {
                if (width == value) return;
                width = value;
                Explorer.OnChanged();
            }
        }
    }

    /// <summary>An add-in's task panes; the host gives each add-in one.</summary>
    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        readonly ApplicationClass app;
        readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();
        public CustomTaskPaneCollection(ApplicationClass app) { this.app = app; }
        public int Count => panes.Count;
        public CustomTaskPane this[int Index] => panes[Index];
        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, app.ActiveExplorer());

        /// <summary>A new, hidden pane in the explorer window.</summary>
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var e = window as ExplorerClass ?? throw new ArgumentException("Not an explorer window", nameof(window));
            var p = new CustomTaskPane(control, title, e);
            panes.Add(p);
            e.Panes.Add(p);
            e.OnChanged();
            return p;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            customTaskPane.Explorer.Panes.Remove(customTaskPane);
            customTaskPane.Explorer.OnChanged();
            return panes.Remove(customTaskPane);
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => panes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
