/*
 * Reads content elements of a CMF document and returns them as one AML item. ProcessAction parses
 * the request into an ElementInfoModel and builds an optional condition tree. It then fetches
 * elements either by explicit ids or by document and parent. Each element found is checked against
 * the requested document and parent, and its parent id is filled in. Its property values come from
 * a second request on the document. The requested child relationships are fetched recursively
 * through GetElementsByRequest. Results are converted to items and concatenated, and an empty
 * result becomes a not-found item from the exception module.
 */
namespace Aras.CMF.PublicAPI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Aras.CMF.PublicAPI.Models;
    using Aras.IOM;
    using Aras.Server.Core;

    internal class GetElementController : IActionController
    {
        private readonly IInnovatorContext innovator;
        private readonly IContentTypeCache cache;
        private readonly IExceptionModule exceptionModule;
        /// <summary>
        /// Built from the same Innovator context in the constructor; it turns the request into the
        /// condition tree that limits which reference ids may be returned.
        /// </summary>
        private readonly ConditionModule conditionModule;

        internal GetElementController(IInnovatorContext innovator, IExceptionModule exceptionModule, IContentTypeCache cache)
        {
            this.innovator = innovator;
            this.exceptionModule = exceptionModule;
            this.cache = cache;
            this.conditionModule = new ConditionModule(innovator);
        }

        public Item ProcessAction(Item item)
        {
            if (item == null)
            {
                // A null source item is rejected before any attribute is read.
                throw this.exceptionModule.GetSourceItemIsNullException(item);
            }

            string id = item.getAttribute("id");
            string idList = item.getAttribute("idlist");

            ElementInfoModel sourceModel = new ElementInfoModel(this.cache);
            sourceModel.ParseFromApiItem(item);
            ContentTypeInfo contentTypeInfo = this.cache.GetContentTypeInfo(sourceModel.ElementType);
            // The element type definition for the requested name; the request builders and
            // property filling below depend on it.
            ContentElementType contextElementType = contentTypeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Name, sourceModel.ElementType, StringComparison.OrdinalIgnoreCase));
            List<TreeNode> conditionTree = null;
            try
            {
                // A null tree means no reference id filter is applied.
                conditionTree = this.conditionModule.GetConditionTree(sourceModel, new ContentTypeWrapper(contentTypeInfo));
            }
            catch (ItemNotFoundException)
            {
                // An ItemNotFoundException from condition evaluation is reported as a not-found
                // result instead of being thrown.
                return this.exceptionModule.GetNotFoundItem(sourceModel.ElementType, sourceModel.SourceItem);
            }

            // Either attribute being set selects the id path; when both are set, GetByElementIds
            // throws.
            if (!string.IsNullOrEmpty(id) || !string.IsNullOrEmpty(idList))
            {
                return this.GetByElementIds(id, idList, sourceModel, contentTypeInfo, contextElementType, conditionTree);
            }
            else
            {
                return this.GetByDocumentOrParent(sourceModel, contentTypeInfo, contextElementType, conditionTree);
            }
        }

        private Item GetByDocumentOrParent(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, List<TreeNode> conditionTree)
        {
            TreeNode parentNode = null;
            if (conditionTree != null)
            {
                // Wraps the condition tree in a synthetic root node so GetElementsByRequest can
                // treat it like the children of any parent node.
                parentNode = new TreeNode();
                parentNode.Children = conditionTree;
            }

            // Null results, from a missing parent reference or a zero-fault response, become a
            // not-found item in GetResultItem.
            List<ElementInfoModel> results = GetElementsByRequest(sourceModel, contentTypeInfo, contextElementType, parentNode);
            return this.GetResultItem(results, sourceModel);
        }

        /// <summary>
        /// Queries all elements of the source model's type, optionally limited to the reference ids
        /// of parentNode's children of that same type. It validates each hit, fills its parent id
        /// and properties, and recurses into requested relationships. It returns null when no
        /// request could be built or the response is a zero fault.
        /// </summary>
        private List<ElementInfoModel> GetElementsByRequest(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, TreeNode parentNode)
        {
            string referenceIds = string.Empty;
            if (parentNode != null)
            {
                // Only children of the requested element type count; ids are quoted for the "in"
                // condition, so children x1 and x2 give "'x1','x2'".
                List<string> ids = parentNode.Children.Where(x => x.Type == sourceModel.ElementType).Select(x => "'" + x.Id + "'").ToList();
                referenceIds = string.Join(",", ids);
            }

            var request = this.GetItemRequstForElement(sourceModel, contentTypeInfo, contextElementType, null, referenceIds);
            if (request == null)
            {
                // A null request means the parent's reference id could not be found, so nothing
                // can belong to it.
                return null;
            }

            var response = request.apply();
            if (Soap.HasZeroFault(response.dom))
            {
                return null;
            }

            List<ElementInfoModel> elements = new List<ElementInfoModel>();
            for (int i = 0; i < response.getItemCount(); i++)
            {
                Item responseItem = response.getItemByIndex(i);
                ElementInfoModel responseModel = new ElementInfoModel();
                responseModel.ParseFromAmlItem(responseItem, sourceModel.ParentId);

                // Compares against the parent_reference_id that was put on the request, which is
                // empty when no parent was given.
                if (CheckIfResponseIsCorrect(sourceModel, responseModel, request.getProperty("parent_reference_id")))
                {
                    this.FillElementParentId(sourceModel, responseModel, contentTypeInfo, contextElementType);
                    this.FillProperties(sourceModel, contentTypeInfo, contextElementType, responseModel);
                    if (!string.IsNullOrEmpty(referenceIds))
                    {
                        // Picks the condition node for this element so its own children limit the
                        // nested relationship queries.
                        TreeNode node = parentNode.Children.First(x => x.Id == responseModel.ReferenceId);
                        FillRelationships(sourceModel, responseModel, contentTypeInfo, node);
                    }
                    else
                    {
                        FillRelationships(sourceModel, responseModel, contentTypeInfo, null);
                    }

                    elements.Add(responseModel);
                }
            }

            return elements;
        }

        /// <summary>
        /// Accepts either a single id or a comma-separated list, not both. Each id is fetched on
        /// its own, and ids that yield nothing are dropped without error.
        /// </summary>
        private Item GetByElementIds(string id, string idList, ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, List<TreeNode> conditionTree)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(idList))
            {
                throw this.exceptionModule.GetMultiIdException();
            }

            if (!string.IsNullOrEmpty(id))
            {
                if (id.IndexOf(',') > -1)
                {
                    // Only the first entry of a comma-separated id is used: "a,b" becomes "a".
                    id = id.Substring(0, id.IndexOf(','));
                }

                idList = id;
            }

            List<ElementInfoModel> results = new List<ElementInfoModel>();
            // "a, b" splits into "a" and " b"; GetByElementId trims each entry.
            foreach (string elementId in idList.Split(','))
            {
                ElementInfoModel res = this.GetByElementId(sourceModel, contentTypeInfo, contextElementType, elementId, conditionTree);
                if (res != null)
                {
                    results.Add(res);
                }
            }

            return this.GetResultItem(results, sourceModel);
        }

        private Item GetResultItem(List<ElementInfoModel> results, ElementInfoModel sourceModel)
        {
            // Null and empty results both produce the exception module's not-found item for the
            // requested element type.
            if (results == null || results.Count == 0)
            {
                return this.exceptionModule.GetNotFoundItem(sourceModel.ElementType, sourceModel.SourceItem);
            }

            string xml = string.Empty;
            foreach (ElementInfoModel res in results)
            {
                var item = res.ConvertIntoItem(this.innovator);
                // Each element's XML is appended in result order, and all are wrapped in a single
                // AML envelope below.
                xml += item.node.OuterXml;
            }

            Item result = this.innovator.newItem();
            result.loadAML("<AML>" + xml + "</AML>");
            return result;
        }

        private ElementInfoModel GetByElementId(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, string elementId, List<TreeNode> conditionTree)
        {
            string referenceIds = string.Empty;
            if (conditionTree != null)
            {
                // Unlike GetElementsByRequest, every top-level node of the tree is used here,
                // without filtering by element type.
                referenceIds = string.Join(",", conditionTree.Select(x => "'" + x.Id + "'").ToArray());
            }

            elementId = elementId.Trim();
            Item request = this.GetItemRequstForElement(sourceModel, contentTypeInfo, contextElementType, elementId, referenceIds);
            if (request == null)
            {
                return null;
            }

            Item response = request.apply();
            if (Soap.HasZeroFault(response.dom))
            {
                return null;
            }

            // Reads the response as a single item, unlike the multi-item loop in
            // GetElementsByRequest.
            if (response != null)
            {
                ElementInfoModel responseModel = new ElementInfoModel();
                responseModel.ParseFromAmlItem(response, sourceModel.ParentId);

                if (!CheckIfResponseIsCorrect(sourceModel, responseModel, request.getProperty("parent_reference_id")))
                {
                    return null;
                }

                this.FillElementParentId(sourceModel, responseModel, contentTypeInfo, contextElementType);
                this.FillProperties(sourceModel, contentTypeInfo, contextElementType, responseModel);

                // With a condition tree, relationships are filled only when a node matches this
                // element's reference id; without one they are filled unfiltered.
                if (conditionTree != null)
                {
                    var parentNode = conditionTree.FirstOrDefault(x => x.Id == responseModel.ReferenceId);
                    if (parentNode != null)
                    {
                        FillRelationships(sourceModel, responseModel, contentTypeInfo, parentNode);
                    }
                }
                else
                {
                    FillRelationships(sourceModel, responseModel, contentTypeInfo, null);
                }

                return responseModel;
            }

            return null;
        }

        /// <summary>
        /// Builds the get request for elements of the source model's type. It is filtered by
        /// document (source_id), by element id, and by an "in" list of reference ids, each only
        /// when given. It returns null when a parent id was given but that parent's reference id
        /// cannot be resolved.
        /// </summary>
        private Item GetItemRequstForElement(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, string elementId, string referenceIds)
        {
            Item requestItem = this.innovator.newItem(sourceModel.ElementType, "get");
            if (!string.IsNullOrEmpty(sourceModel.DocumentId))
            {
                requestItem.setProperty("source_id", sourceModel.DocumentId);
            }

            if (!string.IsNullOrEmpty(elementId))
            {
                requestItem.setID(elementId);
            }

            if (!string.IsNullOrEmpty(referenceIds))
            {
                requestItem.setProperty("reference_id", referenceIds);
                requestItem.setPropertyCondition("reference_id", "in");
            }

            // Limits returned columns to what ElementInfoModel.ParseFromAmlItem and
            // CheckIfResponseIsCorrect read.
            requestItem.setAttribute("select", "reference_id, sort_order, parent_reference_id,bound_item_id,bound_item_config_id,tracking_mode,resolution_mode, source_id");

            string parentReferenceId = string.Empty;
            if (!string.IsNullOrEmpty(sourceModel.ParentId))
            {
                parentReferenceId = this.GetParentReferenceId(sourceModel.ParentId, contentTypeInfo, contextElementType);
                if (string.IsNullOrEmpty(parentReferenceId))
                {
                    return null;
                }

                // Children are stored against the parent's reference id rather than its item id,
                // so the id is translated first.
                requestItem.setProperty("parent_reference_id", parentReferenceId);
            }

            return requestItem;
        }

        private void FillElementParentId(ElementInfoModel sourceModel, ElementInfoModel responseModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType)
        {
            // Resolves the parent item id only when the element has a parent reference and the
            // parse did not already set a parent id.
            if (!string.IsNullOrEmpty(responseModel.ParentReferenceId) && string.IsNullOrEmpty(responseModel.ParentId))
            {
                string parentItemId = this.GetParentItemIdByReference(responseModel.ParentReferenceId, contentTypeInfo, contextElementType);
                if (!string.IsNullOrEmpty(parentItemId))
                {
                    responseModel.ParentId = parentItemId;
                }
            }
        }

        /// <summary>
        /// Rejects a response whose document id differs from the requested one or whose parent
        /// reference differs from the one requested. Each check applies only when its filter was
        /// set, and both ignore case.
        /// </summary>
        private static bool CheckIfResponseIsCorrect(ElementInfoModel sourceModel, ElementInfoModel responseModel, string parentReferenceId)
        {
            if (!string.IsNullOrEmpty(sourceModel.DocumentId) && !string.Equals(responseModel.DocumentId, sourceModel.DocumentId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(parentReferenceId) && !string.Equals(responseModel.ParentReferenceId, parentReferenceId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        private void FillRelationships(ElementInfoModel sourceModel, ElementInfoModel responseModel, ContentTypeInfo contentTypeInfo, TreeNode node)
        {
            // The same child model objects are rewritten with each response element's ids, so they
            // describe the most recently processed parent.
            foreach (ElementInfoModel child in sourceModel.Relationships)
            {
                child.ParentId = responseModel.ElementId;
                child.ParentReferenceId = responseModel.ReferenceId;
                child.DocumentId = responseModel.DocumentId;
                ContentElementType contextElementType = contentTypeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Name, child.ElementType, StringComparison.OrdinalIgnoreCase));
                // Recurses: the child's own relationships are filled in turn, to the depth of the
                // nested relationships in the request.
                List<ElementInfoModel> elements = GetElementsByRequest(child, contentTypeInfo, contextElementType, node);
                if (elements != null)
                {
                    foreach (ElementInfoModel element in elements)
                    {
                        responseModel.Relationships.Add(element);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a get request on the document item that selects only id and carries one
        /// relationship request per property type. It applies the request and turns the returned
        /// relationships into property models. When the source model names no properties, every
        /// property type from the element type metadata is used. Properties that the response does
        /// not return are recorded as access denied.
        /// </summary>
        private void FillProperties(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, ElementInfoModel responseModel)
        {
            Item documentRequest = this.GetDocumentRequestItem(contentTypeInfo.LinkedItemType.Name, null);
            documentRequest.setAttribute("id", responseModel.DocumentId);
            documentRequest.setAttribute("select", "id");
            string referenceId = responseModel.ReferenceId;

            Item properties = this.GetPropertiesForElement(sourceModel, referenceId, documentRequest, contextElementType);

            if (properties == null)
            {
                // A null result means the element type declares no property types and none were
                // requested, so the element gets no properties.
                return;
            }

            if (sourceModel.Properties.Count > 0)
            {
                ParsePropertiesFromSourceModel(sourceModel, properties, referenceId, responseModel);
            }
            else
            {
                ParsePropertiesFromMetadata(contextElementType, properties, responseModel);
            }
        }

        private static void ParsePropertiesFromSourceModel(ElementInfoModel sourceModel, Item responseProperties, string elementReferenceId, ElementInfoModel responseModel)
        {
            foreach (PropertyInfoModel property in sourceModel.Properties)
            {
                PropertyInfoModel propertyFromResponse = GetPropertyByType(property.TypeName, responseProperties);
                if (propertyFromResponse != null)
                {
                    // A property returned for a different element reference is skipped and is not
                    // marked access denied.
                    if (propertyFromResponse.ElementReferenceId == elementReferenceId)
                    {
                        responseModel.Properties.Add(propertyFromResponse);
                    }

                    continue;
                }

                // A requested property missing from the response is taken to be hidden and is
                // added with AccessDenied set, keeping the requested name.
                propertyFromResponse = CreateAccessDeniedProperty(property.TypeName, property.Name);
                responseModel.Properties.Add(propertyFromResponse);
            }
        }

        private static void ParsePropertiesFromMetadata(ContentElementType contextElementType, Item responseProperties, ElementInfoModel responseModel)
        {
            foreach (ContentElementPropertyType propertyType in contextElementType.ContentElementPropertyTypes)
            {
                PropertyInfoModel newProperty = GetPropertyByType(propertyType.Name, responseProperties);
                if (newProperty != null)
                {
                    responseModel.Properties.Add(newProperty);
                }
                else
                {
                    // The name is the type name with spaces turned into underscores, so "Cell
                    // Text" becomes "Cell_Text".
                    newProperty = CreateAccessDeniedProperty(propertyType.Name, propertyType.Name.Replace(' ', '_'));
                    responseModel.Properties.Add(newProperty);
                }
            }
        }

        private static PropertyInfoModel CreateAccessDeniedProperty(string typeName, string name)
        {
            return new PropertyInfoModel()
            {
                TypeName = typeName,
                Name = name,
                AccessDenied = true
            };
        }

        /// <summary>
        /// Returns the first response item whose type matches the name, ignoring case, parsed into
        /// a model; it returns null when none does.
        /// </summary>
        private static PropertyInfoModel GetPropertyByType(string typeName, Item responseProperties)
        {
            for (int i = 0; i < responseProperties.getItemCount(); i++)
            {
                Item responseProperty = responseProperties.getItemByIndex(i);
                if (string.Equals(responseProperty.getType(), typeName, StringComparison.OrdinalIgnoreCase))
                {
                    PropertyInfoModel property = new PropertyInfoModel();
                    property.ParseFromAml(responseProperty);
                    return property;
                }
            }

            return null;
        }

        private string GetParentReferenceId(string parentId, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType)
        {
            // The parent element type is the one whose Id equals the context element type's
            // ParentId.
            ContentElementType parentType = contentTypeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Id, contextElementType.ParentId, StringComparison.OrdinalIgnoreCase));
            if (parentType != null)
            {
                Item parentItemRequest = this.innovator.newItem(parentType.Name, "get");
                parentItemRequest.setAttribute("id", parentId);
                parentItemRequest.setAttribute("select", "reference_id");
                Item parentItemResponse = parentItemRequest.apply();
                // A value is returned only for exactly one matching parent; an error, no match or
                // several matches give null.
                if (parentItemResponse != null && !parentItemResponse.isError() && parentItemResponse.getItemCount() == 1)
                {
                    return parentItemResponse.getItemByIndex(0).getProperty("reference_id");
                }
            }

            return null;
        }

        private string GetParentItemIdByReference(string parentReferenceId, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType)
        {
            // Inverse of GetParentReferenceId: it finds the parent item whose reference_id matches
            // and returns its item id, again only for exactly one hit.
            ContentElementType parentType = contentTypeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Id, contextElementType.ParentId, StringComparison.OrdinalIgnoreCase));
            if (parentType != null)
            {
                Item parentItemRequest = this.innovator.newItem(parentType.Name, "get");
                parentItemRequest.setAttribute("select", "id");
                parentItemRequest.setProperty("reference_id", parentReferenceId);
                Item parentItemResponse = parentItemRequest.apply();
                if (parentItemResponse != null && !parentItemResponse.isError() && parentItemResponse.getItemCount() == 1)
                {
                    return parentItemResponse.getItemByIndex(0).getID();
                }
            }

            return null;
        }

        private Item GetPropertiesForElement(ElementInfoModel sourceModel, string elementReferenceId, Item requestDocumentItem, ContentElementType contextElementType)
        {
            if (sourceModel.Properties.Count > 0)
            {
                foreach (PropertyInfoModel property in sourceModel.Properties)
                {
                    // Every property request is filtered by the same element reference id, so only
                    // this element's values come back.
                    AddRequestOnPropertyIntoItem(property.TypeName, elementReferenceId, requestDocumentItem);
                }
            }
            else
            {
                if (contextElementType.ContentElementPropertyTypes.Count == 0)
                {
                    return null;
                }

                foreach (ContentElementPropertyType propertyType in contextElementType.ContentElementPropertyTypes)
                {
                    AddRequestOnPropertyIntoItem(propertyType.Name, elementReferenceId, requestDocumentItem);
                }
            }

            Item response = requestDocumentItem.apply();
            // The property values are read from the relationships of the document returned by the
            // request.
            return response.getRelationships();
        }

        private void AddRequestOnPropertyIntoItem(string propertyName, string elementReferenceId, Item sourceRequest)
        {
            Item propertyParameterRequest = this.innovator.newItem(propertyName, "get");
            propertyParameterRequest.setProperty("element_reference_id", elementReferenceId);
            propertyParameterRequest.setAttribute("select", "cmf_style, permission_id, value, element_reference_id");
            sourceRequest.addRelationship(propertyParameterRequest);
        }

        private Item GetDocumentRequestItem(string documentType, string documentId)
        {
            Item documentRequestItem = this.innovator.newItem(documentType, "get");
            if (!string.IsNullOrEmpty(documentId))
            {
                documentRequestItem.setID(documentId);
            }

            return documentRequestItem;
        }
    }
}
