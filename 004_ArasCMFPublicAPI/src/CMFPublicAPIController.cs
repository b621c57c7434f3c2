/*
 * Public entry point that routes an API request item to the action controller selected by the
 * item's action name and returns that controller's reply; a null request yields null.
 */
namespace Aras.CMF.PublicAPI
{
  using Aras.IOM;
  using Aras.Server.Core;

  public class CMFPublicAPIController
  {
    private readonly IControllerFactory controllerFactory;

    public CMFPublicAPIController(Aras.IOM.Innovator innovator, Aras.Server.Core.CallContext callContext, IControllerFactory controllerFactory)
    {
      this.controllerFactory = controllerFactory;
    }

    /// <summary>
    /// Builds the default factory with a content type cache over the internal call context; a null
    /// callContext passes null for both.
    /// </summary>
    public CMFPublicAPIController(Aras.IOM.Innovator innovator, Aras.Server.Core.CallContext callContext)
    {
      this.controllerFactory = new ControllerFactory(innovator, callContext?.CallContextInternal, new ContentTypeCache(callContext?.CallContextInternal));
    }

    public Item ProcessAction(Item item)
    {
      if (item != null)
      {
        var actionName = item.getAction();
        return this.controllerFactory.GetController(actionName).ProcessAction(item);
      }

      return null;
    }
  }
}
