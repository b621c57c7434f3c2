namespace Aras.Client.Core
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Text.RegularExpressions;
    using Server.Vault.Utils;

    /// <summary>
    /// This HttpModule caches all *.css, *.js, *.svg, *.png extensions files 
    /// 
    /// Implementation:
    /// For all new generated content, this component add a special instrustion in url to ignore any file existence check and cache files using salt
    /// You need this additional instruction due code of Resolve method is different for each Handler, and we want to cache all only files by extensions and handled by IIS.
    /// 
    /// If content is not changed then you should change value of 'version' atribute on the client side application configuration
    /// If content or configuration is changed then you hsould change value of 'filesRevision' atribute on the client side application configuration
    /// </summary>
    public class CachingModule : IHttpModule
    {
        #region Solution

        /// <summary>
        /// Matches "/X-salt=&lt;word chars&gt;&lt;a.b.c.d&gt;-X/", the form built by
        /// FullSaltForCachedContent; the segment must end in a four-part version to be removed.
        /// </summary>
        private static readonly Regex SaltRegex = new Regex(@"\/X-salt=\w+(\d{1,}\.){3}\d{1,}-X\/", RegexOptions.Compiled);

        public CachingModule()
        {
        }

        private static void BeginRequestHandler(object sender, EventArgs e)
        {
            var app = sender as HttpApplication;
            if (app != null)
            {
                var context = app.Context;
                string oldRawUrl = context.Request.RawUrl;
                string newRawUrl = oldRawUrl;

                // The cheap case-insensitive check precedes the regex, though the regex itself is
                // case-sensitive.
                if (oldRawUrl.IndexOf("/X-salt=", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    newRawUrl = RemoveSaltFromPath(oldRawUrl);

                    // Marks the request so EndRequestHandler applies caching rules only to salted
                    // URLs.
                    context.Items.Add("isRedirected", true);
                    // Login pages are redirected to the unsalted URL instead of rewritten, so they
                    // are never cached under a salt.
                    if (oldRawUrl.ToUpperInvariant().Contains("LOGIN.ASPX") || oldRawUrl.ToUpperInvariant().Contains("IOMLOGIN.ASPX"))
                    {
                        context.Response.Status = "307 Temporary Redirect";
                        context.Response.AddHeader("Location", HeaderUtilities.RemoveCrLf(newRawUrl));

                        context.Items.Add("noCache", false);

                        app.CompleteRequest();
                        return;
                    }
                    // "arasCacheControl=noCache" in the request keeps a salted response out of
                    // caches.
                    if (context.Request["arasCacheControl"] != null &&
                        string.Equals(context.Request["arasCacheControl"], "noCache", StringComparison.OrdinalIgnoreCase))
                    {
                        context.Items.Add("noCache", true);
                    }

                    context.RewritePath(newRawUrl);
                }

                // The application virtual path is removed to get a path relative to the
                // application root; "/app/js/x.js" becomes "js/x.js".
                var requestPath = newRawUrl.Remove(0, HttpRuntime.AppDomainAppVirtualPath.Length);
                if (requestPath.StartsWith("/", StringComparison.Ordinal))
                {
                    requestPath = requestPath.Substring(1);
                }
                // Requests for bundle output files trigger recompilation when needed, so edited
                // sources are picked up without a restart.
                string filepath = JavaScriptCompiller.getModuleNameByFileOutputPath(requestPath);
                if (!string.IsNullOrEmpty(filepath))
                {
                    var nuggy = new JavaScriptCompiller(filepath);
                    if (nuggy.IsNeedCompile())
                    {
                        nuggy.Compile();
                    }
                }
            }
        }

        private static void EndRequestHandler(object sender, EventArgs e)
        {
            var app = sender as HttpApplication;
            if (app == null || app.Context.Items["isRedirected"] == null)
            {
                return;
            }

            HttpContext context = app.Context;

            // Only successful responses without a noCache entry get long-lived public headers; an
            // entry of false, from the login redirect, also skips them.
            if (context.Response.StatusCode == 200 && !context.Items.Contains("noCache"))
            {
                SetCacheHeaders(context);
                return;
            }

            if (context.Items.Contains("noCache"))
            {
                if ((bool)context.Items["noCache"])
                {
                    context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                }
            }
        }

        internal static void SetCacheHeaders(HttpContext context)
        {
            var cachePolicy = context.Response.Cache;
            cachePolicy.SetCacheability(HttpCacheability.Public);

            var maxAgeTicks = DateTime.Now.AddYears(1).Ticks;
            var maxAgeTimeSpan = new TimeSpan(maxAgeTicks - DateTime.Now.Ticks);
            cachePolicy.SetMaxAge(maxAgeTimeSpan);
        }

        private static string RemoveSaltFromPath(string path)
        {

            string newPath = SaltRegex.Replace(path, "/");
            return newPath;
        }

        #region Implementation of IHttpModule

        public void Dispose()
        {
        }

        #region Solution

        /// <summary>
        /// You will need to configure this module in the web. config file of your web and register it with IIS before being able to use it. For more information see http://go.microsoft.com/?linkid=8101007.
        /// </summary>
        /// <param name="context"></param>
        public void Init(HttpApplication context)
        {
            if (context != null)
            {
                context.BeginRequest += BeginRequestHandler;
                context.EndRequest += EndRequestHandler;
                // A static file's headers are sent before EndRequest: set them on the way out too.
                context.PreSendRequestHeaders += EndRequestHandler;
            }
        }

        #endregion
        #endregion
        #endregion
    }
}
