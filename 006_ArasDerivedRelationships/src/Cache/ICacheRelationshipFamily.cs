/*
 * Supplies the cached relationship families as a read-only collection.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.Cache
{
    internal interface ICacheRelationshipFamily
    {
        IReadOnlyCollection<RelationshipFamily> GetRelationshipFamilies();
    }
}
