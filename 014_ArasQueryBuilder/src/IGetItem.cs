/*
 * Declares two ways to fetch elements for a query item: a plain fetch returning XML elements, and
 * a join query that also takes an external restriction.
 */
using System.Collections.Generic;
using System.Xml;

namespace Aras.QueryBuilder
{
	internal interface IGetItem
	{
		List<XmlElement> Execute(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration);

		JoinInfo ExecuteJoinQuery(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration, Expression externalRestriction);
	}
}
