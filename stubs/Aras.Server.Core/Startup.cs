// Stand-in for the PLM server core: InnovatorServerMain, the SOAP/AML endpoint. A request is a SOAP
// envelope whose body element is the action (SOAPACTION header); user, password hash and database
// come in the AUTHUSER, AUTHPASSWORD and DATABASE headers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;

namespace Aras.Server.Core
{
	public class Startup
	{
		private readonly CallContextInternal _context;

		/// <summary>
		/// Set by token validation: the user login and database of a request's validated bearer token, or
		/// null when it has none. Such a request needs no password.
		/// </summary>
		public static Func<HttpContext, string[]> BearerTokenIdentity = InnovatorContext.BearerTokenIdentity;

		internal Startup(CallContextInternal context)
		{
			_context = context;
		}

		public void InnovatorServerMain()
		{
			XmlDocument outDom;
			try
			{
				var request = _context.Request;
				var inDom = BaseXml.CreateNewXMLDocument();
				if (request.InputStream.Length > 0)
					inDom.Load(request.InputStream);
				Login(_context.InnovatorContext.HttpContext);
				outDom = Dispatch((request.Headers["SOAPACTION"] ?? "").Trim('"'), inDom);
			}
			catch (Exception ex)
			{
				outDom = BaseXml.CreateNewXMLDocument();
				Soap.SetErrorMessage(outDom, ex, null);
			}
			new XMLResponse(outDom).EmitResponse(_context);
		}

		/// <summary>Checks the request's user against the store of its database (ValidateUser).</summary>
		internal void Login(HttpContext httpContext)
		{
			var request = httpContext.Request;
			var tokenIdentity = BearerTokenIdentity?.Invoke(httpContext);
			var login = tokenIdentity != null ? tokenIdentity[0] : request.Headers["AUTHUSER"];
			var database = tokenIdentity != null ? tokenIdentity[1] : request.Headers["DATABASE"];
			var userToken = request.Headers["AUTHUSERTOKEN"];
			var userId = tokenIdentity == null && !string.IsNullOrEmpty(userToken)
				? Aras.IOME.AuthenticationBrokerImplementation.ValidateUserToken(_context.ErrorLookup, database, userToken)
				: ValidateUser(_context.ErrorLookup, database, login, tokenIdentity != null ? null : request.Headers["AUTHPASSWORD"] ?? "");
			_context.SetUser(InnovatorStore.Get(database), userId);
		}

		/// <summary>The id of the enabled user with this login and password hash (any password when null); else an authentication fault.</summary>
		internal static string ValidateUser(IErrorLookup errorLookup, string database, string login, string passwordHash)
		{
			var store = InnovatorStore.Get(database);
			if (store == null)
				throw new InnovatorServerException("SOAP-ENV:Server.Authentication", errorLookup.Lookup("SOAP_DatabaseNotFound", database));
			var parameters = new InnovatorDBCommandParameterCollection();
			parameters.Add("@login", InnovatorDataType.String, login ?? "");
			var sql = "SELECT [id] FROM [innovator].[USER] WHERE [login_name] = @login AND COALESCE([logon_enabled], '1') <> '0'";
			if (passwordHash != null)
			{
				parameters.Add("@password", InnovatorDataType.String, passwordHash.ToLowerInvariant());
				sql += " AND LOWER([password]) = @password";
			}
			var rows = store.ExecuteSelectCommand(sql, parameters);
			if (rows.Eof)
				throw new InnovatorServerException("SOAP-ENV:Server.Authentication", errorLookup.Lookup("SOAP_AuthenticationFailed", login));
			return (string)rows["id"];
		}

		/// <summary>Runs one action on the request (a SOAP envelope, or its body content) and returns the SOAP answer.</summary>
		internal XmlDocument Dispatch(string action, XmlDocument inDom)
		{
			var request = Unwrap(inDom);
			var outDom = BaseXml.CreateNewXMLDocument();
			switch (action)
			{
				case "ValidateUser":
					var user = Soap.CreateResult(outDom);
					BaseXml.AppendNewNode(user, "id").InnerText = _context.UserId;
					BaseXml.AppendNewNode(user, "database").InnerText = _context.DatabaseName;
					return outDom;
				case "LogOff":
				case "Logoff":
					Soap.CreateResult(outDom);
					return outDom;
				case "ApplyItem":
				case "ApplyAML":
					return ApplyAml(request);
				case "ApplyMethod":
					var method = Soap.GetNotNullRequestItem(request, _context.ErrorLookup);
					if (Aras.IOME.Licensing.LicenseManager.IsLicenseCall(method.GetAttribute("action")))
					{
						Aras.IOME.Licensing.LicenseManager.Refuse(outDom, method.GetAttribute("action"));
						return outDom;
					}
					ServerItemAnalysis.Check(_context.Store, method, _context.ErrorLookup);
					return MethodRegistry.Contains(method.GetAttribute("action"))
						? MethodRegistry.Invoke(_context, method.GetAttribute("action"), request)
						: Fault(outDom, _context.ErrorLookup.Lookup("SOAP_ActionNotSupported", method.GetAttribute("action")));
			}
			if (Aras.IOME.Licensing.LicenseManager.IsLicenseCall(action))
			{
				Aras.IOME.Licensing.LicenseManager.Refuse(outDom, action);
				return outDom;
			}
			if (MethodRegistry.Contains(action))
				return MethodRegistry.Invoke(_context, action, request);
			return Fault(outDom, _context.ErrorLookup.Lookup("SOAP_ActionNotSupported", action));
		}

		private static XmlDocument Fault(XmlDocument doc, string message)
		{
			Soap.SetFault(doc, "SOAP-ENV:Server", message);
			return doc;
		}

		private static XmlDocument Unwrap(XmlDocument inDom)
		{
			var root = inDom.DocumentElement;
			if (root == null || root.LocalName != "Envelope")
				return inDom;
			var wrapper = root.SelectSingleNode("*[local-name()='Body']/*") as XmlElement;
			var content = wrapper?.ChildNodes.OfType<XmlElement>().ToList();
			var doc = BaseXml.CreateNewXMLDocument();
			if (wrapper != null)
				doc.AppendChild(doc.ImportNode(content.Count == 1 ? content[0] : wrapper, true));
			return doc;
		}

		private XmlDocument ApplyAml(XmlDocument request)
		{
			var root = request.DocumentElement;
			var items = root == null ? new List<XmlElement>()
				: root.Name == "Item" ? new List<XmlElement> { root } : root.SelectNodes("Item").Cast<XmlElement>().ToList();
			if (items.Count == 0)
				Soap.GetNotNullRequestItem(request, _context.ErrorLookup);
			var outDom = BaseXml.CreateNewXMLDocument();
			// Licence actions on items (e.g. ItemType GetSelfReportingLicenseData) are refused like the SOAP ones.
			var licenseCall = items.FirstOrDefault(i => Aras.IOME.Licensing.LicenseManager.IsLicenseCall(i.GetAttribute("action")));
			if (licenseCall != null)
			{
				Aras.IOME.Licensing.LicenseManager.Refuse(outDom, licenseCall.GetAttribute("action"));
				return outDom;
			}
			foreach (var item in items)
				ServerItemAnalysis.Check(_context.Store, item, _context.ErrorLookup);
			var result = Soap.CreateResult(outDom);
			var applier = new ItemApplier(_context.Store, _context.ErrorLookup, _context);
			_context.Store.InTransaction(() =>
			{
				foreach (var item in items)
					applier.Apply(item, result);
			});
			if (result.ChildNodes.Count == 0 && items.All(i => i.GetAttribute("action") == "get"))
				Soap.SetFault(outDom, "0", _context.ErrorLookup.Lookup("SOAP_NoItemsFound", items[0].GetAttribute("type")));
			return outDom;
		}
	}
}
