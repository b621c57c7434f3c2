namespace Aras.QueryBuilder
{
    using Server.Core;
    using Server.Security;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// A result item from an executed QueryItem
    /// </summary>
    internal class QueryResultItem
    {
        /// <summary>
        /// Settable so the container can be swapped after construction. Clones share the same
        /// element.
        /// </summary>
        public XmlElement ItemContainer { get; set; }
        public QueryItem QueryItem { get; }
        public ExecutionPathVariable ExecutionPath { get; }
        public bool IsCloned { get; private set; }
        public ICollection<QueryResultItem> ChildItems { get; } = new List<QueryResultItem>();

        private Dictionary<string, string> hiddenProperties = new Dictionary<string, string>();

        public QueryResultItem(XmlElement item, QueryItem queryItem, ExecutionPathVariable executionPath, string[] hiddenPropertyNames)
        {
            this.ItemContainer = item;
            this.QueryItem = queryItem;
            this.ExecutionPath = executionPath;

            // Hidden property values are captured from the element now, so later reads still work
            // after those nodes are removed. A duplicate name throws in Dictionary.Add.
            if (hiddenPropertyNames != null)
            {
                foreach (var propName in hiddenPropertyNames)
                {
                    var propValue = ItemContainer.GetNodeElement(propName);
                    hiddenProperties.Add(propName, propValue);
                }
            }
        }

        /// <summary>
        /// Retrieves the item value from the XmlElement by property name.
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <returns>The property value</returns>
        public string this[string propertyName]
        {
            get
            {
                // A hidden value takes precedence over a node of the same name still in the
                // element.
                return hiddenProperties.ContainsKey(propertyName)
                    ? hiddenProperties[propertyName]
                    : ItemContainer.GetNodeElement(propertyName);
            }
        }

        /// <summary>
        /// Makes a copy of the current instance that shares all instance field values
        /// with the source instance and is marked as cloned.
        /// </summary>
        /// <returns>New instance of QueryResultItem created as a copy of the current instance</returns>
        public QueryResultItem Clone()
        {
            // Passing null skips re-reading hidden properties. The clone reuses the source
            // dictionary, so a change through either instance is seen by both.
            return new QueryResultItem(
                item: ItemContainer,
                queryItem: QueryItem,
                executionPath: ExecutionPath,
                hiddenPropertyNames: null)
            {
                hiddenProperties = hiddenProperties,
                IsCloned = true
            };
        }
    }
}
