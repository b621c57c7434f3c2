/*
 * Reads AdHocContext.Storage values as typed results: a string through ToString, or a flag only
 * when the stored value is a bool; otherwise null.
 */
using Teltera.AdHoc;

namespace AdHoc.DataStorage
{
    internal static class StorageUtility
    {
        public static string GetStringValue(string key)
        {
            var value = AdHocContext.Storage.Get(key);
            if (value != null)
            {
                return value.ToString();
            }

            return null;
        }

        public static bool? GetFlagValue(string key)
        {
            var value = AdHocContext.Storage.Get(key);

            // A stored string such as "true" is not parsed and yields null.
            return value as bool?;
        }
    }
}
