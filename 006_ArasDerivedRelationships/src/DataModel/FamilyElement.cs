using System.Collections.Generic;

namespace Aras.DerivedRelationships.DataModel
{
	/// <summary>
	/// A dr_FamilyElement row of a family: the derived relationship it maps and its links to query
	/// items. Compared by reference, as a dictionary key.
	/// </summary>
	internal class FamilyElement
	{
		internal FamilyElement(IReadOnlyCollection<FamilyElementQueryItem> familyElementQueryItems, Relationship relationship, string id, string sourceId)
		{
			FamilyElementQueryItems = familyElementQueryItems;
			Relationship = relationship;
			Id = id;
			SourceId = sourceId;
		}

		internal IReadOnlyCollection<FamilyElementQueryItem> FamilyElementQueryItems { get; }
		internal Relationship Relationship { get; }
		internal string Id { get; }
		internal string SourceId { get; }
	}
}
