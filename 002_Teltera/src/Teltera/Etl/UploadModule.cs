namespace Teltera.Etl
{
	using System;
    using System.IO;
    using System.Web;
    using System.Xml;
    using System.Configuration;
    using System.Threading;
    using System.Reflection;

	/// <summary>
	/// Summary description for UploadModule.
	/// </summary>
    public sealed class UploadModule : IHttpModule, System.Configuration.IConfigurationSectionHandler
	{
		/// <summary>
		/// Constant string section name
		/// </summary>
        private const string configSection = "UploadModuleManagement";
        /// <summary>
		/// Application key for the buffer size
		/// </summary>
        private const string bufferSizeKey = "uploadBufferSize";
        /// <summary>
		/// Application key for the upload pages
		/// </summary>
        private const string pagesKey = "uploadPages";

        /// <summary>
        /// Upload key
        /// </summary>
        private string uploadKey;

        private string contentLengthKey;

        private ReaderWriterLock rwl;

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
        }

        private object TotalSize
        {
            set
            {
                rwl.AcquireWriterLock(1000);
                try
                {
                    if (value == null)
                        HttpContext.Current.Application.Remove(this.contentLengthKey);
                    HttpContext.Current.Application[this.contentLengthKey] = value;
                }
                finally
                {
                    rwl.ReleaseWriterLock();
                }
            }
        }

        public static object GetTotalSize(string guid)
        {
            ReaderWriterLock rwl = new ReaderWriterLock();
            try
            {
                rwl.AcquireReaderLock(1000);
                return HttpContext.Current.Application[guid + "uploadlength"];
            }
            finally
            {
                rwl.ReleaseReaderLock();
            }
        }

        public static object GetCurrentSize(string guid)
        {
            ReaderWriterLock rwl = new ReaderWriterLock();
            try
            {
                rwl.AcquireReaderLock(1000);
                return HttpContext.Current.Application[guid + "uploadprogress"];
            }
            finally
            {
                rwl.ReleaseReaderLock();
            }
        }

        private object CurrentSize
        {
            set
            {
                // Make sure we are only accessing it
                // sequentially.
                rwl.AcquireWriterLock(1000);
                try
                {
                    if (value == null)
                        // Finished, so clear and allow
                        // other upload to come in.
                        HttpContext.Current.Application.Remove(this.uploadKey);
                    // Rewrite progress state number
                    HttpContext.Current.Application[this.uploadKey] = value;
                }
                finally
                {
                    // Release the lock.
                    rwl.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Creates the configuration settings.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="configContext"></param>
        /// <param name="section"></param>
        /// <returns></returns>
        public object Create(object parent, object configContext, XmlNode section)
        {
            // Check to see if we don't
            // have any configuration settings,
            // put default ones in place.
            if (section != null)
            {
                // Get configuration setting for
                // the buffer size (defaults to 1024 bytes).
                HttpContext.Current.Application[bufferSizeKey] = int.Parse(section.SelectSingleNode("@bufferSize").Value);
                HttpContext.Current.Application[pagesKey] = section.SelectSingleNode("@pages").Value.Split(new char[] { ',' });
            }
            else
            {
                HttpContext.Current.Application[bufferSizeKey] = 1024;
                HttpContext.Current.Application[pagesKey] = new string[] { "" };
            }
            return null;
        }

        /// <summary>
        /// Is upload page
        /// </summary>
        /// <returns></returns>
        private bool IsUploadPages()
        {
            HttpApplication application = System.Web.HttpContext.Current.ApplicationInstance;
            string[] pages = (string[])application.Application[pagesKey];

            // Check to see if this request
            // is one that
            // we need to track.
            foreach (string page in pages)
            {
                if (page.ToLower() == application.Request.Path.Substring(1).ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        public void Init(HttpApplication app)
        {
            // Read configuration settings.
            ConfigurationManager.GetSection(configSection);
            if (app.Application[bufferSizeKey] == null)
            {
                app.Application[bufferSizeKey] = 1024;
                app.Application[pagesKey] = new string[] { "" };
            }
            // Set up events.
            app.BeginRequest += new EventHandler(context_BeginRequest);
            app.Error += new EventHandler(context_Error);
            app.EndRequest += new EventHandler(context_EndRequest);
        }

        /// <summary>
        /// Context_Begin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void context_BeginRequest(object sender, EventArgs e)
        {
            HttpApplication application = (sender as HttpApplication);
            HttpWorkerRequest request = GetWorkerRequest(application.Context);

            this.uploadKey = application.Context.Request.QueryString["guid"] + "uploadprogress";
            this.contentLengthKey = application.Context.Request.QueryString["guid"] + "uploadlength";
            this.rwl = new ReaderWriterLock();
            // Get configured page buffer size.
            int bufferSize = (int)application.Application[bufferSizeKey];

            // Check if this request is for one
            // of the configured pages.
            if (IsUploadPages() && application.Context.Request.ContentLength>0)
            {
                this.TotalSize = application.Context.Request.ContentLength;
                MemoryStream ms = new MemoryStream(application.Context.Request.ContentLength);

                // Read form body that already came in
                // with the request (since the limitation
                // of ISAPI, we cannot reliably read this
                // form from the raw request again).
                byte[] bytes = request.GetPreloadedEntityBody() ?? new byte[0];

                // Write it to our local buffer.
                ms.Write(bytes, 0, bytes.Length);

                int read = 0;
                int total = bytes.Length;

                // Keep reading and writing to 
                // the buffer until we get everything.
                while (total < application.Context.Request.ContentLength)
                {
                    if (total + bufferSize > application.Context.Request.ContentLength)
                    {
                        bufferSize = application.Context.Request.ContentLength - total;
                    }

                    bytes = new byte[bufferSize];

                    this.CurrentSize = total;

                    read = request.ReadEntityBody(bytes, bufferSize);
                    if (read == 0)
                        break;
                    total += read;

                    // Write what we got to our buffer.
                    ms.Write(bytes, 0, read);
                }

                // Create final byte array from buffer.
                ms.Position = 0;
                byte[] finalBytes = new byte[ms.Length];
                ms.Read(finalBytes, 0, (int)ms.Length);

                // Stuff byte array into
                // request so that IIS thinks it read
                // it from the raw request itself.
                this.PushRequestToIIS(request, finalBytes);
            }
        }

        /// <summary>
        /// Context_End
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void context_EndRequest(object sender, EventArgs e)
        {
            HttpApplication application = (sender as HttpApplication);
            string[] uploadPages = (string[])application.Application[pagesKey];

            if (IsUploadPages())
            {
                // Remove total size for this request.
                this.TotalSize = null;
                CurrentSize = null;
            }
        }

        private void context_Error(object sender, EventArgs e)
        {
            HttpApplication application = (sender as HttpApplication);
            string[] uploadPages = (string[])application.Application[pagesKey];

            if (IsUploadPages())
            {
                this.TotalSize = null;
                CurrentSize = null;
            }
        }

        /// <summary>
        /// Gets the worker request service.
        /// </summary>
        /// <param name="context">HTTP context.</param>
        /// <returns>HttpWorkerRequest instance.</returns>
        private HttpWorkerRequest GetWorkerRequest(HttpContext context)
        {
            // Get service provider from HTTP context.
            IServiceProvider provider = System.Web.HttpContext.Current;

            // Get instance of HttpWorkerRequest.
            return (HttpWorkerRequest)provider.GetService(typeof(HttpWorkerRequest));
        }

        private void PushRequestToIIS(HttpWorkerRequest request, byte[] textParts)
        {
            // Set binding flags used in reflection
            // code.
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            Type type;

            // Get the request instance type.
            type = request.GetType();

            // Loop until we have the instance
            // that is an ISAPIWorkerRequest
            // (it may be a parent).
            while (
                (type != null) &&
                (type.FullName != "System.Web.Hosting.ISAPIWorkerRequest")
                )
            {
                type = type.BaseType;
            }

            // Make sure we have the proper
            // class to use to inject data
            // into the worker process
            // and stuff in our parsed bytes.
            if (type != null)
            {
                type.GetField("_contentAvailLength",
                    flags).SetValue(request, textParts.Length);
                type.GetField("_contentTotalLength",
                    flags).SetValue(request, textParts.Length);
                type.GetField("_preloadedContent",
                    flags).SetValue(request, textParts);
                type.GetField("_preloadedContentRead",
                    flags).SetValue(request, true);
            }
        }
    }
}
