/*
 * Relays notification and logoff SOAP calls to NotificationServer.aspx on the same host.
 * ProxyPageHandler picks an authenticator, checks the soapaction header and builds retarget
 * providers. Each provider supplies a configured HttpWebRequest and writes its body, and
 * ProxyHttpWebRequest hands both steps to an IRequestSender. For GetNotifications, a ValidateUser
 * call made once per ASP.NET session captures the server's session cookie into
 * Session["ProxyCookieCollection"], which InitializeRequestCookies then copies onto the
 * notification, update and logoff requests. Notification and update bodies come from embedded XSLT
 * stylesheets run over an empty input document.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Aras.Net;
using Aras.Utils;
using Aras.IOM;
using System.Text;
using Aras.OAuth.Model;
using Aras.OAuth.TokenClient;
using Aras.OAuth.TokenValidation;
using Aras.Server.Vault.Utils;

namespace Aras.Tools
{
	/// <summary>
	/// Forwards a Logoff call, rewriting its body so the server is asked to skip system events and
	/// unlocking.
	/// </summary>
	internal class LogoffRetargetProvider : BaseRetargetProvider
	{
		public LogoffRetargetProvider(HttpRequest Request, Uri uri) : base(Request, uri)
		{
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		public override HttpWebRequest CreateRetargetedRequest()
		{
			ICookieContainerProvider provider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
			HttpWebRequest result = (HttpWebRequest)ApplicationRequestProvider.Instance.GetWebRequest(base.DestinationUri, provider);
			result.Method = "POST";
			result.ContentType = "application/xml";
			// Unlike the other providers, this one also sends the default credentials of the
			// current security context.
			result.Credentials = CredentialCache.DefaultCredentials;
			InitializeRequestCookies(result);
			result.Headers.Add("locale", Request.Headers["locale"]);
			result.Headers.Add("soapaction", Request.Headers["soapaction"]);
			result.Headers.Add("timezone_name", Request.Headers["timezone_name"]);
			result.Headers.Add("Accept-Language", Request.Headers["Accept-Language"]);
			return result;
		}

		public override void WriteRequestStream(Stream requestStream)
		{
			using (var sw = new StreamWriter(requestStream, System.Text.Encoding.Unicode))
			{
				var doc = XmlHelper.CreateXmlDocument();

				XmlHelper.LoadXml(doc, Request.InputStream);
				// Selects the Logoff element inside the SOAP Body, accepting Envelope and Body
				// either in the SOAP 1.1 envelope namespace or in no namespace; if no such element
				// exists the result is null and the next call throws.
				var bodyEl = doc.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "{0}/Logoff", "*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]"));
				// RemoveAll drops both the children and the attributes of Logoff, so only the
				// element appended below is sent inside it.
				bodyEl.RemoveAll();
				XmlElement skipLogoffEel = doc.CreateElement("logoff");
				skipLogoffEel.SetAttribute("skip_systemevents", "1");
				skipLogoffEel.SetAttribute("skip_unlock", "1");
				bodyEl.AppendChild(skipLogoffEel);
				// Written as UTF-16 because of the Unicode StreamWriter; disposing the writer also
				// closes the request stream.
				sw.Write(doc.InnerXml);
				sw.Flush();
			}
		}
	}

	/// <summary>
	/// Sends a fixed ValidateUser envelope and copies no cookies, because its response is where the
	/// proxy's session cookie first comes from.
	/// </summary>
	internal class InitializeSessionRetargetProvider : BaseRetargetProvider
	{
		public InitializeSessionRetargetProvider(HttpRequest Request, Uri uri) : base(Request, uri)
		{
		}
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		public override HttpWebRequest CreateRetargetedRequest()
		{
			ICookieContainerProvider provider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
			HttpWebRequest result = (HttpWebRequest)ApplicationRequestProvider.Instance.GetWebRequest(base.DestinationUri, provider);
			result.Method = "POST";
			result.ContentType = "application/xml";
			result.Headers.Add("locale", Request.Headers["locale"]);
			result.Headers.Add("timezone_name", Request.Headers["timezone_name"]);
			// The action is fixed to ValidateUser regardless of the incoming soapaction header.
			result.Headers.Add("soapaction", "ValidateUser");
			return result;
		}

		public override void WriteRequestStream(Stream request_stream)
		{
			var stream_writer = new StreamWriter(request_stream, System.Text.Encoding.Unicode);
			stream_writer.Write("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><ValidateUser></ValidateUser></SOAP-ENV:Body></SOAP-ENV:Envelope>");
			// Closing the writer flushes the envelope and closes the request stream as well.
			stream_writer.Close();
		}
	}

	/// <summary>
	/// Requests update data via ApplyAML, with a body produced from get_update_query.xslt given
	/// only the envelope parameters.
	/// </summary>
	internal class UpdateRetargetProvider : BaseRetargetProvider
	{
		#region Constructors
		public UpdateRetargetProvider(HttpRequest Request, Uri uri) : base(Request, uri)
		{
		}
		#endregion

		#region Methods
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		public override HttpWebRequest CreateRetargetedRequest()
		{
			ICookieContainerProvider provider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
			HttpWebRequest result = (HttpWebRequest)ApplicationRequestProvider.Instance.GetWebRequest(base.DestinationUri, provider);
			result.Method = "POST";
			result.ContentType = "application/xml";
			InitializeRequestCookies(result);
			result.Headers.Add("locale", Request.Headers["locale"]);
			result.Headers.Add("soapaction", "ApplyAML");
			result.Headers.Add("timezone_name", Request.Headers["timezone_name"]);
			result.Headers.Add("Accept-Language", Request.Headers["Accept-Language"]);
			return result;
		}

		public override void WriteRequestStream(Stream request_stream)
		{
			using (var sw = new StreamWriter(request_stream, System.Text.Encoding.Unicode))
			{
				XsltArgumentList ArgList = new XsltArgumentList();
				// The envelope opening and closing are passed to the stylesheet as string
				// parameters; how they appear in the output is decided by the stylesheet.
				ArgList.AddParam("EnvelopeBodyStart", string.Empty, "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:i18n=\"http://www.vendor.example/I18N\"><SOAP-ENV:Body>");
				ArgList.AddParam("EnvelopeBodyEnd", string.Empty, "</SOAP-ENV:Body></SOAP-ENV:Envelope>");
				string resXml = GetQuery(ArgList, "get_update_query.xslt");

				sw.Write(resXml);
				sw.Flush();
			}
		}
		#endregion
	}

	/// <summary>
	/// Base for the per-action providers: holds the incoming page request and the destination URI,
	/// and gives subclasses cookie forwarding and XSLT query building. ProxyHttpWebRequest passes
	/// CreateRetargetedRequest and WriteRequestStream together to an IRequestSender.
	/// </summary>
	internal abstract class BaseRetargetProvider
	{
		protected HttpRequest Request { get; set; }
		protected Uri DestinationUri { get; set; }

		public BaseRetargetProvider(HttpRequest Request, Uri uri)
		{
			this.Request = Request;
			this.DestinationUri = uri;
		}

		public abstract HttpWebRequest CreateRetargetedRequest();
		public abstract void WriteRequestStream(Stream requestStream);

		protected virtual void InitializeRequestCookies(HttpWebRequest retargeting_request)
		{
			// ProxyPageHandler.ProcessSetCookieHeader fills this collection after the ValidateUser
			// call; until then it is absent and no cookies at all are added, including those of
			// the incoming request.
			var cookie_collection = HttpContext.Current.Session["ProxyCookieCollection"] as System.Web.HttpCookieCollection;
			if (cookie_collection == null)
			{
				return;
			}
			if (retargeting_request.CookieContainer == null)
			{
				retargeting_request.CookieContainer = new CookieContainer();
			}
			// Each stored cookie is copied into a System.Net.Cookie scoped to DestinationUri,
			// keeping name, value and HttpOnly.
			foreach (string key in cookie_collection)
			{
				var hcookie = cookie_collection[key];
				var cookie = new Cookie(hcookie.Name, hcookie.Value);
				cookie.HttpOnly = hcookie.HttpOnly;
				retargeting_request.CookieContainer.Add(DestinationUri, cookie);
			}
			// Cookies taken from the incoming request are added after the stored ones.
			retargeting_request.CookieContainer.Add(this.DestinationUri, HttpUtilities.GetCookieCollectionFromRequest(Request, true));
		}
		/// <summary>
		/// Returns the text produced by applying an embedded stylesheet, named
		/// UserNotifications.Data. plus query_xslt_name, to the document &lt;input/&gt;; arg_list
		/// supplies all the data, as the input document carries none.
		/// </summary>
		protected virtual string GetQuery(XsltArgumentList arg_list, string query_xslt_name)
		{
			var xslTransformer = new XslCompiledTransform();
			var inputDOM = XmlHelper.CreateXmlDocument();
			XmlHelper.LoadXml(inputDOM, @"<input/>");

			var readerSettings = new XmlReaderSettings();
			readerSettings.XmlResolver = null;
			// The reader and the document both have a null resolver while the stylesheet text is
			// read. A missing resource gives a null stream, and XmlReader.Create then throws.
			using (var xsltReader = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format(CultureInfo.InvariantCulture, "UserNotifications.Data.{0}", query_xslt_name)), readerSettings))
			{
				var xsltDoc = XmlHelper.CreateXmlDocument();
				xsltDoc.XmlResolver = null;
				xsltDoc.Load(xsltReader);
				xslTransformer.Load(xsltDoc);

				// Collects the transform output; the finally block closes it whether or not
				// Transform throws.
				StringWriter result = new StringWriter(CultureInfo.CurrentCulture);
				try
				{
					xslTransformer.Transform(inputDOM, arg_list, result);
					return result.ToString();
				}
				finally
				{
					result.Close();
				}
			}
		}
	}

	/// <summary>
	/// Pairs a retarget provider with a request sender. GetResponse passes the provider's request
	/// factory and body writer as delegates, so the sender decides when they run.
	/// </summary>
	internal class ProxyHttpWebRequest
	{
		private BaseRetargetProvider _provider;
		private IRequestSender _requestSender;

		/// <summary>
		/// For derived types; it sets neither field, and GetResponse is virtual so derived types
		/// can replace it.
		/// </summary>
		protected ProxyHttpWebRequest()
		{
		}

		public ProxyHttpWebRequest(BaseRetargetProvider provider, IRequestSender requestSender)
		{
			this._provider = provider;
			this._requestSender = requestSender;
		}

		public virtual WebResponse GetResponse()
		{
			return _requestSender.GetResponse(_provider.CreateRetargetedRequest, _provider.WriteRequestStream);
		}

		/// <summary>
		/// Wraps several requests into a ProxyRequestContainer returned as one ProxyHttpWebRequest;
		/// the page uses it to send the notification and update requests through a single
		/// GetResponse call.
		/// </summary>
		public static ProxyHttpWebRequest CombineRequests(params ProxyHttpWebRequest[] requests)
		{
			return new ProxyRequestContainer(requests);
		}
	}

	/// <summary>
	/// Forwards GetNotifications as an ApplyAML call whose body comes from
	/// get_notification_query.xslt, fed with the user ID and client date time parsed from the
	/// incoming request.
	/// </summary>
	internal class NotificationRetargetProvider : BaseRetargetProvider
	{
		private class ParameterContainer
		{
			public string CurrentUserID { get; set; }
			public string ClientDateTime { get; set; }

			/// <summary>
			/// Reads GetNotifications/Parameters/CurrentUserID and DateTime under the SOAP Body; if
			/// the Body or either node is missing, SelectSingleNode returns null and this throws a
			/// NullReferenceException that reaches the constructor's caller.
			/// </summary>
			private void Initialize(XmlDocument document)
			{
				const string path = "*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]";
				var soapBody = document.SelectSingleNode(path);
				var userIDNode = soapBody.SelectSingleNode("GetNotifications/Parameters/CurrentUserID");
				var userDateNode = soapBody.SelectSingleNode("GetNotifications/Parameters/DateTime");
				CurrentUserID = userIDNode.InnerText;
				ClientDateTime = userDateNode.InnerText;
			}

			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811")]
			public ParameterContainer(string xml)
			{
				XmlDocument document = XmlHelper.CreateXmlDocument();
				XmlHelper.LoadXml(document, xml);
				Initialize(document);
			}

			public ParameterContainer(Stream stream)
			{
				XmlDocument document = XmlHelper.CreateXmlDocument();
				XmlHelper.LoadXml(document, stream);
				Initialize(document);
			}
		}

		private ParameterContainer Parameters { get; set; }

		public NotificationRetargetProvider(HttpRequest Request, Uri uri) : base(Request, uri)
		{
			// The input stream is read and parsed here, at construction, so a malformed body fails
			// when the provider is created, before any request is sent.
			this.Parameters = new ParameterContainer(this.Request.InputStream);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		public override HttpWebRequest CreateRetargetedRequest()
		{
			ICookieContainerProvider provider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
			HttpWebRequest result = (HttpWebRequest)ApplicationRequestProvider.Instance.GetWebRequest(base.DestinationUri, provider);
			result.Method = "POST";
			result.ContentType = "application/xml";
			InitializeRequestCookies(result);
			result.Headers.Add("locale", Request.Headers["locale"]);
			result.Headers.Add("soapaction", "ApplyAML");
			result.Headers.Add("timezone_name", Request.Headers["timezone_name"]);
			result.Headers.Add("Accept-Language", Request.Headers["Accept-Language"]);
			return result;
		}

		/// <summary>
		/// Sends four parameters: the two parsed values plus the same envelope start and end
		/// strings that UpdateRetargetProvider uses.
		/// </summary>
		public override void WriteRequestStream(Stream request_stream)
		{
			using (var stream_writer = new StreamWriter(request_stream, System.Text.Encoding.Unicode))
			{
				var ArgList = new XsltArgumentList();
				ArgList.AddParam("CurrentUserID", string.Empty, Parameters.CurrentUserID);
				ArgList.AddParam("DateTime", string.Empty, Parameters.ClientDateTime);
				ArgList.AddParam("EnvelopeBodyStart", string.Empty, "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:i18n=\"http://www.vendor.example/I18N\"><SOAP-ENV:Body>");
				ArgList.AddParam("EnvelopeBodyEnd", string.Empty, "</SOAP-ENV:Body></SOAP-ENV:Envelope>");
				string resXml = GetQuery(ArgList, "get_notification_query.xslt");
				
				stream_writer.Write(resXml);
				stream_writer.Flush();
			}
		}
	}

	/// <summary>
	/// Page whose Load handler does the proxying; the only text it writes is the relayed response.
	/// </summary>
	public class ProxyPageHandler : Page
	{
		/// <summary>
		/// Only these soapaction values are proxied; any other value, or a missing header, leaves
		/// the response empty.
		/// </summary>
		private HashSet<string> allowedActions;
		private string InnovatorServerUrl
		{
			get
			{
				// Keeps the scheme, host and port of the current request and swaps the path for
				// the application's InnovatorServer.aspx.
				var uriBuilder = new UriBuilder(Request.Url);
				uriBuilder.Path = this.Page.ResolveUrl("~/InnovatorServer.aspx");
				return uriBuilder.Uri.AbsoluteUri;
			}
		}
		/// <summary>
		/// Static, so the discovery info fetched on first use stays for the lifetime of the
		/// application domain and is shared by all page instances.
		/// </summary>
		private static ServerDiscoveryInfo _serverDiscoveryInfo = null;
		private ServerDiscoveryInfo ServerDiscoveryInfo
		{
			get
			{
				if (_serverDiscoveryInfo == null)
				{
					var infoProvider = new ServerDiscoveryInfoProvider(InnovatorServerUrl);
					_serverDiscoveryInfo = infoProvider.Get();
					return _serverDiscoveryInfo;
				}
				else
				{
					return _serverDiscoveryInfo;
				}
			}
		}

		public ProxyPageHandler()
		{
			this.Load += new EventHandler(UserNotificationsHandler_Load);
			this.allowedActions = new HashSet<string>()
			{
				"GetNotifications",
				"Logoff",
			};
		}

		/// <summary>
		/// Rebuilds Session["ProxyCookieCollection"] from the response. The collection is created
		/// or emptied first, so afterwards it holds at most the ASP.NET_SessionId cookie, or
		/// nothing if the header is absent.
		/// </summary>
		private void ProcessSetCookieHeader(HttpWebResponse response)
		{
			var cookie_collection = Session["ProxyCookieCollection"] as System.Web.HttpCookieCollection;
			if (cookie_collection == null)
			{
				cookie_collection = new System.Web.HttpCookieCollection();
				Session["ProxyCookieCollection"] = cookie_collection;
			}
			else
			{
				cookie_collection.Clear();
			}
			var cookie_header = response.Headers["set-cookie"];
			if (string.IsNullOrEmpty(cookie_header))
			{
				return;
			}
			// The match stops at ';', '|' or '.'; for "ASP.NET_SessionId=abc123; path=/; HttpOnly"
			// it yields "ASP.NET_SessionId=abc123", which splits into the name ASP.NET_SessionId
			// and the value abc123.
			var aspSessionIdCookie = Regex.Match(cookie_header, "ASP.NET_SessionId=[^;|.]*");
			if (aspSessionIdCookie.Success)
			{
				var pairs = aspSessionIdCookie.Value.Split("=".ToCharArray());
				var cookie = new HttpCookie(pairs[0], pairs[1]);
				// CR and LF are stripped from path, name and value before the cookie is stored.
				cookie.Path = HeaderUtilities.RemoveCrLf("/");
				cookie.Value = HeaderUtilities.RemoveCrLf(cookie.Value);
				cookie.Name = HeaderUtilities.RemoveCrLf(cookie.Name);
				cookie.HttpOnly = true;
				cookie_collection.Add(cookie);
			}
		}
		private void InitializeProxySession(BaseRetargetProvider initialize_session_provider, IRequestSender requestSender)
		{
			// The flag makes the ValidateUser exchange run once per ASP.NET session. It is set
			// only after the response is processed, so an exception leaves it unset and the next
			// request tries again.
			if (Session["InitializeProxySession"] != null)
			{
				return;
			}
			var initialize_session_request = new ProxyHttpWebRequest(initialize_session_provider, requestSender);
			using (var response = (HttpWebResponse)initialize_session_request.GetResponse())
			{
				ProcessSetCookieHeader(response);
			}
			Session["InitializeProxySession"] = "initialized";
		}

		protected virtual void UserNotificationsHandler_Load(object sender, EventArgs e)
		{
			IAuthenticator authenticator;
			// When a validated bearer token is present, token authentication is used with an
			// impersonation token provider from the discovered token endpoint. Otherwise
			// credentials come from the authuser, authpassword and database headers.
			TokenValidationInfo validationInfo = TokenValidationInfo.Get(this.Request.RequestContext.HttpContext);
			if (validationInfo != null)
			{
				var token = validationInfo.Token;
				var tokenProvider = TokenProviderFactory.CreateImpersonateTokenProvider(this.ServerDiscoveryInfo.TokenEndpoint, validationInfo.User, validationInfo.Database);
				authenticator = new BearerTokenAuthenticator(token, tokenProvider, ProtocolType.New);
			}
			else
			{
				authenticator = new AuthHeadersAuthenticator(this.Request.Headers["authuser"], this.Request.Headers["authpassword"], this.Request.Headers["database"]);
			}
			IRequestSender requestSender = new AuthenticatedRequestSender(authenticator);

			var soapAction = Request.Headers["soapaction"];
			if (allowedActions.Contains(soapAction))
			{
				var uriBuilder = new UriBuilder(this.Request.Url);
				// Both actions are sent to NotificationServer.aspx on the scheme, host and port of
				// this request.
				uriBuilder.Path = this.Page.ResolveUrl("~/UserNotifications/Auth/NotificationServer.aspx");
				string innovResponse = null;

				switch (soapAction)
				{
					case "Logoff":
						BaseRetargetProvider logoffProvider = new LogoffRetargetProvider(Request, uriBuilder.Uri);
						try
						{
							ProxyHttpWebRequest proxyRequest = new ProxyHttpWebRequest(logoffProvider, requestSender);
							using (WebResponse response = proxyRequest.GetResponse())
							{
								if (response != null)
								{
									using (StreamReader sr = new StreamReader(response.GetResponseStream()))
									{
										innovResponse = sr.ReadToEnd();
									}
								}
							}
						}
						catch (WebException)
						{
							// A WebException ends the handler with nothing written.
							return;
						}
						break;
					case "GetNotifications":
						BaseRetargetProvider initializeSessionProvider = new InitializeSessionRetargetProvider(Request, uriBuilder.Uri);
						// Must run before the other providers' requests, because it stores the
						// session cookie that their InitializeRequestCookies reads.
						InitializeProxySession(initializeSessionProvider, requestSender);

						// Constructing this provider reads the request body, so a body lacking the
						// notification parameters throws here, outside the try block.
						BaseRetargetProvider notificationProvider = new NotificationRetargetProvider(Request, uriBuilder.Uri);

						BaseRetargetProvider updateProvider = new UpdateRetargetProvider(Request, uriBuilder.Uri);

						try
						{
							ProxyHttpWebRequest proxyNotificationRequest = new ProxyHttpWebRequest(notificationProvider, requestSender);
							ProxyHttpWebRequest proxyUpdateRequest = new ProxyHttpWebRequest(updateProvider, requestSender);
							ProxyHttpWebRequest combinedRequest = ProxyHttpWebRequest.CombineRequests(proxyNotificationRequest, proxyUpdateRequest);
							using (WebResponse response = combinedRequest.GetResponse())
							{
								if (response != null)
								{
									using (StreamReader sr = new StreamReader(response.GetResponseStream()))
									{
										innovResponse = sr.ReadToEnd();
									}
								}
							}
						}
						catch (WebException)
						{
							return;
						}
						break;
				}

				// Null or empty text means there was no response or an empty body; nothing is
				// written in either case.
				if (!string.IsNullOrEmpty(innovResponse))
				{
					Response.Write(innovResponse);
				}
			}
		}
	}
}
