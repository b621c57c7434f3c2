/*
 * Property node parser that lets a query read properties of a second, external item type alongside
 * the current one. Nodes marked IsPropertyOwnedByExternal='1' resolve their own name on the
 * external type. Nodes marked IsPropertyReferenceOwnedByExternal='1' resolve their
 * propertyReference attribute there. Both kinds take the external table alias as their table
 * reference, and other nodes go to the base parser. GetPropertyInfo serves the external type's
 * x-properties from the supplied collection.
 */
namespace Aras.QueryBuilder.GetItemProxy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using Server.Core;

    internal class ExtendedPropertyNodeParser : GetItemInternal.TwoSidePropertyNodeParser
    {
        /// <summary>
        /// Its id selects the external branch in GetPropertyInfo.
        /// </summary>
        private readonly ItemTypeInfo _externalItemTypeInfo;
        private readonly ICollection<PropertyInfo> _externalItemXProperties;
        private readonly string _externalTableAlias;

        public ExtendedPropertyNodeParser(
            IInnovatorDatabase innovatorDatabase,
            ItemTypeInfo itemTypeInfo,
            ICacheProperties cacheProperties,
            II18NHelper i18NHelper,
            ItemTypeInfo externalItemTypeInfo,
            ICollection<PropertyInfo> currentItemXProperties,
            ICollection<PropertyInfo> externalItemXProperties,
            string externalTableAlias)
            : base(innovatorDatabase, itemTypeInfo, cacheProperties, i18NHelper, currentItemXProperties)
        {
            this._externalItemTypeInfo = externalItemTypeInfo;
            this._externalItemXProperties = externalItemXProperties;
            this._externalTableAlias = externalTableAlias;
        }

        /// <summary>
        /// A null node gives null. The attribute is compared case-insensitively to '1'; any other
        /// value, or no attribute, falls to the base lookup.
        /// </summary>
        public override GetItemInternal.PropertyReference GetPropertyReference(XmlElement node)
        {
            if (node == null)
            {
                return null;
            }

            if (string.Equals(node.GetAttribute("IsPropertyOwnedByExternal"), "1", StringComparison.OrdinalIgnoreCase))
            {
                var nodeName = this.GetNodeName(node);

                return new GetItemInternal.PropertyReference
                {
                    TableReference = this.GetTableName(), 
                    PropertyInfo = this.GetPropertyInfo(this._externalItemTypeInfo.Id, nodeName)
                };
            }

            return base.GetPropertyReference(node);
        }

        private string GetTableName()
        {
            return this._externalTableAlias;
        }

        public override GetItemInternal.PropertyReference GetValuePropertyReference(XmlElement node)
        {
            if (node == null)
            {
                return null;
            }

            if (string.Equals(
                node.GetAttribute("IsPropertyReferenceOwnedByExternal"),
                "1",
                StringComparison.OrdinalIgnoreCase))
            {
                return new GetItemInternal.PropertyReference
                {
                    TableReference = this.GetTableName(), 
                    PropertyInfo = this.GetPropertyInfo(this._externalItemTypeInfo.Id, node.GetAttribute("propertyReference"))
                };
            }

            return base.GetValuePropertyReference(node);
        }

        protected override PropertyInfo GetPropertyInfo(string itemTypeId, string propertyName)
        {
            // Only x-property names of the external type take this path; other names, even on the
            // external type, use the base lookup.
            if (string.Equals(itemTypeId, this._externalItemTypeInfo.Id, StringComparison.OrdinalIgnoreCase) && 
                XProperties.IsXPropertyName(propertyName))
            {
                // SingleOrDefault throws InvalidOperationException when two x-properties share the
                // name case-insensitively; no match throws ItemNotFoundException.
                var externalItemXProperty = this._externalItemXProperties.SingleOrDefault(propInfo =>
                    string.Equals(propInfo.Name, propertyName, StringComparison.OrdinalIgnoreCase));

                if (externalItemXProperty == null)
                {
                    throw new ItemNotFoundException();
                }

                return externalItemXProperty;
            }

            return base.GetPropertyInfo(itemTypeId, propertyName);
        }
    }
}
