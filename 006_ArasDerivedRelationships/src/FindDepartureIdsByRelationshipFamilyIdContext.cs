/*
 * Carries the relationship family id that FindDepartureIdsByRelationshipFamilyIdQuery resolves
 * into departure item ids.
 */
namespace Aras.DerivedRelationships
{
	internal sealed class FindDepartureIdsByRelationshipFamilyIdContext
	{
		public string RelationshipFamilyId
		{
			get;
		}

		public FindDepartureIdsByRelationshipFamilyIdContext(string relationshipFamilyId)
		{
			RelationshipFamilyId = relationshipFamilyId;
		}
	}
}
