namespace Aras.CMF.PublicAPI
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Aras.IOM;
    using Aras.Server.Core;

    /// <summary>
    /// Picks the controller of an action name.
    /// </summary>
    public interface IControllerFactory
    {
        IActionController GetController(string action);
    }

    /// <summary>
    /// Runs one API action on its request item and returns the answer item.
    /// </summary>
    public interface IActionController
    {
        Item ProcessAction(Item item);
    }

    /// <summary>
    /// The IOM calls the controllers make.
    /// </summary>
    internal interface IInnovatorContext
    {
        Item newItem();

        Item newItem(string elementType);

        Item newItem(string itemTypeName, string action);

        Item applyAML(string amlString);
    }

    /// <summary>
    /// The server context the controllers report errors through.
    /// </summary>
    internal interface ICallContext
    {
        IErrorLookup ErrorLookup { get; }

        string GetFaultString(string name, string typeName);

        void SetErrorMessage(XmlDocument dom, XmlQualifiedName faultCode, string faultString, string legacyFaultString);
    }

    /// <summary>
    /// The errors the controllers raise.
    /// </summary>
    internal interface IExceptionModule
    {
        Item GetNotFoundItem(string itemTypeName, Item requestItem);

        ArgumentException GetMultiIdException();

        ArgumentException GetInvalidDocumentTypeException(string documentType);

        ArgumentNullException GetSourceItemIsNullException(Item item);

        ArgumentException GetItemPropertyIsRequired(string propertyName);

        ArgumentException GetItemPropertyHasInvalidValue(string propertyName);

        FormatException GetInvalidStyleFormatException(string propertyName);

        ArgumentException GetDocumentNotHaveElementException(string documentId, string elementType, string elementId);

        ItemNotFoundException GetBoundItemNotFoundException(string boundItemId);

        ArgumentException GetPropertyIsReadOnlyException(string propertyName, string elementType, string elementId);

        FormatException GetIdAttributeShouldBeSpecifiedException();

        InsufficientPermissionsException GetInsuficientPermissionException(PermissionType permissionType, string propertyType, IList<string> ids);
    }

    /// <summary>
    /// The content types (document types with their element and property types) the API works on.
    /// </summary>
    internal interface IContentTypeCache
    {
        ContentTypeInfo GetContentTypeInfo(string elementTypeName);

        ContentTypeInfo GetContentTypeInfoByType(string typeName);

        PropertyInfo GetPropertyInfoByIdFromCache(string sourceId, string propId);
    }

    /// <summary>
    /// The element types of one content type.
    /// </summary>
    internal interface IContentTypeInfo
    {
        ContentElementType GetContentElementTypeById(string id);

        ContentElementType GetContentElementTypeByName(string typeName);
    }
}
