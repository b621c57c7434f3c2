/*
 * Wraps a single relationship family id, set once in the constructor and read-only afterwards.
 */
namespace Aras.DerivedRelationships
{
    internal sealed class FindConversionTasksForRelationshipFamilyContext
    {
        public string RelationshipFamilyId { get; }

        public FindConversionTasksForRelationshipFamilyContext(string relationshipFamilyId)
        {
            RelationshipFamilyId = relationshipFamilyId;
        }
    }
}
