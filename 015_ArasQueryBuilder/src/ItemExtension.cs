namespace Aras.QueryBuilder
{
    using System.Collections.Generic;

    using Aras.IOM;

    /// <summary> Represents ItemExtension class. </summary>
    internal static class ItemExtension
    {
        /// <summary>
        /// The enumerate.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{Item}"/>.
        /// </returns>
        public static IEnumerable<Item> Enumerate(this Item item)
        {
            // The count is read once, when enumeration starts, and the body runs only when the
            // result is enumerated. A count of zero or less yields nothing.
            int itemCount = item.getItemCount();
            for (int i = 0; i < itemCount; i++)
            {
                yield return item.getItemByIndex(i);
            }
        }
    }
}
