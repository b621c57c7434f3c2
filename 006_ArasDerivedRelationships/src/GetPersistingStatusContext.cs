/*
 * Carries the relationship family id whose persisting status GetPersistingStatusQuery computes.
 */
namespace Aras.DerivedRelationships
{
	internal class GetPersistingStatusContext
	{
		public string RelationshipFamilyId
		{
			get;
		}

		public GetPersistingStatusContext(string relationshipFamilyId)
		{
			RelationshipFamilyId = relationshipFamilyId;
		}
	}
}
