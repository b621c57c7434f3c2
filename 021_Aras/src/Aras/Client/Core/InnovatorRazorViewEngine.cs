/*
 * A Razor view engine that turns a view name into an explicit path when the matched route is a
 * CustomRoute of type Solutions, Modules or Tests, then lets the base engine find that path. Other
 * route types, and routes that are not CustomRoute, get the base engine's normal lookup.
 */
namespace Aras.Client.Core
{
    using System;
    using System.Globalization;
    using System.Web.Mvc;
    using System.Web.Routing;

    public class InnovatorRazorViewEngine : RazorViewEngine
    {
        #region IViewEngine members

        public override ViewEngineResult FindPartialView(ControllerContext controllerContext, string partialViewName, bool useCache)
        {
            if (controllerContext == null)
            {
                throw new ArgumentNullException("controllerContext");
            }

            // A route that is not a CustomRoute comes out null after the cast and keeps standard
            // resolution.
            var customRoute = controllerContext.RouteData.Route as CustomRoute;
            if (customRoute == null)
            {
                return base.FindPartialView(controllerContext, partialViewName, useCache);
            }

            // Partial views are mapped only for Solutions and Modules; a Tests route falls to
            // default and is left unchanged.
            switch (customRoute.RouteType)
            {
                case RouteType.Solutions:
                    partialViewName = GetPathToViewForSolutions(controllerContext, partialViewName);
                    break;
                case RouteType.Modules:
                    partialViewName = GetPathToViewForModules(controllerContext, partialViewName);
                    break;
                default:
                    break;
            }
            var viewEngineResult = base.FindPartialView(controllerContext, partialViewName, useCache);
            return viewEngineResult;
        }

        public override ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache)
        {
            if (controllerContext == null)
            {
                throw new ArgumentNullException("controllerContext", "controllerContext cannot be a null reference");
            }

            var customRoute = controllerContext.RouteData.Route as CustomRoute;
            if (customRoute == null)
            {
                return base.FindView(controllerContext, viewName, masterName, useCache);
            }

            // Full views also map Tests routes, into one shared folder.
            switch (customRoute.RouteType)
            {
                case RouteType.Solutions:
                    viewName = GetPathToViewForSolutions(controllerContext, viewName);
                    break;
                case RouteType.Modules:
                    viewName = GetPathToViewForModules(controllerContext, viewName);
                    break;
                case RouteType.Tests:
                    viewName = GetPathToViewForTests(viewName);
                    break;
                default:
                    break;
            }
            var viewEngineResult = base.FindView(controllerContext, viewName, masterName, useCache);
            return viewEngineResult;
        }

        #endregion

        private static string GetPathToViewForSolutions(ControllerContext controllerContext, string viewName)
        {
            // Example: solution "Sample" and view "Index" give
            // "~/Solutions/Sample/Views/Index.cshtml". A missing route value formats as empty,
            // giving "~/Solutions//Views/Index.cshtml".
            var solutionName = (string)controllerContext.RouteData.Values["solution"];
            const string format = "~/Solutions/{0}/Views/{1}.cshtml";
            var result = string.Format(CultureInfo.InvariantCulture, format, solutionName, viewName);
            return result;
        }

        private static string GetPathToViewForModules(ControllerContext controllerContext, string viewName)
        {
            // The module value comes from the URL in "Modules/{module}/{view}", or from route
            // defaults such as "aras.innovator.core.Form".
            var moduleName = (string)controllerContext.RouteData.Values["module"];
            const string format = "~/Modules/{0}/Views/{1}.cshtml";
            var result = string.Format(CultureInfo.InvariantCulture, format, moduleName, viewName);
            return result;
        }

        private static string GetPathToViewForTests(string viewName)
        {
            // Takes no route values, so every Tests view resolves to
            // "~/Tests/CommonFiles/{view}.cshtml".
            const string format = "~/Tests/CommonFiles/{0}.cshtml";
            var result = string.Format(CultureInfo.InvariantCulture, format, viewName);
            return result;
        }
    }
}
