/*
 * In and NotIn report whether a value-type value is among the given values; for example, 3.In(1,
 * 2, 3) is true.
 */
using System;
using System.Linq;

namespace ralmeVio.CMS
{
    public static class Ext
    {
        public static bool In<T>(this T val, params T[] values) where T : struct
        {
            return values.Contains(val);
        }

        public static bool NotIn<T>(this T val, params T[] values) where T : struct
        {
            return !values.Contains(val);
        }
    }
}
