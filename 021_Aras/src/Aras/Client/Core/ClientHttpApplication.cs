/*
 * On start, registers custom routes for modules, solutions, time zone and tests, replaces the view
 * engines with InnovatorRazorViewEngine, installs a custom controller factory and updates or
 * compiles all script bundles. Every request has session state disabled. Two static properties
 * compute their strings on first read and reuse them after: the executing assembly's version, and
 * the salt segment embedded in cached content URLs.
 */
namespace Aras.Client.Core
{
    using System;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;
    using System.Web.SessionState;
    using System.Reflection;

    public class ClientHttpApplication : HttpApplication
    {
        /// <summary>
        /// Filled on the first read of FullSaltForCachedContent and reused after that.
        /// </summary>
        private static string _salt;
        private static string _clientVersion;

        protected virtual void Application_Start()
        {
            // Tests
            RouteTable.Routes.MapCustomRoute(RouteType.Modules, "TestClientSession", "TestClientSession/{action}", new { controller = "Tests" });

            // Add a Route to map a Near Perfect URL to a Module's Controller
            // Ex. http://localhost/innovator/Modules/aras.innovator.core.Form/GetForm
            // Is mapped to the GetForm page within the Form Controller
            RouteTable.Routes.MapCustomRoute(RouteType.Modules,
                                             "aras.innovator.core.Form",
                                             "Modules/aras.innovator.core.Form/{action}",
                                             new { controller = "Form", module = "aras.innovator.core.Form" });
            // Added ahead of the general "Modules/{module}/{view}" route, like the Form route
            // above.
            RouteTable.Routes.MapCustomRoute(RouteType.Modules,
                                             "aras.innovator.core.License",
                                             "Modules/aras.innovator.core.License/{action}",
                                             new { controller = "License", module = "aras.innovator.core.License" });
            // Comes after the Form and License routes. In a route table that takes the first
            // match, this pattern would otherwise catch "Modules/aras.innovator.core.Form/GetForm"
            // as module "aras.innovator.core.Form" with view "GetForm" for the Modules controller.
            RouteTable.Routes.MapCustomRoute(RouteType.Modules,
                                             "DefaultModules",
                                             "Modules/{module}/{view}",
                                             new { controller = "Modules", action = "Index", view = UrlParameter.Optional });

            RouteTable.Routes.MapCustomRoute(RouteType.Solutions,
                                             "DefaultSolutions",
                                             "Solutions/{solution}/{view}",
                                             new { controller = "Solutions", action = "Index", view = UrlParameter.Optional });
            
            RouteTable.Routes.MapCustomRoute(RouteType.TimeZone,
                                             "TimeZone",
                                             "TimeZone/{action}",
                                             new {controller = "TimeZone"});

            RouteTable.Routes.MapCustomRoute(RouteType.Tests,
                                             "Tests",
                                             "Tests/{view}",
                                             new { controller = "Tests", action = "Index", view = UrlParameter.Optional });
            
            // Clearing removes the built-in engines, so every view is found by
            // InnovatorRazorViewEngine and its route-type path mapping.
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new InnovatorRazorViewEngine());
            // The factory is registered by type, not as an instance.
            ControllerBuilder.Current.SetControllerFactory(typeof(CustomControllerFactory));

            // Bundles are brought up to date once at start. CachingModule also compiles a module
            // on request when it needs it.
            JavaScriptCompiller.updateOrCompileAllBundles();
        }

        /// <summary>
        /// Set at the start of every request, so no handler in this application can use Session.
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            //  Disabling session state
            Context.SetSessionStateBehavior(SessionStateBehavior.Disabled);
        }

        public static string ClientVersion
        {
            get
            {
                if (_clientVersion == null)
                {
                    var currentAssembly = Assembly.GetExecutingAssembly();
                    var assemblyName = currentAssembly.GetName();
                    var version = assemblyName.Version;
                    _clientVersion = version.ToString();
                }
                return _clientVersion;
            }
        }

        public static string FullSaltForCachedContent
        {
            get
            {
                if (_salt == null)
                {
                    var serverConfig = ClientConfig.GetServerConfig();
                    _salt = "X-salt=" + HttpUtility.UrlEncode(serverConfig.SaltForCachedUrls) + "-X";
                }

                return _salt;
            }
        }
    }
}
