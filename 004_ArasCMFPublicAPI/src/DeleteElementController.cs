/*
 * Deletes content elements of a content type by id or by idlist and answers with a light item
 * naming what was deleted. The request must carry exactly one of id or idlist and a type known to
 * the content type cache, and these checks run before any delete is sent.
 */
namespace Aras.CMF.PublicAPI
{
  using System;
  using System.Globalization;
  using Aras.IOM;

  internal class DeleteElementController : IActionController
  {
    private readonly IInnovatorContext innovator;
    private readonly IContentTypeCache cache;
    private readonly IExceptionModule exceptionModule;

    internal DeleteElementController(IInnovatorContext innovator, IExceptionModule exceptionModule, IContentTypeCache cache)
    {
      this.innovator = innovator;
      this.cache = cache;
      this.exceptionModule = exceptionModule;
    }

    public Item ProcessAction(Item sourceItem)
    {
      if (sourceItem == null)
      {
        throw this.exceptionModule.GetSourceItemIsNullException(sourceItem);
      }

      var typeOfElement = sourceItem.getType();
      var id = sourceItem.getAttribute("id");
      var idList = sourceItem.getAttribute("idlist");
      this.CheckCorrectIdAndIdlist(id, idList);
      this.CheckElementType(typeOfElement);
      var deleteItem = this.innovator.newItem(typeOfElement, "delete");
      SetIdOrIdlistToItem(deleteItem, id, idList);
      // An error reply is returned as is. On success, a fresh item of the same type carrying only
      // the id or idlist replaces the server reply.
      var deleteResponse = deleteItem.apply();
      if (deleteResponse.isError())
      {
        return deleteResponse;
      }
      else
      {
        deleteResponse = this.innovator.newItem(typeOfElement);
        SetIdOrIdlistToItem(deleteResponse, id, idList);
        return deleteResponse;
      }
    }

    /// <summary>
    /// Both attributes are checked separately, but the earlier validation ensures that only one of
    /// them is non-empty here.
    /// </summary>
    private static void SetIdOrIdlistToItem(Item item, string id, string idlist)
    {
      if (!string.IsNullOrEmpty(id))
      {
        item.setID(id);
      }

      if (!string.IsNullOrEmpty(idlist))
      {
        item.setAttribute("idlist", idlist);
      }
    }

    private void CheckElementType(string type)
    {
      var contentTypeInfo = this.cache.GetContentTypeInfo(type);
      if (contentTypeInfo == null)
      {
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Current action cannot be executed with type \"{0}\"", type));
      }
    }

    /// <summary>
    /// Both set raises the multi-id exception and neither set raises the missing-id exception, so
    /// only requests with exactly one of them pass.
    /// </summary>
    private void CheckCorrectIdAndIdlist(string id, string idlist)
    {
      if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(idlist))
      {
        throw this.exceptionModule.GetMultiIdException();
      }

      if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(idlist))
      {
        throw this.exceptionModule.GetIdAttributeShouldBeSpecifiedException();
      }
    }
  }
}
