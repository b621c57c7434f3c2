using Teltera.AdHoc.Database;

namespace Teltera.AdHoc.Toolkits
{
    /// <summary>
    /// Extension methods available for any variable without specifying class name
    /// </summary>
    internal static class ExtensionsToolkit
    {
        /// <summary>
        /// Clears the current collection and copies all items from source collection to current. Complex items are not cloned. Instances of complex items are same in source and current collections.
        /// </summary>
        /// <param name="destination">Current collection which must take items from source collection</param>
        /// <param name="source">Source collection which items must be copied to current</param>
        internal static void ShallowCopyFrom(this ColumnCollection destination, ColumnCollection source)
        {
            destination.Clear();
            foreach (string key in source.AllKeys)
                destination.Add(key, source[key]);
        }



        /// <summary>
        /// Clears the current collection and copies all items from source collection to current. Complex items are not cloned. Instances of complex items are same in source and current collections.
        /// </summary>
        /// <param name="destination">Current collection which must take items from source collection</param>
        /// <param name="source">Source collection which items must be copied to current</param>
        internal static void ShallowCopyFrom(this ParamCollection destination, ParamCollection source)
        {
            destination.Clear();
            foreach (string key in source.AllKeys)
                destination.Add(key, source[key]);
        }
    }
}
