/*
 * Downloads a resource with a web client from WebToolkit. It returns the bytes as base64 text by
 * default, or as UTF-8 text on request. Any failure returns null. A proxy with network credentials
 * is used only when all five proxy values are set; the property setters and the five-argument
 * constructor can supply them.
 */
using System;
using System.Text;
using System.Net;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
	class ResourceLoader
	{
		private string proxyLogin;
		private string proxyPassword;
		private string domain;
		private string hostName;
		private string port;
		private NetworkCredential credential;

		public string ProxyLogin
		{
			set { proxyLogin = value; }
		}

		public string ProxyPassword
		{
			set { proxyPassword = value; }
		}

		public string Domain
		{
			set { domain = value; }
		}

		public string HostName
		{
			set { hostName = value; }
		}

		public string Port
		{
			set { port = value; }
		}

		/// <summary>
		/// The base64 form is the one MhtBuilder places in non-data resource parts, which are
		/// declared BASE64.
		/// </summary>
		public string Load(string url)
		{
			return Load(url, true);
		}

		public string Load(string url, bool toBase64)
		{
			if (url == null)
				throw new ArgumentNullException("url");

			var webClient = WebToolkit.GetVolatileWebClient("ResourceLoader");
			
			// The proxy is created only when all five values are set.
			// Each call applies it to its fresh web client.
			if (proxyLogin != null && proxyPassword != null && domain != null && hostName != null && port != null)
			{
				// The credential field is rebuilt on every call that uses the proxy.
				credential = new NetworkCredential(proxyLogin, proxyPassword, domain);
				WebProxy proxy = new WebProxy(hostName + ":" + port);
				proxy.Credentials = credential;
				webClient.Proxy = proxy;
			}

			try
            {
                Log.WriteToLog(LogArea.All, LogCommand.AddStringValue, "url", url);
                byte[] bytes = webClient.DownloadData(url);

                // Null bytes are logged as a failure and end at the final return null.
                if (bytes != null)
                {
                    Log.WriteToLog(LogArea.All, LogCommand.AddSimpleMessage, "Resource loaded successfully");

                    if (toBase64)
                        return Convert.ToBase64String(bytes);

                    return System.Text.Encoding.UTF8.GetString(bytes);
                }

                Log.WriteToLog(LogArea.All, LogCommand.AddSimpleMessage, "Resource loading failed");
            }
            catch (Exception exception)
            {
                // Any download exception is logged and swallowed, so callers see the same null as
                // for a failed load.
                Log.WriteError("Resource loading crashed", exception);

                return null;
            }

			return null;
		}

		/// <summary>
		/// User name, password and domain are required, but hostName and port may be null; then the
		/// proxy condition fails and Load connects without a proxy.
		/// </summary>
		public ResourceLoader(string userName, string password, string domain, string hostName, string port)
		{
			if (userName == null)
				throw new ArgumentNullException("userName");
			if (password == null)
				throw new ArgumentNullException("password");
			if (domain == null)
				throw new ArgumentNullException("domain");

			proxyLogin = userName;
			proxyPassword = password;
			this.domain = domain;
			this.hostName = hostName;
			this.port = port;
		}

		public ResourceLoader()
		{
		}
	}
}
