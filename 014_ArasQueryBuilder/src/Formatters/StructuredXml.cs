/*
 * Formats query results as nested XML: each root item is appended to the result element, and each
 * child is placed in a Relationships element inside its parent's container. Import copies fetched
 * item nodes into the result document. FlushChildsOf points each child's ItemContainer at its
 * appended node, so that when the child is flushed as a parent later, its own children nest
 * beneath it.
 */
using System.Collections.Generic;
using System.Xml;

namespace Aras.QueryBuilder.Formatters
{
	internal class StructuredXml : BaseFormatter
	{
		protected readonly XmlElement _resultElement;

		internal StructuredXml(XmlElement resultElement)
		{
			_resultElement = resultElement;
		}

		internal override List<XmlElement> Import(XmlDocument getItemResult)
		{
			var result = new List<XmlElement>();

			var items = SelectItemNodes(getItemResult);
			foreach (XmlElement itemElement in items)
			{
				var importedElem = (XmlElement)_resultElement.OwnerDocument.ImportNode(itemElement, true);

				result.Add(importedElem);
			}

			return result;
		}

		internal override void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds)
		{
			foreach (var queryResultItem in nonRootItemWithChilds)
			{
				var itemContainer = queryResultItem.ItemContainer;
				// Items without children are skipped, so no empty Relationships element is
				// created.
				if (queryResultItem.ChildItems.Count > 0)
				{
					// An existing Relationships element is reused, so children join any
					// relationships already in the container.
					var relationships = (XmlElement)itemContainer.SelectSingleNode("Relationships");
					if (relationships == null)
					{
						relationships = _resultElement.OwnerDocument.CreateElement("Relationships");
						relationships = (XmlElement)itemContainer.AppendChild(relationships);
					}

					foreach (var queryItem in queryResultItem.ChildItems)
					{
						if (queryItem.IsCloned)
						{
							//no-not use initial relationship container, since one container can contains relationship to item execute
							//plus initial container can contains other relationship items
							queryItem.ItemContainer = (XmlElement)queryItem.ItemContainer.CloneNode(true);
						}
						var preparedNode = queryItem.PrepareForXml();
						queryItem.ItemContainer = (XmlElement)relationships.AppendChild(preparedNode);
					}
				}
			}
		}

		internal override XmlElement FlushRoot(QueryResultItem rootItemWithoutChilds)
		{
			var preparedNode = rootItemWithoutChilds.PrepareForXml();
			// Roots go directly under the result element, and the appended node is returned.
			return (XmlElement)_resultElement.AppendChild(preparedNode);
		}
	}
}
