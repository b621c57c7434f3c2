using System.Collections.Generic;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.BusinessLogic
{
	/// <summary>
	/// Represents the details about the items whose itemtype corresponds to the SourceType in the family.
	/// </summary>
	internal class DeparturesInfo
	{
		/// <summary>
		/// The Item Type id that this RelationshipFamily is derived for
		/// </summary>
		internal string ItemTypeId { get; }

		/// <summary>
		/// Gets the Ids of the items that have the corresponding itemTypeId
		/// </summary>
		internal List<string> ItemIds { get; } = new List<string>();

		/// <summary>
		/// Gets the Relationship Family
		/// </summary>
		internal RelationshipFamily RelationshipFamily { get; }
		
		/// <summary>
		/// Constructs the DeparturesInfo
		/// </summary>
		/// <param name="itemTypeId">Item Type id</param>
		/// <param name="relationshipFamily">Relationship Family</param>
		internal DeparturesInfo(string itemTypeId, RelationshipFamily relationshipFamily)
		{
			// ItemIds starts empty and is filled by callers; the family and item type are fixed at
			// construction.
			ItemTypeId = itemTypeId;
			RelationshipFamily = relationshipFamily;
		}
	}
}
