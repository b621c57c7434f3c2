/*
 * Fetch, offset and partition settings for item retrieval.
 */
namespace Aras.QueryBuilder
{
    internal class GetItemFetchConfiguration
    {
        public int? Fetch { get; set; }

        public int? Offset { get; set; }

        public QueryItemProperty Partition { get; set; }
    }
}
