/*
 * Defines the standard aggregate and grouping keys as singletons and registers each in a
 * lowercase-keyed dictionary as it is built. Parse and TryParse can then map text back to the
 * shared instance regardless of case. IsGroup and IsGroupDate classify a key by its text or by
 * which date grouping it is.
 */
using System;
using System.Collections.Generic;

namespace Teltera.AdHoc
{
    [Serializable]
    internal sealed class StandardAggregateFunctionKey : BaseFunctionKey
    {
        /// <summary>
        /// Must stay declared above the key fields. Static fields initialize in textual order, and
        /// each key's constructor adds itself here, so a null dictionary would fail type
        /// initialization.
        /// </summary>
        private static readonly Dictionary<string, StandardAggregateFunctionKey> KeyFunctionDict = new Dictionary<string, StandardAggregateFunctionKey>();
        /// <summary>
        /// Stored as "None" but registered as "none", so "NONE" or "none" both parse to this key,
        /// while ToString returns "None".
        /// </summary>
        public static StandardAggregateFunctionKey NONE = new StandardAggregateFunctionKey("None");
        public static StandardAggregateFunctionKey SUM = new StandardAggregateFunctionKey("SUM");
        public static StandardAggregateFunctionKey SUM_DISTINCT = new StandardAggregateFunctionKey("SUM_DISTINCT");
        public static StandardAggregateFunctionKey COUNT = new StandardAggregateFunctionKey("COUNT");
        public static StandardAggregateFunctionKey COUNT_DISTINCT = new StandardAggregateFunctionKey("COUNT_DISTINCT");
        public static StandardAggregateFunctionKey AVG = new StandardAggregateFunctionKey("AVG");
        public static StandardAggregateFunctionKey MIN = new StandardAggregateFunctionKey("MIN");
        public static StandardAggregateFunctionKey MAX = new StandardAggregateFunctionKey("MAX");
        public static StandardAggregateFunctionKey GROUP = new StandardAggregateFunctionKey("GROUP");
        public static StandardAggregateFunctionKey GROUP_BY_DAY = new StandardAggregateFunctionKey("GROUP_BY_DAY");
        public static StandardAggregateFunctionKey GROUP_BY_MONTH = new StandardAggregateFunctionKey("GROUP_BY_MONTH");
        public static StandardAggregateFunctionKey GROUP_BY_MONTH_NAME = new StandardAggregateFunctionKey("GROUP_BY_MONTH_NAME");
        public static StandardAggregateFunctionKey GROUP_BY_YEAR = new StandardAggregateFunctionKey("GROUP_BY_YEAR");
        public static StandardAggregateFunctionKey GROUP_BY_DATE = new StandardAggregateFunctionKey("GROUP_BY_DATE");
        public static StandardAggregateFunctionKey GROUP_BY_YEAR_AND_MONTH = new StandardAggregateFunctionKey("GROUP_BY_YEAR_AND_MONTH");
        public static StandardAggregateFunctionKey GROUP_BY_YEAR_AND_MONTH_NAME = new StandardAggregateFunctionKey("GROUP_BY_YEAR_AND_MONTH_NAME");
        public static StandardAggregateFunctionKey GROUP_BY_WEEK = new StandardAggregateFunctionKey("GROUP_BY_WEEK");
        public static StandardAggregateFunctionKey GROUP_BY_DAY_OF_WEEK = new StandardAggregateFunctionKey("GROUP_BY_DAY_OF_WEEK");
        public static StandardAggregateFunctionKey GROUP_BY_QUARTER = new StandardAggregateFunctionKey("GROUP_BY_QUARTER");
        public static StandardAggregateFunctionKey DAYS_OLD = new StandardAggregateFunctionKey("DAYS_OLD");
        public static StandardAggregateFunctionKey AVG_DAYS_OLD = new StandardAggregateFunctionKey("AVG_DAYS_OLD");
        public static StandardAggregateFunctionKey SUM_DAYS_OLD = new StandardAggregateFunctionKey("SUM_DAYS_OLD");
        private StandardAggregateFunctionKey(string value) : base(value)
        {
            // Dictionary.Add throws on a repeated name, so two keys differing only in case cannot
            // both exist.
            KeyFunctionDict.Add(value.ToLowerInvariant(), this);
        }
        /// <summary>
        /// Lowercases the input before lookup, so "Sum" gives SUM. Null or an unknown name such as
        /// "TOTAL" returns defaultFunctionKey unchanged, which may itself be null.
        /// </summary>
        internal static StandardAggregateFunctionKey Parse(string value, StandardAggregateFunctionKey defaultFunctionKey)
        {
            StandardAggregateFunctionKey outFunctionKey;
            return value != null && KeyFunctionDict.TryGetValue(value.ToLowerInvariant(), out outFunctionKey) ? outFunctionKey : defaultFunctionKey;
        }
        /// <summary>
        /// Leaves the out value null and returns false for null or unregistered text.
        /// </summary>
        internal static bool TryParse(string value, out StandardAggregateFunctionKey defaultFunctionKey)
        {
            defaultFunctionKey = null;
            return value != null && KeyFunctionDict.TryGetValue(value.ToLowerInvariant(), out defaultFunctionKey);
        }
        /// <summary>
        /// GROUP converts implicitly to "GROUP", so this is a case-sensitive prefix test:
        /// "GROUP_BY_DAY" is true, "group" is false, and a null argument throws.
        /// </summary>
        internal static bool IsGroup(string functionKey)
        {
            return functionKey.StartsWith(GROUP);
        }
        /// <summary>
        /// Plain GROUP is left out, so only the ten date-based groupings return true; null returns
        /// false because every comparison fails.
        /// </summary>
        internal static bool IsGroupDate(StandardAggregateFunctionKey functionKey)
        {
            return functionKey == GROUP_BY_DATE
                || functionKey == GROUP_BY_DAY
                || functionKey == GROUP_BY_DAY_OF_WEEK
                || functionKey == GROUP_BY_MONTH
                || functionKey == GROUP_BY_MONTH_NAME
                || functionKey == GROUP_BY_QUARTER
                || functionKey == GROUP_BY_WEEK
                || functionKey == GROUP_BY_YEAR
                || functionKey == GROUP_BY_YEAR_AND_MONTH
                || functionKey == GROUP_BY_YEAR_AND_MONTH_NAME;
        }
    }
}
