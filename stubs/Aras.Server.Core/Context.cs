// Stand-in for the PLM server core: the call contexts each request runs in, the error lookup, ids.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Xml;
using Aras.IOM;

namespace Aras.Server.Core
{
	public interface IErrorLookup
	{
		string Lookup(string key, params object[] args);
	}

	/// <summary>Messages by key from the core's ErrorMessages.xml.</summary>
	public sealed class ErrorLookup : IErrorLookup
	{
		private static readonly Dictionary<string, string> Messages = Load();

		private static Dictionary<string, string> Load()
		{
			var messages = new Dictionary<string, string>(StringComparer.Ordinal);
			using (var stream = typeof(ErrorLookup).Assembly.GetManifestResourceStream("Aras.Server.Core.ErrorMessages.xml"))
			{
				var doc = new XmlDocument();
				doc.Load(stream);
				foreach (XmlElement e in doc.SelectNodes("/errors/error"))
					messages[e.GetAttribute("key")] = e.InnerText;
			}
			return messages;
		}

		public string Lookup(string key, params object[] args)
		{
			string format;
			if (!Messages.TryGetValue(key, out format))
				return key;
			return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}

	public interface IGuidModule
	{
		string NewId();
	}

	public sealed partial class GuidModule : IGuidModule
	{
		public string NewId()
		{
			return Guid.NewGuid().ToString("N").ToUpperInvariant();
		}
	}

	public interface IInnovatorSession
	{
		object this[string key] { get; set; }
	}

	/// <summary>Session state that lives as long as one context.</summary>
	public class PerInstanceSessionState : IInnovatorSession
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public object this[string key]
		{
			get { object v; return _values.TryGetValue(key, out v) ? v : null; }
			set { _values[key] = value; }
		}
	}

	public partial interface IInnovatorContext
	{
		HttpContext HttpContext { get; }
		HttpRequest HttpRequest { get; }
		IInnovatorSession Session { get; }
		string ClientIPAddress { get; }
	}

	public partial class InnovatorContext : IInnovatorContext
	{
		public InnovatorContext(HttpContext context, IInnovatorSession session)
		{
			HttpContext = context;
			Session = session;
		}

		public HttpContext HttpContext { get; }

		public HttpRequest HttpRequest
		{
			get { return HttpContext.Request; }
		}

		public IInnovatorSession Session { get; }

		public string ClientIPAddress
		{
			get { return HttpRequest.UserHostAddress; }
		}
	}

	public partial interface ICallContextInternal : IDisposable
	{
		Startup Startup { get; }
		IInnovatorContext InnovatorContext { get; }
		HttpRequest Request { get; }
		HttpResponse Response { get; }
		IErrorLookup ErrorLookup { get; }
		IGuidModule Guid { get; }
		IDatabase DB { get; }
		IGetItem GetItem { get; }
		IServerConnection IOMConnection { get; }
		string DatabaseName { get; }
		string UserId { get; }
	}

	/// <summary>The context of one request: its HTTP context, and after login its database and user.</summary>
	public partial class CallContextInternal : ICallContextInternal
	{
		private IServerConnection _connection;

		public CallContextInternal(HttpContext context)
			: this(new InnovatorContext(context, new PerInstanceSessionState()))
		{
		}

		public CallContextInternal(IInnovatorContext context)
		{
			InnovatorContext = context;
			Startup = new Startup(this);
			ErrorLookup = new ErrorLookup();
			Guid = new GuidModule();
		}

		public Startup Startup { get; }
		public IInnovatorContext InnovatorContext { get; }
		public IErrorLookup ErrorLookup { get; }
		public IGuidModule Guid { get; }

		public HttpRequest Request
		{
			get { return InnovatorContext.HttpRequest; }
		}

		public HttpResponse Response
		{
			get { return InnovatorContext.HttpContext.Response; }
		}

		public string DatabaseName { get; private set; }
		public string UserId { get; private set; }
		internal InnovatorStore Store { get; private set; }

		public IDatabase DB
		{
			get { return Store; }
		}

		public IGetItem GetItem
		{
			get { return new GetItemInternal(this); }
		}

		/// <summary>The connection that server methods' IOM calls go through: back into this server, as this user.</summary>
		public IServerConnection IOMConnection
		{
			get
			{
				return _connection ?? (_connection = new InProcessServerConnection(DatabaseName, UserId,
					(action, inDom, outDom) =>
					{
						try
						{
							outDom.LoadXml(Startup.Dispatch(action, inDom).OuterXml);
						}
						catch (Exception ex)
						{
							Soap.SetErrorMessage(outDom, ex, null);
						}
					}));
			}
		}

		/// <summary>Binds the context to a database and a user who passed login.</summary>
		internal void SetUser(InnovatorStore store, string userId)
		{
			Store = store;
			DatabaseName = store.Name;
			UserId = userId;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>The public face of a call context, handed to server methods and pages.</summary>
	public class CallContext : IDisposable
	{
		public CallContext(ICallContextInternal callContextInternal)
		{
			CallContextInternal = callContextInternal;
		}

		public ICallContextInternal CallContextInternal { get; }

		public void Dispose()
		{
		}
	}
}
