/*
 * Adds one content element to a document from an API request item. It parses the request into an
 * ElementInfoModel, resolves the element type's metadata from the content type cache, and builds
 * an AML "add" item for the element plus one "add" item per property type. The parent link, sort
 * order and bound-item data are resolved with extra get requests before the AML is built, and
 * bound-item values can fill properties the request leaves out. The element and its properties go
 * to the server in a single applyAML call. The reply is reduced to either the full parsed element
 * or just its id.
 */
namespace Aras.CMF.PublicAPI
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using Aras.CMF.PublicAPI.Models;
  using Aras.IOM;
  using Aras.Server.Core;

  internal class AddElementController : IActionController
  {
    private readonly IInnovatorContext innovator;
    private readonly ICallContextInternal callContext;
    private readonly IContentTypeCache cache;
    /// <summary>
    /// Per-request state: both metadata fields are overwritten by InitMetadataFromCache and then
    /// read by the fill steps and GetAllInputProperties, so they hold only the last request
    /// processed by this instance.
    /// </summary>
    private ContentTypeInfo contentTypeMetadata;
    private ContentElementType elementMetadata;
    private readonly IExceptionModule exceptionModule;

    internal AddElementController(
      IInnovatorContext innovator,
      ICallContextInternal callContext,
      IExceptionModule exceptionModule,
      IContentTypeCache cache)
    {
      this.innovator = innovator;
      this.callContext = callContext;
      this.cache = cache;
      this.exceptionModule = exceptionModule;
    }

    /// <summary>
    /// The step order matters: metadata must load before any fill step reads it, FillParentElement
    /// stores the ParentReferenceId that FillSortOrder queries by, and FillBindings fills the
    /// BoundProperties that GetAllInputProperties falls back to.
    /// </summary>
    public Item ProcessAction(Item sourceItem)
    {
      this.CheckInputDataOnNull(sourceItem);
      var parsedData = this.LoadElementInfo(sourceItem);
      this.InitMetadataFromCache(parsedData);
      var cmfElement = this.CreateItemAndFillBasicProperties(sourceItem, parsedData);
      this.FillParentElement(cmfElement, parsedData);                       // parent_reference_id property and parametrs
      this.FillSortOrder(cmfElement, parsedData);                           // sort_order propertyand 
      this.FillBindings(cmfElement, parsedData);                            // bound_item_id, bound_item_config_id property and cmf_element_property
      var properties = this.GetAllInputProperties(parsedData, sourceItem);  // copying property from request and styles, 
      var aml = GenerateAml(cmfElement, properties);
      var response = this.innovator.applyAML(aml);
      return this.GenerateResponse(response, parsedData);
    }

    private void CheckInputDataOnNull(Item item)
    {
      if (item == null)
      {
        throw this.exceptionModule.GetSourceItemIsNullException(item);
      }
    }

    /// <summary>
    /// An error reply is passed back unchanged. With doGetItem set to "1", the reply is parsed into
    /// a full element model. Otherwise the reply must hold exactly one item of the element type,
    /// and only its id is returned on a fresh item; any other count returns null.
    /// </summary>
    private Item GenerateResponse(Item response, ElementInfoModel parsedData)
    {
      if (response.isError())
      {
        return response;
      }
      else if (!string.IsNullOrEmpty(parsedData.DoGetItem) && parsedData.DoGetItem == "1")
      {
        var responseModel = new ElementInfoModel();
        responseModel.ParseFromAmlItem(response, parsedData, this.elementMetadata);
        return responseModel.ConvertIntoItem(this.innovator);
      }
      else
      {
        var resultseElements = response.getItemsByXPath($"//Item[@type=\"{parsedData.ElementType}\"]");
        if (resultseElements.getItemCount() == 1)
        {
          resultseElements = resultseElements.getItemByIndex(0);
          var resultItem = this.innovator.newItem(parsedData.ElementType);
          resultItem.setAttribute("id", resultseElements.getAttribute("id"));
          return resultItem;
        }

        return null;
      }
    }

    /// <summary>
    /// The document id is checked only after ParseFromApiItem has extracted it, and an empty or
    /// malformed id throws before any server call is made.
    /// </summary>
    private ElementInfoModel LoadElementInfo(Item sourceItem)
    {
      var parsedData = new ElementInfoModel();
      parsedData.ParseFromApiItem(sourceItem);
      this.CheckOnValidDocumentId(parsedData.DocumentId);
      return parsedData;
    }

    private void InitMetadataFromCache(ElementInfoModel parsedData)
    {
      // An element type that the cache doesn't know is rejected with an ArgumentException before
      // any state is set.
      var contentTypeInfo = this.cache.GetContentTypeInfo(parsedData.ElementType);
      if (contentTypeInfo == null)
      {
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Current action cannot be executed with type \"{0}\"", parsedData.ElementType));
      }

      this.contentTypeMetadata = contentTypeInfo;

      // The element type's own entry is matched by name, ignoring case, inside the content type's
      // element list.
      var elementType = contentTypeInfo.ContentElementTypes
        .FirstOrDefault(x => string.Equals(x.Name, parsedData.ElementType, StringComparison.OrdinalIgnoreCase));

      this.elementMetadata = elementType;
    }

    private Item CreateItemAndFillBasicProperties(Item sourceItem, ElementInfoModel parsedData)
    {
      // A fresh reference_id is generated on each call and stored on parsedData, where
      // GetAllInputProperties reads it as each property's element_reference_id.
      var referenceId = this.callContext.Guid.NewId();
      parsedData.ReferenceId = referenceId;
      // doGetItem is read here from the raw request and later decides the shape of the response in
      // GenerateResponse.
      parsedData.DoGetItem = sourceItem.getAttribute("doGetItem");

      var addItem = this.innovator.newItem(parsedData.ElementType, "add");
      addItem.setProperty("source_id", parsedData.DocumentId);
      addItem.setProperty("reference_id", referenceId);

      // A caller-supplied element id is set as the item's id attribute only when it is non-empty.
      if (!string.IsNullOrEmpty(parsedData.ElementId))
      {
        addItem.setAttribute("id", parsedData.ElementId);
      }

      return addItem;
    }

    /// <summary>
    /// The element node comes first, followed by the property nodes, all wrapped in one AML root so
    /// that applyAML processes them as a single request.
    /// </summary>
    private static string GenerateAml(Item cmfElement, List<Item> properties)
    {
      var fullAml = string.Empty;
      fullAml += cmfElement.node.OuterXml;
      foreach (var property in properties)
      {
        fullAml += property.node.OuterXml;
      }

      return "<AML>" + fullAml + "</AML>";
    }

    /// <summary>
    /// Only the first binding type of the element is honoured. With a bound id, the bound item is
    /// fetched selecting config_id plus every mapped property name the cache resolves, e.g.
    /// "config_id,name,description". Its config_id is stored on the element, and each non-empty
    /// mapped value goes into BoundProperties keyed by the element property id. A missing bound id
    /// throws only when the binding marks the reference as required.
    /// </summary>
    private void FillBindings(Item cmfElement, ElementInfoModel parsedData)
    {
      var bindingRule = this.elementMetadata.ContentElementBindingTypes.FirstOrDefault();

      if (!string.IsNullOrEmpty(parsedData.BoundElementId) && bindingRule != null)
      {
        cmfElement.setProperty("bound_item_id", parsedData.BoundElementId);
        var getCBItem = this.innovator.newItem(bindingRule.ReferenceType.Name, "get");
        var getCBItemPropertyList = "config_id";

        foreach (var ctn in bindingRule.ContentElementPropertyBindingTypes)
        {
          var cbProperty = this.cache.GetPropertyInfoByIdFromCache(bindingRule.ReferenceType.Id, ctn.ReferenceTypePropertyId);
          if (cbProperty != null)
          {
            getCBItemPropertyList = getCBItemPropertyList + "," + cbProperty.Name;
          }
        }

        getCBItem.setAttribute("select", getCBItemPropertyList);
        getCBItem.setID(parsedData.BoundElementId);
        var resultItem = getCBItem.apply();
        // Anything other than exactly one result, including an error reply, throws the
        // bound-item-not-found exception.
        if (resultItem != null && !resultItem.isError() && resultItem.getItemCount() == 1)
        {
          resultItem = resultItem.getItemByIndex(0);
          var boundItemConfigId = resultItem.getProperty("config_id");
          cmfElement.setProperty("bound_item_config_id", boundItemConfigId);
          foreach (var bindingProperty in bindingRule.ContentElementPropertyBindingTypes)
          {
            var cbProperty = this.cache.GetPropertyInfoByIdFromCache(bindingRule.ReferenceType.Id, bindingProperty.ReferenceTypePropertyId);
            if (cbProperty != null)
            {
              var propertyValue = resultItem.getProperty(cbProperty.Name);
              // Empty values are not stored, so GetAllInputProperties sets such a property's value
              // to null instead.
              if (!string.IsNullOrEmpty(propertyValue))
              {
                parsedData.BoundProperties.Add(bindingProperty.PropertyId, propertyValue);
              }
            }
          }
        }
        else
        {
          throw this.exceptionModule.GetBoundItemNotFoundException(parsedData.BoundElementId);
        }
      }
      else if (bindingRule != null && bindingRule.ReferenceRequired && string.IsNullOrEmpty(parsedData.BoundElementId))
      {
        throw this.exceptionModule.GetItemPropertyIsRequired("bound_item_id");
      }
    }

    /// <summary>
    /// A parent id in the request is turned into the parent's reference_id, which the element
    /// stores as parent_reference_id. Without a parent id, an element type that declares a parent
    /// type throws, because the parent is required.
    /// </summary>
    private void FillParentElement(Item cmfElement, ElementInfoModel parsedData)
    {
      if (!string.IsNullOrEmpty(parsedData.ParentId))
      {
        var parantReferenceId = this.GetParentReferenceId(parsedData);
        parsedData.ParentReferenceId = parantReferenceId;
        cmfElement.setProperty("parent_reference_id", parantReferenceId);
      }
      else if (!string.IsNullOrEmpty(this.elementMetadata.ParentId))
      {
        throw this.exceptionModule.GetItemPropertyIsRequired("parent_element_id");
      }
    }

    /// <summary>
    /// An explicit sort order from the request wins. Otherwise one is computed only when the
    /// element has a parent, and a root element without a sort order gets none.
    /// </summary>
    private void FillSortOrder(Item cmfElement, ElementInfoModel parsedData)
    {
      if (!string.IsNullOrEmpty(parsedData.ElementSortOrder))
      {
        cmfElement.setProperty("sort_order", parsedData.ElementSortOrder);
      }
      else if (!string.IsNullOrEmpty(parsedData.ParentId))
      {
        var sortNumber = this.GetSortOrderForElement(parsedData);
        cmfElement.setProperty("sort_order", sortNumber);
      }
    }

    /// <summary>
    /// Queries all elements of this type under the same parent_reference_id and returns the largest
    /// parsed sort_order plus 128; for example, existing values 128 and 384 give 512. No siblings
    /// yield 0 + 128 = "128", and the same "128" is returned when the parent element type isn't
    /// found or the query returns an error.
    /// </summary>
    private string GetSortOrderForElement(ElementInfoModel elementInfo)
    {
      var parentElementMetadata = this.contentTypeMetadata.ContentElementTypes
        .FirstOrDefault(x => string.Equals(x.Id, this.elementMetadata.ParentId, StringComparison.OrdinalIgnoreCase));

      if (parentElementMetadata != null)
      {
        var getSortOrder = this.innovator.newItem(elementInfo.ElementType, "get");
        getSortOrder.setAttribute("select", "sort_order");
        getSortOrder.setProperty("parent_reference_id", elementInfo.ParentReferenceId);
        var sortOrderValues = getSortOrder.apply();
        if (sortOrderValues != null && !sortOrderValues.isError())
        {
          var maxValue = 0;
          for (var i = 0; i < sortOrderValues.getItemCount(); i++)
          {
            var sortOrder = sortOrderValues.getItemByIndex(i).getProperty("sort_order");
            if (!string.IsNullOrEmpty(sortOrder))
            {
              // Values are parsed with the invariant culture, and a non-numeric sort_order makes
              // int.Parse throw.
              var intSortOrder = int.Parse(sortOrder, CultureInfo.InvariantCulture);
              if (intSortOrder > maxValue)
              {
                maxValue = intSortOrder;
              }
            }
          }

          maxValue += 128;
          return maxValue.ToString(CultureInfo.InvariantCulture);
        }
      }

      return "128";
    }

    /// <summary>
    /// Resolves the parent's element type from elementMetadata.ParentId, fetches the parent by its
    /// id selecting reference_id, and returns that value when exactly one item comes back. An error
    /// reply throws the document-has-no-such-element exception; an unknown parent type or a result
    /// count other than one returns null.
    /// </summary>
    private string GetParentReferenceId(ElementInfoModel elementInfo)
    {
      var parentElementMetadata = this.contentTypeMetadata.ContentElementTypes
        .FirstOrDefault(x => string.Equals(x.Id, this.elementMetadata.ParentId, StringComparison.OrdinalIgnoreCase));

      if (parentElementMetadata != null)
      {
        var getReferenceIdItem = this.innovator.newItem(parentElementMetadata.Name, "get");
        getReferenceIdItem.setAttribute("id", elementInfo.ParentId);
        getReferenceIdItem.setAttribute("select", "reference_id");
        var referenceIdResult = getReferenceIdItem.apply();
        if (referenceIdResult != null && !referenceIdResult.isError())
        {
          if (referenceIdResult.getItemCount() == 1)
          {
            return referenceIdResult.getItemByIndex(0).getProperty("reference_id");
          }
        }
        else
        {
          throw this.exceptionModule.GetDocumentNotHaveElementException(elementInfo.DocumentId, parentElementMetadata.Name, elementInfo.ParentId);
        }
      }

      return null;
    }

    /// <summary>
    /// Builds one "add" item per property type of the element, each tied to the new element by
    /// element_reference_id and to the document by source_id. Request property names are the type
    /// names with spaces replaced by underscores, e.g. "Part Number" is read from "Part_Number".
    /// </summary>
    public List<Item> GetAllInputProperties(ElementInfoModel parsedData, Item sourceItem)
    {
      var items = new List<Item>();
      foreach (var property in this.elementMetadata.ContentElementPropertyTypes)
      {
        var propertyName = property.Name.Replace(' ', '_');
        var propertyValue = sourceItem.getProperty(propertyName);
        var style = sourceItem.getPropertyAttribute(propertyName, "style");
        var propertyId = sourceItem.getPropertyAttribute(propertyName, "id");
        var addPropertyNode = this.innovator.newItem(property.Name, "add");
        addPropertyNode.setProperty("element_reference_id", parsedData.ReferenceId);
        addPropertyNode.setProperty("source_id", parsedData.DocumentId);
        // A property absent from the request (no value, style or id) takes its bound-item value
        // when FillBindings found one, and otherwise gets an explicit null value.
        if (propertyValue == null && style == null && propertyId == null)
        {
          if (parsedData.BoundProperties.ContainsKey(property.Id))
          {
            addPropertyNode.setProperty("value", parsedData.BoundProperties[property.Id]);
          }
          else
          {
            addPropertyNode.setProperty("value", null);
          }
        }
        else
        {
          if (!string.IsNullOrEmpty(propertyId))
          {
            addPropertyNode.setAttribute("id", propertyId);
          }

          // A given style is validated before use and throws on a bad format; an absent style is
          // written as an empty cmf_style.
          if (!string.IsNullOrEmpty(style))
          {
            PropertyInfoModel.CheckStyleFormat(this.innovator.newItem(), style, property.Name, this.exceptionModule);
            addPropertyNode.setProperty("cmf_style", style);
          }
          else
          {
            addPropertyNode.setProperty("cmf_style", string.Empty);
          }

          // An empty value leaves the value property unset on the add item rather than writing
          // null.
          if (!string.IsNullOrEmpty(propertyValue))
          {
            addPropertyNode.setProperty("value", propertyValue);
          }
        }

        items.Add(addPropertyNode);
      }

      return items;
    }

    /// <summary>
    /// An empty document id is reported as missing, and a non-empty one that fails the GUID check
    /// is reported as invalid.
    /// </summary>
    private void CheckOnValidDocumentId(string documentId)
    {
      if (string.IsNullOrEmpty(documentId))
      {
        throw this.exceptionModule.GetItemPropertyIsRequired("document_id");
      }

      if (!GuidModule.IsIdValid(documentId, false))
      {
        throw this.exceptionModule.GetItemPropertyHasInvalidValue("document_id");
      }
    }
  }
}
