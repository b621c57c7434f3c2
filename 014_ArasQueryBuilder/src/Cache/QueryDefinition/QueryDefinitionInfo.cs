/*
 * Loads one query definition by id from the server, together with its items, references,
 * parameters and select and sort properties, parses it into a QueryDefinition, and wraps it for
 * caching. GetInstance does the fetch and the parse and collects item ids from the response, which
 * GetGuidsItemDependsOn later returns. GetKey and GetItemTypeDependecies give the cache key and
 * the item types whose data this entry is built from.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.IOME;
using Aras.QueryBuilder.Logging;
using Aras.Server.Core;

namespace Aras.QueryBuilder.Cache.QueryDefinition
{
	internal class QueryDefinitionInfo : ICacheable
	{
		/// <summary>
		/// Ids of every Item element in the fetched response, with duplicates kept; it stays null
		/// if no node list was selected.
		/// </summary>
		private string[] dependsOnIds;
		internal Aras.QueryBuilder.QueryDefinition QueryDefinition { get; }

		internal string Id { get; }

		private QueryDefinitionInfo(string id, Aras.QueryBuilder.QueryDefinition queryDefinition, string[] dependsOnIds)
		{
			Id = id;
			QueryDefinition = queryDefinition;
			this.dependsOnIds = dependsOnIds;
		}

		internal static CacheItemTypeRegion GetItemTypeDependecies()
		{
			return new CacheItemTypeRegion { ItemTypes = new List<string> { "qry_QueryDefinition", "qry_QueryItem", "qry_QueryReference", "qry_QueryParameter", "qry_QueryItemSelectProperty", "qry_QueryItemSortProperty" }, };
		}

		public string[] GetGuidsItemDependsOn()
		{
			return dependsOnIds;
		}

		internal static ArrayList GetKey(string id)
		{
			// Two-element key: a fixed marker, then the id, so entries for different definitions
			// differ only in the second element.
			return new ArrayList(2) { "QueryDefinitionInfoKey", id };
		}

		internal static QueryDefinitionInfo GetInstance(string id, Innovator innovator, Aras.Server.Core.IGetItem getItem, ICacheProperties properties, IGuidModule guid, IXProperties xProperties, IErrorLookup errorLookup)
		{
			// Nested get actions let a single call return the definition with each relationship
			// level that GetItemTypeDependecies lists.
			var queryDefinition = innovator.newItem("qry_QueryDefinition", "get");
			var queryItem = queryDefinition.createRelationship("qry_QueryItem", "get");
			queryItem.createRelationship("qry_QueryItemSelectProperty", "get");
			queryItem.createRelationship("qry_QueryItemSortProperty", "get");

			queryDefinition.createRelationship("qry_QueryReference", "get");
			queryDefinition.createRelationship("qry_QueryParameter", "get");
			queryDefinition.setID(id);

			var response = getItem.GetItem(queryDefinition.dom);
			// A SOAP fault aborts loading with an exception, so no entry is built from an error
			// response.
			if (Soap.HasAnyFault(response))
			{
				throw new InnovatorServerException(response);
			}
			var guidesToDependOn = response.SelectNodes("//Item/id");
			string[] dependsOnIds = null;
			// Ids of the top-level Item and of all nested relationship items are selected here.
			if (guidesToDependOn != null)
			{
				dependsOnIds = new string[guidesToDependOn.Count];
				for (int i = 0; i < guidesToDependOn.Count; i++)
				{
					var dependsOnId = guidesToDependOn[i].InnerText;
					dependsOnIds[i] = dependsOnId;
				}
			}

			var parser = new QueryDefinitionParser(new PropertyInfoPropertiesProvider(properties, guid, errorLookup, xProperties));

			// Only the first Item under the result node is parsed; setting dom and node wraps it
			// as an IOM Item, so the parser reads it without another server call.
			var baseElement = (XmlElement)Soap.GetResultNodeFromResponse(response).SelectSingleNode("Item");
			var baseItem = innovator.newItem();
			baseItem.dom = baseElement.OwnerDocument;
			baseItem.node = baseElement;

			var parsedQueryDefinition = parser.Parse(baseItem);
			return new QueryDefinitionInfo(id, parsedQueryDefinition, dependsOnIds);
		}
	}
}
