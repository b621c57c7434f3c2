/*
 * Holds one content element's fields, its property values and its child elements, and converts
 * between two AML shapes. ParseFromAmlItem reads stored element items (source_id, reference_id and
 * related fields), while ParseFromApiItem reads public API items (document_id, parent_element_id,
 * levels). ConvertIntoItem turns the model back into an API-shaped Item, recursing through
 * Relationships to build nested AML. The metadata cache passed to the constructor gates all
 * metadata-driven parsing: without it, ParseFromApiItem stops after the scalar fields.
 * Relationship depth follows a level counter where -1 means unlimited, 0 means none and a positive
 * value is the remaining depth, with empty placeholders added for child element types the item
 * lacks.
 */
namespace Aras.CMF.PublicAPI.Models
{
    using Aras.IOM;
    using Aras.Server.Core;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Models the business logic function for ElementInfoModel.
    /// </summary>
    internal class ElementInfoModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementInfoModel"/> class.
        /// </summary>
        public ElementInfoModel()
        {
            // Collections start empty so callers can add to them without null checks;
            // metadataCache stays null here, so ParseFromApiItem on such an instance reads only
            // scalar attributes.
            this.BoundProperties = new Dictionary<string, string>();
            this.Properties = new List<PropertyInfoModel>();
            this.Relationships = new List<ElementInfoModel>();
        }

        /// <summary>
        /// Gets or sets the DocumentId.
        /// </summary>
        /// <value>the "document_id" argument of a public API call.</value>
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets the ElementType.
        /// </summary>
        /// <value>the "type" argument of a public API call.</value>
        public string ElementType { get; set; }

        /// <summary>
        /// Gets or sets the ElementId.
        /// </summary>
        /// <value>the "id" argument of a public API call.</value>
        public string ElementId { get; set; }

        /// <summary>
        /// ConvertIntoItem writes this as parent_element_id, but only when ParentReferenceId is
        /// non-empty.
        /// </summary>
        public string ParentId { get; set; }

        public string ParentReferenceId { get; set; }

        public string ReferenceId { get; set; }

        public string ElementSortOrder { get; set; }

        public string BoundElementId { get; set; }

        public string BoundElementConfigId { get; set; }

        public string TrackingMode { get; set; }

        public string ResolutionMode { get; set; }

        public List<PropertyInfoModel> Properties { get; set; }
        public Dictionary<string, string> BoundProperties { get; set; }
        /// <summary>
        /// Copied from the doGetItem attribute as a raw string; this class does not interpret it.
        /// </summary>
        public string DoGetItem { get; set; }

        /// <summary>
        /// Chains to the parameterless constructor so the collections exist, then sets only the
        /// reference id and type.
        /// </summary>
        public ElementInfoModel(string referenceId, string elementType) : this()
        {
            this.ReferenceId = referenceId;
            this.ElementType = elementType;
        }

        public List<ElementInfoModel> Relationships { get; set; }

        public Item SourceItem { get; set; }

        private IContentTypeCache metadataCache;

        /// <summary>
        /// The cache enables metadata lookups in ParseFromApiItem; every child model built by
        /// ParseRelationships and ParseEmptyElement receives the same cache.
        /// </summary>
        public ElementInfoModel(IContentTypeCache metadataCache)
        {
            this.metadataCache = metadataCache;
            this.BoundProperties = new Dictionary<string, string>();
            this.Properties = new List<PropertyInfoModel>();
            this.Relationships = new List<ElementInfoModel>();
        }

        public void ParseFromAmlItem(Item sourceItem, ElementInfoModel elementInfo, ContentElementType elementMetaData)
        {
            // The XPath starts at the document root, so it matches an Item of the element's type
            // anywhere in sourceItem; zero or several matches leave this model unchanged.
            var elementTypeItem = sourceItem.getItemsByXPath(string.Format(@"//Item[@type=""{0}""]", elementInfo.ElementType));
            if (elementTypeItem.getItemCount() == 1)
            {
                elementTypeItem = elementTypeItem.getItemByIndex(0);
                // The parent id comes from elementInfo, not from the matched item, while
                // properties are still searched across the whole sourceItem.
                this.ParseFromAmlItem(elementTypeItem, elementInfo.ParentId);
                if (elementMetaData != null)
                {
                    this.ParseProperties(sourceItem, elementMetaData);
                }
            }
        }

        public void ParseFromAmlItem(Item elementItem, string parentId)
        {
            // Maps stored-element names onto model fields, for example source_id onto DocumentId;
            // the parent id is supplied by the caller.
            this.ElementId = elementItem.getAttribute("id");
            this.ElementType = elementItem.getAttribute("type");
            this.DocumentId = elementItem.getProperty("source_id");
            this.BoundElementId = elementItem.getProperty("bound_item_id");
            this.BoundElementConfigId = elementItem.getProperty("bound_item_config_id");
            this.TrackingMode = elementItem.getProperty("tracking_mode");
            this.ResolutionMode = elementItem.getProperty("resolution_mode");
            this.ElementSortOrder = elementItem.getProperty("sort_order");
            this.ParentReferenceId = elementItem.getProperty("parent_reference_id");
            this.ReferenceId = elementItem.getProperty("reference_id");
            this.ParentId = parentId;
        }

        private void ParseProperties(Item sourceItem, ContentElementType elementMetaData)
        {
            // Replaces any earlier list; each metadata property type is looked up as an Item type
            // anywhere in sourceItem, and only an exact single match yields a property, so absent
            // or ambiguous properties are simply left out.
            this.Properties = new List<PropertyInfoModel>();
            foreach (var propertyMetadata in elementMetaData.ContentElementPropertyTypes)
            {
                var propertyItem = sourceItem.getItemsByXPath(string.Format(@"//Item[@type=""{0}""]", propertyMetadata.Name));
                if (propertyItem.getItemCount() == 1)
                {
                    var propertyModel = new PropertyInfoModel();
                    propertyModel.ParseFromAml(propertyItem.getItemByIndex(0));
                    this.Properties.Add(propertyModel);
                }
            }
        }

        /// <summary>
        /// Produces an Item of ElementType with the model's id; properties are set first, then the
        /// fixed fields, and the bound config id is only written together with a non-empty bound
        /// id.
        /// </summary>
        public Item ConvertIntoItem(PublicAPI.IInnovatorContext innovator)
        {
            var result = innovator.newItem(this.ElementType);
            result.setAttribute("id", this.ElementId);

            this.SetProperties(result);

            result.setProperty("document_id", this.DocumentId);
            if (!string.IsNullOrEmpty(this.ParentReferenceId))
            {
                result.setProperty("parent_element_id", this.ParentId);
            }

            result.setProperty("sort_order", this.ElementSortOrder);

            if (!string.IsNullOrEmpty(this.BoundElementId))
            {
                result.setProperty("bound_item_id", this.BoundElementId);
                result.setProperty("bound_item_config_id", this.BoundElementConfigId);
            }

            if (!string.IsNullOrEmpty(this.TrackingMode))
            {
                result.setProperty("tracking_mode", this.TrackingMode);
            }

            if (!string.IsNullOrEmpty(this.ResolutionMode))
            {
                result.setProperty("resolution_mode", this.ResolutionMode);
            }

            // Each child converts itself recursively, so the whole model tree becomes nested
            // relationship items.
            foreach (var relationship in this.Relationships)
            {
                var child = relationship.ConvertIntoItem(innovator);
                result.addRelationship(child);
            }

            return result;
        }

        /// <summary>
        /// Adds id, permission_id and style attributes when present, then exactly one of three
        /// outcomes: access_denied="1" with no value, the value itself, or is_null="1" when Value
        /// is null; for example, AccessDenied with Value "x" yields only access_denied.
        /// </summary>
        private void SetProperties(Item res)
        {
            foreach (var property in this.Properties)
            {
                if (!string.IsNullOrEmpty(property.Id))
                {
                    res.setPropertyAttribute(property.Name, "id", property.Id);
                }

                if (!string.IsNullOrEmpty(property.PermissionId))
                {
                    res.setPropertyAttribute(property.Name, "permission_id", property.PermissionId);
                }

                if (!string.IsNullOrEmpty(property.Style))
                {
                    res.setPropertyAttribute(property.Name, "style", property.Style);
                }

                if (property.AccessDenied)
                {
                    res.setPropertyAttribute(property.Name, "access_denied", "1");
                }
                else if (property.Value != null)
                {
                    res.setProperty(property.Name, property.Value);
                }
                else
                {
                    res.setPropertyAttribute(property.Name, "is_null", "1");
                }
            }
        }

        public void ParseFromApiItem(Item item)
        {
            // -1 means no depth limit: every relationship is parsed and each child is again given
            // -1.
            this.ParseFromApiItem(item, -1);
        }

        /// <summary>
        /// Scalar fields are read before the cache check, so a cacheless model still has them; a
        /// levels attribute overrides currentLevel and is parsed with int.Parse, which throws on
        /// non-numeric text.
        /// </summary>
        public void ParseFromApiItem(Item item, int currentLevel)
        {
            this.SourceItem = item;
            this.DocumentId = item.getProperty("document_id");
            this.ElementType = item.getAttribute("type");
            this.ElementId = item.getAttribute("id");
            this.ElementSortOrder = item.getProperty("sort_order");
            this.BoundElementId = item.getProperty("bound_item_id");
            this.ParentId = item.getProperty("parent_element_id");
            this.DoGetItem = item.getAttribute("doGetItem");
            var levelAttributeValue = item.getAttribute("levels");
            if (!string.IsNullOrEmpty(levelAttributeValue))
            {
                currentLevel = int.Parse(levelAttributeValue, CultureInfo.InvariantCulture);
            }

            if (this.metadataCache == null)
            {
                return;
            }

            var metadataInfo = this.metadataCache.GetContentTypeInfo(this.ElementType);
            if (metadataInfo == null)
            {
                // A type unknown to the cache is rejected, whereas a known type with no element
                // type of exactly this name (case-sensitive) simply returns without properties or
                // relationships.
                throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Current action cannot be executed with type \"{0}\"", this.ElementType));
            }

            var contextElementType =
                metadataInfo.ContentElementTypes.FirstOrDefault(x => x.Name == this.ElementType);

            if (contextElementType == null)
            {
                return;
            }

            this.ParsePropertiesFromApiItem(item, contextElementType);
            this.ParseRelationships(item, currentLevel, metadataInfo, contextElementType);
        }

        private void ParseRelationships(Item item, int currentLevel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType)
        {
            // Any non-zero level parses the item's relationships; a positive level is passed down
            // decremented, and a negative level stays -1, so levels=2 gives children level 1 and
            // grandchildren level 0, which parse no relationships of their own.
            if (currentLevel != 0)
            {
                var relationships = item.getRelationships();
                if (relationships != null && relationships.getItemCount() > 0)
                {
                    for (var i = 0; i < relationships.getItemCount(); i++)
                    {
                        var relationshipItem = relationships.getItemByIndex(i);
                        var relationship = new ElementInfoModel(
                            this.metadataCache);
                        relationship.ParseFromApiItem(relationshipItem, currentLevel > 0 ? currentLevel - 1 : -1);
                        this.Relationships.Add(relationship);
                    }
                }
            }

            // Placeholders are only added under a positive limit, so unlimited parsing never adds
            // them; each child element type whose metadata ParentId equals this type's Id and that
            // has no parsed relationship of that name gets an empty element.
            if (currentLevel > 0)
            {
                // return all child elements that has this element as a parent
                var childContentElementTypes = contentTypeInfo.ContentElementTypes
                    .Where(x => x.ParentId == contextElementType.Id).ToList();

                foreach (var childElement in childContentElementTypes)
                {
                    var contextChildItem = this.Relationships
                        .Any(
                            x => x.ElementType == childElement.Name);
                    if (contextChildItem == false)
                    {
                        var parsedElement = this.ParseEmptyElement(childElement, this.DocumentId, contentTypeInfo, currentLevel - 1);
                        if (parsedElement != null)
                        {
                            this.Relationships.Add(parsedElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a placeholder carrying only DocumentId and ElementType, with no id, and recurses
        /// over its metadata child types while the level stays positive; called with level 1, it
        /// adds children at level 0, which get none.
        /// </summary>
        private ElementInfoModel ParseEmptyElement(ContentElementType contentElement, string documentId, ContentTypeInfo contentTypeInfo, int currentLevel)
        {
            var retVal = new ElementInfoModel(this.metadataCache)
            {
                DocumentId = documentId,
                ElementType = contentElement.Name
            };
            if (currentLevel > 0)
            {
                // handles n-level
                var childContentElementTypes = contentTypeInfo.ContentElementTypes
                    .Where(x => x.ParentId == contentElement.Id).ToList();
                foreach (var childElement in childContentElementTypes)
                {
                    var parsedElement = this.ParseEmptyElement(childElement, documentId, contentTypeInfo, currentLevel - 1);
                    if (parsedElement != null)
                    {
                        retVal.Relationships.Add(parsedElement);
                    }
                }
            }

            return retVal;
        }

        public void ParsePropertiesFromApiItem(Item item, ContentElementType elementMetaData)
        {
            this.Properties = new List<PropertyInfoModel>();
            foreach (var propertyMetadata in elementMetaData.ContentElementPropertyTypes)
            {
                // Spaces in metadata names become underscores to form the child element name, for
                // example "Part Number" becomes "Part_Number"; SelectSingleNode then searches
                // direct children of the item's node, and missing nodes are skipped.
                var cmfPropertyName = propertyMetadata.Name.Replace(' ', '_');
                var propertyNode = item.node.SelectSingleNode(cmfPropertyName);
                if (propertyNode != null)
                {
                    var propertyModel = new PropertyInfoModel();
                    propertyModel.ParseFromApiNode(propertyNode, propertyMetadata);
                    this.Properties.Add(propertyModel);
                }
            }
        }
    }
}
