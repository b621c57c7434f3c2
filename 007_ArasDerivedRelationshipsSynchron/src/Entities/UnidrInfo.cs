/*
 * Pairs a qualified item with one root id, the unit passed to Persist.
 */
namespace Aras.DerivedRelationships.Synchronization.Entities
{
    class UnidrInfo
    {
        internal QualifiedItem QualifiedItem { get; set; }
        internal string RootId { get; set; }
    }
}
