/*
 * Returns the solution view named by the view parameter, or 404 when that name looks like a path
 * instead of a plain view name.
 */
using System;
using System.Web.Mvc;

namespace Aras.Web.Client.Controllers
{
    public class SolutionsController : Controller
    {
        public ActionResult Index(string view)
        {
            if (!IsRelativeViewName(view))
            {
                return HttpNotFound();
            }

            return View(view);
        }

        /// <summary>
        /// A name passes only without a leading ~, / or \ and without .. or a colon, so
        /// "Setup/Main" is accepted and "C:x" is refused. Null passes and leads to the action's
        /// default view.
        /// </summary>
        private static bool IsRelativeViewName(string view)
        {
            if (view == null)
            {
                return true;
            }

            return !view.StartsWith("~", StringComparison.Ordinal)
                && !view.StartsWith("/", StringComparison.Ordinal)
                && !view.StartsWith("\\", StringComparison.Ordinal)
                && view.IndexOf("..", StringComparison.Ordinal) < 0
                && view.IndexOf(':') < 0;
        }
    }
}
