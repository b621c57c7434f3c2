/*
 * Wraps one ContentTypeInfo to expose lookups of its content element types. Lookups by id or by
 * name return the first match, or null when none matches.
 */
namespace Aras.CMF.PublicAPI
{
    using System;
    using System.Linq;
    using Aras.Server.Core;

    internal class ContentTypeWrapper : IContentTypeInfo
    {
        private ContentTypeInfo contentTypeInfo;

        public ContentTypeWrapper(ContentTypeInfo contentTypeInfo)
        {
            this.contentTypeInfo = contentTypeInfo;
        }

        public ContentElementType GetContentElementTypeById(string id)
        {
            // Compares ids with ==, so the match is exact and case-sensitive, unlike the name
            // lookup below.
            return contentTypeInfo.ContentElementTypes.FirstOrDefault(x => x.Id == id);
        }

        public ContentElementType GetContentElementTypeByName(string typeName)
        {
            return contentTypeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Name, typeName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
