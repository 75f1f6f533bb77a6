// Stand-in for the mail client's object model (its interop assembly): the interfaces, enums and events
// the project calls, working on the item store of the SolmeVan stand-in (SolmeVan.Store), so that this
// object model, the COM library stand-in and the host program see the same items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SolmeVan.Store;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Wraps the store's items and folders in the object-model interfaces, choosing the item class
    /// by message class in ApplicationClass.Wrap. Item properties are read and written by name,
    /// resolved to property tags on the underlying MapiItem. A write marks the wrapper unsaved
    /// until Save. Explorer models hold a folder, a selection, command bars and task panes, and
    /// raise Changed for the host to redraw. Appointments reach their recurrence through a pattern
    /// wrapper whose exceptions are the store's RecurrenceException entries.
    /// </summary>
    public enum OlDefaultFolders { olFolderSentMail = 5, olFolderInbox = 6 }
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3 }
    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }
    public enum OlTaskStatus { olTaskNotStarted = 0, olTaskInProgress = 1, olTaskComplete = 2, olTaskWaiting = 3, olTaskDeferred = 4 }
    public enum OlRecurrenceType { olRecursDaily = 0, olRecursWeekly = 1, olRecursMonthly = 2, olRecursMonthNth = 3, olRecursYearly = 5, olRecursYearNth = 6 }
    public enum OlDaysOfWeek { }
    public enum OlBusyStatus { }
    public enum OlUserPropertyType { olText = 1 }
    public enum OlCategoryColor { olCategoryColorGreen = 5, olCategoryColorBlue = 8, olCategoryColorDarkGray = 14, olCategoryColorDarkBlue = 23 }

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();

    public interface Application
    {
        NameSpace Session { get; }
        NameSpace GetNamespace(string Type);
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        Explorer ActiveExplorer();
    }

    public interface NameSpace
    {
        Categories Categories { get; }
        string CurrentProfileName { get; }
        bool Offline { get; }
        Folder GetDefaultFolder(OlDefaultFolders FolderType);
        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);
    }

    /// <summary>Derives from the COM library's MAPIFolder: callers that import both namespaces name it.</summary>
    public interface Folder : SolmeVan.MAPIFolder
    {
        string StoreID { get; }
        string Name { get; }
        OlItemType DefaultItemType { get; }
    }

    public interface Categories : IEnumerable
    {
        int Count { get; }
        /// <summary>By 1-based index, name or ID; null when there is none.</summary>
        Category this[object Index] { get; }
        Category Add(string Name, object Color = null, object ShortcutKey = null);
    }
    public interface Category { string Name { get; } string CategoryID { get; } OlCategoryColor Color { get; } int ShortcutKey { get; } }

    public interface Explorers : IEnumerable
    {
        int Count { get; }
        Explorer this[object Index] { get; }
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }
    public interface Inspectors : IEnumerable { int Count { get; } }

    public interface _Explorer
    {
        Application Application { get; }
        Core.CommandBars CommandBars { get; }
        Folder CurrentFolder { get; }
        Selection Selection { get; }
    }
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_10_CloseEventHandler Close;
    }
    public interface Explorer : _Explorer, ExplorerEvents_10_Event { }

    public interface _Selection : IEnumerable { int Count { get; } object this[object Index] { get; } }
    public interface Selection : _Selection { }

    public interface _MailItem
    {
        Application Application { get; }
        string EntryID { get; }
        object Parent { get; }
        string Subject { get; set; }
        string Body { get; set; }
        string Categories { get; set; }
        string To { get; set; }
        DateTime ReceivedTime { get; }
        bool Sent { get; }
        DateTime SentOn { get; }
        bool DeleteAfterSubmit { get; set; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        UserProperties UserProperties { get; }
        MailItem Forward();
        void Send();
        void Save();
        void Delete();
    }
    public interface MailItem : _MailItem { }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
        void Remove(int Index);
        bool ResolveAll();
    }
    /// <summary>Type: 1 To, 2 Cc, 3 Bcc. Resolved when the address is an SMTP address.</summary>
    public interface Recipient { string Name { get; } string Address { get; } int Type { get; set; } bool Resolved { get; } bool Resolve(); }
    public interface Attachments { int Count { get; } Attachment this[object Index] { get; } void Remove(int Index); }
    public interface Attachment { string FileName { get; } int Size { get; } }

    public interface UserProperties
    {
        UserProperty Find(string Name, object Custom = null);
        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null);
        UserProperty this[object Index] { get; }
    }
    public interface UserProperty { string Name { get; } string Value { get; set; } }

    // The members sit on the item interfaces, not on the _-prefixed ones: the data layer looks up
    // writable properties of _AppointmentItem, _ContactItem and _TaskItem by reflection and otherwise
    // writes through MAPI, which here is the store's own property set. Categories is the exception: its
    // MAPI fallback would write the list as one string.
    public interface _AppointmentItem { string Categories { get; set; } }
    public interface AppointmentItem : _AppointmentItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        string Body { get; set; }
        /// <summary>Local time.</summary>
        DateTime Start { get; set; }
        int Duration { get; set; }
        bool AllDayEvent { get; set; }
        OlBusyStatus BusyStatus { get; set; }
        bool ReminderSet { get; set; }
        int ReminderMinutesBeforeStart { get; set; }
        bool IsOnlineMeeting { get; set; }
        bool IsRecurring { get; }
        string GlobalAppointmentID { get; }
        DateTime LastModificationTime { get; }
        bool Saved { get; }
        RecurrencePattern GetRecurrencePattern();
        void ClearRecurrencePattern();
        void Save();
        void Delete();
    }
    public interface _ContactItem { string Categories { get; set; } }
    public interface ContactItem : _ContactItem { DateTime LastModificationTime { get; } void Save(); }
    public interface _TaskItem { }
    public interface TaskItem : _TaskItem { DateTime LastModificationTime { get; } void Save(); }

    public interface RecurrencePattern
    {
        OlRecurrenceType RecurrenceType { get; set; }
        OlDaysOfWeek DayOfWeekMask { get; set; }
        /// <summary>Yearly patterns count in months.</summary>
        int Interval { get; set; }
        int DayOfMonth { get; set; }
        int MonthOfYear { get; set; }
        int Instance { get; set; }
        int Duration { get; set; }
        DateTime PatternStartDate { get; set; }
        DateTime StartTime { get; set; }
        DateTime PatternEndDate { get; set; }
        bool NoEndDate { get; set; }
        int Occurrences { get; set; }
        Exceptions Exceptions { get; }
        AppointmentItem GetOccurrence(DateTime StartDate);
    }
    public interface Exceptions : IEnumerable { int Count { get; } }
    public interface Exception { bool Deleted { get; } DateTime OriginalDate { get; } AppointmentItem AppointmentItem { get; } }

    /// <summary>The application over the store that $TELLERIX_OUTLOOK_STORE names (see SolmeVan.Store).
    /// The public members the interfaces lack are for the host program.</summary>
    public class ApplicationClass : Application
    {
        public readonly MapiStore Store = MapiStore.Open();
        public readonly ExplorersClass ExplorerList = new ExplorersClass();
        public readonly NameSpaceClass Ns;
        public ApplicationClass() { Ns = new NameSpaceClass(this); }
        public NameSpace Session => Ns;
        public NameSpace GetNamespace(string Type) => Ns;
        public Explorers Explorers => ExplorerList;
        /// <summary>
        /// Always empty here, while Outlook lists the open inspector windows.
        /// </summary>
        public Inspectors Inspectors => new ObjList(new object[0]);
        public Explorer ActiveExplorer() => ExplorerList.Active;

        /// <summary>The object-model item for a store item, by its message class.</summary>
        public object Wrap(MapiItem m)
        {
            // Any message class other than appointment, contact or task gives a mail item here.
            // Outlook gives other kinds, such as meeting requests or reports, their own item
            // classes.
            var c = m.MessageClass ?? "";
            bool Is(string k) => c.StartsWith(k, StringComparison.OrdinalIgnoreCase);
            return Is("IPM.Appointment") ? new AppointmentItemClass(this, m) : Is("IPM.Contact") ? new ContactItemClass(this, m)
                : Is("IPM.Task") ? new TaskItemClass(this, m) : (object)new MailItemClass(this, m);
        }

        internal static COMException NotFound(string what) => new COMException("The object could not be found: " + what, unchecked((int)0x8004010F));
    }

    public class NameSpaceClass : NameSpace
    {
        readonly ApplicationClass app;
        public NameSpaceClass(ApplicationClass app) { this.app = app; }
        public Categories Categories => new CategoriesClass(new RdoCategories(app.Store));
        public string CurrentProfileName => Environment.GetEnvironmentVariable("TELLERIX_OUTLOOK_PROFILE") ?? "Default";
        /// <summary>Starts as $TELLERIX_OUTLOOK_OFFLINE == "1"; the host's "Work Offline" switches it.</summary>
        public bool Offline { get; set; } = Environment.GetEnvironmentVariable("TELLERIX_OUTLOOK_OFFLINE") == "1";
        public Folder GetDefaultFolder(OlDefaultFolders FolderType) =>
            new FolderClass(app.Store.GetDefaultFolder((int)FolderType) ?? throw ApplicationClass.NotFound(FolderType.ToString()));

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            if (EntryIDStore is string s && s.Length > 0 && !s.Equals(app.Store.EntryID, StringComparison.OrdinalIgnoreCase)) throw ApplicationClass.NotFound(s);
            return app.Wrap(app.Store.GetItem(EntryIDItem ?? "") ?? throw ApplicationClass.NotFound(EntryIDItem));
        }
    }

    class CategoriesClass : Categories
    {
        readonly RdoCategories list;
        public CategoriesClass(RdoCategories list) { this.list = list; }
        IEnumerable<Category> All => list.Cast<SolmeVan.IRDOCategory>().Select(c => new CategoryClass(c));
        public int Count => list.Count;
        public Category this[object Index] => Index is int i ? All.ElementAtOrDefault(i - 1)
            : All.FirstOrDefault(c => string.Equals(c.Name, (string)Index, StringComparison.OrdinalIgnoreCase) || c.CategoryID == (string)Index);
        public Category Add(string Name, object Color = null, object ShortcutKey = null) => new CategoryClass(list.Add(Name, Color, ShortcutKey));
        public IEnumerator GetEnumerator() => All.GetEnumerator();
    }

    class CategoryClass : Category
    {
        readonly SolmeVan.IRDOCategory c;
        public CategoryClass(SolmeVan.IRDOCategory c) { this.c = c; }
        public string Name => c.Name;
        public string CategoryID => c.CategoryID;
        public OlCategoryColor Color => (OlCategoryColor)(int)c.Color;
        public int ShortcutKey => c.ShortcutKey;
    }

    public class FolderClass : Folder
    {
        public readonly MapiFolder F;
        public FolderClass(MapiFolder f) { F = f; }
        public string EntryID => F.EntryID;
        public string StoreID => F.Store.EntryID;
        public string Name => F.Name;
        public OlItemType DefaultItemType => new[] { "IPM.Appointment", "IPM.Contact", "IPM.Task" }
            .Select((c, i) => F.DefaultMessageClass.StartsWith(c, StringComparison.OrdinalIgnoreCase) ? (OlItemType)(i + 1) : 0).Max();
    }

    public class ExplorersClass : Explorers
    {
        public readonly List<ExplorerClass> List = new List<ExplorerClass>();
        public ExplorerClass Active;
        public int Count => List.Count;
        public Explorer this[object Index] => List[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;
        internal void Add(ExplorerClass e) { List.Add(e); Active = e; NewExplorer?.Invoke(e); }
    }

    /// <summary>An explorer window's model. The host switches its folder, sets its selection and draws
    /// its command bars and task panes when Changed is raised (from any thread).</summary>
    public class ExplorerClass : Explorer
    {
        readonly ApplicationClass app;
        List<object> selection = new List<object>();
        public readonly Core.CommandBars Bars = new Core.CommandBars();
        public readonly List<Tools.CustomTaskPane> Panes = new List<Tools.CustomTaskPane>();
        public FolderClass Folder { get; private set; }
        public event EventHandler Changed;

        /// <summary>Raises Explorers.NewExplorer.</summary>
        public ExplorerClass(ApplicationClass app, MapiFolder folder)
        {
            this.app = app;
            Folder = new FolderClass(folder);
            Bars.Changed += (s, e) => OnChanged();
            app.ExplorerList.Add(this);
        }

        public Application Application => app;
        public Core.CommandBars CommandBars => Bars;
        public Folder CurrentFolder => Folder;
        public Selection Selection => new ObjList(selection);
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        public event ExplorerEvents_10_CloseEventHandler Close;

        public void SwitchFolder(MapiFolder f) { Folder = new FolderClass(f); selection.Clear(); FolderSwitch?.Invoke(); }
        public void Select(IEnumerable<MapiItem> items) { selection = items.Select(app.Wrap).ToList(); SelectionChange?.Invoke(); }
        public void Activate() => app.ExplorerList.Active = this;

        public void Closed()
        {
            Close?.Invoke();
            app.ExplorerList.List.Remove(this);
            if (app.ExplorerList.Active == this) app.ExplorerList.Active = app.ExplorerList.List.LastOrDefault();
        }

        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    class ObjList : Inspectors, Selection, Exceptions
    {
        readonly IList<object> items;
        public ObjList(IEnumerable<object> items) { this.items = items.ToList(); }
        public int Count => items.Count;
        public object this[object Index] => items[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>An item over a store item; SolmeVan's safe wrappers reach the same item through IMapiObject.</summary>
    public abstract class ItemClass : IMapiObject
    {
        protected readonly ApplicationClass app;
        protected readonly MapiItem m;
        bool dirty;
        protected ItemClass(ApplicationClass app, MapiItem m) { this.app = app; this.m = m; }
        public MapiItem MapiItem => m;
        public Application Application => app;
        public string EntryID => m.EntryID;
        public object Parent => new FolderClass(m.Folder);
        public string Subject { get => Get("Subject") as string; set => Set("Subject", value); }
        public string Body { get => Get("Body") as string; set => Set("Body", value); }
        public string Categories { get => Get("Categories") is string[] a ? string.Join(", ", a) : null; set => Set("Categories", value); }
        public DateTime LastModificationTime => Time("LastModificationTime") ?? DateTime.Now;
        public bool Saved => !dirty;
        public virtual void Save() { m.Save(); dirty = false; }

        /// <summary>Moves the item to Deleted Items; deletes it there.</summary>
        public virtual void Delete()
        {
            var bin = m.Folder.Store.GetDefaultFolder(3);
            if (m.Folder.GetItem(m.EntryID) == null) return;
            if (m.Folder.RelPath == bin.RelPath) m.Delete(); else m.MoveTo(bin);
        }

        internal static int Tag(string name) => PropTags.Resolve(name) ?? throw new ArgumentException("Unknown property " + name);
        protected object Get(string name) => m.Get(Tag(name));
        protected void Set(string name, object value) { m.Set(Tag(name), value); dirty = true; }
        protected DateTime? Time(string name) => (Get(name) as DateTime?)?.ToLocalTime();
    }

    class ContactItemClass : ItemClass, ContactItem { public ContactItemClass(ApplicationClass app, MapiItem m) : base(app, m) { } }
    class TaskItemClass : ItemClass, TaskItem { public TaskItemClass(ApplicationClass app, MapiItem m) : base(app, m) { } }

    public class MailItemClass : ItemClass, MailItem
    {
        const int Flags = 0x0E070003, Unsent = 8;
        static readonly DateTime None = new DateTime(4501, 1, 1);
        public MailItemClass(ApplicationClass app, MapiItem m) : base(app, m) { }
        List<MapiProps> Rows => m.Table("recipient");
        public DateTime ReceivedTime => Time("ReceivedTime") ?? None;
        public DateTime SentOn => Time("SentOn") ?? None;
        public bool Sent => ((m.Get(Flags) as int? ?? 0) & Unsent) == 0;
        /// <summary>
        /// Kept on this wrapper only, so a new wrapper for the same item starts at false. Outlook
        /// keeps this flag on the item itself.
        /// </summary>
        public bool DeleteAfterSubmit { get; set; }
        public Recipients Recipients => new RecipientsClass(Rows);
        public Attachments Attachments => new AttachmentsClass(m.Table("attachment"));
        public UserProperties UserProperties => new UserPropertiesClass(m);
        public string To { get => Names(1); set => SetNames(1, value); }

        string Names(int type) => string.Join("; ", Recipients.Cast<Recipient>().Where(r => r.Type == type).Select(r => r.Name));
        void SetNames(int type, string names)
        {
            Rows.RemoveAll(r => new RecipientClass(r).Type == type);
            foreach (var n in (names ?? "").Split(';', ',').Select(n => n.Trim()).Where(n => n.Length > 0)) Recipients.Add(n).Type = type;
        }

        /// <summary>An unsent copy in "Drafts" with the original quoted and its attachments.</summary>
        public MailItem Forward()
        {
            var f = new MapiFolder(m.Folder.Store, "Drafts").CreateItem("IPM.Note");
            f.Set(Tag("Subject"), "FW: " + Subject);
            f.Set(Tag("Body"), "\r\n\r\n-----Original Message-----\r\nFrom: " + Get("SenderName") + "\r\nSent: " + SentOn + "\r\nTo: " + To
                + "\r\nSubject: " + Subject + "\r\n\r\n" + Body);
            f.Set(Flags, Unsent);
            f.Table("attachment").AddRange(m.Table("attachment"));
            return new MailItemClass(app, f);
        }

        /// <summary>Sends from $TELLERIX_OUTLOOK_ADDRESS (default user@localhost): the mail goes to Sent
        /// Items with its recipients, unless DeleteAfterSubmit; nothing leaves the machine.</summary>
        public void Send()
        {
            if (Rows.Count == 0 || !Recipients.ResolveAll()) throw new COMException("One or more names are not recognized.", unchecked((int)0x80004005));
            var me = Environment.GetEnvironmentVariable("TELLERIX_OUTLOOK_ADDRESS") ?? Environment.UserName + "@localhost";
            var now = DateTime.UtcNow;
            Set("SenderName", Environment.UserName);
            Set("SenderEmailAddress", me);
            Set("SenderSMTPAddress", me);
            Set("SentOn", now);
            Set("ReceivedTime", now);
            m.Set(Flags, 1);
            var old = m.Folder.GetItem(m.EntryID) != null ? m.Folder : null;
            m.Folder = m.Folder.Store.GetDefaultFolder(5);
            if (old != null && old.RelPath != m.Folder.RelPath) new MapiItem { Folder = old, EntryID = m.EntryID }.Delete();
            if (!DeleteAfterSubmit) Save();
        }
    }

    class RecipientsClass : Recipients
    {
        readonly List<MapiProps> rows;
        public RecipientsClass(List<MapiProps> rows) { this.rows = rows; }
        public int Count => rows.Count;
        public Recipient this[object Index] => new RecipientClass(rows[Convert.ToInt32(Index) - 1]);
        public Recipient Add(string Name) { var r = new MapiProps(); rows.Add(r); return new RecipientClass(r, Name); }
        public void Remove(int Index) => rows.RemoveAt(Index - 1);
        public bool ResolveAll() => rows.Select(r => new RecipientClass(r).Resolve()).ToList().All(ok => ok);
        public IEnumerator GetEnumerator() => rows.Select(r => new RecipientClass(r)).GetEnumerator();
    }

    /// <summary>A row of the item's "recipient" table, as SolmeVan's safe recipients read it.</summary>
    class RecipientClass : Recipient
    {
        readonly MapiProps r;
        public RecipientClass(MapiProps r, string name = null)
        {
            this.r = r;
            if (name == null) return;
            r[ItemClass.Tag("FULLNAME")] = r[ItemClass.Tag("EmailAddress")] = name;
            r[ItemClass.Tag("AddressType")] = "SMTP";
            Type = 1;
            // A recipient added by name is resolved at once here when the name contains @. Outlook
            // leaves a new recipient unresolved until Resolve or ResolveAll is called.
            Resolve();
        }
        public string Name => r[ItemClass.Tag("FULLNAME")] as string ?? Address;
        public string Address => r[ItemClass.Tag("EmailAddress")] as string;
        public int Type { get => r[ItemClass.Tag("RecipientType")] as int? ?? 1; set => r[ItemClass.Tag("RecipientType")] = value; }
        public bool Resolved => r[ItemClass.Tag("SMTPAddress")] != null;
        public bool Resolve()
        {
            // Resolving only checks for @ here, while Outlook looks the name up in its address
            // books.
            if (Address != null && Address.Contains("@")) r[ItemClass.Tag("SMTPAddress")] = Address;
            return Resolved;
        }
    }

    /// <summary>The rows of the item's "attachment" table (AttachFileName, AttachSize, AttachData), 1-based.</summary>
    class AttachmentsClass : Attachments
    {
        readonly List<MapiProps> rows;
        public AttachmentsClass(List<MapiProps> rows) { this.rows = rows; }
        public int Count => rows.Count;
        public Attachment this[object Index] => new AttachmentClass(rows[Convert.ToInt32(Index) - 1]);
        public void Remove(int Index) => rows.RemoveAt(Index - 1);
    }

    class AttachmentClass : Attachment
    {
        readonly MapiProps a;
        public AttachmentClass(MapiProps a) { this.a = a; }
        public string FileName => a[ItemClass.Tag("AttachFileName")] as string;
        public int Size => a[ItemClass.Tag("AttachSize")] as int? ?? (a[ItemClass.Tag("AttachData")] as byte[])?.Length ?? 0;
    }

    /// <summary>User properties are string properties named in the public strings set, by their name.</summary>
    class UserPropertiesClass : UserProperties
    {
        readonly MapiItem m;
        public UserPropertiesClass(MapiItem m) { this.m = m; }
        internal static int Tag(string name) => PropTags.Named(PropTags.PublicStrings, name) | 0x1F;
        public UserProperty Find(string Name, object Custom = null) => m.Get(Tag(Name)) == null ? null : new UserPropertyClass(m, Name);
        public UserProperty this[object Index] => Find(Convert.ToString(Index));

        /// <summary>
        /// Type is ignored and every property is stored as a string, while Outlook creates the
        /// property with the type that is given.
        /// </summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            if (m.Get(Tag(Name)) == null) m.Set(Tag(Name), "");
            return new UserPropertyClass(m, Name);
        }
    }

    class UserPropertyClass : UserProperty
    {
        readonly MapiItem m;
        public UserPropertyClass(MapiItem m, string name) { this.m = m; Name = name; }
        public string Name { get; }
        public string Value { get => Convert.ToString(m.Get(UserPropertiesClass.Tag(Name))); set => m.Set(UserPropertiesClass.Tag(Name), value ?? ""); }
    }

    /// <summary>An appointment, or one occurrence of a recurring one (its exception item; an occurrence
    /// not yet changed joins the pattern's exceptions when it is saved).</summary>
    public class AppointmentItemClass : ItemClass, AppointmentItem
    {
        const string Online = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/0x8240000B";
        readonly RecurrenceException occurrence;
        public AppointmentItemClass(ApplicationClass app, MapiItem m, RecurrenceException occurrence = null) : base(app, m) { this.occurrence = occurrence; }

        public DateTime Start
        {
            get => Time("START") ?? DateTime.Today;
            set { var d = Duration; Set("START", Recurrence.Utc(value)); Set("END", Recurrence.Utc(value).AddMinutes(d)); }
        }
        public int Duration
        {
            get => Get("DURATION") as int? ?? 30;
            set { Set("END", Recurrence.Utc(Start).AddMinutes(value)); Set("DURATION", value); }
        }
        public bool AllDayEvent { get => Get("ALLDAYEVENT") as bool? ?? false; set => Set("ALLDAYEVENT", value); }
        public OlBusyStatus BusyStatus { get => (OlBusyStatus)(Get("BUSYSTATUS") as int? ?? 2); set => Set("BUSYSTATUS", (int)value); }
        public bool ReminderSet { get => Get("REMINDERSET") as bool? ?? false; set => Set("REMINDERSET", value); }
        public int ReminderMinutesBeforeStart { get => Get("REMINDERMINUTESBEFORESTART") as int? ?? 15; set => Set("REMINDERMINUTESBEFORESTART", value); }
        public bool IsOnlineMeeting { get => Get(Online) as bool? ?? false; set => Set(Online, value); }
        public bool IsRecurring => (m.Master ?? m).Recurrence != null;
        public string GlobalAppointmentID => Get("GLOBALAPPOINTMENTID") is byte[] b ? MapiProps.Hex(b) : null;

        /// <summary>Makes the item recurring (weekly on its start day) when it is not yet.</summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            if (m.Recurrence == null)
            {
                var s = Start;
                m.Recurrence = new Recurrence { Start = s, DayOfWeekMask = 1 << (int)s.DayOfWeek, DayOfMonth = s.Day, MonthOfYear = s.Month, Duration = Duration };
            }
            return new RecurrencePatternClass(this, m.Recurrence);
        }

        public void ClearRecurrencePattern() => m.Recurrence = null;

        public override void Save()
        {
            if (occurrence != null && !m.Master.Recurrence.Exceptions.Contains(occurrence)) m.Master.Recurrence.Exceptions.Add(occurrence);
            base.Save();
        }

        public override void Delete()
        {
            if (occurrence == null) { base.Delete(); return; }
            m.Master.Recurrence.GetException(m.Master, occurrence.OriginalDate, true);
            m.Master.Save();
        }
    }

    class RecurrencePatternClass : RecurrencePattern
    {
        readonly AppointmentItemClass item;
        readonly Recurrence r;
        public RecurrencePatternClass(AppointmentItemClass item, Recurrence r) { this.item = item; this.r = r; }

        /// <summary>A new type starts from that type's defaults for the pattern's start.</summary>
        public OlRecurrenceType RecurrenceType
        {
            get => (OlRecurrenceType)r.Type;
            set
            {
                if (r.Type == (int)value) return;
                r.Type = (int)value;
                r.Interval = r.Type >= 5 ? 12 : 1;
                r.DayOfWeekMask = r.Type == 0 ? 0 : 1 << (int)r.Start.DayOfWeek;
                r.DayOfMonth = r.Start.Day;
                r.MonthOfYear = r.Start.Month;
                r.Instance = 1;
            }
        }
        public OlDaysOfWeek DayOfWeekMask { get => (OlDaysOfWeek)r.DayOfWeekMask; set => r.DayOfWeekMask = (int)value; }
        public int Interval { get => r.Interval; set => r.Interval = value; }
        public int DayOfMonth { get => r.DayOfMonth; set => r.DayOfMonth = value; }
        public int MonthOfYear { get => r.MonthOfYear; set => r.MonthOfYear = value; }
        public int Instance { get => r.Instance; set => r.Instance = value; }
        public int Duration { get => r.Duration; set => r.Duration = value; }
        public DateTime PatternStartDate { get => r.Start.Date; set => r.Start = value.Date + r.Start.TimeOfDay; }
        public DateTime StartTime { get => r.Start; set => r.Start = r.Start.Date + value.TimeOfDay; }
        public DateTime PatternEndDate { get => r.PatternEndDate; set { r.PatternEndDate = value.Date; r.EndKind = 1; } }
        public bool NoEndDate { get => r.EndKind == 3; set => r.EndKind = value ? 3 : r.EndKind == 3 ? 1 : r.EndKind; }
        public int Occurrences { get => r.EndKind == 1 ? r.Dates().Count() : r.Occurrences; set { r.Occurrences = value; r.EndKind = 2; } }
        public Exceptions Exceptions => new ObjList(r.Exceptions.OrderBy(x => x.OriginalDate).Select(x => new ExceptionClass(this, x)));

        /// <summary>The occurrence on the date of StartDate (local); an error when the pattern has none.</summary>
        public AppointmentItem GetOccurrence(DateTime StartDate)
        {
            // Only the date of StartDate is matched here. Outlook needs the exact start date and
            // time of the occurrence and gives an error when the time differs.
            var d = StartDate.Date;
            var x = r.Exceptions.FirstOrDefault(e => e.OriginalDate == d);
            if (x?.Deleted ?? !r.IsOccurrence(d)) throw new COMException("The item has no occurrence on " + d.ToShortDateString(), unchecked((int)0x8004010F));
            if (x == null) r.Exceptions.Remove(x = r.GetException(item.MapiItem, d));
            return Occurrence(x);
        }

        internal AppointmentItem Occurrence(RecurrenceException x) => new AppointmentItemClass((ApplicationClass)item.Application, x.Item, x);
    }

    class ExceptionClass : Exception
    {
        readonly RecurrencePatternClass pattern;
        readonly RecurrenceException x;
        public ExceptionClass(RecurrencePatternClass pattern, RecurrenceException x) { this.pattern = pattern; this.x = x; }
        public bool Deleted => x.Deleted;
        public DateTime OriginalDate => x.OriginalDate + pattern.StartTime.TimeOfDay;
        public AppointmentItem AppointmentItem => x.Deleted ? throw new COMException("The occurrence was deleted.", unchecked((int)0x8004010F)) : pattern.Occurrence(x);
    }
}
