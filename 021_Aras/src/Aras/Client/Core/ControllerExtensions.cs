/*
 * Renders a named partial view to a string instead of to the response, so the markup can be stored
 * or returned later. The view is found through the registered view engines and drawn with the
 * controller's own context, view data and temp data into an invariant-culture StringWriter.
 */
using System.Globalization;
using System.IO;
using System.Web.Mvc;

namespace Aras.Client.Core
{
    public static class ControllerExtensions
    {
        public static string ViewRender<T>(this ControllerBase controller, string viewName, T viewRenderModel)
        {
            // A null controller yields null rather than an exception.
            if (controller == null)
            {
                return null;
            }

            var findedView = ViewEngines.Engines.FindPartialView(controller.ControllerContext, viewName);
            var view = findedView.View;
            // The view reads its model from this shared ViewData, so the controller's model is
            // replaced for the rest of the request.
            controller.ViewData.Model = viewRenderModel;

            string viewResult = null;

            using (var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            {
                var vc = new ViewContext(controller.ControllerContext, view, controller.ViewData, controller.TempData, sw);
                view.Render(vc, sw);
                viewResult = sw.ToString();
            }

            return viewResult;
        }
    }
}
