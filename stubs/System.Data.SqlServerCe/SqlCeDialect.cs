// Stand-in for the SQL Server Compact (System.Data.SqlServerCe) provider: it hands the work to SQLite
// through Mono.Data.Sqlite. This file: the rewrites from the SQL that LINQ to SQL sends in its SQL Server Compact
// mode to SQL that SQLite runs with the same meaning. The text is cut into tokens, parenthesised groups nested
// (SqlTokens.cs); each rewrite below is one small pass over that tree, run in the order of ToSqlite.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        /// <summary>Rewrites one command. parameterKinds: which parameters hold text or numbers (the "+" rewrite uses it).</summary>
        internal static string ToSqlite(string sql, IDictionary<string, ValueKind> parameterKinds = null)
        {
            var tree = SqlTokens.Parse(sql);
            if (IsAddForeignKey(tree))
                return NoOp;
            DropSchema(tree);
            NationalLiterals(tree);
            RewriteApply(tree, tree);
            RewriteTop(tree);
            CharacterLengths(tree);
            RewriteFunctions(tree);
            RewriteCreateTable(tree);
            new Concatenation(parameterKinds ?? new Dictionary<string, ValueKind>()).Process(tree);
            return SqlTokens.Render(tree);
        }

        // ALTER TABLE [T] ADD CONSTRAINT [FK_..] FOREIGN KEY (..) REFERENCES ..: SQLite cannot add a constraint to a
        // table that exists, so the statement (CreateDatabase sends one per association) becomes a statement doing nothing.
        internal const string NoOp = "SELECT 0 WHERE 0";

        private static bool IsAddForeignKey(List<Node> t)
        {
            var words = t.Where(n => n.Kind == K.Word).Select(n => n.Text.ToUpperInvariant()).ToList();
            return words.Count > 2 && words[0] == "ALTER" && words[1] == "TABLE" && words.Contains("FOREIGN");
        }

        // [dbo].[Posts] (a table mapped as "dbo.Posts"): SQLite has no schemas of that name; drop the "[dbo]." prefix.
        private static void DropSchema(List<Node> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Kids != null) { DropSchema(list[i].Kids); continue; }
                if ((list[i].Kind == K.Ident || list[i].Kind == K.Word) && list[i].Name == "dbo"
                    && i + 2 < list.Count && list[i + 1].Is(".") && list[i + 2].Kind == K.Ident)
                    list.RemoveRange(i, 2);
            }
        }

        // N'text': SQLite has no national-character literal prefix; 'text' is already Unicode.
        private static void NationalLiterals(List<Node> list) =>
            SqlTokens.Walk(list, n => { if (n.Kind == K.Str && n.Text.StartsWith("N", StringComparison.OrdinalIgnoreCase)) n.Text = n.Text.Substring(1); });

        // OUTER APPLY (SELECT [TOP (1)] e1 AS [a], e2 ... FROM ... WHERE <correlated>) AS [t2]: LINQ to SQL's form for a
        // correlated count, Any or first value in Where/Select. SQLite has no APPLY; each [t2].[a] becomes the correlated
        // scalar subquery (SELECT [TOP (1)] e1 FROM ... WHERE ...), which is the same value (NULL when no row).
        // CROSS APPLY also drops the outer rows for which the subquery has no row: EXISTS(SELECT 1 FROM ...) joins the WHERE.
        // That is only the same when the subquery gives at most one row (TOP (1), or aggregates only); for one that can
        // give several rows (SelectMany over Take(n)) this throws NotSupportedException rather than lose rows.
        // An APPLY of what is not correlated any more (a SELECT without FROM, or a parenthesised join whose own APPLYs
        // were rewritten, as DefaultIfEmpty sends) becomes CROSS JOIN / LEFT OUTER JOIN ... ON 1 = 1.
        private static void RewriteApply(List<Node> root, List<Node> list)
        {
            foreach (var n in list.ToList())
                if (n.Kids != null) RewriteApply(root, n.Kids);
            for (int i = 0; i < list.Count; i++)
            {
                if (!(list[i].IsWord("OUTER") || list[i].IsWord("CROSS"))) continue;
                int apply = SqlTokens.Next(list, i + 1);
                if (apply < 0 || !list[apply].IsWord("APPLY")) continue;
                int sub = SqlTokens.Next(list, apply + 1);
                if (sub < 0 || list[sub].Kids == null) continue;
                bool cross = list[i].IsWord("CROSS");
                int aliasAt = SqlTokens.Next(list, sub + 1);
                if (aliasAt >= 0 && list[aliasAt].IsWord("AS")) aliasAt = SqlTokens.Next(list, aliasAt + 1);
                if (aliasAt >= 0 && list[aliasAt].Kind != K.Ident) aliasAt = -1;
                var query = SelectParts.Of(list[sub].Kids);
                if (query == null || aliasAt < 0)
                {
                    if (!cross) list.InsertRange((aliasAt < 0 ? sub : aliasAt) + 1, SqlTokens.Parse(" ON 1 = 1"));
                    list.RemoveRange(i, apply - i + 1);
                    list.InsertRange(i, SqlTokens.Parse(cross ? "CROSS JOIN" : "LEFT OUTER JOIN"));
                    continue;
                }
                if (!query.IsSingleRow)
                    throw new NotSupportedException("SQLite has no APPLY; the stand-in for SQL Server Compact rewrites only an APPLY " +
                        "of a subquery giving at most one row (First, Count, Max...), not: " + SqlTokens.Render(list[sub].Kids).Trim());
                string alias = list[aliasAt].Name;
                int from = i;
                while (from > 0 && list[from - 1].Kind == K.Space) from--;
                list.RemoveRange(from, aliasAt - from + 1);
                if (cross && !query.IsAggregateOnly)
                    AddToWhere(list, "EXISTS(SELECT 1 " + query.Rest + ")");
                ReplaceColumns(root, alias, query);
                i = -1; // the replacements moved everything: look again from the start
            }
        }

        private static void ReplaceColumns(List<Node> list, string alias, SelectParts query)
        {
            // LINQ to SQL's aliases are unique in a statement: every [t2].[a] is the APPLY's
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Kids != null) { ReplaceColumns(list[i].Kids, alias, query); continue; }
                if (i + 2 < list.Count && list[i].Kind == K.Ident && list[i].Name == alias && list[i + 1].Is(".") && list[i + 2].Kind == K.Ident)
                {
                    string column = list[i + 2].Name;
                    var name = list[i + 2];
                    list.RemoveRange(i, 3);
                    list.Insert(i, SqlTokens.Group(SqlTokens.Parse(query.ScalarFor(column))));
                    // a bare "[t2].[a]" select item was named a: keep that name
                    int next = SqlTokens.Next(list, i + 1);
                    if ((next < 0 || list[next].Is(",") || list[next].IsWord("FROM"))
                        && list.FindLastIndex(i, n => n.IsWord("SELECT")) > list.FindLastIndex(i, n => n.IsWord("FROM")))
                        list.InsertRange(i + 1, new[] { new Node(K.Space, " "), new Node(K.Word, "AS"), new Node(K.Space, " "), name });
                }
            }
        }

        private static void AddToWhere(List<Node> list, string condition)
        {
            int where = list.FindIndex(n => n.IsWord("WHERE"));
            int stop = list.FindIndex(Math.Max(where, 0), n => n.IsWord("GROUP") || n.IsWord("ORDER") || n.IsWord("HAVING") || n.IsWord("UNION"));
            if (stop < 0) stop = list.Count;
            if (where < 0)
            {
                list.InsertRange(stop, SqlTokens.Parse(" WHERE " + condition + " "));
                return;
            }
            var existing = list.GetRange(where + 1, stop - where - 1);
            list.RemoveRange(where + 1, stop - where - 1);
            list.InsertRange(where + 1, SqlTokens.Parse(" " + condition + " AND (" + SqlTokens.Render(existing).Trim() + ") "));
        }

        /// <summary>A SELECT taken apart just enough for RewriteApply: its select items by output name and the rest from FROM on.</summary>
        private sealed class SelectParts
        {
            public string Head;   // "SELECT TOP (1) DISTINCT " etc.
            public Dictionary<string, string> Items = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Rest;   // "FROM ... WHERE ... ORDER BY ..."
            public bool IsAggregateOnly;
            public bool IsSingleRow;

            public string ScalarFor(string column)
            {
                if (!Items.TryGetValue(column, out string expr))
                    throw new NotSupportedException("APPLY subquery has no column " + column + ".");
                return Head + expr + " " + Rest;
            }

            public static SelectParts Of(List<Node> q)
            {
                int select = SqlTokens.Next(q, 0);
                if (select < 0 || !q[select].IsWord("SELECT")) return null;
                int from = q.FindIndex(select, n => n.IsWord("FROM"));
                if (from < 0) return null;
                int itemsStart = select + 1;
                int k = SqlTokens.Next(q, itemsStart);
                if (k >= 0 && q[k].IsWord("TOP"))
                {
                    int arg = SqlTokens.Next(q, k + 1);
                    itemsStart = arg + 1;
                    k = SqlTokens.Next(q, itemsStart);
                }
                if (k >= 0 && q[k].IsWord("DISTINCT")) itemsStart = k + 1;
                var parts = new SelectParts
                {
                    Head = SqlTokens.Render(q.GetRange(select, itemsStart - select)).TrimEnd() + " ",
                    Rest = SqlTokens.Render(q.GetRange(from, q.Count - from)).Trim(),
                };
                foreach (var item in SqlTokens.Split(q.GetRange(itemsStart, from - itemsStart), ","))
                {
                    var nodes = SqlTokens.Trim(item);
                    string name = nodes[nodes.Count - 1].Name;
                    int asAt = SqlTokens.Previous(nodes, nodes.Count - 2);
                    if (asAt > 0 && nodes[asAt].IsWord("AS"))
                        nodes = SqlTokens.Trim(nodes.GetRange(0, asAt));
                    parts.Items[name] = SqlTokens.Render(nodes);
                }
                string itemsText = SqlTokens.Render(q.GetRange(itemsStart, from - itemsStart));
                parts.IsAggregateOnly = Regex.IsMatch(itemsText, @"^\s*(COUNT|COUNT_BIG|SUM|MIN|MAX|AVG)\s*\(", RegexOptions.IgnoreCase)
                    && !parts.Rest.ToUpperInvariant().Contains("GROUP BY");
                parts.IsSingleRow = parts.IsAggregateOnly || Regex.IsMatch(parts.Head, @"\bTOP\s*\(?\s*1\s*\)?\s", RegexOptions.IgnoreCase);
                return parts;
            }
        }

        // SELECT TOP (n) ...: SQLite writes the row limit as LIMIT n at the end of that SELECT (after its ORDER BY).
        // Works at every nesting level; a TOP member of a UNION is wrapped as SELECT * FROM (... LIMIT n).
        private static void RewriteTop(List<Node> list)
        {
            foreach (var n in list)
                if (n.Kids != null) RewriteTop(n.Kids);
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].IsWord("SELECT")) continue;
                int top = SqlTokens.Next(list, i + 1);
                if (top < 0 || !list[top].IsWord("TOP")) continue;
                int arg = SqlTokens.Next(list, top + 1);
                if (arg < 0 || !(list[arg].Kids != null || list[arg].Kind == K.Num || list[arg].Kind == K.Param)) continue;
                string limit = list[arg].Kids != null ? SqlTokens.Render(list[arg].Kids).Trim() : list[arg].Text;
                list.RemoveRange(top, arg - top + 1 + (arg + 1 < list.Count && list[arg + 1].Kind == K.Space ? 1 : 0));
                int start = i;
                int stop = list.FindIndex(i, n => n.IsWord("UNION") || n.IsWord("EXCEPT") || n.IsWord("INTERSECT"));
                bool compound = stop >= 0 || list.FindLastIndex(i, n => n.IsWord("UNION") || n.IsWord("EXCEPT") || n.IsWord("INTERSECT")) >= 0;
                if (stop < 0) stop = list.Count;
                while (stop > start && list[stop - 1].Kind == K.Space) stop--;
                if (compound)
                {
                    var member = list.GetRange(start, stop - start);
                    list.RemoveRange(start, stop - start);
                    list.InsertRange(start, SqlTokens.Parse("SELECT * FROM (" + SqlTokens.Render(member) + " LIMIT " + limit + ")"));
                }
                else
                    list.InsertRange(stop, SqlTokens.Parse(" LIMIT " + limit));
            }
        }

        // ---- functions -------------------------------------------------------------------------------------------

        // A DateTime is stored as ISO text "yyyy-MM-dd HH:mm:ss.FFFFFFF" (Mono.Data.Sqlite's form, no trailing zeros),
        // so date arithmetic must give back text of that very form to compare equal with stored values and parameters.
        private static string Iso(string dateText) => "rtrim(rtrim(" + dateText + ", '0'), '.')";
        private static string IsoOf(string date, params string[] modifiers) =>
            Iso("strftime('%Y-%m-%d %H:%M:%f', " + date + string.Concat(modifiers.Select(m => ", " + m)) + ")");

        private static readonly Dictionary<string, Func<List<string>, string>> Functions =
            new Dictionary<string, Func<List<string>, string>>(StringComparer.OrdinalIgnoreCase)
        {
            // CONVERT(type, x [, style]): SQLite writes casts as CAST(x AS type), with its own type names (see Convert).
            ["CONVERT"] = a => Convert(a[0], a[1], a.Count > 2 ? a[2] : null),
            // @@IDENTITY (sent as SELECT CONVERT(Int,@@IDENTITY) after an insert): SQLite's last_insert_rowid().
            ["@@IDENTITY"] = a => "last_insert_rowid()",
            // @@ROWCOUNT (checked before reading back a row version after an update): changes().
            ["@@ROWCOUNT"] = a => "changes()",
            // @@DATEFIRST (DayOfWeek is computed from it): SQL Server Compact's default, Sunday = 7.
            ["@@DATEFIRST"] = a => "7",
            // GETDATE() / GETUTCDATE(): the current time as stored DateTime text.
            ["GETDATE"] = a => IsoOf("'now'", "'localtime'"),
            ["GETUTCDATE"] = a => IsoOf("'now'"),
            // NEWID() (e.g. DEFAULT NEWID() on a Guid key): 16 random bytes, the form Guids are stored in (BinaryGUID).
            ["NEWID"] = a => "randomblob(16)",
            // LEN(s): characters without trailing blanks, as SQL Server counts them; SQLite: length(rtrim(s, ' ')).
            ["LEN"] = a => "length(rtrim(" + a[0] + ", ' '))",
            // DATALENGTH(s): bytes, 1 per character of a VarChar, or of binary (NVarChar: see CharacterLengths): length(s).
            ["DATALENGTH"] = a => "length(" + a[0] + ")",
            // CHARINDEX(find, s [, start]): instr(s, find), case-insensitive like SQL Server Compact's collation.
            ["CHARINDEX"] = a => a.Count == 2
                ? "instr(lower(" + a[1] + "), lower(" + a[0] + "))"
                : "(CASE WHEN instr(lower(substr(" + a[1] + ", " + a[2] + ")), lower(" + a[0] + ")) > 0 THEN instr(lower(substr(" + a[1] + ", " + a[2] + ")), lower(" + a[0] + ")) + (" + a[2] + ") - 1 ELSE 0 END)",
            // REVERSE(s) (LastIndexOf uses it): SQLite has none; a recursive CTE builds it character by character.
            ["REVERSE"] = a => "(WITH RECURSIVE _rev(_i, _s) AS (SELECT length(" + a[0] + "), '' UNION ALL SELECT _i - 1, _s || substr(" + a[0] + ", _i, 1) FROM _rev WHERE _i > 0) SELECT _s FROM _rev WHERE _i = 0)",
            // SUBSTRING(s, start, length): substr. Text made by a function is compared case-insensitively, as SQL Server
            // Compact compares all text (a column's own COLLATE NOCASE does that for columns): COLLATE NOCASE.
            ["SUBSTRING"] = a => "substr(" + string.Join(", ", a) + ") COLLATE NOCASE",
            ["LTRIM"] = a => "ltrim(" + a[0] + ") COLLATE NOCASE",
            ["RTRIM"] = a => "rtrim(" + a[0] + ") COLLATE NOCASE",
            ["REPLACE"] = a => "replace(" + string.Join(", ", a) + ") COLLATE NOCASE",
            // STUFF(s, start, n, t) (String.Insert/Remove): the parts around the replaced characters, joined.
            ["STUFF"] = a => "(substr(" + a[0] + ", 1, (" + a[1] + ") - 1) || " + a[3] + " || substr(" + a[0] + ", (" + a[1] + ") + (" + a[2] + ")))",
            // SPACE(n) / REPLICATE(s, n) (String.PadLeft/PadRight): n blanks, or n times s.
            ["SPACE"] = a => "printf('%*s', " + a[0] + ", '')",
            ["REPLICATE"] = a => "replace(printf('%*s', " + a[1] + ", ''), ' ', " + a[0] + ")",
            // ISNULL(a, b): ifnull.
            ["ISNULL"] = a => "ifnull(" + a[0] + ", " + a[1] + ")",
            // COUNT_BIG (LongCount): count.
            ["COUNT_BIG"] = a => "count(" + string.Join(", ", a) + ")",
            // LOG(x) is the natural logarithm in SQL Server, log(x) is base 10 in SQLite: ln(x).
            ["LOG"] = a => a.Count == 1 ? "ln(" + a[0] + ")" : "log(" + a[1] + ", " + a[0] + ")",
            // SQUARE(x), ATN2(y, x): SQLite spells them x * x and atan2.
            ["SQUARE"] = a => "((" + a[0] + ") * (" + a[0] + "))",
            ["ATN2"] = a => "atan2(" + a[0] + ", " + a[1] + ")",
            // ROUND(x, n, 1) truncates (Math.Truncate); SQLite's round takes two arguments.
            ["ROUND"] = a => a.Count < 3 ? "round(" + string.Join(", ", a) + ")"
                : "(CASE WHEN (" + a[2] + ") = 0 THEN round(" + a[0] + ", " + a[1] + ") ELSE trunc((" + a[0] + ") * power(10, " + a[1] + ")) / power(10, " + a[1] + ") END)",
            // DATEADD(part, n, d): strftime with a modifier, back in the stored text form (see DateAdd).
            ["DATEADD"] = a => DateAdd(a[0], a[1], a[2]),
            // DATEPART(part, d): the field read with strftime, as an integer (see DatePart).
            ["DATEPART"] = a => DatePart(a[0], a[1]),
            // DATEDIFF(part, a, b): boundaries crossed, from unix seconds (see DateDiff).
            ["DATEDIFF"] = a => DateDiff(a[0], a[1], a[2]),
        };

        // DATALENGTH(s) / 2: LINQ to SQL's length of an NVarChar (2 bytes a character; a VarChar's is DATALENGTH(s)
        // alone, as in String.LastIndexOf on a VarChar column). SQLite's length(s) counts characters: drop the "/ 2".
        private static void CharacterLengths(List<Node> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Kids != null) { CharacterLengths(list[i].Kids); continue; }
                int g = list[i].IsWord("DATALENGTH") ? SqlTokens.Next(list, i + 1) : -1;
                int slash = g >= 0 && list[g].Kids != null ? SqlTokens.Next(list, g + 1) : -1;
                int two = slash >= 0 && list[slash].Is("/") ? SqlTokens.Next(list, slash + 1) : -1;
                if (two >= 0 && list[two].Kind == K.Num && list[two].Text == "2") list.RemoveRange(g + 1, two - g);
            }
        }

        private static void RewriteFunctions(List<Node> list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var n = list[i];
                if (n.Kids != null) { RewriteFunctions(n.Kids); continue; }
                if (n.Kind == K.Var && Functions.TryGetValue(n.Text, out var variable))
                {
                    list[i] = SqlTokens.Raw(variable(null));
                    continue;
                }
                if (n.Kind != K.Word || !Functions.TryGetValue(n.Text, out var rewrite)) continue;
                int g = i + 1;
                while (g < list.Count && list[g].Kind == K.Space) g++;
                if (g >= list.Count || list[g].Kids == null) continue;
                var args = SqlTokens.Split(list[g].Kids, ",").Select(x => SqlTokens.Render(x).Trim()).ToList();
                list.RemoveRange(i, g - i + 1);
                list.InsertRange(i, SqlTokens.Parse(rewrite(args)));
            }
        }

        private static string Convert(string type, string value, string style)
        {
            var m = Regex.Match(type, @"^\s*(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?\s*$");
            string name = m.Groups[1].Value.ToUpperInvariant();
            switch (name)
            {
                case "INT": case "BIGINT": case "SMALLINT": case "TINYINT": case "INTEGER":
                    return "CAST(" + value + " AS INTEGER)";
                case "BIT":
                    return "((" + value + ") <> 0)";
                case "FLOAT": case "REAL":
                    return "CAST(" + value + " AS REAL)";
                case "DECIMAL": case "NUMERIC":
                    // SQL Server rounds to the scale (0 when not given)
                    return "round(CAST(" + value + " AS REAL), " + (m.Groups[3].Success ? m.Groups[3].Value : "0") + ")";
                case "MONEY": case "SMALLMONEY":
                    return "round(CAST(" + value + " AS REAL), 4)";
                case "NVARCHAR": case "VARCHAR": case "NCHAR": case "CHAR": case "NTEXT": case "TEXT":
                    // a Guid (a 16-byte blob here: a column or parameter) as SQL Server writes it, anything else as SQLite does
                    if (!Regex.IsMatch(value, @"^(\[[^\]]+\]\.\[[^\]]+\]|@\w+)$"))
                        return "CAST(" + value + " AS TEXT) COLLATE NOCASE";
                    return "(SELECT CASE WHEN typeof(_v) = 'blob' AND length(_v) = 16 THEN " + GuidText("hex(_v)")
                        + " ELSE CAST(_v AS TEXT) END FROM (SELECT " + value + " AS _v)) COLLATE NOCASE";
                case "DATETIME" when style == "101":
                    // 'mm/dd/yyyy' (new DateTime(y, m, d) in a query is sent so) into the stored text form
                    string second = "(instr(" + value + ", '/') + instr(substr(" + value + ", instr(" + value + ", '/') + 1), '/'))";
                    return "printf('%04d-%02d-%02d 00:00:00', CAST(substr(" + value + ", " + second + " + 1) AS INTEGER), CAST("
                        + value + " AS INTEGER), CAST(substr(" + value + ", instr(" + value + ", '/') + 1) AS INTEGER))";
                case "VARBINARY": case "BINARY": case "IMAGE":
                    return "CAST(" + value + " AS BLOB)";
                default:
                    // DateTime, UniqueIdentifier, ...: already in their stored form
                    return "(" + value + ")";
            }
        }

        // hex of a Guid's 16 bytes (Guid.ToByteArray order) to 8-4-4-4-12 text
        private static string GuidText(string h)
        {
            string Hex(int start, int length) => "substr(" + h + ", " + start + ", " + length + ")";
            return Hex(7, 2) + " || " + Hex(5, 2) + " || " + Hex(3, 2) + " || " + Hex(1, 2) + " || '-' || " + Hex(11, 2) + " || " + Hex(9, 2)
                + " || '-' || " + Hex(15, 2) + " || " + Hex(13, 2) + " || '-' || " + Hex(17, 4) + " || '-' || " + Hex(21, 12);
        }

        private static string DatePartName(string part)
        {
            switch (part.Trim().ToUpperInvariant())
            {
                case "YEAR": case "YY": case "YYYY": return "year";
                case "QUARTER": case "QQ": case "Q": return "quarter";
                case "MONTH": case "MM": case "M": return "month";
                case "DAYOFYEAR": case "DY": case "Y": return "dayofyear";
                case "DAY": case "DD": case "D": return "day";
                case "WEEK": case "WK": case "WW": return "week";
                case "WEEKDAY": case "DW": return "weekday";
                case "HOUR": case "HH": return "hour";
                case "MINUTE": case "MI": case "N": return "minute";
                case "SECOND": case "SS": case "S": return "second";
                case "MILLISECOND": case "MS": return "millisecond";
                default: throw new NotSupportedException("Date part " + part + " is not supported.");
            }
        }

        private static string DateAdd(string part, string number, string date)
        {
            string n = "CAST(" + number + " AS INTEGER)"; // SQL Server truncates a fractional number
            switch (DatePartName(part))
            {
                case "year": return AddMonths("(" + n + " * 12)", date);
                case "quarter": return AddMonths("(" + n + " * 3)", date);
                case "month": return AddMonths(n, date);
                case "week": return IsoOf(date, "(" + n + " * 7) || ' days'");
                case "day": case "dayofyear": case "weekday": return IsoOf(date, n + " || ' days'");
                case "hour": return IsoOf(date, n + " || ' hours'");
                case "minute": return IsoOf(date, n + " || ' minutes'");
                case "second": return IsoOf(date, n + " || ' seconds'");
                case "millisecond": return IsoOf(date, "(" + n + " / 1000.0) || ' seconds'");
                default: throw new NotSupportedException("DATEADD(" + part + ") is not supported.");
            }
        }

        // Adding months keeps the day but clamps it to the target month's last day (Jan 31 + 1 month = Feb 29),
        // where SQLite's '+1 months' would roll over into March.
        private static string AddMonths(string months, string date) =>
            Iso("min(date(" + date + ", 'start of month', " + months + " || ' months', (CAST(strftime('%d', " + date + ") AS INTEGER) - 1) || ' days'), "
                + "date(" + date + ", 'start of month', (" + months + " + 1) || ' months', '-1 days')) || substr(strftime('%Y-%m-%d %H:%M:%f', " + date + "), 11)");

        private static string Field(string format, string date) => "CAST(strftime('" + format + "', " + date + ") AS INTEGER)";

        private static string DatePart(string part, string date)
        {
            switch (DatePartName(part))
            {
                case "year": return Field("%Y", date);
                case "quarter": return "((" + Field("%m", date) + " + 2) / 3)";
                case "month": return Field("%m", date);
                case "dayofyear": return Field("%j", date);
                case "day": return Field("%d", date);
                // week 1 holds January 1st, weeks start on Sunday
                case "week": return "((" + Field("%j", date) + " + " + Field("%w", "date(" + date + ", 'start of year')") + " - 1) / 7 + 1)";
                case "weekday": return "(" + Field("%w", date) + " + 1)"; // Sunday = 1
                case "hour": return Field("%H", date);
                case "minute": return Field("%M", date);
                case "second": return Field("%S", date);
                case "millisecond": return "CAST(substr(strftime('%f', " + date + "), 4) AS INTEGER)";
                default: throw new NotSupportedException("DATEPART(" + part + ") is not supported.");
            }
        }

        private static string DateDiff(string part, string start, string end)
        {
            string Seconds(string d) => "strftime('%s', " + d + ")";
            string Span(string format, int per) =>
                "((" + Seconds("strftime('" + format + "', " + end + ")") + " - " + Seconds("strftime('" + format + "', " + start + ")") + ") / " + per + ")";
            string Months(string d) => "(" + Field("%Y", d) + " * 12 + " + Field("%m", d) + ")";
            switch (DatePartName(part))
            {
                case "year": return "(" + Field("%Y", end) + " - " + Field("%Y", start) + ")";
                case "quarter": return "((" + Months(end) + " - 1) / 3 - (" + Months(start) + " - 1) / 3)";
                case "month": return "(" + Months(end) + " - " + Months(start) + ")";
                case "day": case "dayofyear": case "weekday": return Span("%Y-%m-%d", 86400);
                case "week": return "((" + Seconds("date(" + end + ", 'weekday 0', '-7 days')") + " - " + Seconds("date(" + start + ", 'weekday 0', '-7 days')") + ") / 604800)";
                case "hour": return Span("%Y-%m-%d %H:00:00", 3600);
                case "minute": return Span("%Y-%m-%d %H:%M:00", 60);
                case "second": return "(" + Seconds(end) + " - " + Seconds(start) + ")";
                case "millisecond":
                    return "((" + Seconds(end) + " - " + Seconds(start) + ") * 1000 + CAST(substr(strftime('%f', " + end + "), 4) AS INTEGER) - CAST(substr(strftime('%f', " + start + "), 4) AS INTEGER))";
                default: throw new NotSupportedException("DATEDIFF(" + part + ") is not supported.");
            }
        }

        // ---- CREATE TABLE ----------------------------------------------------------------------------------------

        // CREATE TABLE [T]([Id] Int NOT NULL IDENTITY, [Name] NVarChar(MAX), ..., CONSTRAINT [PK_T] PRIMARY KEY ([Id])):
        //  - a single integer primary key column becomes "INTEGER NOT NULL PRIMARY KEY" (SQLite numbers only such a column
        //    by itself), with AUTOINCREMENT when it was IDENTITY (no number is used twice); its table constraint goes;
        //  - IDENTITY anywhere else and ROWGUIDCOL are dropped;
        //  - "(MAX)" sizes are dropped (SQLite takes only numbers there; the type name, kept, still drives
        //    Mono.Data.Sqlite's conversions: Bit, DateTime, UniqueIdentifier, Decimal, Image, VarBinary ...);
        //  - text columns get COLLATE NOCASE: SQL Server Compact compares text case-insensitively;
        //  - DEFAULT f(..) becomes DEFAULT (f(..)): SQLite takes an expression default only in parentheses;
        //  - a row version (Timestamp / rowversion, IsVersion=true) becomes "rowversion NOT NULL DEFAULT (randomblob(8))"
        //    (a name Mono.Data.Sqlite hands back as bytes; it reads "Timestamp" as a DateTime) and a trigger gives it a new
        //    value after each UPDATE, as SQL Server Compact does.
        private static void RewriteCreateTable(List<Node> t)
        {
            int create = SqlTokens.Next(t, 0);
            if (create < 0 || !t[create].IsWord("CREATE")) return;
            int table = SqlTokens.Next(t, create + 1);
            if (table < 0 || !t[table].IsWord("TABLE")) return;
            var body = t.FirstOrDefault(n => n.Kids != null);
            if (body == null) return;

            var items = SqlTokens.Split(body.Kids, ",").Select(SqlTokens.Trim).ToList();
            string pkColumn = null;
            int pkItem = -1;
            for (int i = 0; i < items.Count; i++)
            {
                var words = items[i].Where(n => n.Kind == K.Word).Select(n => n.Text.ToUpperInvariant()).ToList();
                if ((words.FirstOrDefault() == "CONSTRAINT" || words.FirstOrDefault() == "PRIMARY") && words.Contains("PRIMARY"))
                {
                    var cols = items[i].Last(n => n.Kids != null).Kids;
                    var names = SqlTokens.Split(cols, ",");
                    if (names.Count == 1) { pkColumn = SqlTokens.Trim(names[0])[0].Name; pkItem = i; }
                }
            }

            string tableName = t[SqlTokens.Next(t, table + 1)].Text;
            var triggers = new List<string>();
            var output = new List<string>();
            for (int i = 0; i < items.Count; i++)
            {
                if (i == pkItem && pkColumn != null && IsIntegerColumn(items, pkColumn)) continue;
                var item = items[i];
                if (item.Count == 0 || item[0].Kind != K.Ident) { output.Add(SqlTokens.Render(item)); continue; }
                int type = SqlTokens.Next(item, 1);
                if (type > 0 && (item[type].IsWord("TIMESTAMP") || item[type].IsWord("ROWVERSION")))
                {
                    output.Add(item[0].Text + " rowversion NOT NULL DEFAULT (randomblob(8))");
                    triggers.Add(";" + Environment.NewLine + "CREATE TRIGGER [" + tableName.Trim('[', ']') + "_" + item[0].Name + "_rowversion] AFTER UPDATE ON "
                        + tableName + " FOR EACH ROW WHEN NEW." + item[0].Text + " IS OLD." + item[0].Text + " BEGIN UPDATE " + tableName
                        + " SET " + item[0].Text + " = randomblob(8) WHERE rowid = NEW.rowid; END");
                    continue;
                }
                output.Add(Column(item, pkColumn != null && item[0].Name == pkColumn && IsIntegerColumn(items, pkColumn)));
            }
            body.Kids = SqlTokens.Parse(Environment.NewLine + "  " + string.Join("," + Environment.NewLine + "  ", output) + Environment.NewLine + "  ");
            t.AddRange(triggers.Select(SqlTokens.Raw));
        }

        private static readonly string[] IntegerTypes = { "INT", "INTEGER", "BIGINT", "SMALLINT", "TINYINT" };
        private static readonly string[] TextTypes = { "NVARCHAR", "VARCHAR", "NCHAR", "CHAR", "NTEXT", "TEXT" };

        private static bool IsIntegerColumn(List<List<Node>> items, string column)
        {
            var item = items.FirstOrDefault(x => x.Count > 0 && x[0].Kind == K.Ident && x[0].Name == column);
            int type = item == null ? -1 : SqlTokens.Next(item, 1);
            return type >= 0 && IntegerTypes.Contains(item[type].Text.ToUpperInvariant());
        }

        private static string Column(List<Node> item, bool integerKey)
        {
            var sb = new Text.StringBuilder(item[0].Text);
            int type = SqlTokens.Next(item, 1);
            if (type < 0) return SqlTokens.Render(item);
            string typeName = item[type].Text;
            int i = type + 1;
            int args = SqlTokens.Next(item, i);
            string size = "";
            if (args >= 0 && item[args].Kids != null)
            {
                string inside = SqlTokens.Render(item[args].Kids).Trim();
                if (!inside.Equals("MAX", StringComparison.OrdinalIgnoreCase)) size = "(" + inside + ")";
                i = args + 1;
            }
            var rest = item.GetRange(i, item.Count - i);
            bool identity = false;
            for (int r = 0; r < rest.Count; r++)
            {
                if (rest[r].IsWord("IDENTITY") || rest[r].IsWord("ROWGUIDCOL"))
                {
                    identity |= rest[r].IsWord("IDENTITY");
                    int g = SqlTokens.Next(rest, r + 1);
                    int stop = g >= 0 && rest[g].Kids != null ? g : r; // IDENTITY(1,1)
                    int blank = r > 0 && rest[r - 1].Kind == K.Space ? 1 : 0;
                    rest.RemoveRange(r - blank, stop - r + 1 + blank);
                    r -= 1 + blank;
                }
                else if (rest[r].IsWord("DEFAULT"))
                {
                    int e = SqlTokens.Next(rest, r + 1);
                    if (e >= 0 && !(rest[e].Kids != null || rest[e].Kind == K.Str || rest[e].Kind == K.Num || rest[e].Kind == K.Op || rest[e].IsWord("NULL")))
                    {
                        // a call: the name and its argument group, or a raw rewritten expression
                        int last = e;
                        int g = SqlTokens.Next(rest, e + 1);
                        if (g >= 0 && rest[g].Kids != null) last = g;
                        var expr = rest.GetRange(e, last - e + 1);
                        rest.RemoveRange(e, last - e + 1);
                        rest.Insert(e, SqlTokens.Group(expr));
                    }
                }
            }
            if (identity && IntegerTypes.Contains(typeName.ToUpperInvariant()) && Regex.IsMatch(SqlTokens.Render(rest), @"\bPRIMARY\s+KEY\b", RegexOptions.IgnoreCase))
                integerKey = true; // "Int NOT NULL IDENTITY PRIMARY KEY" written in the column's DbType
            if (integerKey)
            {
                sb.Append(" INTEGER");
                string tail = SqlTokens.Render(rest).Trim();
                sb.Append(tail.Length > 0 ? " " + tail : "");
                if (!Regex.IsMatch(tail, @"\bPRIMARY\s+KEY\b", RegexOptions.IgnoreCase)) sb.Append(" PRIMARY KEY");
                if (identity) sb.Append(" AUTOINCREMENT");
                return sb.ToString();
            }
            sb.Append(' ').Append(typeName).Append(size);
            if (TextTypes.Contains(typeName.ToUpperInvariant())) sb.Append(" COLLATE NOCASE");
            string restText = SqlTokens.Render(rest).Trim();
            if (restText.Length > 0) sb.Append(' ').Append(restText);
            return sb.ToString();
        }

    /// <summary>What an expression holds, as far as the '+' rewrite can tell.</summary>
    internal enum ValueKind { Unknown, Text, Number }

    // a + b: SQL Server's '+' joins strings, SQLite's '+' only adds numbers (it joins with '||'). LINQ to SQL writes
    // string concatenation as a chain ((a + b) + c) of strings only (other operands come CONVERTed to NVarChar), and
    // arithmetic as a chain of numbers only, so the whole chain is one or the other:
    //  - text when any operand is plainly text (a string literal or parameter, a text function, CAST(.. AS TEXT)):
    //    every '+' of the chain becomes '||';
    //  - a number when any operand is plainly a number: left as it is;
    //  - otherwise (columns only) SQLite decides per row:
    //    (CASE WHEN 'text' IN (typeof(a), typeof(b), ...) THEN a || b || ... ELSE a + b + ... END).
    internal sealed class Concatenation
    {
        private static readonly HashSet<string> BoundaryWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AND", "OR", "NOT", "SELECT", "FROM", "WHERE", "AS", "THEN", "ELSE", "WHEN", "END", "CASE", "ON", "BY", "ASC",
            "DESC", "IS", "IN", "LIKE", "ESCAPE", "BETWEEN", "EXISTS", "GROUP", "ORDER", "HAVING", "UNION", "ALL", "DISTINCT",
            "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "CROSS", "SET", "VALUES", "INTO", "LIMIT", "OFFSET",
        };
        private static readonly HashSet<string> BoundaryOps = new HashSet<string> { ",", "=", "<>", "!=", "<", ">", "<=", ">=", "||", ";" };
        private static readonly HashSet<string> NumberOps = new HashSet<string> { "*", "/", "%", "-" };
        private static readonly HashSet<string> TextFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "substr", "lower", "upper", "ltrim", "rtrim", "trim", "replace", "strftime", "date", "datetime", "time", "hex", "printf", "char", "quote" };
        private static readonly HashSet<string> NumberFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "length", "instr", "count", "sum", "total", "avg", "abs", "round", "trunc", "floor", "ceiling", "ceil", "power", "sqrt",
            "julianday", "sign", "ln", "log", "log10", "exp", "random", "last_insert_rowid", "unicode", "atan2",
        };
        private static readonly HashSet<string> PassFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "coalesce", "ifnull", "nullif", "min", "max", "iif" };

        private readonly IDictionary<string, ValueKind> parameters;

        internal Concatenation(IDictionary<string, ValueKind> parameters) { this.parameters = parameters; }

        private static bool IsBoundary(Node n) =>
            n.Kind == K.Word && BoundaryWords.Contains(n.Text) || n.Kind == K.Op && BoundaryOps.Contains(n.Text);

        internal void Process(List<Node> list)
        {
            var cuts = new List<int> { -1 };
            for (int i = 0; i < list.Count; i++)
                if (IsBoundary(list[i])) cuts.Add(i);
            cuts.Add(list.Count);
            for (int s = cuts.Count - 2; s >= 0; s--)
                Segment(list, cuts[s] + 1, cuts[s + 1]);
        }

        private void Segment(List<Node> list, int from, int to)
        {
            var seg = list.GetRange(from, to - from);
            if (!seg.Any(n => n.Is("+")))
            {
                foreach (var g in seg.Where(n => n.Kids != null && !n.Done)) Process(g.Kids);
                return;
            }
            var leaves = new List<List<Node>>();
            var pluses = new List<Node>();
            Flatten(seg, leaves, pluses);
            foreach (var leaf in leaves)
                foreach (var g in leaf.Where(n => n.Kids != null && !n.Done)) Process(g.Kids);
            var kind = Combine(leaves.Select(KindOf));
            if (kind == ValueKind.Number) return;
            // the joined text compares case-insensitively, as all text does in SQL Server Compact
            int a = SqlTokens.Next(seg, 0), b = SqlTokens.Previous(seg, seg.Count - 1);
            var core = seg.GetRange(a, b - a + 1);
            string asNumbers = SqlTokens.Render(core);
            foreach (var p in pluses) p.Text = "||";
            string asText = SqlTokens.Render(core);
            string test = string.Join(", ", leaves.Select(l => "typeof(" + SqlTokens.Render(l).Trim() + ")"));
            list.RemoveRange(from + a, core.Count);
            list.InsertRange(from + a, SqlTokens.Parse(kind == ValueKind.Text
                ? "(" + asText + ") COLLATE NOCASE"
                : "(CASE WHEN 'text' IN (" + test + ") THEN " + asText + " ELSE " + asNumbers + " END) COLLATE NOCASE"));
        }

        // the operands of a '+' chain, through parentheses that hold nothing but a '+' chain themselves
        private static void Flatten(List<Node> chain, List<List<Node>> leaves, List<Node> pluses)
        {
            foreach (var n in chain)
                if (n.Is("+")) pluses.Add(n);
            foreach (var operand in SqlTokens.Split(chain, "+"))
            {
                var t = SqlTokens.Trim(operand);
                if (t.Count == 1 && t[0].Kids != null && t[0].Kids.Any(n => n.Is("+")) && !t[0].Kids.Any(IsBoundary))
                {
                    t[0].Done = true;
                    Flatten(t[0].Kids, leaves, pluses);
                }
                else
                    leaves.Add(t);
            }
        }

        private static ValueKind Combine(IEnumerable<ValueKind> kinds)
        {
            var all = kinds.ToList();
            return all.Contains(ValueKind.Text) ? ValueKind.Text : all.Contains(ValueKind.Number) ? ValueKind.Number : ValueKind.Unknown;
        }

        private ValueKind KindOf(List<Node> nodes)
        {
            var t = SqlTokens.Trim(nodes);
            if (t.Count >= 3 && t[t.Count - 2].IsWord("COLLATE") || t.Count >= 4 && t[t.Count - 3].IsWord("COLLATE"))
                t = SqlTokens.Trim(t.GetRange(0, t.FindLastIndex(n => n.IsWord("COLLATE"))));
            if (t.Count == 0) return ValueKind.Unknown;
            if (t[0].IsWord("CASE")) return CaseKind(t);
            if (t.Any(n => n.Is("||"))) return ValueKind.Text;
            if (t.Any(n => n.Kind == K.Op && NumberOps.Contains(n.Text))) return ValueKind.Number;
            if (t.Count == 1)
            {
                switch (t[0].Kind)
                {
                    case K.Str: return ValueKind.Text;
                    case K.Num: return ValueKind.Number;
                    case K.Var: return ValueKind.Number;
                    case K.Param: return parameters.TryGetValue(t[0].Text, out var k) ? k : ValueKind.Unknown;
                    case K.Group: return GroupKind(t[0].Kids);
                    default: return ValueKind.Unknown;
                }
            }
            int call = SqlTokens.Next(t, 1);
            if (t[0].Kind == K.Word && call == t.Count - 1 && t[call].Kids != null)
            {
                string name = t[0].Text;
                if (name.Equals("CAST", StringComparison.OrdinalIgnoreCase))
                {
                    int asAt = t[call].Kids.FindLastIndex(n => n.IsWord("AS"));
                    string type = asAt < 0 ? "" : SqlTokens.Render(t[call].Kids.Skip(asAt + 1)).Trim().ToUpperInvariant();
                    return type == "TEXT" ? ValueKind.Text : type == "BLOB" || type == "" ? ValueKind.Unknown : ValueKind.Number;
                }
                if (TextFunctions.Contains(name)) return ValueKind.Text;
                if (NumberFunctions.Contains(name)) return ValueKind.Number;
                if (PassFunctions.Contains(name)) return Combine(SqlTokens.Split(t[call].Kids, ",").Select(KindOf));
            }
            return ValueKind.Unknown;
        }

        private ValueKind GroupKind(List<Node> kids)
        {
            var t = SqlTokens.Trim(kids);
            if (t.Count == 0 || t[0].IsWord("SELECT") || t[0].IsWord("WITH")) return ValueKind.Unknown;
            if (t[0].IsWord("CASE")) return CaseKind(t);
            if (t.Any(n => n.Is("||"))) return ValueKind.Text;
            if (t.Any(IsBoundary)) return ValueKind.Unknown;
            return Combine(SqlTokens.Split(t, "+").Select(KindOf));
        }

        // CASE ... THEN x ... ELSE y END: what its results are
        private ValueKind CaseKind(List<Node> t)
        {
            var kinds = new List<ValueKind>();
            List<Node> branch = null;
            foreach (var n in t)
            {
                if (n.IsWord("THEN") || n.IsWord("ELSE")) { if (branch != null) kinds.Add(KindOf(branch)); branch = new List<Node>(); }
                else if (n.IsWord("WHEN") || n.IsWord("END")) { if (branch != null) kinds.Add(KindOf(branch)); branch = null; }
                else branch?.Add(n);
            }
            return Combine(kinds);
        }
    }
    }
}
