// Stand-in for the SQL Server Compact (System.Data.SqlServerCe) provider: it hands the work to SQLite
// through Mono.Data.Sqlite. This file: value conversions between the CLR types LINQ to SQL uses and what
// SQLite stores or hands back (a column without a declared type, e.g. an expression, comes back as
// long / double / string / byte[]).
using System.Data;
using System.Globalization;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeValues
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>The value bound to the SQLite parameter. Mono.Data.Sqlite stores a DateTime as ISO text,
        /// a Guid as a 16-byte blob and a bool as 0/1 by itself; what it cannot bind is turned into what it can.</summary>
        internal static object ToSqlite(object value, SqlDbType sqlDbType)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return DBNull.Value;
                case char c:
                    return c.ToString();
                case char[] chars:
                    return new string(chars);
                case DateTimeOffset dto:
                    return dto.UtcDateTime;
                case TimeSpan ts:
                    return ts.Ticks;
                case decimal d:
                    // Mono.Data.Sqlite would bind it as text, which compares greater than any number outside a
                    // Decimal column; SQLite keeps such a column's values as REAL anyway
                    return (double)d;
                case string s when sqlDbType == SqlDbType.UniqueIdentifier:
                    return new Guid(s);
                default:
                    return value;
            }
        }

        internal static DbType DbTypeOf(Type type)
        {
            if (type == typeof(Guid)) return DbType.Guid;
            if (type == typeof(byte[])) return DbType.Binary;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.Byte: return DbType.Byte;
                case TypeCode.SByte: return DbType.SByte;
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.UInt16: return DbType.UInt16;
                case TypeCode.UInt32: return DbType.UInt32;
                case TypeCode.UInt64: return DbType.UInt64;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.DateTime: return DbType.DateTime;
                case TypeCode.String:
                case TypeCode.Char: return DbType.String;
                default: return DbType.Object;
            }
        }

        internal static bool ToBoolean(object v)
        {
            switch (v)
            {
                case bool b: return b;
                case string s:
                    if (bool.TryParse(s, out bool parsed)) return parsed;
                    return Convert.ToDouble(s, Invariant) != 0;
                default: return Convert.ToDouble(v, Invariant) != 0;
            }
        }

        internal static DateTime ToDateTime(object v)
        {
            switch (v)
            {
                case DateTime d: return d;
                case string s:
                    return DateTime.Parse(s, Invariant, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.RoundtripKind);
                default:
                    throw new InvalidCastException("Cannot read a " + v.GetType().Name + " as DateTime.");
            }
        }

        internal static Guid ToGuid(object v)
        {
            switch (v)
            {
                case Guid g: return g;
                case byte[] b: return new Guid(b);
                case string s: return new Guid(s);
                default: throw new InvalidCastException("Cannot read a " + v.GetType().Name + " as Guid.");
            }
        }

        internal static decimal ToDecimal(object v)
        {
            switch (v)
            {
                case string s: return decimal.Parse(s, NumberStyles.Float, Invariant);
                // a REAL (SQLite keeps decimals so): its 15 significant digits, as the decimal it was stored from
                case double d: return (decimal)d;
                case float f: return (decimal)f;
                default: return Convert.ToDecimal(v, Invariant);
            }
        }

        internal static char ToChar(object v)
        {
            if (v is string s) return s.Length == 0 ? '\0' : s[0];
            return Convert.ToChar(v, Invariant);
        }

        internal static string ToText(object v)
        {
            switch (v)
            {
                case string s: return s;
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Invariant);
                case byte[] b: return Text.Encoding.UTF8.GetString(b);
                default: return Convert.ToString(v, Invariant);
            }
        }

        internal static T ToNumber<T>(object v) where T : IConvertible
        {
            if (v is bool b) v = b ? 1 : 0;
            return (T)Convert.ChangeType(v, typeof(T), Invariant);
        }
    }
}
