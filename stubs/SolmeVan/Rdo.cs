// Stand-in for the COM library for MAPI ("SolmeVan"): session, stores, folders, items, recurrence,
// categories, safe item wrappers and MAPIUtils, working on the file store of Store.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using SolmeVan.Store;

namespace SolmeVan
{
    /// <summary>Called by the native SolmeVan64.dll class factory: a new object for a CLSID, as an
    /// IUnknown pointer (zero for a class this stand-in does not make).</summary>
    public static class ComEntry
    {
        /// <summary>
        /// Maps a CLSID string to a new session, safe item or utils object and returns it as an
        /// IUnknown pointer, or zero for any other CLSID; the four safe-item CLSIDs all build the
        /// same SafeItem class. RdoSession.Logon opens the MapiStore that the session's
        /// store-backed members share, and those members throw until Logon runs or once Logoff
        /// clears it. Folder and item wrappers hold a MapiFolder or MapiItem and read and write its
        /// properties by PropTags tag. RdoMail.Wrap picks the wrapper by message-class prefix, and
        /// SafeItem and RdoUtils accept only objects exposing IMapiObject.
        /// </summary>
        public static IntPtr Create(string clsid)
        {
            object o;
            switch (new Guid(clsid).ToString().ToUpperInvariant())
            {
                case "29AB7A12-B531-450E-8F7A-EA94C2F3C05F": o = new RdoSession(); break;
                case "741BEEFD-AEC0-4AFF-84AF-4F61D15F5526":
                case "4FD5C4D3-6C15-4EA0-9EB9-EEE8FC74A91B":
                case "620D55B0-F2FB-464E-A278-B4308DB1DB2B":
                case "7A41359E-0407-470F-B3F7-7C6A0F7C449A": o = new SafeItem(); break;
                case "4A5E947E-C407-4DCC-A0B5-5658E457153B": o = new RdoUtils(); break;
                default: return IntPtr.Zero;
            }
            return Marshal.GetIUnknownForObject(o);
        }
    }
}

namespace SolmeVan.Store
{
    public class ComObject : IUnknown
    {
        /// <summary>Set by the loader; not checked.</summary>
        public string AuthKey { get; set; }

        internal static COMException NotFound(string what) => new COMException("Not found: " + what, unchecked((int)0x8004010F));
        internal static int TagOf(object tag) => tag is string s
            ? PropTags.Resolve(s) ?? throw new COMException("Unknown property " + s, unchecked((int)0x80070057))
            : unchecked((int)Convert.ToInt64(tag));
        internal static object ToCom(object v) => v is byte[] b ? b.Cast<object>().ToArray() : v is string[] a ? a.Cast<object>().ToArray() : v;
        /// <summary>rdoItemType value: message class, and the default folder kind it lives in.</summary>
        internal static readonly Dictionary<int, Tuple<string, int>> ItemTypes = new Dictionary<int, Tuple<string, int>>
        {
            [1] = Tuple.Create("IPM.Appointment", 9), [2] = Tuple.Create("IPM.Contact", 10), [3] = Tuple.Create("IPM.Task", 13), [5] = Tuple.Create("IPM.Note", 5)
        };
    }

    public sealed class RdoList : ComObject, RDOProfiles, RDOAccounts, iRDOStores, RDOExceptions, SafeRecipients, SafeAttachments
    {
        readonly List<object> items;
        public RdoList(IEnumerable<object> items) { this.items = items.ToList(); }
        public int Count => items.Count;
        public string DefaultProfileName => items.FirstOrDefault() as string;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>An address entry; also serves as account and time zone (all three are a name).</summary>
    public sealed class RdoEntry : ComObject, RDOAddressEntry, RDOAccount, RDOTimezones, RDOTimezone
    {
        public RdoEntry(string name, string smtp) { Name = name; SMTPAddress = smtp; }
        public string Name { get; }
        public string SMTPAddress { get; }
        public string AccountTypeStr { get; set; }
        public RDOTimezone CurrentTimeZone => this;
    }

    public sealed class RdoSession : ComObject, RDOSession
    {
        MapiStore store;
        MapiStore Store => store ?? throw new COMException("Not logged on", unchecked((int)0x80040605));
        static string DefaultProfile => Environment.GetEnvironmentVariable("TELLERIX_OUTLOOK_PROFILE") ?? "Default";

        public bool LoggedOn => store != null;
        public string ProfileName { get; private set; }
        public void Logon(string ProfileName = null) { store = MapiStore.Open(); this.ProfileName = string.IsNullOrEmpty(ProfileName) ? DefaultProfile : ProfileName; }
        public void Logoff() => store = null;
        public RDOProfiles Profiles => new RdoList(new[] { DefaultProfile });
        public string OutlookVersion => "16.0.0.0";
        public RDOAddressEntry CurrentUser => new RdoEntry(Environment.UserName, null);
        public RDOTimezones TimeZones => new RdoEntry(TimeZoneInfo.Local.StandardName, null);
        public RDOAccounts Accounts => new RdoList(new[] { new RdoEntry(Store.Name, null) { AccountTypeStr = "Local" } });
        public iRDOStores Stores => new RdoList(new[] { new RdoStore(Store) });
        public int ExchangeConnectionMode => 0;
        public string ExchangeMailboxServerName => null;
        public string ExchangeMailboxServerVersion => null;
        public bool CompareEntryIDs(string EntryID1, string EntryID2) => string.Equals(EntryID1, EntryID2, StringComparison.OrdinalIgnoreCase);

        /// <summary>An address entry ID here is the hex of "[type:]address"; its SMTP address is the
        /// part holding '@'.</summary>
        public RDOAddressEntry GetAddressEntryFromID(string EntryID, object Flags = null)
        {
            var text = Encoding.UTF8.GetString((byte[])MapiProps.Coerce(0x102, EntryID));
            var smtp = text.Substring(text.LastIndexOf(':') + 1);
            return smtp.Contains("@") ? new RdoEntry(smtp, smtp) : throw NotFound(EntryID);
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType) => new RdoFolder(Store.GetDefaultFolder((int)FolderType) ?? throw NotFound(FolderType.ToString()));

        public RDOFolder GetFolderFromID(string EntryIDFolder, string EntryIDStore = null, int Flags = 0)
        {
            CheckStore(EntryIDStore);
            return new RdoFolder(Store.GetFolder(EntryIDFolder) ?? throw NotFound(EntryIDFolder));
        }

        public RDOMail GetMessageFromID(string EntryIDMessage, string EntryIDStore = null, int Flags = 0)
        {
            CheckStore(EntryIDStore);
            return RdoMail.Wrap(Store.GetItem(EntryIDMessage) ?? throw NotFound(EntryIDMessage));
        }

        void CheckStore(string id) { if (!string.IsNullOrEmpty(id) && !CompareEntryIDs(id, Store.EntryID)) throw NotFound(id); }

        public object GetRDOObjectFromOutlookObject(object OutlookObject, object GetParentObject = null) =>
            OutlookObject is RdoMail ? OutlookObject : OutlookObject is IMapiObject o ? RdoMail.Wrap(o.MapiItem) : throw new ArgumentException("Not a store object", nameof(OutlookObject));

        /// <summary>No dialog: picks the folder named by $TELLERIX_OUTLOOK_PICK_FOLDER (a path below the
        /// store like "Contacts/Work", or a folder path; empty means cancel), else the given folder, else
        /// the default folder of the wanted item type. Null when the pick does not hold that type.</summary>
        public RDOFolder PickFolder(object Folder, string Caption, object ParentWindow, object Flags, object FolderType)
        {
            var type = FolderType == null || FolderType is Missing ? null : ItemTypes[Convert.ToInt32(FolderType)];
            var path = Environment.GetEnvironmentVariable("TELLERIX_OUTLOOK_PICK_FOLDER");
            var f = path != null
                ? Store.AllFolders().FirstOrDefault(x => x.RelPath == path.Replace('\\', '/').Trim('/') || x.FolderPath == path)
                : (Folder as RdoFolder)?.Folder ?? (type != null ? Store.GetDefaultFolder(type.Item2) : null);
            return f == null || type != null && !f.DefaultMessageClass.StartsWith(type.Item1, StringComparison.OrdinalIgnoreCase) ? null : new RdoFolder(f);
        }
    }

    public sealed class RdoStore : ComObject, RDOPstStore
    {
        readonly MapiStore store;
        public RdoStore(MapiStore store) { this.store = store; }
        public string EntryID => store.EntryID;
        public string Name => store.Name;
        public int StoreKind => 1;
        public string PstPath => store.Root;
        public IRDOCategories Categories => new RdoCategories(store);
    }

    /// <summary>The category list, kept as XML (the client's category list format) in a hidden
    /// "IPM.Configuration.CategoryList" item of the Calendar folder.</summary>
    public sealed class RdoCategories : ComObject, IRDOCategories
    {
        readonly MapiItem item;

        public RdoCategories(MapiStore store)
        {
            var cal = store.GetDefaultFolder(9);
            item = cal.Items(true).FirstOrDefault(i => i.MessageClass == "IPM.Configuration.CategoryList") ?? cal.CreateItem("IPM.Configuration.CategoryList", true);
        }

        XElement Root => item.Get(PropTags.RoamingXmlStream) is byte[] b ? XElement.Parse(Encoding.UTF8.GetString(b)) : new XElement(XName.Get("categories", "CategoryList.xsd"));
        static IEnumerable<XElement> Cats(XElement root) => root.Elements().Where(e => e.Name.LocalName == "category");
        void Save(XElement root) { item.Set(PropTags.RoamingXmlStream, Encoding.UTF8.GetBytes(root.ToString())); item.Save(); }

        public int Count => Cats(Root).Count();
        public IEnumerator GetEnumerator() => Cats(Root).Select(e => new RdoCategory(e, Save)).GetEnumerator();

        public IRDOCategory Add(string Name, object Color = null, object ShortcutKey = null)
        {
            var root = Root;
            int I(object o) => o == null || o is Missing ? 0 : Convert.ToInt32(o);
            var e = new XElement(root.Name.Namespace + "category", new XAttribute("name", Name), new XAttribute("color", I(Color)),
                new XAttribute("keyboardShortcut", I(ShortcutKey)), new XAttribute("guid", Guid.NewGuid().ToString("B").ToUpperInvariant()));
            root.Add(e);
            Save(root);
            return new RdoCategory(e, Save);
        }

        /// <summary>Key: 1-based index, name or category ID.</summary>
        public void Remove(object Key)
        {
            var root = Root;
            var cats = Cats(root).ToList();
            var e = Key is int i ? cats.ElementAtOrDefault(i - 1) : cats.FirstOrDefault(c => Key.Equals((string)c.Attribute("name")) || Key.Equals((string)c.Attribute("guid")));
            if (e == null) throw NotFound(Convert.ToString(Key));
            e.Remove();
            Save(root);
        }
    }

    public sealed class RdoCategory : ComObject, IRDOCategory
    {
        readonly XElement e;
        readonly Action<XElement> save;
        public RdoCategory(XElement e, Action<XElement> save) { this.e = e; this.save = save; }
        public string Name { get => (string)e.Attribute("name"); set { e.SetAttributeValue("name", value); save(e.Parent); } }
        public string CategoryID => (string)e.Attribute("guid");
        public rdoCategoryColor Color { get => (rdoCategoryColor)((int?)e.Attribute("color") ?? 0); set { e.SetAttributeValue("color", (int)value); save(e.Parent); } }
        public int ShortcutKey => (int?)e.Attribute("keyboardShortcut") ?? 0;
    }

    public sealed class RdoFolder : ComObject, RDOFolder
    {
        public readonly MapiFolder Folder;
        public RdoFolder(MapiFolder folder) { Folder = folder; }
        public string EntryID => Folder.EntryID;
        public string StoreID => Folder.Store.EntryID;
        public string Name => Folder.Name;
        public string DefaultMessageClass => Folder.DefaultMessageClass;
        public string FolderPath => Folder.FolderPath;
        public object Parent => Folder.Parent == null ? null : new RdoFolder(Folder.Parent);
        public RDOItems Items => new RdoItems(Folder, false);
        public RDOItems HiddenItems => new RdoItems(Folder, true);
    }

    public sealed class RdoItems : ComObject, RDOItems, MAPITable
    {
        readonly MapiFolder folder;
        readonly bool hidden;
        public RdoItems(MapiFolder folder, bool hidden) { this.folder = folder; this.hidden = hidden; }

        /// <summary>Type: an rdoItemType, a message class, or none for the folder's class.</summary>
        public RDOMail Add(object Type = null) => RdoMail.Wrap(folder.CreateItem(
            Type == null || Type is Missing ? null : Type as string ?? ItemTypes[Convert.ToInt32(Type)].Item1, hidden));

        public RDOMail Find(string Filter)
        {
            Func<MapiItem, bool> match = MapiSql.Filter(Filter);
            var m = folder.Items(hidden).FirstOrDefault(match);
            return m == null ? null : RdoMail.Wrap(m);
        }

        public MAPITable MAPITable => this;
        public object ExecSQL(string SQLCommand) => MapiSql.Exec(SQLCommand, folder.Items(hidden));
    }

    public class RdoMail : ComObject, RDOMail, RDOUserProperties, IMapiObject
    {
        protected readonly MapiItem m;
        protected RdoMail(MapiItem m) { this.m = m; }
        public MapiItem MapiItem => m;

        public static RdoMail Wrap(MapiItem m)
        {
            var c = m.MessageClass ?? "";
            bool Is(string k) => c.StartsWith(k, StringComparison.OrdinalIgnoreCase);
            return Is("IPM.Contact") ? new RdoContact(m) : Is("IPM.Appointment") ? new RdoAppointment(m) : Is("IPM.Task") ? new RdoTask(m) : new RdoMail(m);
        }

        public string EntryID => m.EntryID;
        public string MessageClass { get => m.MessageClass; set => m.MessageClass = value; }
        public string Subject { get => m.Get(PropTags.Subject) as string; set => m.Set(PropTags.Subject, value); }
        public string Categories { get => m.Get(PropTags.Categories) is string[] a ? string.Join(", ", a) : null; set => m.Set(PropTags.Categories, value); }
        public DateTime LastModificationTime => m.Get(PropTags.LastModificationTime) as DateTime? ?? DateTime.MinValue;
        public RDOUserProperties UserProperties => this;
        void RDOUserProperties.Remove(object Index) => m.Set(PropTags.Named(PropTags.PublicStrings, Convert.ToString(Index)), null);
        public object get_Fields(object PropTag) => ToCom(m.Get(TagOf(PropTag)));
        public void set_Fields(object PropTag, object Value) => m.Set(TagOf(PropTag), Value);
        public int GetIDsFromNames(string GUID, object ID) => PropTags.Named(GUID, ID);
        public void Save() => m.Save();

        /// <summary>Shows the item's properties in a window, as the mail program would show the item.</summary>
        public void Display(object Modal = null, object ParentWnd = null)
        {
            var form = new System.Windows.Forms.Form { Text = Subject, Width = 480, Height = 360 };
            form.Controls.Add(new System.Windows.Forms.TextBox { Multiline = true, ReadOnly = true, Dock = System.Windows.Forms.DockStyle.Fill,
                ScrollBars = System.Windows.Forms.ScrollBars.Both, Text = m.Write(new XElement("item")).ToString() });
            if (Modal is bool modal && modal) form.ShowDialog(); else form.Show();
        }
        public RDOMail Move(IRDOFolder DestFolder) => Wrap(m.MoveTo(((RdoFolder)DestFolder).Folder));

        /// <summary>dfMoveToDeletedItems moves the item to Deleted Items; other flags delete it.</summary>
        public void Delete(object DeleteFlags = null)
        {
            if (DeleteFlags != null && !(DeleteFlags is Missing) && Convert.ToInt32(DeleteFlags) == (int)redDeleteFlags.dfMoveToDeletedItems)
                m.MoveTo(m.Folder.Store.GetDefaultFolder(3));
            else m.Delete();
        }

        protected string P([CallerMemberName] string name = null) => m.Get(PropTags.Resolve(name).Value) as string;
        protected void Put(string value, [CallerMemberName] string name = null) => m.Set(PropTags.Resolve(name).Value, value);
    }

    public sealed class RdoContact : RdoMail, RDOContactItem
    {
        public RdoContact(MapiItem m) : base(m) { }
        public string AssistantTelephoneNumber { get => P(); set => Put(value); }
        public string Business2TelephoneNumber { get => P(); set => Put(value); }
        public string BusinessFaxNumber { get => P(); set => Put(value); }
        public string BusinessTelephoneNumber { get => P(); set => Put(value); }
        public string CallbackTelephoneNumber { get => P(); set => Put(value); }
        public string CarTelephoneNumber { get => P(); set => Put(value); }
        public string CompanyMainTelephoneNumber { get => P(); set => Put(value); }
        public string Home2TelephoneNumber { get => P(); set => Put(value); }
        public string HomeFaxNumber { get => P(); set => Put(value); }
        public string HomeTelephoneNumber { get => P(); set => Put(value); }
        public string MobileTelephoneNumber { get => P(); set => Put(value); }
        public string OtherFaxNumber { get => P(); set => Put(value); }
        public string OtherTelephoneNumber { get => P(); set => Put(value); }
        public string PrimaryTelephoneNumber { get => P(); set => Put(value); }
        public string RadioTelephoneNumber { get => P(); set => Put(value); }
        public string TTYTDDTelephoneNumber { get => P(); set => Put(value); }
    }

    public sealed class RdoTask : RdoMail, RDOTaskItem
    {
        public RdoTask(MapiItem m) : base(m) { }
    }

    public sealed class RdoAppointment : RdoMail, RDOAppointmentItem, RDOFields
    {
        public RdoAppointment(MapiItem m) : base(m) { }
        public RDOFields Fields => this;
        object RDOFields.this[object PropTag] { get => get_Fields(PropTag); set => set_Fields(PropTag, value); }
        public string GlobalAppointmentID => m.Get(PropTags.GlobalObjectId) is byte[] b ? MapiProps.Hex(b) : null;
        public rdoRecurrenceState RecurrenceState => m.Master != null ? rdoRecurrenceState.olApptException
            : m.Recurrence != null ? rdoRecurrenceState.olApptMaster : rdoRecurrenceState.olApptNotRecurring;

        /// <summary>Makes the item recurring (weekly on its start day) when it is not yet.</summary>
        public RDORecurrencePattern GetRecurrencePattern()
        {
            if (m.Recurrence == null)
            {
                var s = (m.Get(PropTags.Start) as DateTime?)?.ToLocalTime() ?? DateTime.Today;
                m.Recurrence = new Recurrence { Start = s, DayOfWeekMask = 1 << (int)s.DayOfWeek, Duration = m.Get(PropTags.Duration) as int? ?? 30 };
            }
            return new RdoPattern(m.Recurrence);
        }
    }

    public sealed class RdoPattern : ComObject, RDORecurrencePattern
    {
        readonly Recurrence r;
        public RdoPattern(Recurrence r) { this.r = r; }
        public rdoRecurrenceType RecurrenceType => (rdoRecurrenceType)r.Type;
        public int DayOfWeekMask => r.DayOfWeekMask;
        /// <summary>Yearly patterns count in years here.</summary>
        public int Interval => r.Type >= 5 ? r.Years : r.Interval;
        public int DayOfMonth => r.DayOfMonth;
        public int MonthOfYear => r.MonthOfYear;
        public int Instance => r.Instance;
        public rdoRecurrenceEndKind PatternEndKind => (rdoRecurrenceEndKind)r.EndKind;
        public DateTime PatternEndDate => r.PatternEndDate;
        public int Occurrences => r.Occurrences;
        public DateTime StartTime => r.Start;
        public RDOExceptions Exceptions => new RdoList(r.Exceptions.OrderBy(x => x.OriginalDate).Select(x => new RdoException(x)));
    }

    public sealed class RdoException : ComObject, RDOException
    {
        readonly RecurrenceException x;
        public RdoException(RecurrenceException x) { this.x = x; }
        public bool Deleted => x.Deleted;
        public DateTime OriginalDate => x.OriginalDate;
        public RDOMail Item => x.Item == null ? null : RdoMail.Wrap(x.Item);
    }

    /// <summary>The safe item wrappers: work on the store item of the object set as Item.</summary>
    public sealed class SafeItem : ComObject, SafeMailItem, SafeContactItem, SafeAppointmentItem, SafeTaskItem
    {
        MapiItem M => (Item as IMapiObject)?.MapiItem ?? throw new InvalidOperationException("Item is not a store object");
        string S(string name) => M.Get(PropTags.Resolve(name).Value) as string;

        public object Item { get; set; }
        public string Body => M.Get(PropTags.Body) as string;
        public int GetIDsFromNames(string GUID, object ID) => PropTags.Named(GUID, ID);
        public void set_Fields(object PropTag, object Value) => M.Set(TagOf(PropTag), Value);
        public RDOAddressEntry Sender => (S("SenderSMTPAddress") ?? S("SenderEmailAddress")) is string a ? new RdoEntry(S("SenderName") ?? a, a) : null;
        public SafeRecipients Recipients => new RdoList(M.Table("recipient").Select(r => new RdoRecipient(r)));
        public SafeAttachments Attachments => new RdoList(M.Table("attachment").Select(a => new RdoAttachment(a)));
    }

    /// <summary>A row of an item's "recipient" table (EmailAddress, FULLNAME, SMTPAddress, RecipientType).</summary>
    public sealed class RdoRecipient : ComObject, SafeRecipient
    {
        readonly MapiProps r;
        public RdoRecipient(MapiProps r) { this.r = r; }
        string S(string name) => r.Get(PropTags.Resolve(name).Value) as string;
        public string Address => S("EmailAddress");
        public RDOAddressEntry AddressEntry => S("SMTPAddress") is string smtp ? new RdoEntry(S("FULLNAME") ?? smtp, smtp) : null;
        public int Type => r.Get(PropTags.Resolve("RecipientType").Value) as int? ?? 1;
    }

    /// <summary>A row of an item's "attachment" table (AttachFileName, AttachSize, AttachData).</summary>
    public sealed class RdoAttachment : ComObject, Attachment
    {
        readonly MapiProps a;
        public RdoAttachment(MapiProps a) { this.a = a; }
        byte[] Data => a.Get(PropTags.Resolve("AttachData").Value) as byte[] ?? new byte[0];
        public string FileName => a.Get(PropTags.Resolve("AttachFileName").Value) as string;
        public int Size => a.Get(PropTags.Resolve("AttachSize").Value) as int? ?? Data.Length;
        public void SaveAsFile(string Path) => System.IO.File.WriteAllBytes(Path, Data);
    }

    public sealed class RdoUtils : ComObject, MAPIUtils
    {
        static MapiItem Of(object o) => (o as IMapiObject)?.MapiItem ?? throw new ArgumentException("Not a store object", nameof(o));
        public object HrGetOneProp(object MAPIProp, int PropTag) => ToCom(Of(MAPIProp).Get(PropTag));

        public void HrSetOneProp(object MAPIProp, int PropTag, object Value, bool bSave = true)
        {
            var m = Of(MAPIProp);
            m.Set(PropTag, Value);
            if (bSave) m.Save();
        }
    }
}
