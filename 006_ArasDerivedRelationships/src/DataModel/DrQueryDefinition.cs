namespace Aras.DerivedRelationships.DataModel
{
	/// <summary>
	/// The parsed query definition of a family together with the id of its qry_QueryDefinition item.
	/// </summary>
	internal class DrQueryDefinition : Aras.QueryBuilder.QueryDefinition
	{
		internal DrQueryDefinition(string id, Aras.QueryBuilder.QueryDefinition queryDefinition)
		{
			Id = id;
			QueryItem = queryDefinition.QueryItem;
			ExecutionPath = queryDefinition.ExecutionPath;
		}

		internal string Id { get; }
	}
}
