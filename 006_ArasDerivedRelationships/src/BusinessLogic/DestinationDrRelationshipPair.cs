/*
 * Pairs a destination item id with the derived relationship id that reaches it from a departure.
 */
namespace Aras.DerivedRelationships.BusinessLogic
{
    internal class DestinationDrRelationshipPair
    {
        internal string DestinationId { get; }
        internal string DrRelationshipId { get; }

        internal DestinationDrRelationshipPair(string destinationId, string drRelationshipId)
        {
            DestinationId = destinationId;
            DrRelationshipId = drRelationshipId;
        }
    }
}
