/*
 * Carries the input for creating one conversion task, a family id and its departure ids, and
 * receives the created task id back through the settable CreatedConversionTaskId.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships
{
    internal sealed class CreateDerivedRelationshipsConversionTaskContext
    {
        public string RelationshipFamilyId { get; }

        public IReadOnlyCollection<string> DepartureIds { get; }

        public string CreatedConversionTaskId { get; set; }

        public CreateDerivedRelationshipsConversionTaskContext(string relationshipFamilyId, IReadOnlyCollection<string> departureIds)
        {
            RelationshipFamilyId = relationshipFamilyId;
            DepartureIds = departureIds;
        }
    }
}
