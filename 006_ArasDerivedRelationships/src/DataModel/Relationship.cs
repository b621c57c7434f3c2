/*
 * Holds a derived relationship's name, source and related item type ids and id. All are set once
 * in the constructor and are read-only afterwards.
 */
namespace Aras.DerivedRelationships.DataModel
{
	/// <summary>
	/// A dr_Relationship (derived relationship) item.
	/// </summary>
	internal class Relationship
	{
		internal Relationship(string name, string sourceItemTypeId, string relatedItemTypeId, string id)
		{
			Name = name;
			SourceItemTypeId = sourceItemTypeId;
			RelatedItemTypeId = relatedItemTypeId;
			Id = id;
		}

		internal string Name { get; }
		internal string SourceItemTypeId { get; }
		internal string RelatedItemTypeId { get; }
		internal string Id { get; }
	}
}
