/*
 * Pairs an item id with its item type id, both plain settable properties.
 */
namespace Aras.DerivedRelationships.Synchronization.Entities
{
    class ItemInfo
    {
        internal string ItemId { get; set; }
        internal string ItemTypeId { get; set; }
    }
}
