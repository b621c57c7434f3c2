// Stand-in for the PLM server core: the server config file InnovatorServerConfig.xml (databases, licence
// entry, OAuth server URL patterns) and the server info built from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;

namespace Aras.Server.Core
{
	public class OAuthServerUrl
	{
		public OAuthServerUrl(string value)
		{
			Value = value;
		}

		public string Value { get; }
	}

	/// <summary>
	/// &lt;Innovator&gt;
	///   &lt;DB-Connection id="NAME" seed="data file" file="SQLite file (default: in the temp folder)"/&gt; ...
	///   &lt;License .../&gt;
	///   &lt;ServerInfo version="..."/&gt;
	///   &lt;OAuthServerDiscovery&gt;&lt;Urls&gt;&lt;Url value="pattern"/&gt;&lt;/Urls&gt;&lt;/OAuthServerDiscovery&gt;
	/// &lt;/Innovator&gt;
	/// </summary>
	public class InnovatorServerConfig
	{
		internal sealed class DatabaseEntry
		{
			internal string Id;
			internal string Seed;
			internal string File;
		}

		private static readonly object Sync = new object();
		private static InnovatorServerConfig _config;
		private readonly XmlDocument _doc;

		/// <summary>The folder of the config file: the environment's PLM_SERVER_CONFIG_DIR, else the web app's root.</summary>
		internal static string ConfigFolder
		{
			get
			{
				var folder = Environment.GetEnvironmentVariable("PLM_SERVER_CONFIG_DIR");
				if (!string.IsNullOrEmpty(folder))
					return folder;
				return HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
			}
		}

		private InnovatorServerConfig(XmlDocument doc)
		{
			_doc = doc;
		}

		public static InnovatorServerConfig GetServerConfig()
		{
			lock (Sync)
			{
				if (_config == null)
				{
					var doc = new XmlDocument();
					doc.Load(Path.Combine(ConfigFolder, "InnovatorServerConfig.xml"));
					_config = new InnovatorServerConfig(doc);
				}
				return _config;
			}
		}

		internal IEnumerable<DatabaseEntry> Databases
		{
			get
			{
				foreach (XmlElement db in _doc.SelectNodes("/Innovator/DB-Connection"))
				{
					var file = db.GetAttribute("file");
					yield return new DatabaseEntry
					{
						Id = db.GetAttribute("id"),
						Seed = Path.Combine(ConfigFolder, db.GetAttribute("seed")),
						File = file == "" ? Path.Combine(Path.GetTempPath(), "plm-server", db.GetAttribute("id") + "-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".sqlite")
							: Path.Combine(ConfigFolder, file)
					};
				}
			}
		}

		internal DatabaseEntry GetDatabase(string id)
		{
			return Databases.FirstOrDefault(d => string.Equals(d.Id, id, StringComparison.OrdinalIgnoreCase));
		}

		public string GetDBListAsXml()
		{
			var doc = BaseXml.CreateNewXMLDocument();
			var list = doc.AppendChild(doc.CreateElement("DBList"));
			foreach (var db in Databases)
				((XmlElement)list.AppendChild(doc.CreateElement("DB"))).SetAttribute("id", db.Id);
			return doc.OuterXml;
		}

		public IEnumerable<OAuthServerUrl> GetOAuthServerUrls()
		{
			return _doc.SelectNodes("/Innovator/OAuthServerDiscovery/Urls/Url").Cast<XmlElement>()
				.Select(u => new OAuthServerUrl(u.GetAttribute("value"))).ToList();
		}

		internal string ServerVersion
		{
			get { return (_doc.SelectSingleNode("/Innovator/ServerInfo/@version") as XmlAttribute)?.Value ?? ""; }
		}

		/// <summary>Licence information is kept by the licence server, which refuses every request: the answer is its fault.</summary>
		public void GetLicenseInfo(XmlElement requestItem, XmlDocument responseDom)
		{
			Soap.SetFault(responseDom, "SOAP-ENV:Server", new ErrorLookup().Lookup("SOAP_LicenseRefused", "license info"));
		}
	}

	public static class InnovatorApplication
	{
		public static XmlDocument ServerInfoXmlDom(CallContext context)
		{
			var config = InnovatorServerConfig.GetServerConfig();
			var doc = BaseXml.CreateNewXMLDocument();
			var info = (XmlElement)doc.AppendChild(doc.CreateElement("ServerInfo"));
			BaseXml.AppendNewNode(info, "Version").InnerText = config.ServerVersion;
			BaseXml.AppendNewNode(info, "ServerName").InnerText = Environment.MachineName;
			var databases = BaseXml.AppendNewNode(info, "Databases");
			foreach (var db in config.Databases)
				BaseXml.AppendNewNode(databases, "Database").InnerText = db.Id;
			var request = context.CallContextInternal.InnovatorContext?.HttpRequest;
			if (request != null)
				BaseXml.AppendNewNode(info, "ServerUrl").InnerText = request.Url.GetLeftPart(UriPartial.Path);
			return doc;
		}
	}
}
