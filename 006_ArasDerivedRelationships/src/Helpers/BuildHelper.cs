using Aras.DerivedRelationships.Cache;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Helpers
{
	/// <summary>
	/// Tells whether the derived-relationship metadata is still being built (imported): until the
	/// family and link item types and the family's query definition property exist, nothing is tracked.
	/// </summary>
	internal class BuildHelper
	{
		internal bool IsBuildInProgress(ICacheItemType cacheItemType, ICacheProperties cacheProperties)
		{
			var familyType = cacheItemType.GetItemTypeFromCache(CriteriaType.ItemTypeName, ItemTypeDbNames.DrRelationshipFamily);
			if (familyType == null || cacheItemType.GetItemTypeFromCache(CriteriaType.ItemTypeName, ItemTypeDbNames.UnidrRelationship) == null)
			{
				return true;
			}
			return cacheProperties.GetPropertyInfoFromCache(familyType.Id, RelationshipFamilyCommon.DbColumnNameQueryDefinitionId) == null;
		}
	}
}
