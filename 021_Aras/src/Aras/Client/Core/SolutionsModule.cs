namespace Aras.Client.Core
{
    using System;
    using System.Text.RegularExpressions;
    using System.Web;

    /// <summary>
    /// Rewrites "/modules/aras.innovator.solutions.&lt;name&gt;/&lt;rest&gt;" to
    /// "/solutions/&lt;name&gt;/&lt;rest&gt;" before routing, so the Solutions route handles them.
    /// </summary>
    public class SolutionsModule : IHttpModule
    {
        private const string replacementPattern = "/solutions/$1/$2";

        /// <summary>
        /// Matching is case-insensitive and runs on PathAndQuery, so the query string is carried
        /// into the rewritten path; the first group stops at the next slash.
        /// </summary>
        private static Regex solutionsPattern = new Regex(@"/modules/aras[.]innovator[.]solutions[.]([^/]+)/(.*)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static void BeginRequestHandler(object sender, EventArgs e)
        {
            var app = sender as HttpApplication;
            if (app == null)
            {
                return;
            }

            HttpContext context = app.Context;
            HttpRequest request = context.Request;

            // Requests outside the pattern pass through unchanged.
            if (!solutionsPattern.IsMatch(request.Url.PathAndQuery))
            {
                return;
            }

            //Rewrite URI
            var virtualUri = solutionsPattern.Replace(request.Url.PathAndQuery, replacementPattern);

            context.RewritePath(virtualUri);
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
            }
        }

        #endregion
        #endregion

    }
}
