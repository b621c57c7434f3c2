/*
 * Compares chart option values by content rather than by reference, recursing through
 * dictionaries, arrays and option objects. IsDictionariesEquals and IsObjectsEquals call each
 * other, and option objects are reduced to their config dictionaries so nested settings are
 * compared level by level.
 */
using System.Collections.Generic;
using Teltera.Web.UI.HighCharts.Options;

namespace Teltera.Web.UI.HighCharts
{
    public static class Utility
    {
        public static bool IsDictionariesEquals(Dictionary<string, object> dict1, Dictionary<string, object> dict2)
        {
            if (dict1 == null && dict2 == null)
            {
                return true;
            }

            if (dict1 == null || dict2 == null)
            {
                return false;
            }

            // Equal counts plus every key of dict1 being found in dict2 means the key sets match,
            // so no second pass over dict2 is needed.
            if (dict1.Count != dict2.Count)
            {
                return false;
            }

            foreach (var kvp in dict1)
            {
                if (!dict2.ContainsKey(kvp.Key))
                {
                    return false;
                }
                var o1 = dict1[kvp.Key];
                var o2 = dict2[kvp.Key];
                if (!IsObjectsEquals(o1, o2))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsObjectsEquals(object o1, object o2)
        {
            if (o1 == null && o2 == null)
            {
                return true;
            }

            if (o1 == null || o2 == null)
            {
                return false;
            }

            System.Type t1 = o1.GetType();
            System.Type t2 = o2.GetType();

            // Exact runtime types must match, so a boxed int 1 and a boxed long 1 compare unequal
            // even though their values agree.
            if (t1 != t2)
            {
                return false;
            }

            if (o1 is Dictionary<string, object> && o2 is Dictionary<string, object>)
            {
                Dictionary<string, object> dict1 = (Dictionary<string, object>)o1;
                Dictionary<string, object> dict2 = (Dictionary<string, object>)o2;
                return IsDictionariesEquals(dict1, dict2);
            }
            // Elements are read through System.Array, so arrays of value types such as int[]
            // are compared element by element as well.
            if (t1.IsArray)
            {
                System.Array array1 = (System.Array)o1;
                System.Array array2 = (System.Array)o2;
                if (array1.Length != array2.Length)
                {
                    return false;
                }
                for (int i = 0; i < array1.Length; i++)
                {
                    if (!IsObjectsEquals(array1.GetValue(i), array2.GetValue(i)))
                    {
                        return false;
                    }
                }
                return true;
            }
            // Option objects are compared by the dictionaries GetConfig returns, so two separately
            // built options with the same settings count as equal.
            if (o1 is OptionsBase && o2 is OptionsBase)
            {
                OptionsBase ixOptions1 = (OptionsBase)o1;
                OptionsBase ixOptions2 = (OptionsBase)o2;
                return IsDictionariesEquals(ixOptions1.GetConfig(), ixOptions2.GetConfig());
            }

            // Remaining values fall back to the type's own Equals, which for strings and numbers
            // compares values.
            return o1.Equals(o2);
        }
    }
}
