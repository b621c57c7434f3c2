/*
 * Holds the derived relationship ids that DropUniversalRelationshipsByDerivedRelationshipCommand
 * joins and deletes universal relationship rows for.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships
{
    internal sealed class DropUniversalRelationshipsByDerivedRelationshipContext
    {
        public IReadOnlyCollection<string> DerivedRelationshipIds { get; }

        public DropUniversalRelationshipsByDerivedRelationshipContext(IReadOnlyCollection<string> derivedRelationshipIds)
        {
            DerivedRelationshipIds = derivedRelationshipIds;
        }
    }
}
