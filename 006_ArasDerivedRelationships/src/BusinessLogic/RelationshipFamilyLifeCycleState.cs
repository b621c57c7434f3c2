/*
 * Names the three lifecycle states of a relationship family as fixed strings.
 */
namespace Aras.DerivedRelationships.BusinessLogic
{
    internal static class RelationshipFamilyLifeCycleState
    {
        public static string Preliminary { get; } = "Preliminary";
        public static string Persisting { get; } = "Persisting";
        public static string Active { get; } = "Active";
    }
}
