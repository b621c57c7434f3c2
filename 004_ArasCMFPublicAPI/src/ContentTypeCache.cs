/*
 * Keeps a per-instance list of content type descriptions and answers lookups against it. The
 * constructor fills the list once through Init, so later changes in the server cache do not show
 * up in an existing instance. Init reads the content type list, then resolves each entry's linked
 * item type id to a full ContentTypeInfo. Both reads go through the base cache driver with a
 * delegate that builds the value from the database. The public lookups are linear,
 * case-insensitive scans of that list.
 */
namespace Aras.CMF.PublicAPI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Aras.Server.Core;

    internal class ContentTypeCache : IContentTypeCache
    {
        private readonly ICallContextInternal callContext;
        private List<ContentTypeInfo> contentTypeInfoList = new List<ContentTypeInfo>();

        internal ContentTypeCache(ICallContextInternal callContext)
        {
            this.callContext = callContext;
            // Must run in the constructor, since every lookup method reads only
            // contentTypeInfoList.
            this.Init();
        }

        private void Init()
        {
            foreach (var contentType in GetContentTypeListFromCache().ContentTypeInfoList)
            {
                // Always passes CriteriaType.ItemTypeId, so the id is used as is and no name
                // lookup happens.
                var contentTypeInfo = GetContentTypeInfoByLinkedItemTypeFromCache(CriteriaType.ItemTypeId, contentType.LinkedItemTypeId);
                contentTypeInfoList.Add(contentTypeInfo);
            }
        }

        public ContentTypeInfo GetContentTypeInfo(string elementTypeName)
        {
            // Returns the first content type that declares an element type with this name,
            // ignoring case, or null if none does; a name shared by two content types resolves to
            // the earlier one in the list.
            return this.contentTypeInfoList.FirstOrDefault(x => x.ContentElementTypes.FirstOrDefault(y => string.Equals(y.Name, elementTypeName, StringComparison.OrdinalIgnoreCase)) != null);
        }

        public PropertyInfo GetPropertyInfoByIdFromCache(string sourceId, string propId)
        {
            return callContext.CacheProperties.GetPropertyInfoByIdFromCache(sourceId, propId);
        }

        public ContentTypeInfo GetContentTypeInfoByType(string typeName)
        {
            // Matches on the linked item type's name, ignoring case, and returns null when nothing
            // matches.
            return this.contentTypeInfoList.FirstOrDefault(x => string.Equals(x.LinkedItemType.Name, typeName, StringComparison.OrdinalIgnoreCase));
        }

        private ContentTypeInfo GetContentTypeInfoByLinkedItemTypeFromCache(CriteriaType criteriaType, string criteria)
        {
            // For ItemTypeId the criteria is already the id; any other criteria type is treated as
            // an item type name and resolved to its id through the item type cache.
            string id = criteriaType == CriteriaType.ItemTypeId ? criteria : callContext.CacheItemType.GetItemTypeIdFromCache(criteria);

            // The cache key is derived from the id, and the delegate builds the value from the
            // database, item type cache and method cache when the driver calls it.
            ContentTypeInfo contentTypeInfo = callContext.BaseCache.CacheDriver<ContentTypeInfo>(ContentTypeInfo.GetKey(id),
                delegate(ArrayList key)
                {
                    return ContentTypeInfo.InitContentTypeInfo(id, callContext.DB.InnDatabase, callContext.CacheItemType, callContext.CacheMethod);
                });

            return contentTypeInfo;
        }

        private ContentTypeList GetContentTypeListFromCache()
        {
            ContentTypeList contentType = callContext.BaseCache.CacheDriver<ContentTypeList>(ContentTypeList.GetKey(),
                delegate(ArrayList key)
                {
                    return ContentTypeList.GetInstance(callContext.DB.InnDatabase);
                });

            return contentType;
        }
    }
}
