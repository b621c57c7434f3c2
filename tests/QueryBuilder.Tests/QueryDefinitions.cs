/*
 * Builds query definition AML as strings. Item, Reference and Parameter each give one relationship
 * item, and Definition wraps them in a qry_QueryDefinition carrying the qry_ExecuteQueryDefinition
 * action. Nested XML values (filters, paging, output format) are escaped with
 * SecurityElement.Escape so they travel as element text. Ref ids, names and parameter values are
 * concatenated as given.
 */
using System.Linq;
using System.Security;

namespace QueryBuilder.Tests
{
	/// <summary>Query definition AML as a client writes it: query items, references, parameters.</summary>
	internal static class QueryDefinitions
	{
		/// <summary>
		/// A null filterXml or offsetFetchXml leaves its element out. select may be empty but is
		/// enumerated, so it cannot be null. A given sort is always descending.
		/// </summary>
		internal static string Item(string refId, string itemTypeId, string alias, string filterXml, string[] select, string sort = null, string offsetFetchXml = null)
		{
			return "<Item type='qry_QueryItem'><ref_id>" + refId + "</ref_id><item_type>" + itemTypeId + "</item_type><alias>" + alias + "</alias>"
				+ (filterXml == null ? "" : "<filter_xml>" + SecurityElement.Escape(filterXml) + "</filter_xml>")
				+ (offsetFetchXml == null ? "" : "<offset_fetch_xml>" + SecurityElement.Escape(offsetFetchXml) + "</offset_fetch_xml>")
				+ "<Relationships>"
				+ string.Concat(select.Select(p => "<Item type='qry_QueryItemSelectProperty'><property_name>" + p + "</property_name></Item>"))
				+ (sort == null ? "" : "<Item type='qry_QueryItemSortProperty'><property_name>" + sort + "</property_name><sort_order_direction>desc</sort_order_direction></Item>")
				+ "</Relationships></Item>";
		}

		/// <summary>
		/// A reference with an empty parentRefId is read as the start reference; the filter is the
		/// join condition.
		/// </summary>
		internal static string Reference(string refId, string parentRefId, string childRefId, string filterXml = null)
		{
			return "<Item type='qry_QueryReference'><ref_id>" + refId + "</ref_id><parent_ref_id>" + parentRefId + "</parent_ref_id><child_ref_id>" + childRefId + "</child_ref_id>"
				+ (filterXml == null ? "" : "<filter_xml>" + SecurityElement.Escape(filterXml) + "</filter_xml>") + "</Item>";
		}

		internal static string Parameter(string name, string value)
		{
			// Neither name nor value is escaped, so both must be XML-safe text.
			return "<Item type='qry_QueryParameter'><name>" + name + "</name><value>" + value + "</value></Item>";
		}

		/// <summary>The qry_QueryDefinition item, with its relationships (and the output format, when given).</summary>
		internal static string Definition(string outputFormatInfo, params string[] relationships)
		{
			// Relationships are concatenated in the order given.
			return "<Item type='qry_QueryDefinition' action='qry_ExecuteQueryDefinition'>"
				+ (outputFormatInfo == null ? "" : "<output_format_info>" + SecurityElement.Escape(outputFormatInfo) + "</output_format_info>")
				+ "<Relationships>" + string.Concat(relationships) + "</Relationships></Item>";
		}

		/// <summary>
		/// Joins a child whose source_id equals the parent query item's id, such as the BOM lines
		/// of a part.
		/// </summary>
		internal const string ChildOfParent = "<condition><eq><property name='source_id'/><property name='id' query_items_xpath='parent::Item'/></eq></condition>";
		/// <summary>
		/// Joins a child whose id equals the parent's related_id, such as the part a BOM line
		/// points to.
		/// </summary>
		internal const string RelatedOfParent = "<condition><eq><property name='id'/><property name='related_id' query_items_xpath='parent::Item'/></eq></condition>";
	}
}
