/*
 * Central factory for the error objects the CMF API controllers raise. Each method builds and
 * returns an exception with a fixed, invariant-culture message, and the caller decides whether to
 * throw it. GetNotFoundItem differs by returning an error Item instead of an exception, filled
 * through the call context's fault lookup, so controllers can hand it back as a normal reply.
 */
namespace Aras.CMF.PublicAPI
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Xml;
  using Aras.IOM;
  using Aras.Server.Core;

  internal class ExceptionModule : IExceptionModule
  {
    private IInnovatorContext innovator;
    private ICallContext callContext;

    public ExceptionModule(IInnovatorContext innovator, ICallContext callContext)
    {
      this.innovator = innovator;
      this.callContext = callContext;
    }

    /// <summary>
    /// requestItem must be non-null, since its node supplies the criteria text for the fault
    /// detail.
    /// </summary>
    public Item GetNotFoundItem(string itemTypeName, Item requestItem)
    {
      var result = this.innovator.newItem();
      this.SetNoItemsFoundFaultCode(result.dom, itemTypeName, requestItem.node);
      return result;
    }

    /// <summary>
    /// Sets the GetItem_NoItemsFound fault on the given DOM with the fault string the call context
    /// looks up and a detail text that embeds the request XML between CRLF line breaks, e.g. "No
    /// items of type 'X' found using the criteria: \r\n&lt;Item .../&gt;\r\n".
    /// </summary>
    private void SetNoItemsFoundFaultCode(XmlDocument dom, string itemTypeName, XmlNode criteriaNode)
    {
      var faultString = this.callContext.GetFaultString("GetItem_NoItemsFound", itemTypeName);
      var faultDetailSource = string.Format(CultureInfo.InvariantCulture, "No items of type '{0}' found using the criteria: {1}{2}{1}", itemTypeName, "\r\n", criteriaNode.OuterXml);
      this.callContext.SetErrorMessage(dom, FaultCodes.GetItem_NoItemsFound, faultString, faultDetailSource);
    }

    public ArgumentException GetMultiIdException()
    {
      return new System.ArgumentException("Only one criterion is possible \"id\" or \"idlist\", not both.");
    }

    public ArgumentException GetInvalidDocumentTypeException(string documentType)
    {
      return new System.ArgumentException(string.Format(CultureInfo.InvariantCulture,   "Current action cannot be executed with type \"{0}\"", documentType));
    }

    /// <summary>
    /// The item argument isn't used, and the exception always names the parameter "item".
    /// </summary>
    public ArgumentNullException GetSourceItemIsNullException(Item item)
    {
      return new System.ArgumentNullException("item", "item can't be null");
    }

    public ArgumentException GetItemPropertyIsRequired(string propertyName)
    {
      return new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "\"{0}\" property is required", propertyName));
    }

    public ArgumentException GetItemPropertyHasInvalidValue(string propertyName)
    {
      return new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "\"{0}\" property has invalid value", propertyName));
    }

    public FormatException GetInvalidStyleFormatException(string propertyName)
    {
      return new System.FormatException(string.Format(CultureInfo.InvariantCulture, "\"style\" attribute on property {0} has invalid format", propertyName));
    }

    public ArgumentException GetDocumentNotHaveElementException(string documentId, string elementType, string elementId)
    {
      return new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Document '{0}' doesn't have element '{1}' with id '{2}'", documentId, elementType, elementId));
    }

    public ItemNotFoundException GetBoundItemNotFoundException(string boundItemId)
    {
      return new ItemNotFoundException(string.Format(CultureInfo.InvariantCulture, "\"bound item\" with id=\"{0}\" is not found", boundItemId));
    }

    public ArgumentException GetPropertyIsReadOnlyException(string propertyName, string elementType, string elementId)
    {
      return new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Property \"{0}\" in element \"{1}\" with id=\"{2}\" is \"read only\"", propertyName, elementType, elementId));
    }

    /// <summary>
    /// The suppression covers only the spelling rule for the literal "idlist" in the message.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "idlist")]
    public FormatException GetIdAttributeShouldBeSpecifiedException()
    {
      return new System.FormatException(string.Format(CultureInfo.InvariantCulture, "\"id\" or \"idlist\" attribute should be specified"));
    }

    /// <summary>
    /// Wraps the permission type, property type and ids in FailedPermissionDetails and lets
    /// InsufficientPermissionsException.Create build the exception through the call context's
    /// ErrorLookup.
    /// </summary>
    public InsufficientPermissionsException GetInsuficientPermissionException(PermissionType permissionType, string propertyType, IList<string> ids)
    {
      return Aras.Server.Core.InsufficientPermissionsException.Create(this.callContext.ErrorLookup, new FailedPermissionDetails(permissionType, propertyType, ids));
    }
  }
}
