/*
 * Reduces a result item's XML container, in place, to what the query item asks for, and tags it
 * with the query item's alias. Both formatters call it before placing an item in output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Aras.QueryBuilder.Formatters
{
	internal static class QueryResultItemExtensions
	{
		private static readonly HashSet<string> PropertyAttributeWhitelist = new HashSet<string> { "keyed_name", "is_null" };

		internal static XmlElement PrepareForXml(this QueryResultItem resultItem)
		{
			var queryItem = resultItem.QueryItem;
			var itemContainer = resultItem.ItemContainer;

			// All existing attributes are removed, leaving only alias.
			itemContainer.Attributes.RemoveAll();
			var attr = itemContainer.OwnerDocument.CreateAttribute("alias");
			attr.Value = queryItem.Alias;
			itemContainer.Attributes.Append(attr);

			// Remove any child elements that aren't properties requested in the select.
			foreach (var childNode in itemContainer.ChildNodes.OfType<XmlNode>().ToList())
			{
				// Child names are matched to select properties case-insensitively, and with no
				// select properties every child is removed. Kept properties lose all attributes
				// except keyed_name and is_null.
				if ((queryItem.SelectProperties ?? new HashSet<QueryItemProperty>()).Any(p => string.Equals(p.Name, childNode.Name, StringComparison.OrdinalIgnoreCase)))
				{
					foreach (var attribute in childNode.Attributes.Cast<XmlAttribute>().Where(a => !PropertyAttributeWhitelist.Contains(a.Name)).ToList())
						childNode.Attributes.Remove(attribute);
				}
				else
				{
					itemContainer.RemoveChild(childNode);
				}
			}

			// These extra properties are added after filtering so they are not removed. Their
			// names match case-sensitively, and the ref id is the last execution path segment or
			// empty.
			if (queryItem.SelectProperties?.Any(p => p.Name.Equals("QB_query_reference_path")) == true)
			{
				var queryItemReferencePath = itemContainer.OwnerDocument.CreateElement("QB_query_reference_path");
				queryItemReferencePath.InnerText = resultItem.ExecutionPath.GetPath();
				itemContainer.AppendChild(queryItemReferencePath);
			}

			if (queryItem.SelectProperties?.Any(p => p.Name.Equals("QB_query_reference_ref_id")) == true)
			{
				var queryItemReferencePath = itemContainer.OwnerDocument.CreateElement("QB_query_reference_ref_id");
				queryItemReferencePath.InnerText = resultItem.ExecutionPath.GetPathSegments().LastOrDefault() ?? string.Empty;
				itemContainer.AppendChild(queryItemReferencePath);
			}

			return itemContainer;
		}
	}
}
