// Stand-in for the PLM client API (IOM): the server connections and request senders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Aras.OAuth.Model;
using Aras.OAuth.TokenClient;

namespace Aras.IOM
{
	public interface IServerConnection
	{
		void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom);
		string GetDatabaseName();
		string getUserID();
	}

	public abstract class ServerConnectionBase : IServerConnection
	{
		internal const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		protected string userId;

		public abstract void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom);
		public abstract string GetDatabaseName();

		public string getUserID()
		{
			return userId;
		}

		/// <summary>Wraps the AML of inDom in a SOAP envelope whose body element is the action name.</summary>
		internal static string BuildSoapMessage(string actionName, XmlDocument inDom)
		{
			return "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"" + SoapEnvelopeNamespace + "\"><SOAP-ENV:Body><" + actionName + ">"
				+ (inDom.DocumentElement == null ? "" : inDom.DocumentElement.OuterXml)
				+ "</" + actionName + "></SOAP-ENV:Body></SOAP-ENV:Envelope>";
		}
	}

	public interface IAuthenticator
	{
		IEnumerable<KeyValuePair<string, string>> GetAuthenticationHeaders();
	}

	/// <summary>User, password hash (MD5, hex) and database sent as request headers.</summary>
	public class AuthHeadersAuthenticator : IAuthenticator
	{
		private readonly string _user;
		private readonly string _password;
		private readonly string _database;

		public AuthHeadersAuthenticator(string user, string password, string database)
		{
			_user = user;
			_password = password;
			_database = database;
		}

		public IEnumerable<KeyValuePair<string, string>> GetAuthenticationHeaders()
		{
			yield return new KeyValuePair<string, string>("AUTHUSER", _user ?? "");
			yield return new KeyValuePair<string, string>("AUTHPASSWORD", _password ?? "");
			yield return new KeyValuePair<string, string>("DATABASE", _database ?? "");
		}
	}

	/// <summary>
	/// A bearer token in the protocol's authorization header: the token given, else one from the provider;
	/// when the server answers 401 the sender asks the provider for a new one and tries once more.
	/// </summary>
	public class BearerTokenAuthenticator : IAuthenticator
	{
		private readonly ITokenProvider _tokenProvider;
		private readonly ProtocolType _protocolType;
		private string _token;

		public BearerTokenAuthenticator(ITokenProvider tokenProvider, ProtocolType protocolType)
			: this(null, tokenProvider, protocolType)
		{
		}

		public BearerTokenAuthenticator(string token, ITokenProvider tokenProvider, ProtocolType protocolType)
		{
			_token = token;
			_tokenProvider = tokenProvider;
			_protocolType = protocolType;
		}

		public IEnumerable<KeyValuePair<string, string>> GetAuthenticationHeaders()
		{
			if (string.IsNullOrEmpty(_token) && _tokenProvider != null)
				_token = _tokenProvider.GetToken();
			yield return new KeyValuePair<string, string>(ProtocolInfo.Get(_protocolType).AuthorizationHeader, "Bearer " + _token);
		}

		internal bool RenewToken()
		{
			if (_tokenProvider == null)
				return false;
			_token = _tokenProvider.GetToken();
			return true;
		}
	}

	public interface IRequestSender
	{
		WebResponse GetResponse(Func<HttpWebRequest> requestFactory, Action<Stream> writeBody);
		WebResponse GetResponse(Func<HttpWebRequest> requestFactory);
		Task<WebResponse> GetResponseAsync(Func<HttpWebRequest> requestFactory, Func<Stream, Task> writeBody);
	}

	/// <summary>Sends requests with the authenticator's headers; an error status throws its WebException, as HttpWebRequest does.</summary>
	public class AuthenticatedRequestSender : IRequestSender
	{
		private readonly IAuthenticator _authenticator;

		public AuthenticatedRequestSender(IAuthenticator authenticator)
		{
			_authenticator = authenticator;
		}

		private HttpWebRequest Prepare(Func<HttpWebRequest> requestFactory)
		{
			var request = requestFactory();
			if (_authenticator != null)
			{
				foreach (var header in _authenticator.GetAuthenticationHeaders())
					request.Headers[header.Key] = header.Value;
			}
			return request;
		}

		public WebResponse GetResponse(Func<HttpWebRequest> requestFactory)
		{
			return GetResponse(requestFactory, null);
		}

		public WebResponse GetResponse(Func<HttpWebRequest> requestFactory, Action<Stream> writeBody)
		{
			try
			{
				return Send(requestFactory, writeBody);
			}
			catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized
				&& (_authenticator as BearerTokenAuthenticator)?.RenewToken() == true)
			{
				ex.Response.Dispose();
				return Send(requestFactory, writeBody);
			}
		}

		private WebResponse Send(Func<HttpWebRequest> requestFactory, Action<Stream> writeBody)
		{
			var request = Prepare(requestFactory);
			if (writeBody != null)
			{
				using (var stream = request.GetRequestStream())
					writeBody(stream);
			}
			return request.GetResponse();
		}

		public async Task<WebResponse> GetResponseAsync(Func<HttpWebRequest> requestFactory, Func<Stream, Task> writeBody)
		{
			var request = Prepare(requestFactory);
			if (writeBody != null)
			{
				using (var stream = await request.GetRequestStreamAsync())
					await writeBody(stream);
			}
			return await request.GetResponseAsync();
		}
	}

	/// <summary>Posts SOAP/AML to the server's InnovatorServer.aspx.</summary>
	public partial class HttpServerConnection : ServerConnectionBase
	{
		private readonly string _serverUrl;
		private readonly string _database;
		private readonly IRequestSender _sender;
		private readonly CookieContainer _cookies = new CookieContainer();
		private readonly string _locale;
		private readonly string _timeZoneName;

		public bool AutoReloginOnSessionTimeout { get; set; }

		internal string Locale
		{
			get { return _locale; }
		}

		internal string TimeZoneName
		{
			get { return _timeZoneName; }
		}

		public HttpServerConnection(string serverUrl, string database, IAuthenticator authenticator)
			: this(serverUrl, database, authenticator, null, null)
		{
		}

		public HttpServerConnection(string serverUrl, string database, IAuthenticator authenticator, string locale, string timeZoneName)
		{
			_serverUrl = ToServerUrl(serverUrl);
			_database = database;
			_sender = new AuthenticatedRequestSender(authenticator);
			_locale = locale;
			_timeZoneName = timeZoneName;
		}

		private static string ToServerUrl(string url)
		{
			if (url.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
				return url;
			url = url.TrimEnd('/');
			if (url.EndsWith("/Server", StringComparison.OrdinalIgnoreCase))
				return url + "/InnovatorServer.aspx";
			return url + "/Server/InnovatorServer.aspx";
		}

		public override string GetDatabaseName()
		{
			return _database;
		}

		public void AppendCookies(CookieCollection cookies)
		{
			_cookies.Add(new Uri(_serverUrl), cookies);
		}

		public override void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom)
		{
			var body = Encoding.UTF8.GetBytes(BuildSoapMessage(actionName, inDom));
			using (var response = SendAuthenticated(() =>
			{
				var request = (HttpWebRequest)WebRequest.Create(_serverUrl);
				request.Method = "POST";
				request.ContentType = "text/xml; charset=utf-8";
				request.CookieContainer = _cookies;
				request.Headers["SOAPACTION"] = actionName;
				if (!string.IsNullOrEmpty(_locale))
					request.Headers["LOCALE"] = _locale;
				if (!string.IsNullOrEmpty(_timeZoneName))
					request.Headers["TIMEZONE_NAME"] = _timeZoneName;
				return request;
			}, s => s.Write(body, 0, body.Length)))
			using (var stream = response.GetResponseStream())
			{
				outDom.Load(stream);
			}
		}

		public Item Login()
		{
			var inDom = new XmlDocument();
			inDom.LoadXml("<Item/>");
			var outDom = new XmlDocument();
			CallAction("ValidateUser", inDom, outDom);
			var result = new Item(this, outDom);
			if (!result.isError())
				userId = outDom.SelectSingleNode(Item.XPathResult + "/id")?.InnerText;
			return result;
		}

		public void Logout()
		{
			var inDom = new XmlDocument();
			inDom.LoadXml("<logoff skip_unlock=\"0\"/>");
			CallAction("LogOff", inDom, new XmlDocument());
			userId = null;
		}
	}

	/// <summary>Connection of server methods: hands each action to the server in the same process.</summary>
	public class InProcessServerConnection : ServerConnectionBase
	{
		private readonly Action<string, XmlDocument, XmlDocument> _callAction;
		private readonly string _database;

		public InProcessServerConnection(string database, string userId, Action<string, XmlDocument, XmlDocument> callAction)
		{
			_database = database;
			this.userId = userId;
			_callAction = callAction;
		}

		public override string GetDatabaseName()
		{
			return _database;
		}

		public override void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom)
		{
			var request = new XmlDocument();
			request.LoadXml(BuildSoapMessage(actionName, inDom));
			_callAction(actionName, request, outDom);
		}
	}

	public static class IomFactory
	{
		public static Innovator CreateInnovator(IServerConnection connection)
		{
			return new Innovator(connection);
		}

		public static HttpServerConnection CreateHttpServerConnection(string serverUrl, string database, string userName, string password)
		{
			return new HttpServerConnection(serverUrl, database, new AuthHeadersAuthenticator(userName, Innovator.ScalcMD5(password), database));
		}
	}
}
