/*
 * Holds the relationship family id that DropConversionTaskByRelationshipFamilyCommand reads to
 * choose which conversion tasks to delete.
 */
namespace Aras.DerivedRelationships
{
    internal sealed class DropConversionTaskByRelationshipFamilyContext
    {
        public string RelationshipFamilyId { get; }

        public DropConversionTaskByRelationshipFamilyContext(string relationshipFamilyId)
        {
            RelationshipFamilyId = relationshipFamilyId;
        }
    }
}
