/*
 * Plain data holder for one table item, with no behavior of its own. DataStore keeps these in a
 * dictionary keyed by string and fetches them for a tree item through that item's tableItemIds.
 * property holds a DocElementProperty object, separate from the string propertyId and
 * propertyTypeId.
 */
using System.Diagnostics.CodeAnalysis;

namespace Aras.Cmf.Publishing.Core
{
    /// <summary>
    /// Every property suppresses CA1709, the identifier-casing rule, so the lower-camel-case names
    /// stay as written.
    /// </summary>
    public class TableItemModel
    {
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string id { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string value { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string tableItemId { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public bool isEmpty { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string treeItemId { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string elementReferenceId { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public CmfStyle cmfStyle { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string propertyId { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string propertyName { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string propertyTypeId { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public int sortOrder { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public DocElementProperty property { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public int rowSpan { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public int maxNodesOneType { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string parentNodeId { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string nodeId { get; set; }
    }
}
