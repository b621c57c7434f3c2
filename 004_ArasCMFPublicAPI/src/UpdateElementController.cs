/*
 * Updates one or more content elements of a document from an incoming API item. The item is parsed
 * once into an element model, its document id is checked, and the content type and element
 * metadata are loaded from the cache. Each id from "id" or "idlist" is then handled in turn: the
 * current element is fetched with cmf_getElement, read-only bound properties are checked, and a
 * document "update" is built with binding and property relationships and applied. Both metadata
 * fields must be set before the loop reads them, and the loop stops at the first failing id by
 * throwing. Per-element responses are merged into one AML result.
 */
namespace Aras.CMF.PublicAPI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Aras.CMF.PublicAPI.Models;
    using Aras.IOM;
    using Aras.Server.Core;
    using System.Globalization;

    /// <summary>
    /// Public API call "UpdateElement/UpdateElements". Implements juncture from IOM.Item
    /// to our internal model, validates findings on being compliant with schema and runs
    /// actions to modify content.
    /// </summary>
    internal class UpdateElementController : IActionController
    {
        private readonly IInnovatorContext innovator;
        private readonly IContentTypeCache cache;
        /// <summary>
        /// Set by InitMetadataFromCache at the start of every ProcessAction call, so a reused
        /// controller instance overwrites it on each call.
        /// </summary>
        private ContentTypeInfo contentTypeMetadata;
        /// <summary>
        /// Metadata for the element type named in the request, matched by name ignoring case;
        /// binding checks and property lookups read it.
        /// </summary>
        private ContentElementType elementMetadata;
        private readonly IExceptionModule exceptionModule;

        internal UpdateElementController(IInnovatorContext innovator, IExceptionModule exceptionModule, IContentTypeCache cache)
        {
            this.innovator = innovator;
            this.cache = cache;
            this.exceptionModule = exceptionModule;
        }

        public Item ProcessAction(Item sourceItem)
        {
            this.CheckInputDataOnNull(sourceItem);

            // Ids are validated before the body is parsed, so an item with neither or both id
            // attributes fails before any metadata work.
            var idList = this.GetIdlist(sourceItem);
            var sourceElementInfo = this.LoadElementInfo(sourceItem);

            this.InitMetadataFromCache(sourceElementInfo);
            var allResults = new List<Item>();
            foreach(var id in idList)
            {
                // The same parsed model is reused for every id: only ElementId changes, so each
                // listed element gets the same property values, binding and style.
                sourceElementInfo.ElementId = id;
                var existingElement = this.GetExistingElement(sourceElementInfo);
                if (existingElement == null)
                {
                    throw exceptionModule.GetDocumentNotHaveElementException(sourceElementInfo.DocumentId, sourceElementInfo.ElementType, sourceElementInfo.ElementId);
                }

                this.CheckOnReadOnlyProperties(sourceElementInfo, existingElement);
                // A new document update item is built for each id, so each element's changes are
                // applied by their own call rather than as one combined request.
                var requestItem = this.GetDocumentRequestItem(this.contentTypeMetadata.LinkedItemType.Name, sourceElementInfo.DocumentId);
                this.FillBindings(requestItem, sourceElementInfo, existingElement);
                this.FillProperties(requestItem, sourceElementInfo, existingElement);
                // Bindings are filled before properties so that FillProperties can find a
                // relationship FillBindings already added for the same property and overwrite its
                // value instead of adding a second one.
                var responseItem = requestItem.apply();
                if (!responseItem.isError())
                {
                    var result = this.GenerateResponseItem(sourceElementInfo);
                    allResults.Add(result);
                }
                else
                {
                    throw new ItemErrorException(responseItem);
                }
            }

            // Each loop pass either adds a result or throws, so after a normal loop the list holds
            // one item per id, in the order of the id list.
            return this.GetResultItem(allResults, sourceElementInfo);
        }

        /// <summary>
        /// Joins the XML of each result item inside one AML root and loads it into a new item, so
        /// callers get a single item that contains every updated element.
        /// </summary>
        private Item GetResultItem(List<Item> results, ElementInfoModel sourceModel)
        {
            if (results == null || results.Count == 0)
            {
                return exceptionModule.GetNotFoundItem(sourceModel.ElementType, sourceModel.SourceItem);
            }

            var aml = string.Empty;
            foreach(var result in results)
            {
                aml += result.node.OuterXml;
            }

            var item = this.innovator.newItem();
            item.loadAML($"<AML>{aml}</AML>");
            return item;
        }

        private Item GenerateResponseItem(ElementInfoModel parsedData)
        {
            // When the request asks for the item back ("1"), the element is fetched again to
            // return its state after the update; any other value returns only its type and id.
            if (!string.IsNullOrEmpty(parsedData.DoGetItem) && parsedData.DoGetItem == "1")
            {
                var param = this.innovator.newItem(parsedData.ElementType, "cmf_getElement");
                param.setID(parsedData.ElementId);
                var response = param.apply();
                // An empty fetch result falls back to the bare type-and-id item, so the caller
                // still gets one entry for this element.
                if (response.isEmpty())
                {
                    return GetEmpyElementItem(parsedData);
                }

                return response;
            }

            return GetEmpyElementItem(parsedData);
        }


        /// <summary>
        /// Builds an item with only the element type and id set, used as the minimal response for
        /// an updated element.
        /// </summary>
        private Item GetEmpyElementItem(ElementInfoModel parsedData)
        {
            var item = this.innovator.newItem(parsedData.ElementType);
            item.setID(parsedData.ElementId);
            return item;
        }

        /// <summary>
        /// Exactly one of "id" and "idlist" must be present; for example an idlist of "a, b" yields
        /// ["a", "b"] after trimming, and a single id yields a one-entry array.
        /// </summary>
        private string[] GetIdlist(Item sourceItem)
        {
            var id = sourceItem.getAttribute("id");
            var idlist = sourceItem.getAttribute("idlist");
            if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(idlist))
            {
                throw exceptionModule.GetIdAttributeShouldBeSpecifiedException();
            }

            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(idlist))
            {
                throw exceptionModule.GetMultiIdException();
            }

            if (!string.IsNullOrEmpty(id))
            {
                return new string[]
                {
                    id.Trim()
                };
            }
 
            return idlist.Split(',').Select(x => x.Trim()).ToArray();
        }

        /// <summary>
        /// Returns null when the element cannot be fetched; ProcessAction turns that null into a
        /// "document does not have element" exception.
        /// </summary>
        private ElementInfoModel GetExistingElement(ElementInfoModel sourceElementInfo)
        {
            return GetCmfElement(sourceElementInfo);
        }

        private ElementInfoModel GetCmfElement(ElementInfoModel sourceElementInfo)
        {
            var getParams = this.innovator.newItem(sourceElementInfo.ElementType, "cmf_getElement");
            getParams.setID(sourceElementInfo.ElementId);
            // Only an error response counts as not found; otherwise the response is parsed into a
            // model whose Properties carry ids, values and access flags for later matching.
            var responseItem = getParams.apply();
            if (responseItem.isError())
            {
                return null;
            }

            var item = new ElementInfoModel(this.cache);
            item.ParseFromApiItem(responseItem);
            return item;
        }

        /// <summary>
        /// Only the first binding type of the element is considered. With a bound id supplied, the
        /// bound item is fetched and must resolve to exactly one item, otherwise a not-found
        /// exception is thrown. Each bound reference property value is copied into an update of the
        /// matching element property. If no binding type exists, a supplied bound id is ignored. A
        /// required binding with no bound id throws.
        /// </summary>
        private void FillBindings(Item containerItem, ElementInfoModel parsedData, ElementInfoModel existingElement)
        {
            var contentElementBindingType = this.elementMetadata.ContentElementBindingTypes.FirstOrDefault();
            if (!string.IsNullOrEmpty(parsedData.BoundElementId) && contentElementBindingType != null)
            {
                var boundItem = this.GetBoundItem(contentElementBindingType, parsedData);
                if (boundItem != null && !boundItem.isError() && boundItem.getItemCount() == 1)
                {
                    boundItem = boundItem.getItemByIndex(0);
                    foreach (var bindingProperty in contentElementBindingType.ContentElementPropertyBindingTypes)
                    {
                        var referenceProperty = this.cache.GetPropertyInfoByIdFromCache(
                            contentElementBindingType.ReferenceType.Id,
                            bindingProperty.ReferenceTypePropertyId);
                        if (referenceProperty != null)
                        {
                            // Property bindings whose reference property is not in the cache are
                            // skipped, so their element property is left unchanged.
                            var boundItemValue = boundItem.getProperty(referenceProperty.Name);
                            var propertyMetadata = this.elementMetadata.ContentElementPropertyTypes.FirstOrDefault(
                                x => string.Equals(x.Id, bindingProperty.PropertyId, StringComparison.OrdinalIgnoreCase));
                            var item = this.innovator.newItem(propertyMetadata.Name, "update");
                            item.setProperty("value", boundItemValue);
                            var existingElementProperty = existingElement.Properties.FirstOrDefault(x => string.Equals(x.TypeName, propertyMetadata.Name, StringComparison.OrdinalIgnoreCase));
                            // The copied value is only sent when the element already has that
                            // property and it is readable; otherwise this binding property is
                            // silently skipped.
                            if (existingElementProperty != null && !existingElementProperty.AccessDenied)
                            {
                                item.setID(existingElementProperty.Id);
                                containerItem.addRelationship(item);
                            }
                        }
                    }

                    // The element itself is updated to point at the bound item by both its id and
                    // its config_id, which is why GetBoundItem always selects config_id.
                    var rootItem = this.innovator.newItem(parsedData.ElementType, "update");
                    rootItem.setID(parsedData.ElementId);
                    rootItem.setProperty("bound_item_id", boundItem.getID());
                    rootItem.setProperty("bound_item_config_id", boundItem.getProperty("config_id"));
                    containerItem.addRelationship(rootItem);
                }
                else
                {
                    throw exceptionModule.GetBoundItemNotFoundException(parsedData.BoundElementId);
                }
            }
            else if (contentElementBindingType != null && contentElementBindingType.ReferenceRequired && string.IsNullOrEmpty(parsedData.BoundElementId))
            {
                throw exceptionModule.GetItemPropertyIsRequired("bound_item_id");
            }
        }

        /// <summary>
        /// Fetches the bound item by id, selecting config_id plus every reference property known to
        /// the cache; for example two bound properties named p1 and p2 give "config_id,p1,p2".
        /// </summary>
        private Item GetBoundItem(ContentElementBindingType binding, ElementInfoModel parsedData)
        {
            var boundItem = this.innovator.newItem(binding.ReferenceType.Name, "get");
            var properties = "config_id";
            foreach (var bindingProperty in binding.ContentElementPropertyBindingTypes)
            {
                var boundProperty = this.cache.GetPropertyInfoByIdFromCache(binding.ReferenceType.Id, bindingProperty.ReferenceTypePropertyId);
                if (boundProperty != null)
                {
                    properties += "," + boundProperty.Name;
                }
            }

            boundItem.setAttribute("select", properties);
            boundItem.setID(parsedData.BoundElementId);
            return boundItem.apply();
        }

        /// <summary>
        /// Incoming properties are matched to the existing element by name ignoring case; a
        /// property the element lacks is skipped without error, and an unreadable one throws a
        /// permission exception.
        /// </summary>
        private void FillProperties(Item containerItem, ElementInfoModel parsedData, ElementInfoModel existingElement)
        {
            foreach (var property in parsedData.Properties)
            {
                var existingProperty = existingElement.Properties.FirstOrDefault(x => string.Equals(x.Name, property.Name, StringComparison.OrdinalIgnoreCase));
                if (existingProperty != null)
                {
                    if (existingProperty.AccessDenied)
                    {
                        throw exceptionModule.GetInsuficientPermissionException(PermissionType.Read, existingProperty.TypeName, new List<string>());
                    }

                    // Reuses a relationship already added for the same property type and id, such
                    // as one added by FillBindings, so user values replace bound values.
                    var existingPropertyItem = GetPropertyItem(containerItem, existingProperty.TypeName, existingProperty.Id);
                    var propertyItem = existingPropertyItem ??
                                       this.innovator.newItem(property.TypeName, "update");
                    propertyItem.setProperty("value", property.Value);
                    if (property.IsNull)
                    {
                        // A null value is sent with an is_null attribute of "1" so the update
                        // clears the stored value.
                        propertyItem.setPropertyAttribute("value", "is_null", "1");
                    }

                    propertyItem.setID(existingProperty.Id);
                    this.FillPropertyStyle(property, propertyItem);
                    if (existingPropertyItem == null)
                    {
                        containerItem.addRelationship(propertyItem);
                    }
                }
            }
        }

       

        private void FillPropertyStyle(PropertyInfoModel property, Item propertyItem)
        {
            if (property.Style != null)
            {
                if (property.Style.Length != 0)
                {
                    PropertyInfoModel.CheckStyleFormat(this.innovator.newItem(), property.Style, property.Name, this.exceptionModule);
                }

                propertyItem.setProperty("cmf_style", property.Style);
            }
        }

        /// <summary>
        /// Searches the whole request for an Item of the given type whose id matches and returns
        /// the first match, or null when none exists.
        /// </summary>
        private static Item GetPropertyItem(Item containerItem, string propertyName, string propertyId)
        {
            var xpath = string.Format(CultureInfo.InvariantCulture, "//Item[@type=\"{0}\" and id=\"{1}\"]", propertyName, propertyId);
            var items = containerItem.getItemsByXPath(xpath);
            if (items != null && !items.isEmpty() && items.getItemCount() > 0)
            {
                return items.getItemByIndex(0);
            }

            return null;
        }

        /// <summary>
        /// Read-only bound properties may only be sent when the element is not yet bound. Once
        /// BoundElementId is set, any supplied value for a read-only property of the first binding
        /// type goes to CheckReadOnlyPropertyWhichAlreadySet.
        /// </summary>
        private void CheckOnReadOnlyProperties(ElementInfoModel elementInfo, ElementInfoModel existingElement)
        {
            if (this.elementMetadata.ContentElementBindingTypes.Count > 0)
            {
                var readOnlyPropertyBindingItemTypes = this.elementMetadata.ContentElementBindingTypes.FirstOrDefault().ContentElementPropertyBindingTypes
                    .Where(x => x.ReadOnly).ToList();

                foreach (var readOnlyProperty in readOnlyPropertyBindingItemTypes)
                {
                    var readOnlyPropertyItemType = this.elementMetadata.ContentElementPropertyTypes
                        .FirstOrDefault(x => string.Equals(x.Id, readOnlyProperty.PropertyId, StringComparison.OrdinalIgnoreCase));
                    if (readOnlyPropertyItemType != null)
                    {
                        var runtimeValueSettedByUser = elementInfo.Properties
                            .Where(x => string.Equals(x.TypeName, readOnlyPropertyItemType.Name, StringComparison.OrdinalIgnoreCase))
                            .ToList();
                        if (runtimeValueSettedByUser.Count > 0 && !string.IsNullOrEmpty(existingElement.BoundElementId))
                        {
                            this.CheckReadOnlyPropertyWhichAlreadySet(runtimeValueSettedByUser, elementInfo, existingElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A supplied read-only property without a style always throws. With a style it passes only
        /// when its value equals the stored value exactly (ordinal), allowing a style-only change.
        /// A missing or unreadable stored property also passes.
        /// </summary>
        private void CheckReadOnlyPropertyWhichAlreadySet(List<PropertyInfoModel> propertiesWhichSet, ElementInfoModel elementInfo, ElementInfoModel existingElement)
        {
            foreach (var property in propertiesWhichSet)
            {
                if (property.Style != null)
                {
                    var existingProperty = existingElement.Properties.FirstOrDefault(x => string.Equals(x.TypeName, property.TypeName, StringComparison.OrdinalIgnoreCase));
                    if (existingProperty != null && !existingProperty.AccessDenied && !string.Equals(existingProperty.Value, property.Value, StringComparison.Ordinal))
                    {
                        throw exceptionModule.GetPropertyIsReadOnlyException(property.Name, elementInfo.ElementType, elementInfo.ElementId);
                    }
                }
                else
                {
                    throw exceptionModule.GetPropertyIsReadOnlyException(property.Name, elementInfo.ElementType, elementInfo.ElementId);
                }
            }
        }

        private Item GetDocumentRequestItem(string documentType, string documentId)
        {
            var result = this.innovator.newItem(documentType, "update");
            // The document id is only set when present; LoadElementInfo has already rejected an
            // empty one for this controller's calls.
            if (!string.IsNullOrEmpty(documentId))
            {
                result.setID(documentId);
            }

            return result;
        }

        private void CheckInputDataOnNull(Item item)
        {
            if (item == null)
            {
                throw exceptionModule.GetSourceItemIsNullException(item);
            }
        }

        /// <summary>
        /// Parses the raw item with the cache-aware model, then rejects a missing or malformed
        /// document_id before any metadata lookup or fetch happens.
        /// </summary>
        private ElementInfoModel LoadElementInfo(Item sourceItem)
        {
            var sourceElementInfo = new ElementInfoModel(this.cache);
            sourceElementInfo.ParseFromApiItem(sourceItem);
            this.CheckOnValidDocumentId(sourceElementInfo.DocumentId);
            return sourceElementInfo;
        }

        /// <summary>
        /// The content type is looked up by the element type name, then the matching element entry
        /// within it is taken by name ignoring case; both results are stored for the rest of the
        /// call.
        /// </summary>
        private void InitMetadataFromCache(ElementInfoModel parsedData)
        {
            var typeMetadata = this.cache.GetContentTypeInfo(parsedData.ElementType);
            this.contentTypeMetadata = typeMetadata;
            var elementMetadata = typeMetadata.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Name, parsedData.ElementType, StringComparison.OrdinalIgnoreCase));
            this.elementMetadata = elementMetadata;
        }

        /// <summary>
        /// Missing document_id raises a required-property error; a value that fails the GuidModule
        /// id check raises an invalid-value error.
        /// </summary>
        private void CheckOnValidDocumentId(string documentId)
        {
            if (string.IsNullOrEmpty(documentId))
            {
                throw exceptionModule.GetItemPropertyIsRequired("document_id");
            }

            if (!GuidModule.IsIdValid(documentId, false))
            {
                throw exceptionModule.GetItemPropertyHasInvalidValue("document_id");
            }
        }
    }
}
