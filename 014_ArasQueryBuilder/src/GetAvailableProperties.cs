/*
 * Returns the properties a query item can use. The request item's item_type and ref_id form a
 * QueryItemModel, and a PropertyInfoPropertiesProvider built from the call context's caches lists
 * the properties. Each property is mapped to a qry_QueryItemAvailableProperty item, and the items
 * are copied into the response element. The internal Execute overload takes the provider as a
 * parameter, so another IPropertiesProvider can be supplied.
 */
namespace Aras.QueryBuilder
{
    using System.Linq;

    internal class GetAvailableProperties : ItemMethod
    {
        private const string QueryItemAvailablePropertyTypeName = "qry_QueryItemAvailableProperty";
        private readonly Server.Core.ICacheProperties _cacheProperties;
        private readonly Server.Core.IGuidModule _guid;
        private readonly Server.Core.IErrorLookup _errorLookup;
        private readonly Server.Core.IXProperties _xProperties;

        public GetAvailableProperties(Server.Core.ICallContextInternal cco)
            : base(cco)
        {
            this._cacheProperties = cco.CacheProperties;
            this._guid = cco.Guid;
            this._errorLookup = cco.ErrorLookup;
            this._xProperties = cco.XProperties;
        }

        public override void Execute(IOM.Item item, System.Xml.XmlElement resultElement, object eventData)
        {
            var itemTypeName = item.getProperty("item_type");
            var itemReferenceId = item.getProperty("ref_id");

            var queryItemModel = new DataModel.QueryItemModel(itemTypeName, itemReferenceId);

            var propertiesProvider = new PropertyInfoPropertiesProvider(
                this._cacheProperties,
                this._guid,
                this._errorLookup,
                this._xProperties);

            this.Execute(queryItemModel, resultElement, propertiesProvider);
        }

        internal void Execute(
            DataModel.QueryItemModel queryItemModel,
            System.Xml.XmlElement resultElement,
            DataModel.IPropertiesProvider propertiesProvider)
        {
            // Folds the mapped items into one IOM item. Appending to the seed from
            // Innovator.newItem() makes it a collection with the seed as its first entry.
            var aggregatedOutput = propertiesProvider
                .GetAvailableProperties(queryItemModel)
                .Select(p => this.MapQueryItemAvailableProperty(p))
                .Aggregate(Innovator.newItem(), (a, c) =>
                {
                    a.appendItem(c);
                    return a;
                });

            // Drops the empty seed so only mapped properties remain.
            aggregatedOutput.removeItem(aggregatedOutput.getItemByIndex(0));

            var aggregatedOutputItemCount = aggregatedOutput.getItemCount();

            // Each node is imported into the response document because AppendChild rejects a node
            // owned by another XmlDocument. The deep import also copies the property child
            // elements.
            for (var i = 0; i < aggregatedOutputItemCount; i++)
            {
                var aggregatedOutputItemXmlNode = resultElement.OwnerDocument.ImportNode(
                    aggregatedOutput.getItemByIndex(i).node,
                    deep: true);

                resultElement.AppendChild(aggregatedOutputItemXmlNode);
            }
        }

        /// <summary>
        /// Builds one result item from the property model: its Id, name, label, data type and the
        /// two reference ids.
        /// </summary>
        private IOM.Item MapQueryItemAvailableProperty(DataModel.QueryItemPropertyModel propertyModel)
        {
            var item = Innovator.newItem(QueryItemAvailablePropertyTypeName);

            item.setID(propertyModel.Id);
            item.setProperty("name", propertyModel.Name);
            item.setProperty("label", propertyModel.Label);
            item.setProperty("data_type", propertyModel.DataType);
            item.setProperty("ref_id", propertyModel.RefId);
            item.setProperty("query_item_ref_id", propertyModel.QueryItemRefId);

            return item;
        }
    }
}
