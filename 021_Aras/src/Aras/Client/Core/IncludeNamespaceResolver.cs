/*
 * Serves script content that JSManager assembles, with its dependencies, from the "classes",
 * "files" and "svg" request parameters. The response is marked for public caching for one year and
 * varies by User-Agent. The ETag is the Base64 xxHash64 of the UTF-8 content, and the
 * last-modified date comes from the source files JSManager reports.
 */
namespace Aras.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;

    using Aras.Cryptography;

    public class IncludeNamespaceResolver : Page
    {
        private readonly JSManager _manager;

        public IncludeNamespaceResolver()
        {
            this._manager = new JSManager();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            var filesList = new List<string>();
            // The new list is replaced by the out argument, which names the files the content was
            // built from.
            var content = this._manager.GetContentWithDependencies(Request.Params["classes"], Request.Params["files"], Request.Params["svg"], out filesList);

            string encodedContent = null;
            IHashAlgorithmBuilder hashAlgorithmBuilder = new XxHash64AlgorithmBuilder();
            IHashAlgorithm hashAlgorithm = hashAlgorithmBuilder.Build();
            // Identical content always produces the same ETag, so the tag changes only when the
            // served text changes.
            encodedContent = Convert.ToBase64String(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(content)));

            Response.AddFileDependencies(filesList.ToArray()); // affects on last modified date
            Response.ContentType = this._manager.LoadedContentType;
            // The response varies by User-Agent, both in the cache policy and as a header;
            // SetOmitVaryStar keeps "Vary: *" out of the response.
            Response.Cache.VaryByHeaders["User-Agent"] = true;
            Response.AddHeader ("Vary", "User-Agent");
            Response.Cache.SetOmitVaryStar(true);
            Response.Cache.SetLastModifiedFromFileDependencies();
            Response.Cache.SetCacheability(HttpCacheability.Public);
            Response.Cache.SetETag(encodedContent);
            // Expiry is one year from the server's local time at the moment of the response.
            Response.Cache.SetExpires(DateTime.Now.AddYears(1));
            
            Response.Write(content);
        }
    }
}
