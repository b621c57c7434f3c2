/*
 * Returns whole documents of a content type as AML. Each document item is built locally and gets,
 * as relationships, every root element tree returned by the cmf_getElement action. Requests name
 * documents by id, by a comma-separated idlist, or by neither, in which case all documents of the
 * type are fetched. Ids whose document can't be fetched are dropped, and an empty result becomes
 * the not-found error item rather than an exception.
 */
namespace Aras.CMF.PublicAPI
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Aras.IOM;
  using Aras.Server.Core;

  internal class GetDocumentController : IActionController
  {
    private readonly IInnovatorContext innovator;
    private readonly IContentTypeCache cache;
    private readonly IExceptionModule exceptionModule;

    internal GetDocumentController(
        IInnovatorContext innovator,
        IExceptionModule exceptionModule,
        IContentTypeCache cache)
    {
      this.innovator = innovator;
      this.cache = cache;
      this.exceptionModule = exceptionModule;
    }

    public Item ProcessAction(Item item)
    {
      this.CheckIfItemIsNull(item);

      string id = item.getAttribute("id");
      string idlist = item.getAttribute("idlist");
      string docType = item.getType();

      this.CheckCorrectIdAndIdlist(id, idlist);
      var rootElementTypes = this.GetRootElementTypes(docType);

      // With neither id nor idlist, the ids of all documents are collected first and sent through
      // the same path as an idlist.
      if (!string.IsNullOrEmpty(id) || !string.IsNullOrEmpty(idlist))
      {
        return this.GetById(id, idlist, docType, rootElementTypes, item);
      }

      var idlistOfAllDocuments = this.GetIdlistOfAllDocuments(docType);
      // A failed all-documents query is answered with the not-found error item.
      if (idlistOfAllDocuments == null)
      {
        return this.exceptionModule.GetNotFoundItem(docType, item);
      }

      return this.GetById(null, idlistOfAllDocuments, docType, rootElementTypes, item);
    }

    private void CheckIfItemIsNull(Item item)
    {
      if (item == null)
      {
        throw this.exceptionModule.GetSourceItemIsNullException(item);
      }
    }

    /// <summary>
    /// Root element types are those of the content type with no ParentId, and an unknown document
    /// type throws.
    /// </summary>
    private List<ContentElementType> GetRootElementTypes(string documentType)
    {
      var contentTypeInfo = this.cache.GetContentTypeInfoByType(documentType);
      if (contentTypeInfo == null)
      {
        throw this.exceptionModule.GetInvalidDocumentTypeException(documentType);
      }

      var rootElementTypes = contentTypeInfo.ContentElementTypes
        .Where(x => string.IsNullOrEmpty(x.ParentId)).ToList();
      return rootElementTypes;
    }

    /// <summary>
    /// Only the case where both are set is rejected; neither set is valid and means all documents.
    /// </summary>
    private void CheckCorrectIdAndIdlist(string id, string idlist)
    {
      if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(idlist))
      {
        throw this.exceptionModule.GetMultiIdException();
      }
    }

    /// <summary>
    /// A single id holding commas is cut to its first entry, e.g. "A,B" becomes "A", and is then
    /// treated as a one-entry idlist.
    /// </summary>
    private Item GetById(string id, string idList, string documentType, List<ContentElementType> rootElementTypes, Item sourceRequestItem)
    {
      if (!string.IsNullOrEmpty(id))
      {
        if (id.IndexOf(',') > -1)
        {
          id = id.Substring(0, id.IndexOf(','));
        }

        idList = id;
      }

      var itemsList = this.FetchDocuments(idList, documentType, rootElementTypes);
      if (itemsList.Count == 0)
      {
        return this.exceptionModule.GetNotFoundItem(documentType, sourceRequestItem);
      }
      else
      {
        return this.GetResultItem(itemsList);
      }
    }

    /// <summary>
    /// All documents are serialized into one AML root and reloaded, so the caller receives them as
    /// a single multi-item result.
    /// </summary>
    private Item GetResultItem(List<Item> listOfItems)
    {
      var response = string.Empty;

      foreach (var item in listOfItems)
      {
        response += item.node.OuterXml;
      }

      var responseItem = this.innovator.newItem();
      responseItem.loadAML("<AML>" + response + "</AML>");
      return responseItem;
    }

    /// <summary>
    /// Ids are split on commas and trimmed. For each id, a document item is built, each root
    /// element type's tree is fetched with levels set to 1000 and attached, and the document is
    /// kept only if a plain get by its id succeeds. The element requests are sent even for ids that
    /// end up dropped.
    /// </summary>
    private List<Item> FetchDocuments(string idList, string documentType, List<ContentElementType> rootElementTypes)
    {
      var itemsList = new List<Item>();
      var ids = idList.Split(new[] { ',' });

      foreach (var itemId in ids)
      {
        var docItem = this.innovator.newItem(documentType, (string)null);
        var itemIdToSet = itemId.Trim();
        docItem.setID(itemIdToSet);

        foreach (var elementType in rootElementTypes)
        {
          var get = this.innovator.newItem(elementType.Name, "cmf_getElement");
          get.setProperty("document_id", itemIdToSet);
          get.setAttribute("levels", "1000");
          var response = get.apply();
          AddRootElementToDocument(response, docItem);
        }

        if (this.IsDocumentExist(itemIdToSet, documentType))
        {
          itemsList.Add(docItem);
        }
      }

      return itemsList;
    }

    private string GetIdlistOfAllDocuments(string documentType)
    {
      var getRequestItem = this.innovator.newItem(documentType, "get");
      getRequestItem.setAttribute("select", "id");
      var response = getRequestItem.apply();

      if (response.isError())
      {
        return null;
      }

      var ids = new List<string>();
      for (var i = 0; i < response.getItemCount(); i++)
      {
        var responseItem = response.getItemByIndex(i);
        ids.Add(responseItem.getID());
      }

      // Ids are joined with commas, the same format FetchDocuments splits.
      return string.Join(",", ids.ToArray());
    }

    private bool IsDocumentExist(string documentId, string documentType)
    {
      var getDocument = this.innovator.newItem(documentType, "get");
      getDocument.setID(documentId);
      if (!getDocument.apply().isError())
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Empty or error replies add nothing; otherwise each returned element becomes a relationship
    /// of the document item.
    /// </summary>
    private static void AddRootElementToDocument(Item responseItem, Item resultItem)
    {
      if (!responseItem.isEmpty() && !responseItem.isError())
      {
        for (var i = 0; i < responseItem.getItemCount(); i++)
        {
          var element = responseItem.getItemByIndex(i);
          resultItem.addRelationship(element);
        }
      }
    }
  }
}
