// Stand-in for the SQL of the COM library's MAPI tables ("SELECT cols FROM Folder WHERE …" and
// Items.Find filters) evaluated over store items, and for the ADODB recordset it returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SolmeVan.Store
{
    /// <summary>Columns are table names, "0x…" tags or "quoted" DASL names; conditions use AND, OR, NOT,
    /// parentheses, = &lt;&gt; != &lt; &lt;= &gt; &gt;=, LIKE ('%', '_'), IS [NOT] NULL and 'string' or
    /// number literals. Strings compare without case, a multi-valued property matches when one value
    /// does, binary compares as hex, dates as UTC ('yyyy-MM-dd HH:mm:ss').</summary>
    public sealed class MapiSql
    {
        readonly List<string> t = new List<string>();
        int p;

        MapiSql(string s)
        {
            for (int i = 0, j; i < s.Length; i = j)
            {
                char c = s[i];
                j = i + 1;
                if (char.IsWhiteSpace(c)) continue;
                if (c == '\'')
                {
                    var sb = new StringBuilder("'");
                    for (; j < s.Length; j++)
                        if (s[j] != '\'') sb.Append(s[j]);
                        else if (j + 1 < s.Length && s[j + 1] == '\'') sb.Append(s[++j]);
                        else { j++; break; }
                    t.Add(sb.ToString());
                    continue;
                }
                if (c == '"') j = s.IndexOf('"', j) + 1;
                else if ("<>=!".IndexOf(c) >= 0) { while (j < s.Length && "<>=".IndexOf(s[j]) >= 0) j++; }
                else if ("(),".IndexOf(c) < 0) while (j < s.Length && !char.IsWhiteSpace(s[j]) && "(),<>=!'\"".IndexOf(s[j]) < 0) j++;
                if (j <= i) throw Error("unterminated name");
                t.Add(s.Substring(i, j - i));
            }
        }

        static COMException Error(string msg) => new COMException("SQL: " + msg, unchecked((int)0x80040102));
        string Peek => p < t.Count ? t[p] : null;
        string Next() => p < t.Count ? t[p++] : throw Error("unexpected end");
        bool Kw(string k) { if (!string.Equals(Peek, k, StringComparison.OrdinalIgnoreCase)) return false; p++; return true; }
        void Expect(string k) { if (!Kw(k)) throw Error("expected " + k + " at " + (Peek ?? "end")); }

        static int Tag(string col) => PropTags.Resolve(col) ?? throw Error("unknown property " + col);

        /// <summary>An Items.Find filter as a predicate.</summary>
        public static Func<MapiProps, bool> Filter(string expr)
        {
            var q = new MapiSql(expr);
            var f = q.Or();
            if (q.Peek != null) throw Error("unexpected " + q.Peek);
            return f;
        }

        /// <summary>Runs a SELECT over the items and returns the recordset.</summary>
        public static MapiRecordset Exec(string sql, IEnumerable<MapiItem> items)
        {
            var q = new MapiSql(sql);
            q.Expect("SELECT");
            var cols = new List<string>();
            do cols.Add(q.Next()); while (q.Kw(","));
            q.Expect("FROM");
            // In SQL the FROM clause names where the rows come from. Here the name after FROM is
            // read and thrown away, and the rows are only the items passed in.
            q.Next();
            var where = q.Kw("WHERE") ? q.Or() : m => true;
            if (q.Peek != null) throw Error("unexpected " + q.Peek);
            var tags = cols.Select(Tag).ToArray();
            return new MapiRecordset(cols.ToArray(), tags, items.Where(where).Select(m => tags.Select(tag => Cell(m.Get(tag))).ToArray()).ToList());
        }

        static object Cell(object v) => v == null ? DBNull.Value : v is byte[] b ? MapiProps.Hex(b) : v is string[] a ? a.Cast<object>().ToArray() : v;

        Func<MapiProps, bool> Or()
        {
            var a = And();
            while (Kw("OR")) { var x = a; var y = And(); a = m => x(m) || y(m); }
            return a;
        }

        Func<MapiProps, bool> And()
        {
            var a = Not();
            while (Kw("AND")) { var x = a; var y = Not(); a = m => x(m) && y(m); }
            return a;
        }

        Func<MapiProps, bool> Not()
        {
            if (!Kw("NOT")) return Primary();
            var a = Not();
            return m => !a(m);
        }

        Func<MapiProps, bool> Primary()
        {
            if (Kw("(")) { var e = Or(); Expect(")"); return e; }
            int tag = Tag(Next());
            if (Kw("IS")) { bool not = Kw("NOT"); Expect("NULL"); return m => (m.Get(tag) == null) == !not; }
            if (Kw("LIKE"))
            {
                var re = new Regex("^" + Regex.Escape(Literal(Next())).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return m => m.Get(tag) is object v && (v is string[] a ? a : new[] { Convert.ToString(v, CultureInfo.InvariantCulture) }).Any(re.IsMatch);
            }
            var op = Next();
            var lit = Literal(Next());
            return m => Compare(m.Get(tag), op, lit);
        }

        static string Literal(string tok) => tok.StartsWith("'") ? tok.Substring(1) : tok;

        static bool Compare(object v, string op, string lit)
        {
            if (v == null) return false;
            if (v is string[] a) return a.Any(x => Compare(x, op, lit));
            int c = v is string s ? string.Compare(s, lit, StringComparison.OrdinalIgnoreCase)
                : v is byte[] b ? string.Compare(MapiProps.Hex(b), lit, StringComparison.OrdinalIgnoreCase)
                : ((IComparable)v).CompareTo(v is DateTime ? MapiProps.Coerce(0x40, lit) : v is bool ? MapiProps.Coerce(0x0B, lit)
                    : Convert.ChangeType(lit, v.GetType(), CultureInfo.InvariantCulture));
            switch (op)
            {
                case "=": return c == 0;
                case "<>": case "!=": return c != 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                case ">=": return c >= 0;
                default: throw Error("unknown operator " + op);
            }
        }
    }

    /// <summary>The ADODB recordset (and its Fields collection) over the selected rows.</summary>
    public sealed class MapiRecordset : ADODB.Recordset, ADODB.Fields
    {
        readonly string[] names;
        readonly int[] tags;
        readonly List<object[]> rows;
        int pos;

        public MapiRecordset(string[] names, int[] tags, List<object[]> rows) { this.names = names; this.tags = tags; this.rows = rows; }
        public bool BOF => rows.Count == 0 || pos < 0;
        public bool EOF => pos >= rows.Count;
        public int RecordCount => rows.Count;
        public ADODB.Fields Fields => this;
        public void MoveFirst() => pos = 0;
        public void MoveNext() { if (EOF) throw new COMException("EOF", unchecked((int)0x800A0BCD)); pos++; }
        public int Count => names.Length;

        public ADODB.Field this[object index]
        {
            get
            {
                int i = index is string n ? Array.FindIndex(names, x => string.Equals(x.Trim('"'), n.Trim('"'), StringComparison.OrdinalIgnoreCase)) : Convert.ToInt32(index);
                if (i < 0 && index is string s && PropTags.Resolve(s) is int tag) i = Array.IndexOf(tags, tag);
                if (i < 0 || i >= names.Length) throw new COMException("Item cannot be found in the collection: " + index, unchecked((int)0x800A0CC1));
                if (BOF || EOF) throw new COMException("No current record", unchecked((int)0x800A0BCD));
                return new MapiField(names[i], rows[pos][i]);
            }
        }

        public IEnumerator GetEnumerator() => Enumerable.Range(0, names.Length).Select(i => this[i]).GetEnumerator();
    }

    public sealed class MapiField : ADODB.Field
    {
        public MapiField(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }
}
