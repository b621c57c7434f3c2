namespace Aras.DerivedRelationships.Persistence
{
    /// <summary>
    /// The item result from connection with id and mapped query item id.
    /// </summary>
    internal class LeafItem
    {
        /// <summary>
        /// The id of the result item.
        /// </summary>
        internal readonly string Id;

        /// <summary>
        /// The Query item id of the result item. 
        /// </summary>
        internal readonly string QueryItemId;

        /// <summary>
        /// Pairs a result item id with the id of the query item it matched.
        /// </summary>
        internal LeafItem(string id, string queryItemId)
        {
            Id = id;
            QueryItemId = queryItemId;
        }
    }
}
