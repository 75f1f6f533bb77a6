// Stand-in for the MAPI message store that the COM library "SolmeVan" works on: folders are
// directories under $TELLERIX_OUTLOOK_STORE (default ~/.tellerix-outlook-store), each item is one
// XML file <EntryID>.xml in its folder, properties are kept by MAPI property tag.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SolmeVan.Store
{
    /// <summary>Names, DASL names and named properties resolved to MAPI property tags.</summary>
    public static class PropTags
    {
        public const int EntryID = 0x0FFF0102, LongTermEntryID = 0x66700102, MessageClass = 0x001A001F, Subject = 0x0037001F,
            Body = 0x1000001F, CreationTime = 0x30070040, LastModificationTime = 0x30080040, RoamingXmlStream = 0x7C080102;
        public const string PublicStrings = "{00020329-0000-0000-C000-000000000046}";
        const string Dasl = "http://schemas.microsoft.com/mapi/";
        static readonly string[] Sets = { "A{00062002-0000-0000-C000-000000000046}", "T{00062003-0000-0000-C000-000000000046}",
            "D{00062004-0000-0000-C000-000000000046}", "C{00062008-0000-0000-C000-000000000046}", "M{6ED8DA90-450B-101B-98DA-00AA003F1305}", "P" + PublicStrings };
        // Name, property ID (plain) or set letter + ID / P:name (named), type. Named ones get IDs 0x8001,
        // 0x8002, ... in this order (the converter's code writes 0x80030003 and 0x80040102 directly).
        const string Table = @"START A820D 0040|END A820E 0040|RECURRENCETYPE A8231 0003|APPOINTMENTRECUR A8216 0102|DURATION A8213 0003
ALLDAYEVENT A8215 000B|BUSYSTATUS A8205 0003|LOCATION A8208 001F|ISRECURRING A8223 000B|CLIPSTART A8235 0040|CLIPEND A8236 0040
GLOBALAPPOINTMENTID M0003 0102|REMINDERSET C8503 000B|REMINDERMINUTESBEFORESTART C8501 0003|REMINDERTIME C8502 0040|Categories P:Keywords 101F
DUEDATE T8105 0040|STATUS T8101 0003|COMPLETE T811C 000B|TASKISRECURRING T8126 000B|DELEGATIONSTATE T812A 0003|FILEAS D8005 001F
EMAIL1DISPLAYNAME D8080 001F|EMAIL1ADDRESSTYPE D8082 001F|EMAIL1ADDRESS D8083 001F|EMAIL1ENTRYID D8085 0102
EMAIL2DISPLAYNAME D8090 001F|EMAIL2ADDRESSTYPE D8092 001F|EMAIL2ADDRESS D8093 001F|EMAIL2ENTRYID D8095 0102
EMAIL3DISPLAYNAME D80A0 001F|EMAIL3ADDRESSTYPE D80A2 001F|EMAIL3ADDRESS D80A3 001F|EMAIL3ENTRYID D80A5 0102
BUSINESSADDRESSSTREET D8045 001F|BUSINESSADDRESSCITY D8046 001F|BUSINESSADDRESSSTATE D8047 001F|BUSINESSADDRESSPOSTALCODE D8048 001F|BUSINESSADDRESSCOUNTRY D8049 001F
EntryID 0FFF 0102|LongTermEntryID 6670 0102|MessageClass 001A 001F|Subject 0037 001F|Body 1000 001F|Importance 0017 0003|Sensitivity 0036 0003
CreationTime 3007 0040|LastModificationTime 3008 0040|InternetCodepage 3FDE 0003|FULLNAME 3001 001F|FIRSTNAME 3A06 001F|LASTNAME 3A11 001F
COMPANYNAME 3A16 001F|JOBTITLE 3A17 001F|DEPARTMENT 3A18 001F|BIRTHDAY 3A42 0040|ASSISTANTTELEPHONENUMBER 3A2E 001F|BUSINESS2TELEPHONENUMBER 3A1B 001F
BUSINESSTELEPHONENUMBER 3A08 001F|CALLBACKTELEPHONENUMBER 3A02 001F|CARTELEPHONENUMBER 3A1E 001F|COMPANYMAINTELEPHONENUMBER 3A57 001F
HOME2TELEPHONENUMBER 3A2F 001F|HOMETELEPHONENUMBER 3A09 001F|MOBILETELEPHONENUMBER 3A1C 001F|OTHERTELEPHONENUMBER 3A1F 001F
PRIMARYTELEPHONENUMBER 3A1A 001F|RADIOTELEPHONENUMBER 3A1D 001F|TTYTDDTELEPHONENUMBER 3A4B 001F|BUSINESSFAXNUMBER 3A24 001F
HOMEFAXNUMBER 3A25 001F|OTHERFAXNUMBER 3A23 001F|SenderName 0C1A 001F|SenderEmailAddress 0C1F 001F|SenderSMTPAddress 5D01 001F
ReceivedTime 0E06 0040|SentOn 0039 0040|EmailAddress 3003 001F|AddressType 3002 001F|RecipientType 0C15 0003|SMTPAddress 39FE 001F
AttachFileName 3707 001F|AttachSize 0E20 0003|AttachData 3701 0102|RoamingXmlStream 7C08 0102";

        static readonly Dictionary<string, int> byName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<int, string> byTag = new Dictionary<int, string>();
        static readonly Dictionary<string, int> namedIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<int, string> namedKeys = new Dictionary<int, string>();
        static readonly bool loaded = Load();
        public static readonly int RecurrenceType = Tag("RECURRENCETYPE"), AppointmentRecur = Tag("APPOINTMENTRECUR"), Start = Tag("START"),
            End = Tag("END"), Duration = Tag("DURATION"), Recurring = Tag("ISRECURRING"), ClipStart = Tag("CLIPSTART"), ClipEnd = Tag("CLIPEND"),
            GlobalObjectId = Tag("GLOBALAPPOINTMENTID"), Categories = Tag("Categories");

        static bool Load()
        {
            int next = 0x8001;
            foreach (var entry in Table.Split('|', '\n'))
            {
                var f = entry.Trim().Split(' ');
                int type = int.Parse(f[2], NumberStyles.HexNumber), tag;
                if (f[1].Length == 4) tag = int.Parse(f[1], NumberStyles.HexNumber) << 16;
                else
                {
                    var key = Key(Sets.First(s => s[0] == f[1][0]).Substring(1), f[1][1] == ':' ? f[1].Substring(2) : (object)int.Parse(f[1].Substring(1), NumberStyles.HexNumber));
                    namedIds[key] = next; namedKeys[next] = key; tag = next++ << 16;
                }
                byName[f[0]] = tag | type; byTag[tag | type] = f[0];
            }
            return true;
        }

        static int Tag(string name) { return byName[name]; }

        static string Key(string guid, object id)
        {
            var g = guid.Trim().ToUpperInvariant();
            return (g.StartsWith("{") ? g : "{" + g + "}") + "/" + (id is string s ? s : "0x" + Convert.ToInt32(id, CultureInfo.InvariantCulture).ToString("X4"));
        }

        /// <summary>The tag (type bits zero) of a named property, like GetIDsFromNames. The set
        /// "proptag" means a plain property ID.</summary>
        public static int Named(string guid, object id)
        {
            if (string.Equals(guid, "proptag", StringComparison.OrdinalIgnoreCase)) return Convert.ToInt32(id, CultureInfo.InvariantCulture) << 16;
            var key = Key(guid, id);
            lock (namedIds)
            {
                if (!namedIds.TryGetValue(key, out int n))
                {
                    uint h = 2166136261;
                    foreach (var c in key.ToUpperInvariant()) h = (h ^ c) * 16777619;
                    // A name that is not in the table gets an ID from a hash of its key, in the
                    // range 0xA000 to 0xFFFE, so the same name gives the same ID in every run. A
                    // MAPI store's GetIDsFromNames hands out IDs that the store itself allocates
                    // and records.
                    namedIds[key] = n = 0xA000 + (int)(h % 0x5FFF);
                    namedKeys[n] = key;
                }
                return n << 16;
            }
        }

        /// <summary>Resolves a name from the table, "0x..." hex, or a DASL name
        /// (…/proptag/0xTTTTTTTT, …/id/{set}/0xIIIITTTT, …/string/{set}/Name[/0xTTTTTTTT], without the type
        /// the table's type, else a string); null if unknown.</summary>
        public static int? Resolve(string name)
        {
            var s = name.Trim().Trim('"');
            if (byName.TryGetValue(s, out int tag)) return tag;
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return Hex(s);
            if (!s.StartsWith(Dasl, StringComparison.OrdinalIgnoreCase)) return null;
            var p = s.Substring(Dasl.Length).Split('/');
            if (p.Length == 2 && p[0] == "proptag") return Hex(p[1]);
            if (p.Length >= 3 && p[0] == "id" && Hex(p[2]) is int v) return (uint)v > 0xFFFF ? Named(p[1], (int)((uint)v >> 16)) | (v & 0xFFFF) : Named(p[1], v);
            if (p.Length >= 3 && p[0] == "string")
            {
                int n = Named(p[1], p[2]), known = byTag.Keys.FirstOrDefault(k => (k ^ n) >> 16 == 0);
                return n | (p.Length > 3 ? Hex(p[3]) ?? 0x1F : known != 0 ? known : 0x1F) & 0xFFFF;
            }
            return null;
        }

        static int? Hex(string s)
        {
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) s = s.Substring(2);
            return uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v) ? (int)v : (int?)null;
        }

        internal static string NameOf(int tag, out string named)
        {
            lock (namedIds) namedKeys.TryGetValue((int)((uint)tag >> 16), out named);
            if (byTag.TryGetValue(tag, out string n)) { named = null; return n; }
            return "0x" + tag.ToString("X8");
        }

        internal static int FromFile(string tag, string named)
        {
            int t = Resolve(tag) ?? throw new FormatException("Unknown property tag " + tag);
            if (named == null) return t;
            int slash = named.IndexOf('/');
            var id = named.Substring(slash + 1);
            return Named(named.Substring(0, slash), id.StartsWith("0x") ? Hex(id) : (object)id) | (t & 0xFFFF);
        }
    }

    /// <summary>A property bag keyed by MAPI tag, with sub-tables (recipients, attachments).</summary>
    public class MapiProps
    {
        public readonly Dictionary<int, object> Props = new Dictionary<int, object>();
        public readonly Dictionary<string, List<MapiProps>> Tables = new Dictionary<string, List<MapiProps>>();

        public object this[int tag] { get => Get(tag); set => Set(tag, value); }

        public List<MapiProps> Table(string name)
        {
            if (!Tables.TryGetValue(name, out var t)) Tables[name] = t = new List<MapiProps>();
            return t;
        }

        /// <summary>Value of the tag; a stored property of the same ID and another type matches too.</summary>
        public virtual object Get(int tag)
        {
            if (Props.TryGetValue(tag, out var v)) return v;
            // Here a property stored under another type still gives its value. MAPI's GetProps
            // returns an error value for a property asked for with a type it is not stored under,
            // except for the string8/Unicode pair.
            foreach (var kv in Props) if ((kv.Key ^ tag) >> 16 == 0) return kv.Value;
            return null;
        }

        /// <summary>Sets the value converted to the tag's type (inferred when the type bits are zero); null removes it.</summary>
        public virtual void Set(int tag, object value)
        {
            foreach (var k in Props.Keys.Where(k => (k ^ tag) >> 16 == 0).ToList()) Props.Remove(k);
            if ((tag & 0xFFFF) == 0) tag |= TypeOf(value);
            var v = Coerce(tag & 0xFFFF, value);
            if (v != null) Props[tag] = v;
        }

        static int TypeOf(object v)
        {
            switch (v)
            {
                case bool _: return 0x0B;
                case short _: return 0x02;
                case long _: return 0x14;
                case double _: case float _: return 0x05;
                case DateTime _: return 0x40;
                case byte[] _: return 0x102;
                case string[] _: return 0x101F;
                case Enum _: case int _: return 0x03;
                default: return 0x1F;
            }
        }

        public static object Coerce(int type, object v)
        {
            if (v == null || v is DBNull || v is System.Reflection.Missing) return null;
            var ic = CultureInfo.InvariantCulture;
            switch (type)
            {
                case 0x02: return Convert.ToInt16(v, ic);
                case 0x03: return Convert.ToInt32(v, ic);
                case 0x14: return Convert.ToInt64(v, ic);
                case 0x05: return Convert.ToDouble(v, ic);
                case 0x0B: return v is string b ? b == "1" || b != "0" && bool.Parse(b) : Convert.ToBoolean(v, ic);
                case 0x40:
                    var d = v is string ds ? DateTime.Parse(ds, ic, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal) : Convert.ToDateTime(v, ic);
                    return d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : DateTime.SpecifyKind(d, DateTimeKind.Utc);
                case 0x102:
                    if (v is string h) return Enumerable.Range(0, h.Length / 2).Select(i => Convert.ToByte(h.Substring(i * 2, 2), 16)).ToArray();
                    return v is byte[] ? v : ((Array)v).Cast<object>().Select(o => Convert.ToByte(o, ic)).ToArray();
                case 0x101E: case 0x101F:
                    if (v is string m) return m.Split(',', ';').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
                    return ((Array)v).Cast<object>().Select(o => Convert.ToString(o, ic)).ToArray();
                case 0x1E: case 0x1F: return Convert.ToString(v, ic);
                default: return v;
            }
        }

        public static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", ""); }

        internal MapiProps Read(XElement x)
        {
            foreach (var e in x.Elements())
                if (e.Name == "p")
                {
                    int tag = PropTags.FromFile((string)e.Attribute("tag"), (string)e.Attribute("named"));
                    Props[tag] = e.Elements("v").Any() ? e.Elements("v").Select(v => v.Value).ToArray() : Coerce(tag & 0xFFFF, e.Value);
                }
                else if (e.Name != "recurrence") Table(e.Name.LocalName).Add(new MapiProps().Read(e));
            return this;
        }

        internal XElement Write(XElement x)
        {
            foreach (var kv in Props.OrderBy(k => (uint)k.Key))
            {
                var p = new XElement("p", new XAttribute("tag", PropTags.NameOf(kv.Key, out string named)));
                if (named != null) p.Add(new XAttribute("named", named));
                switch (kv.Value)
                {
                    case string[] a: p.Add(a.Select(s => new XElement("v", s))); break;
                    case byte[] b: p.Value = Hex(b); break;
                    case DateTime d: p.Value = d.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture); break;
                    case bool b: p.Value = b ? "true" : "false"; break;
                    default: p.Value = Convert.ToString(kv.Value, CultureInfo.InvariantCulture); break;
                }
                x.Add(p);
            }
            foreach (var t in Tables) foreach (var row in t.Value) x.Add(row.Write(new XElement(t.Key)));
            return x;
        }
    }

    /// <summary>Implemented by objects of other stand-ins (the object model) that wrap a store item,
    /// so that this library's safe wrappers and utilities work on the same item.</summary>
    public interface IMapiObject { MapiItem MapiItem { get; } }

    /// <summary>A message. Exceptions of a recurring appointment are MapiItems whose Master is set.</summary>
    public class MapiItem : MapiProps
    {
        static readonly Dictionary<string, Tuple<DateTime, XElement>> cache = new Dictionary<string, Tuple<DateTime, XElement>>();
        /// <summary>Flags a new item of the class has as false.</summary>
        static readonly Tuple<string, string>[] Defaults = { Tuple.Create("IPM.Appointment", "ALLDAYEVENT"), Tuple.Create("IPM.Task", "TASKISRECURRING"), Tuple.Create("IPM.Task", "COMPLETE"), Tuple.Create("IPM.Task", "REMINDERSET"), Tuple.Create("IPM.Appointment", "REMINDERSET") };
        public string EntryID;
        public MapiFolder Folder;
        public MapiItem Master;
        public bool Hidden;
        public Recurrence Recurrence;

        public string MessageClass { get => Get(PropTags.MessageClass) as string; set => Set(PropTags.MessageClass, value); }
        public bool IsAppointment => (MessageClass ?? "").StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase);
        string FilePath => Path.Combine(Folder.Dir, EntryID + ".xml");

        public override object Get(int tag)
        {
            if (tag == PropTags.EntryID || tag == PropTags.LongTermEntryID) return Coerce(0x102, EntryID);
            if (tag == PropTags.AppointmentRecur) return Recurrence?.Encode();
            return base.Get(tag);
        }

        public override void Set(int tag, object value)
        {
            if ((tag ^ PropTags.AppointmentRecur) >> 16 == 0)
                Recurrence = value == null ? null : Recurrence.Decode((byte[])Coerce(0x102, value), Recurrence);
            else base.Set(tag, value);
        }

        internal static MapiItem Load(MapiFolder folder, string path)
        {
            XElement x;
            lock (cache)
            {
                var time = File.GetLastWriteTimeUtc(path);
                if (!cache.TryGetValue(path, out var c) || c.Item1 != time) cache[path] = c = Tuple.Create(time, XElement.Load(path));
                x = c.Item2;
            }
            var m = new MapiItem { Folder = folder, EntryID = Path.GetFileNameWithoutExtension(path), Hidden = (bool?)x.Attribute("hidden") ?? false };
            m.Read(x);
            var r = x.Element("recurrence");
            if (r != null) m.Recurrence = Recurrence.Read(r, m);
            return m;
        }

        /// <summary>Writes the item (an exception saves its master), keeping the derived appointment
        /// properties (start/end/duration, recurrence type, clip dates, global object ID) in step.</summary>
        public void Save()
        {
            if (Master != null) { Master.Save(); return; }
            var utcNow = DateTime.UtcNow;
            var now = utcNow.AddTicks(-(utcNow.Ticks % TimeSpan.TicksPerSecond));
            if (Get(PropTags.CreationTime) == null) Set(PropTags.CreationTime, now);
            Set(PropTags.LastModificationTime, now);
            if (IsAppointment) Derive();
            foreach (var d in Defaults)
                if ((MessageClass ?? "").StartsWith(d.Item1, StringComparison.OrdinalIgnoreCase) && Get(PropTags.Resolve(d.Item2).Value) == null) Set(PropTags.Resolve(d.Item2).Value, false);
            if (!Hidden && Get(PropTags.Resolve("Sensitivity").Value) == null) Set(PropTags.Resolve("Sensitivity").Value, 0);
            if (IsAppointment && Get(PropTags.Resolve("BUSYSTATUS").Value) == null) Set(PropTags.Resolve("BUSYSTATUS").Value, 2);
            var x = Write(new XElement("item"));
            if (Hidden) x.Add(new XAttribute("hidden", true));
            if (Recurrence != null) x.Add(Recurrence.Write());
            Directory.CreateDirectory(Folder.Dir);
            var tmp = FilePath + ".tmp";
            x.Save(tmp);
            if (File.Exists(FilePath)) File.Replace(tmp, FilePath, null); else File.Move(tmp, FilePath);
        }

        void Derive()
        {
            var r = Recurrence;
            DateTime? s = Get(PropTags.Start) as DateTime?, e = Get(PropTags.End) as DateTime?;
            if (r != null)
            {
                if (r.Duration <= 0) r.Duration = Get(PropTags.Duration) as int? ?? 30;
                var dates = r.Dates();
                var first = dates.FirstOrDefault();
                if (first == default(DateTime)) first = r.Start.Date;
                else if (r.EndKind == 2) r.PatternEndDate = dates.Last();
                s = Recurrence.Utc(first + r.Start.TimeOfDay);
                e = s.Value.AddMinutes(r.Duration);
                Set(PropTags.RecurrenceType, r.Type == 0 ? 1 : r.Type == 1 ? 2 : r.Type <= 3 ? 3 : 4);
                Set(PropTags.ClipStart, Recurrence.Utc(first));
                Set(PropTags.ClipEnd, r.EndKind == 3 ? new DateTime(4500, 8, 31, 23, 59, 0, DateTimeKind.Utc) : Recurrence.Utc(r.PatternEndDate.Date));
                foreach (var x in r.Exceptions)
                    if (x.Item?.Get(PropTags.Start) is DateTime xs && x.Item.Get(PropTags.End) is DateTime xe) x.Item.Set(PropTags.Duration, (int)(xe - xs).TotalMinutes);
            }
            else if (s != null)
            {
                if (e == null) e = s.Value.AddMinutes(Get(PropTags.Duration) as int? ?? 30);
                Set(PropTags.RecurrenceType, null);
                Set(PropTags.ClipStart, s);
                Set(PropTags.ClipEnd, e);
            }
            Set(PropTags.Recurring, r != null);
            if (s != null)
            {
                Set(PropTags.Start, s);
                Set(PropTags.End, e);
                Set(PropTags.Duration, (int)(e.Value - s.Value).TotalMinutes);
            }
            if (Get(PropTags.GlobalObjectId) == null)
                Set(PropTags.GlobalObjectId, "040000008200E00074C5B7101A82E00800000000" + DateTime.UtcNow.ToFileTimeUtc().ToString("X16")
                    + "000000000000000010000000" + Guid.NewGuid().ToString("N"));
        }

        public void Delete()
        {
            var x = Master?.Recurrence?.Exceptions.FirstOrDefault(e => e.Item == this);
            if (x != null) { x.Deleted = true; x.Item = null; }
            else if (Master == null && File.Exists(FilePath)) File.Delete(FilePath);
        }

        /// <summary>Moves the saved item file; returns the item as stored in the destination.</summary>
        public MapiItem MoveTo(MapiFolder dest)
        {
            var target = Path.Combine(dest.Dir, EntryID + ".xml");
            Directory.CreateDirectory(dest.Dir);
            if (File.Exists(target)) File.Delete(target);
            File.Move(FilePath, target);
            Folder = dest;
            return Load(dest, target);
        }
    }

    public class MapiFolder
    {
        static readonly Dictionary<string, string> Classes = new Dictionary<string, string>
            { ["Contacts"] = "IPM.Contact", ["Calendar"] = "IPM.Appointment", ["Tasks"] = "IPM.Task" };
        public readonly MapiStore Store;
        /// <summary>Path below the store root, '/'-separated; "" for the root folder.</summary>
        public readonly string RelPath;

        public MapiFolder(MapiStore store, string relPath) { Store = store; RelPath = relPath; }
        public string Dir => Path.Combine(Store.Root, RelPath);
        public string Name => RelPath.Length == 0 ? Store.Name : Path.GetFileName(RelPath);
        /// <summary>
        /// The entry ID is the hex of the UTF-8 text "F:" plus the relative path, and GetFolder
        /// decodes it back. A MAPI entry ID starts with four flag bytes followed by data that the
        /// provider defines.
        /// </summary>
        public string EntryID => MapiProps.Hex(Encoding.UTF8.GetBytes("F:" + RelPath));
        public MapiFolder Parent => RelPath.Length == 0 ? null : new MapiFolder(Store, Path.GetDirectoryName(RelPath).Replace('\\', '/'));
        public string FolderPath => "\\\\" + Store.Name + (RelPath.Length == 0 ? "" : "\\" + RelPath.Replace('/', '\\'));

        /// <summary>A ".class" file in the folder names its message class; otherwise it comes from the
        /// default folder it lies in, else IPM.Note.</summary>
        public string DefaultMessageClass
        {
            get
            {
                var f = Path.Combine(Dir, ".class");
                if (File.Exists(f)) return File.ReadAllText(f).Trim();
                return RelPath.Length == 0 ? "IPM.Note" : Classes.TryGetValue(RelPath, out var c) ? c : Parent.DefaultMessageClass;
            }
        }

        public IEnumerable<MapiFolder> Folders => Directory.Exists(Dir)
            ? Directory.GetDirectories(Dir).Select(Path.GetFileName).Where(n => !n.StartsWith(".")).OrderBy(n => n, StringComparer.Ordinal)
                .Select(n => new MapiFolder(Store, RelPath.Length == 0 ? n : RelPath + "/" + n))
            : Enumerable.Empty<MapiFolder>();

        public IEnumerable<MapiItem> Items(bool hidden = false)
        {
            if (!Directory.Exists(Dir)) yield break;
            foreach (var f in Directory.GetFiles(Dir, "*.xml").OrderBy(n => n, StringComparer.Ordinal))
            {
                MapiItem m;
                try { m = MapiItem.Load(this, f); } catch (FileNotFoundException) { continue; }
                if (m.Hidden == hidden) yield return m;
            }
        }

        public MapiItem GetItem(string entryId)
        {
            if (!entryId.All(Uri.IsHexDigit)) return null;
            var f = new[] { entryId, entryId.ToUpperInvariant() }.Select(id => Path.Combine(Dir, id + ".xml")).FirstOrDefault(File.Exists);
            return f == null ? null : MapiItem.Load(this, f);
        }

        /// <summary>A new, not yet saved item of the given class (the folder's class when null).</summary>
        public MapiItem CreateItem(string messageClass = null, bool hidden = false)
        {
            var m = new MapiItem { Folder = this, Hidden = hidden, EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant() };
            m.MessageClass = messageClass ?? DefaultMessageClass;
            return m;
        }
    }

    /// <summary>The file store. Open() uses $TELLERIX_OUTLOOK_STORE (default ~/.tellerix-outlook-store)
    /// and makes the default folders.</summary>
    public class MapiStore
    {
        public static readonly Dictionary<int, string> DefaultFolders = new Dictionary<int, string>
            { [3] = "Deleted Items", [5] = "Sent Items", [6] = "Inbox", [9] = "Calendar", [10] = "Contacts", [13] = "Tasks" };
        public readonly string Root;
        /// <summary>
        /// The name is always "Mailbox", so FolderPath and EntryID are the same for every store
        /// root. A MAPI store reports the display name it was given.
        /// </summary>
        public string Name => "Mailbox";
        public string EntryID => MapiProps.Hex(Encoding.UTF8.GetBytes("S:" + Name));
        public MapiFolder RootFolder => new MapiFolder(this, "");

        public MapiStore(string root)
        {
            Root = Path.GetFullPath(root);
            foreach (var f in DefaultFolders.Values) Directory.CreateDirectory(Path.Combine(Root, f));
        }

        public static MapiStore Open()
        {
            var root = Environment.GetEnvironmentVariable("TELLERIX_OUTLOOK_STORE");
            return new MapiStore(string.IsNullOrEmpty(root)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tellerix-outlook-store") : root);
        }

        /// <summary>Kind is an rdoDefaultFolders value.</summary>
        public MapiFolder GetDefaultFolder(int kind) => DefaultFolders.TryGetValue(kind, out var n) ? new MapiFolder(this, n) : null;

        public IEnumerable<MapiFolder> AllFolders()
        {
            var todo = new Stack<MapiFolder>(new[] { RootFolder });
            while (todo.Count > 0)
            {
                var f = todo.Pop();
                yield return f;
                foreach (var c in f.Folders) todo.Push(c);
            }
        }

        public MapiFolder GetFolder(string entryId)
        {
            string s;
            try { s = Encoding.UTF8.GetString((byte[])MapiProps.Coerce(0x102, entryId)); } catch (FormatException) { return null; }
            return s.StartsWith("F:") && !s.Contains("..") && Directory.Exists(Path.Combine(Root, s.Substring(2))) ? new MapiFolder(this, s.Substring(2)) : null;
        }

        public MapiItem GetItem(string entryId) => AllFolders().Select(f => f.GetItem(entryId)).FirstOrDefault(m => m != null);
    }

    public class RecurrenceException
    {
        /// <summary>Local date (midnight) of the occurrence replaced.</summary>
        public DateTime OriginalDate;
        public bool Deleted;
        /// <summary>The occurrence as changed (null when deleted).</summary>
        public MapiItem Item;
    }

    /// <summary>A recurrence pattern with the object model's meaning of its fields (Type is an
    /// rdoRecurrenceType value, yearly Interval in months, DayOfWeekMask Sunday=1 … Saturday=64,
    /// EndKind an rdoRecurrenceEndKind value). Start is the local start of the first occurrence.</summary>
    public class Recurrence
    {
        public int Type = 1, Interval = 1, DayOfWeekMask, DayOfMonth, MonthOfYear, Instance, EndKind = 3, Occurrences, Duration;
        public DateTime Start = DateTime.Today, PatternEndDate = new DateTime(4500, 12, 31);
        public readonly List<RecurrenceException> Exceptions = new List<RecurrenceException>();
        static readonly DateTime Epoch = new DateTime(1601, 1, 1);

        /// <summary>
        /// Local here means this machine's time zone, and no time zone property of the item is
        /// read. An appointment in a MAPI store has its recurrence interpreted in the time zone
        /// stored with the item.
        /// </summary>
        public static DateTime Utc(DateTime local) => DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();
        public int Years => Interval >= 12 ? Interval / 12 : Math.Max(1, Interval);

        /// <summary>Local dates (midnight) of the occurrences in order, up to the pattern's end.</summary>
        public IEnumerable<DateTime> Dates()
        {
            int n = 0, max = EndKind == 2 ? Occurrences : int.MaxValue;
            var end = EndKind == 1 ? PatternEndDate.Date : new DateTime(4500, 12, 31);
            for (var d = Start.Date; d <= end && n < max; d = d.AddDays(1))
                if (Matches(d)) { n++; yield return d; }
        }

        bool Bit(DateTime d) => ((DayOfWeekMask != 0 ? DayOfWeekMask : 1 << (int)Start.DayOfWeek) & (1 << (int)d.DayOfWeek)) != 0;

        bool Matches(DateTime d)
        {
            var s = Start.Date;
            int w = Math.Max(1, Interval), months = (d.Year - s.Year) * 12 + d.Month - s.Month;
            int day = Math.Min(DayOfMonth > 0 ? DayOfMonth : s.Day, DateTime.DaysInMonth(d.Year, d.Month)), month = MonthOfYear > 0 ? MonthOfYear : s.Month;
            switch (Type)
            {
                case 0: return DayOfWeekMask != 0 ? Bit(d) : (d - s).Days % w == 0;
                case 1: return Bit(d) && ((d.AddDays(-(int)d.DayOfWeek) - s.AddDays(-(int)s.DayOfWeek)).Days / 7) % w == 0;
                case 2: return months % w == 0 && d.Day == day;
                case 3: return months % w == 0 && Nth(d);
                case 5: return (d.Year - s.Year) % Years == 0 && d.Month == month && d.Day == day;
                case 6: return (d.Year - s.Year) % Years == 0 && d.Month == month && Nth(d);
                default: return false;
            }
        }

        bool Nth(DateTime d)
        {
            if (!Bit(d)) return false;
            if (Instance >= 5) return Enumerable.Range(d.Day + 1, DateTime.DaysInMonth(d.Year, d.Month) - d.Day).All(i => !Bit(new DateTime(d.Year, d.Month, i)));
            return Enumerable.Range(1, d.Day).Count(i => Bit(new DateTime(d.Year, d.Month, i))) == Instance;
        }

        /// <summary>Whether the pattern has an occurrence on the local date.</summary>
        public bool IsOccurrence(DateTime date) => Dates().TakeWhile(d => d <= date.Date).LastOrDefault() == date.Date;

        /// <summary>The exception for the occurrence on the local date, made when missing (a copy of the
        /// master's properties with that occurrence's start and end) unless deleting.</summary>
        public RecurrenceException GetException(MapiItem master, DateTime date, bool delete = false)
        {
            var x = Exceptions.FirstOrDefault(e => e.OriginalDate == date.Date);
            if (x == null) Exceptions.Add(x = new RecurrenceException { OriginalDate = date.Date });
            if (delete) { x.Deleted = true; x.Item = null; }
            else if (x.Item == null)
            {
                x.Deleted = false;
                x.Item = new MapiItem { Master = master, Folder = master.Folder, EntryID = master.EntryID };
                foreach (var kv in master.Props) x.Item.Props[kv.Key] = kv.Value;
                foreach (var t in new[] { PropTags.Recurring, PropTags.RecurrenceType, PropTags.ClipStart, PropTags.ClipEnd }) x.Item.Set(t, null);
                var s = Utc(date.Date + Start.TimeOfDay);
                x.Item.Set(PropTags.Start, s);
                x.Item.Set(PropTags.End, s.AddMinutes(Duration));
            }
            return x;
        }

        static uint Min(DateTime d) => (uint)((d - Epoch).TotalMinutes);

        /// <summary>The pattern as the binary appointment recurrence property.</summary>
        public byte[] Encode()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            bool weekday = Type == 0 && DayOfWeekMask != 0;
            int pt = Type == 0 ? (weekday ? 1 : 0) : Type == 1 ? 1 : Type == 2 || Type == 5 ? 2 : 3;
            w.Write((ushort)0x3004); w.Write((ushort)0x3004);
            w.Write((ushort)(Type == 0 ? 0x200A : Type == 1 ? 0x200B : Type <= 3 ? 0x200C : 0x200D));
            // The calendar type and the first-date field are written as zero, and Decode skips
            // both. In the binary recurrence format the first-date field holds a value derived
            // from the pattern's start.
            w.Write((ushort)pt); w.Write((ushort)0); w.Write(0u);
            w.Write((uint)(Type == 0 ? (weekday ? 1 : Math.Max(1, Interval) * 1440) : Type >= 5 ? Years * 12 : Math.Max(1, Interval)));
            w.Write(0u);
            if (pt == 1 || pt == 3) w.Write((uint)DayOfWeekMask);
            if (pt == 2) w.Write((uint)DayOfMonth);
            if (pt == 3) w.Write((uint)Instance);
            w.Write((uint)(EndKind == 1 ? 0x2021 : EndKind == 2 ? 0x2022 : 0x2023));
            w.Write((uint)Occurrences); w.Write(0u);
            var all = Exceptions.OrderBy(x => x.OriginalDate).ToList();
            var mod = all.Where(x => !x.Deleted).ToList();
            w.Write((uint)all.Count); all.ForEach(x => w.Write(Min(x.OriginalDate)));
            w.Write((uint)mod.Count); mod.ForEach(x => w.Write(Min(x.OriginalDate)));
            w.Write(Min(Start.Date)); w.Write(EndKind == 3 ? 0x5AE980DFu : Min(PatternEndDate.Date));
            w.Write(0x3006u); w.Write(0x3008u);
            w.Write((uint)Start.TimeOfDay.TotalMinutes); w.Write((uint)(Start.TimeOfDay.TotalMinutes + Duration));
            w.Write((ushort)mod.Count);
            foreach (var x in mod)
            {
                var s = (x.Item.Get(PropTags.Start) as DateTime? ?? Utc(x.OriginalDate + Start.TimeOfDay)).ToLocalTime();
                w.Write(Min(s)); w.Write(Min((x.Item.Get(PropTags.End) as DateTime? ?? s.AddMinutes(Duration)).ToLocalTime()));
                // The override flags are always zero, so the blob holds only each changed
                // occurrence's times. In the format, changes to fields such as subject or location
                // are flagged here and follow as extra fields.
                w.Write(Min(x.OriginalDate + Start.TimeOfDay)); w.Write((ushort)0);
            }
            w.Write(0u); w.Write(0u);
            return ms.ToArray();
        }

        /// <summary>Reads a binary pattern; changed occurrences keep their items from the old pattern.</summary>
        public static Recurrence Decode(byte[] blob, Recurrence old)
        {
            var r = new BinaryReader(new MemoryStream(blob));
            r.ReadUInt32();
            int freq = r.ReadUInt16(), pt = r.ReadUInt16();
            r.ReadUInt16(); r.ReadUInt32();
            int period = (int)r.ReadUInt32();
            r.ReadUInt32();
            var p = new Recurrence { Interval = period };
            if (pt == 1 || pt == 3) p.DayOfWeekMask = (int)r.ReadUInt32();
            if (pt == 2 || pt == 4) p.DayOfMonth = (int)r.ReadUInt32();
            if (pt == 3) p.Instance = (int)r.ReadUInt32();
            p.Type = freq == 0x200A ? 0 : freq == 0x200B ? 1 : freq == 0x200C ? (pt == 3 ? 3 : 2) : (pt == 3 ? 6 : 5);
            if (freq == 0x200A) p.Interval = pt == 1 ? 1 : Math.Max(1, period / 1440);
            int end = (int)r.ReadUInt32();
            p.EndKind = end == 0x2021 ? 1 : end == 0x2022 ? 2 : 3;
            p.Occurrences = (int)r.ReadUInt32();
            r.ReadUInt32();
            var deleted = Enumerable.Range(0, (int)r.ReadUInt32()).Select(i => Epoch.AddMinutes(r.ReadUInt32())).ToList();
            var modified = Enumerable.Range(0, (int)r.ReadUInt32()).Select(i => Epoch.AddMinutes(r.ReadUInt32())).ToList();
            var start = Epoch.AddMinutes(r.ReadUInt32());
            p.PatternEndDate = Epoch.AddMinutes(r.ReadUInt32());
            p.MonthOfYear = start.Month;
            r.ReadUInt64();
            int from = (int)r.ReadUInt32();
            p.Start = start.AddMinutes(from);
            p.Duration = (int)r.ReadUInt32() - from;
            foreach (var d in deleted)
            {
                var kept = modified.Contains(d) ? old?.Exceptions.FirstOrDefault(x => x.OriginalDate == d && !x.Deleted) : null;
                p.Exceptions.Add(kept ?? new RecurrenceException { OriginalDate = d, Deleted = true });
            }
            return p;
        }

        internal XElement Write()
        {
            string F(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            var x = new XElement("recurrence", new XAttribute("type", Type), new XAttribute("interval", Interval), new XAttribute("mask", DayOfWeekMask),
                new XAttribute("day", DayOfMonth), new XAttribute("month", MonthOfYear), new XAttribute("instance", Instance), new XAttribute("start", F(Start)),
                new XAttribute("duration", Duration), new XAttribute("endKind", EndKind), new XAttribute("end", F(PatternEndDate)), new XAttribute("occurrences", Occurrences));
            foreach (var e in Exceptions.OrderBy(e => e.OriginalDate))
            {
                var ex = new XElement("exception", new XAttribute("date", F(e.OriginalDate)));
                if (e.Deleted) ex.Add(new XAttribute("deleted", true)); else e.Item.Write(ex);
                x.Add(ex);
            }
            return x;
        }

        internal static Recurrence Read(XElement x, MapiItem master)
        {
            int I(string n) => (int?)x.Attribute(n) ?? 0;
            DateTime D(string n) => DateTime.Parse((string)x.Attribute(n), CultureInfo.InvariantCulture);
            var r = new Recurrence { Type = I("type"), Interval = I("interval"), DayOfWeekMask = I("mask"), DayOfMonth = I("day"), MonthOfYear = I("month"),
                Instance = I("instance"), Start = D("start"), Duration = I("duration"), EndKind = I("endKind"), Occurrences = I("occurrences") };
            if (x.Attribute("end") != null) r.PatternEndDate = D("end");
            foreach (var e in x.Elements("exception"))
            {
                var ex = new RecurrenceException { OriginalDate = DateTime.Parse((string)e.Attribute("date"), CultureInfo.InvariantCulture).Date, Deleted = (bool?)e.Attribute("deleted") ?? false };
                if (!ex.Deleted) { ex.Item = new MapiItem { Master = master, Folder = master.Folder, EntryID = master.EntryID }; ex.Item.Read(e); }
                r.Exceptions.Add(ex);
            }
            return r;
        }
    }
}
