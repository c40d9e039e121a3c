/*
 * Builds LINQ expression trees from property names given as text, so filters and sort keys can
 * arrive as strings. AddClause adds one equality Where per criterion. AddCriteriaTree parses a
 * bracketed filter string: ParseTree, ParseGroup and Condition share one position index passed by
 * ref, each advancing it past what it consumed. AddOrder adds sort keys and picks OrderBy or
 * ThenBy by looking at the query's outermost call. Every value is turned into the property's type
 * by ConvertValue, using the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace ralmeVio.DataCore
{
    /// <summary>
    /// Filters and orders built from property names, so that a grid can pass them in as text.
    /// </summary>
    public static class QueryExtensions
    {
        /// <summary>Keeps the rows whose property Key equals Value, for every criterion.</summary>
        public static IQueryable<T> AddClause<T>(this IQueryable<T> source, List<Criteria> criteria)
        {
            // A null list leaves the query unchanged, and so does an empty one, because the loop
            // adds nothing.
            if (criteria == null) return source;
            foreach (Criteria criterion in criteria)
            {
                // Each criterion adds its own Where, so several criteria must all hold; a dotted
                // key such as "Property.Id" walks nested properties through PropertyPath.
                var row = Expression.Parameter(typeof(T), "row");
                Expression property = PropertyPath(row, criterion.Key);
                source = source.Where(Expression.Lambda<Func<T, bool>>(
                    Expression.Equal(property, Constant(criterion.Value, property.Type)), row));
            }
            return source;
        }

        public static IQueryable<T> AddCriteriaTree<T>(this IQueryable<T> source, string criteriaTree)
        {
            return source.AddCriteriaTree(criteriaTree, false);
        }

        /// <summary>
        /// Filters by a criteria tree: groups such as "(PageId@In@5,8,13)" or
        /// "(Name@Like@home)", each Property@Operator@Value, joined by "," or "And" (both must
        /// hold) or "Or"; a group may hold a tree of its own. Operators: Equal, NotEqual, In,
        /// Like, Greater, Less; the value NULL stands for null. An empty tree filters nothing.
        /// With ignoreUnknown, a group that names no property of T is skipped; otherwise it throws.
        /// </summary>
        public static IQueryable<T> AddCriteriaTree<T>(this IQueryable<T> source, string criteriaTree, bool ignoreUnknown)
        {
            if (string.IsNullOrWhiteSpace(criteriaTree)) return source;
            var row = Expression.Parameter(typeof(T), "row");
            int position = 0;
            // ParseTree stops at the end of the text or at a ')' it cannot match. So
            // "(A@Equal@1))" stops at index 11 with one character left, and that throws below.
            Expression body = ParseTree(row, criteriaTree, ref position, ignoreUnknown);
            if (position < criteriaTree.Length)
                throw new FormatException("Unexpected text in criteria tree at " + position + ": " + criteriaTree);
            // The body is null only when every group was skipped as unknown under ignoreUnknown;
            // the query is then returned unfiltered.
            return body == null ? source : source.Where(Expression.Lambda<Func<T, bool>>(body, row));
        }

        /// <summary>Orders by each field in list sequence; the first is the primary key.</summary>
        public static IQueryable<T> AddOrder<T>(this IQueryable<T> source, List<OrderByStruct> orderBy)
        {
            return source.AddOrder(orderBy, false);
        }

        /// <summary>As AddOrder; with ignoreUnknown, fields that T does not have are skipped.</summary>
        public static IQueryable<T> AddOrder<T>(this IQueryable<T> source, List<OrderByStruct> orderBy, bool ignoreUnknown)
        {
            if (orderBy == null) return source;
            foreach (OrderByStruct order in orderBy)
            {
                // HasPath is checked first, because PropertyPath throws on a name that T does not
                // have.
                if (ignoreUnknown && !HasPath(typeof(T), order.FieldName)) continue;
                source = source.AddOrder(order);
            }
            return source;
        }

        public static IQueryable<T> AddOrder<T>(this IQueryable<T> source, string fieldName, OrderDirection direction)
        {
            return source.AddOrder(new OrderByStruct(fieldName, direction));
        }

        /// <summary>Adds one sort key: the primary one on an unordered query, else the next one.</summary>
        public static IQueryable<T> AddOrder<T>(this IQueryable<T> source, OrderByStruct order)
        {
            var row = Expression.Parameter(typeof(T), "row");
            Expression property = PropertyPath(row, order.FieldName);
            // If the outermost call is a Queryable OrderBy or ThenBy, the new key is added with
            // ThenBy, so earlier keys stay primary. Any other operator on top, such as a Where,
            // starts a new primary order. For example, [Title ascending, Position descending]
            // gives OrderBy(Title).ThenByDescending(Position).
            var call = source.Expression as MethodCallExpression;
            bool ordered = call != null && call.Method.DeclaringType == typeof(Queryable) && (call.Method.Name.StartsWith("OrderBy") || call.Method.Name.StartsWith("ThenBy"));
            string method = (ordered ? "ThenBy" : "OrderBy") + (order.Direction == OrderDirection.Descending ? "Descending" : "");
            // The Queryable method is called through its generic arguments T and the key's type,
            // with the key selector quoted as an expression tree.
            return source.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), property.Type },
                source.Expression, Expression.Quote(Expression.Lambda(property, row))));
        }

        // tree := group (("," | "And" | "Or") group)*
        private static Expression ParseTree(ParameterExpression row, string text, ref int position, bool ignoreUnknown)
        {
            // Separators are applied left to right with no precedence.
            // "(A@Equal@1)Or(B@Equal@2)And(C@Equal@3)" gives (A or B) and C. Groups that come back
            // null are dropped; if the first is null, the next non-null one becomes the result.
            Expression result = ParseGroup(row, text, ref position, ignoreUnknown);
            while (position < text.Length && text[position] != ')')
            {
                bool or = false;
                // A comma means the same as And. Whitespace around a separator is already skipped
                // by ParseGroup.
                if (text[position] == ',') position++;
                else if (string.Compare(text, position, "And", 0, 3, StringComparison.OrdinalIgnoreCase) == 0) position += 3;
                else if (string.Compare(text, position, "Or", 0, 2, StringComparison.OrdinalIgnoreCase) == 0) { position += 2; or = true; }
                else throw new FormatException("Expected ',', And or Or at " + position + ": " + text);
                Expression next = ParseGroup(row, text, ref position, ignoreUnknown);
                if (result == null) result = next;
                else if (next != null) result = or ? Expression.OrElse(result, next) : Expression.AndAlso(result, next);
            }
            return result;
        }

        // group := "(" (tree | Property@Operator@Value) ")"
        private static Expression ParseGroup(ParameterExpression row, string text, ref int position, bool ignoreUnknown)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
            if (position >= text.Length || text[position] != '(')
                throw new FormatException("Expected '(' at " + position + ": " + text);
            position++;
            Expression result;
            // A second '(' starts a nested tree, as in "((A@Equal@1)Or(B@Equal@2))". ParseTree
            // returns at the ')' that closes it, and that ')' is checked below.
            if (position < text.Length && text[position] == '(')
                result = ParseTree(row, text, ref position, ignoreUnknown);
            else
            {
                // A condition ends at the first ')' after it, so a value cannot contain ')'.
                int end = text.IndexOf(')', position);
                if (end < 0) throw new FormatException("Missing ')' in criteria tree: " + text);
                result = Condition(row, text.Substring(position, end - position), ignoreUnknown);
                position = end;
            }
            if (position >= text.Length || text[position] != ')')
                throw new FormatException("Missing ')' in criteria tree: " + text);
            position++;
            while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
            return result;
        }

        private static Expression Condition(ParameterExpression row, string condition, bool ignoreUnknown)
        {
            // The text is split into at most three parts, so the value may hold '@':
            // "Email@Equal@a@b" compares Email with "a@b".
            string[] parts = condition.Split(new[] { '@' }, 3);
            if (parts.Length != 3) throw new FormatException("A criterion is Property@Operator@Value: " + condition);
            string name = parts[0].Trim();
            // The null returned here is dropped by ParseTree.
            if (ignoreUnknown && !HasPath(row.Type, name)) return null;
            Expression property = PropertyPath(row, name);
            // The value is not trimmed, unlike the name and the operator: in "(Name@Like@ home)"
            // it is " home".
            string value = parts[2];
            // Operators match without regard to case: "Equal", "EQUAL" and "equal" are the same.
            switch (parts[1].Trim().ToLowerInvariant())
            {
                case "equal": return Expression.Equal(property, Constant(value, property.Type));
                case "notequal": return Expression.NotEqual(property, Constant(value, property.Type));
                case "greater": return Expression.GreaterThan(property, Constant(value, property.Type));
                case "less": return Expression.LessThan(property, Constant(value, property.Type));
                case "like":
                    // Like becomes string.Contains on the raw value, with no conversion, so the
                    // property must be a string and "NULL" has no special meaning here.
                    return Expression.Call(property, typeof(string).GetMethod("Contains", new[] { typeof(string) }), Expression.Constant(value));
                case "in":
                    // For "PageId@In@5,8,13" on an int property, the items are trimmed and
                    // converted into an int array {5, 8, 13}, and the test becomes
                    // Enumerable.Contains(array, row.PageId).
                    string[] items = value.Split(',');
                    var values = Array.CreateInstance(property.Type, items.Length);
                    for (int i = 0; i < items.Length; i++) values.SetValue(ConvertValue(items[i].Trim(), property.Type), i);
                    return Expression.Call(typeof(Enumerable), "Contains", new[] { property.Type }, Expression.Constant(values), property);
                default:
                    throw new FormatException("Unknown operator " + parts[1] + " in " + condition);
            }
        }

        private static bool HasPath(Type type, string path)
        {
            // Splits and trims the path the same way PropertyPath does, so a true result means
            // PropertyPath can build it.
            foreach (string name in path.Split('.'))
            {
                var property = type.GetProperty(name.Trim());
                if (property == null) return false;
                type = property.PropertyType;
            }
            return true;
        }

        private static Expression PropertyPath(Expression row, string path)
        {
            foreach (string name in path.Split('.'))
                row = Expression.Property(row, name.Trim());
            return row;
        }

        private static Expression Constant(object value, Type type)
        {
            // The constant is typed as the property, so for an int? property the value "5" becomes
            // 5 typed as int?, which Expression.Equal accepts.
            return Expression.Constant(ConvertValue(value, type), type);
        }

        /// <summary>Turns a criterion's value into the property's type; "NULL" and null give null.</summary>
        private static object ConvertValue(object value, Type type)
        {
            // Only the exact string "NULL" stands for null; "null" in lower case is converted as
            // ordinary text.
            if (value == null || "NULL".Equals(value)) return null;
            // Nullable types are unwrapped first, so the text is converted to the underlying type,
            // such as int for int?.
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            // Text goes through the type's converter with the invariant culture, so "2.5" parses
            // as a decimal on any server culture. Non-string values go to Enum.ToObject for enums,
            // and to Convert.ChangeType for everything else.
            if (value is string text)
                return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
            if (target.IsEnum) return Enum.ToObject(target, value);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
