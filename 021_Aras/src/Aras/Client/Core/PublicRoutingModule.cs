namespace Aras.Client.Core
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Web;

    /// <summary>
    /// Maps a fixed set of public file names to internal script and form URLs; active only when the
    /// "UsePublicRoutingModule" app setting exists.
    /// </summary>
    public class PublicRoutingModule : IHttpModule
    {
        #region HTTP Handlers
        
        private static void BeginRequestHandler(object sender, EventArgs e)
        {
            //This module will only work if the web admin has opted in via setting the application setting key to enable it
            if (ConfigurationManager.AppSettings["UsePublicRoutingModule"] == null)
            {
                return;
            }

            var app = sender as HttpApplication;
            if (app == null)
            {
                return;
            }

            HttpContext context = app.Context;
            HttpRequest request = context.Request;

            string virtualUri = string.Empty;
            // Only the last path segment counts, compared case-insensitively, so the same name
            // under any folder is rewritten.
            switch (Path.GetFileName(request.Url.AbsolutePath).ToUpperInvariant())
            {
                case "DOJO.JS":
                    // Rewrite to javascript/include.aspx?classes=/dojo.js
                    virtualUri = @"../javascript/include.aspx?classes=/dojo.js";
                    break;
                case "DEFAULTDOJOCONFIG.JS":
                    // Rewrite to javascript/include.aspx?files=arasStubForDojoInit
                    virtualUri = @"../javascript/include.aspx?files=arasStubForDojoInit";
                    break;
                case "GRIDDEPENDENCIES.JS":
                    // Rewrite to javascript/include.aspx?classes=XmlDocument
                    virtualUri = @"../javascript/include.aspx?classes=XmlDocument";
                    break;
                // These stylesheets are served as they are, without a rewrite and without the 404
                // below.
                case "CONTROLS.CSS":
                case "HTMLEDITOR.CSS":
                    return;
                case "VIRTUALGETFORM":
                    // Modules/aras.innovator.core.Form/GetForm
                    virtualUri = @"../Modules/aras.innovator.core.Form/GetForm";
                    break;
                case "VIRTUALGETLICENSEFORM":
                    // Modules/aras.innovator.core.License/GetLicenseForm
                    virtualUri = @"../Modules/aras.innovator.core.License/GetLicenseForm";
                    break;
            }

            if (!string.IsNullOrEmpty(virtualUri))
            {
                //Rewrite
                var baseUri = new Uri(request.Url, @".");
                var uriResult = new Uri(baseUri, virtualUri);

                context.RewritePath(uriResult.PathAndQuery);
            }
            else
            {
                // While enabled, every request whose file name is not listed ends in 404.
                throw new HttpException(404, @"Page not Found");
            }

        }
        #endregion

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
