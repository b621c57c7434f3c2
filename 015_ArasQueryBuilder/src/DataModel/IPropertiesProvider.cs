/*
 * Supplies the list of properties for one query item, given its item type id and ref id.
 */
using System.Collections.Generic;

namespace Aras.QueryBuilder.DataModel
{
	internal interface IPropertiesProvider
	{
		IReadOnlyCollection<QueryItemPropertyModel> GetAvailableProperties(QueryItemModel queryItemModel);
	}
}
