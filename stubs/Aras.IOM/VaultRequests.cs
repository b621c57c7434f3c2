// Stand-in for the PLM client API (IOM): the vault as a client reaches it: its URL, file URLs (with a
// download token from the server's authentication broker) and requests sent with the connection's
// credentials (the conversion framework's VaultManager, part 027, and converters 005, 020 use them).
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace Aras.IOM
{
	public enum UrlType
	{
		None,
		SecurityToken
	}

	public partial class HttpServerConnection
	{
		private string _vaultUrl;

		/// <summary>Sends a request with this connection's authentication headers; an error status still yields its response.</summary>
		public WebResponse SendAuthenticated(Func<HttpWebRequest> requestFactory, Action<Stream> writeBody)
		{
			try
			{
				return _sender.GetResponse(requestFactory, writeBody);
			}
			catch (WebException ex) when (ex.Response != null)
			{
				return ex.Response;
			}
		}

		/// <summary>The first vault's URL, its server placeholders taken from this server's URL.</summary>
		public string GetVaultUrl()
		{
			if (_vaultUrl == null)
			{
				var vault = new Innovator(this).applyAML("<AML><Item type=\"Vault\" action=\"get\" select=\"vault_url\" maxRecords=\"1\"/></AML>");
				if (vault.isError())
					throw new ServerException("No vault: " + vault.getErrorString());
				var server = new Uri(_serverUrl);
				_vaultUrl = vault.getItemByIndex(0).getProperty("vault_url")
					.Replace("$[HTTP_PREFIX_SERVER]", server.Scheme + "://")
					.Replace("$[HTTP_HOST_SERVER]", server.Host)
					.Replace("$[HTTP_PORT_SERVER]", server.IsDefaultPort ? "" : ":" + server.Port.ToString(CultureInfo.InvariantCulture));
			}
			return _vaultUrl;
		}

		/// <summary>A one-time download token of the file from the server's AuthenticationBroker.asmx.</summary>
		internal string GetFileDownloadToken(string fileId)
		{
			const string ns = "http://schemas.datacontract.org/2004/07/Aras.AuthenticationBroker";
			var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<GetFileDownloadToken xmlns=\"http://tempuri.org/\"><param><fileId xmlns=\"" + ns + "\">" + SecurityElement.Escape(fileId) + "</fileId><dbName xmlns=\"" + ns + "\">"
				+ SecurityElement.Escape(_database) + "</dbName></param></GetFileDownloadToken></soap:Body></soap:Envelope>");
			var brokerUrl = _serverUrl.Substring(0, _serverUrl.LastIndexOf('/') + 1) + "AuthenticationBroker.asmx";
			using (var response = SendAuthenticated(() =>
			{
				var request = (HttpWebRequest)WebRequest.Create(brokerUrl);
				request.Method = "POST";
				request.ContentType = "text/xml; charset=utf-8";
				request.Headers["SOAPAction"] = "\"http://tempuri.org/GetFileDownloadToken\"";
				return request;
			}, s => s.Write(body, 0, body.Length)))
			using (var stream = response.GetResponseStream())
			{
				var doc = new XmlDocument();
				doc.Load(stream);
				var token = doc.SelectSingleNode("//*[local-name()='GetFileDownloadTokenResult']");
				if (token == null)
					throw new ServerException("No download token for file " + fileId + ": " + doc.OuterXml);
				return token.InnerText;
			}
		}
	}

	public partial class Innovator
	{
		/// <summary>The vault URL of the file; with SecurityToken it carries a one-time download token.</summary>
		public string getFileUrl(string fileId, UrlType type)
		{
			var connection = _connection as HttpServerConnection;
			if (connection == null)
				throw new NotSupportedException("File URLs are given on an HTTP server connection only.");
			var file = getItemById("File", fileId);
			if (file == null)
				throw new ServerException("File " + fileId + " was not found.");
			var url = connection.GetVaultUrl() + "?dbName=" + Uri.EscapeDataString(connection.GetDatabaseName()) + "&fileID=" + Uri.EscapeDataString(fileId)
				+ "&fileName=" + Uri.EscapeDataString(file.getProperty("filename") ?? "");
			if (type == UrlType.SecurityToken)
				url += "&token=" + Uri.EscapeDataString(connection.GetFileDownloadToken(fileId));
			return url;
		}
	}
}
