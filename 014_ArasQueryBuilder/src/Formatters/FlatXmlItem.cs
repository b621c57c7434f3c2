/*
 * Holds one merged flat result item: its flat id, imported element, query item, and a HashSet of
 * parent flat ids that stores each parent once.
 */
using System.Collections.Generic;
using System.Xml;

namespace Aras.QueryBuilder.Formatters
{
	internal class FlatXmlItem
	{
		internal readonly string FlatId;
		internal readonly ISet<string> ParentFlatIds;

		internal readonly XmlElement Item;
		internal readonly QueryItem QueryItem;

		internal FlatXmlItem(string flatId, XmlElement item, QueryItem queryItem)
		{
			FlatId = flatId;
			Item = item;
			ParentFlatIds = new HashSet<string>();
			QueryItem = queryItem;
		}
	}
}
