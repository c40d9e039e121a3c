// Stand-in for the SQL Server Compact (System.Data.SqlServerCe) provider: it hands the work to SQLite
// through Mono.Data.Sqlite. This file: the small tokenizer the rewrites of SqlCeDialect work on. SQL text becomes
// a list of tokens in which every parenthesised part is one Group node holding its own list; rendering the tree
// gives the text back unchanged, so a rewrite only touches what it replaces.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System.Data.SqlServerCe
{
    internal enum K { Space, Word, Ident, Str, Num, Param, Var, Op, Group, Raw }

    internal sealed class Node
    {
        public K Kind;
        public string Text;
        public List<Node> Kids; // the content of a Group, between its parentheses
        public bool Done;       // set by a rewrite that has dealt with this group

        public Node(K kind, string text) { Kind = kind; Text = text; }

        /// <summary>An identifier's name without brackets or quotes, or a word as written.</summary>
        public string Name =>
            Kind == K.Ident && Text.Length >= 2 ? Text.Substring(1, Text.Length - 2).Replace("]]", "]") : Text;

        public bool IsWord(string word) => Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);

        public bool Is(string op) => Kind == K.Op && Text == op;

        public override string ToString() => Kids != null ? "(" + SqlTokens.Render(Kids) + ")" : Text;
    }

    internal static class SqlTokens
    {
        internal static List<Node> Parse(string sql)
        {
            var stack = new Stack<List<Node>>();
            var current = new List<Node>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                    current.Add(new Node(K.Space, sql.Substring(start, i - start)));
                }
                else if (c == '-' && At(sql, i + 1) == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    current.Add(new Node(K.Space, sql.Substring(start, i - start)));
                }
                else if (c == '/' && At(sql, i + 1) == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    current.Add(new Node(K.Space, sql.Substring(start, i - start)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && At(sql, i + 1) == '\''))
                {
                    i = Quoted(sql, c == '\'' ? i : i + 1, '\'');
                    current.Add(new Node(K.Str, sql.Substring(start, i - start)));
                }
                else if (c == '[')
                {
                    i = Quoted(sql, i, ']');
                    current.Add(new Node(K.Ident, sql.Substring(start, i - start)));
                }
                else if (c == '"')
                {
                    i = Quoted(sql, i, '"');
                    current.Add(new Node(K.Ident, sql.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    bool variable = At(sql, i) == '@';
                    if (variable) i++;
                    while (i < sql.Length && IsWordChar(sql[i])) i++;
                    current.Add(new Node(variable ? K.Var : K.Param, sql.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || c == '.' && char.IsDigit(At(sql, i + 1)))
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.'
                        || (sql[i] == '+' || sql[i] == '-') && (sql[i - 1] == 'e' || sql[i - 1] == 'E') && !sql.Substring(start, i - start).StartsWith("0x", StringComparison.OrdinalIgnoreCase)))
                        i++;
                    current.Add(new Node(K.Num, sql.Substring(start, i - start)));
                }
                else if (IsWordChar(c))
                {
                    while (i < sql.Length && IsWordChar(sql[i])) i++;
                    current.Add(new Node(K.Word, sql.Substring(start, i - start)));
                }
                else if (c == '(')
                {
                    i++;
                    var group = new Node(K.Group, null) { Kids = new List<Node>() };
                    current.Add(group);
                    stack.Push(current);
                    current = group.Kids;
                }
                else if (c == ')' && stack.Count > 0)
                {
                    i++;
                    current = stack.Pop();
                }
                else
                {
                    string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                    i += two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "||" ? 2 : 1;
                    current.Add(new Node(K.Op, sql.Substring(start, i - start)));
                }
            }
            while (stack.Count > 0) current = stack.Pop(); // unbalanced text: SQLite will say so
            return current;
        }

        private static char At(string s, int i) => i < s.Length ? s[i] : '\0';

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';

        private static int Quoted(string s, int i, char close)
        {
            i++;
            while (i < s.Length)
            {
                if (s[i] == close)
                {
                    if (At(s, i + 1) == close) { i += 2; continue; }
                    return i + 1;
                }
                i++;
            }
            return i;
        }

        internal static string Render(IEnumerable<Node> nodes)
        {
            var sb = new StringBuilder();
            foreach (var n in nodes) sb.Append(n.ToString());
            return sb.ToString();
        }

        /// <summary>A Group node around the given nodes.</summary>
        internal static Node Group(List<Node> kids) => new Node(K.Group, null) { Kids = kids };

        /// <summary>Text no later rewrite looks into.</summary>
        internal static Node Raw(string text) => new Node(K.Raw, text);

        /// <summary>The index of the first node at or after i that is not white space, or -1.</summary>
        internal static int Next(List<Node> list, int i)
        {
            for (; i < list.Count; i++)
                if (list[i].Kind != K.Space) return i;
            return -1;
        }

        /// <summary>The index of the last node at or before i that is not white space, or -1.</summary>
        internal static int Previous(List<Node> list, int i)
        {
            for (; i >= 0; i--)
                if (list[i].Kind != K.Space) return i;
            return -1;
        }

        internal static List<Node> Trim(List<Node> list)
        {
            int a = Next(list, 0);
            if (a < 0) return new List<Node>();
            int b = Previous(list, list.Count - 1);
            return list.GetRange(a, b - a + 1);
        }

        /// <summary>The list cut at the given operator (not inside groups).</summary>
        internal static List<List<Node>> Split(List<Node> list, string op)
        {
            var parts = new List<List<Node>> { new List<Node>() };
            foreach (var n in list)
            {
                if (n.Is(op)) parts.Add(new List<Node>());
                else parts[parts.Count - 1].Add(n);
            }
            return parts;
        }

        /// <summary>Calls action on every node, groups included, depth first.</summary>
        internal static void Walk(List<Node> list, Action<Node> action)
        {
            foreach (var n in list)
            {
                action(n);
                if (n.Kids != null) Walk(n.Kids, action);
            }
        }
    }
}
