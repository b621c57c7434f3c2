/*
 * Item type names this module refers to.
 */
namespace Aras.DerivedRelationships.Cache
{
    internal static class ItemTypeDbNames
    {
        internal const string DrFamilyElement = "dr_FamilyElement";
        /// <summary>
        /// Item type name for the family element to query item relationship, which contains a
        /// space; the underscore form below is its database name.
        /// </summary>
        internal const string DrFamilyElementQueryItemItName = "dr_FamilyElement qry_QueryItem";
        internal const string DrFamilyElementQueryItemDbName = "dr_FamilyElement_qry_QueryItem";
        internal const string DrRelationship = "dr_Relationship";
        internal const string DrRelationshipFamily = "dr_RelationshipFamily";
        internal const string QueryItem = "qry_QueryItem";
        internal const string UnidrRelationship = "unidr_Relationship";
    }
}
