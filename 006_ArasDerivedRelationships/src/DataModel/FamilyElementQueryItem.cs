namespace Aras.DerivedRelationships.DataModel
{
	/// <summary>
	/// A "dr_FamilyElement qry_QueryItem" row: the family element (source) and the reference id of
	/// the query reference that leads to the mapped query item.
	/// </summary>
	internal class FamilyElementQueryItem
	{
		internal FamilyElementQueryItem(string id, string sourceId, string parentQueryReferenceRefId)
		{
			Id = id;
			SourceId = sourceId;
			ParentQueryReferenceRefId = parentQueryReferenceRefId;
		}

		internal string Id { get; }
		internal string SourceId { get; }
		internal string ParentQueryReferenceRefId { get; }
	}
}
