/*
 * Collects, per item type id, the names of the properties referenced in the query conditions it
 * visits. Each visited Property is appended to the list for its query item's type, so a property
 * referenced twice appears twice. A null property, a missing query item or an empty item type id
 * throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Aras.QueryBuilder;

namespace Aras.DerivedRelationships
{
    class QueryBuilderConditionVisitor : ExpressionVisitor
    {
        private Dictionary<string, List<string>> _visitedPropertyNamesByItemTypeId = new Dictionary<string, List<string>>();

        public Dictionary<string, List<string>> VisitedPropertyNamesByItemTypeId
        {
            get { return _visitedPropertyNamesByItemTypeId; }
        }

        public override void Visit(Property value)
        {
            if (value == null
                || value.QueryItemProperty == null
                || value.QueryItemProperty.QueryItem == null
                || string.IsNullOrEmpty(value.QueryItemProperty.QueryItem.ItemTypeId))
            {
                throw new InvalidOperationException();
            }

            var itemTypeId = value.QueryItemProperty.QueryItem.ItemTypeId;
            if (!_visitedPropertyNamesByItemTypeId.ContainsKey(itemTypeId))
            {
                _visitedPropertyNamesByItemTypeId.Add(itemTypeId, new List<string>());
            }
            _visitedPropertyNamesByItemTypeId[itemTypeId].Add(value.QueryItemProperty.Name);
        }
    }
}
