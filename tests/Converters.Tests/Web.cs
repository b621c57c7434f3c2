/*
 * Logs in over IOM at a base URL taken from PLM_BASE_URL or a local default, and makes upper-case
 * GUID ids. It also posts a hand-built SOAP Convert call to the conversion service and returns the
 * body, whether that body is a result or a fault.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using Aras.IOM;
using Xunit;

namespace Converters.Tests
{
	/// <summary>The web applications at PLM_BASE_URL (default http://127.0.0.1:8780), started by web/start.sh.</summary>
	internal static class Web
	{
		internal const string Database = "InnovatorSolutions";
		/// <summary>
		/// Trailing slashes are trimmed so each appended path starts with exactly one.
		/// </summary>
		internal static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/');

		internal static HttpServerConnection Connect()
		{
			// Each call opens and logs in a new connection; a failed login fails the calling test
			// at once.
			var connection = IomFactory.CreateHttpServerConnection(BaseUrl + "/Server/InnovatorServer.aspx", Database, "admin", "innovator");
			var login = connection.Login();
			Assert.False(login.isError(), login.getErrorString());
			return connection;
		}

		internal static string NewId()
		{
			// 32 upper-case hex digits, with no dashes.
			return Guid.NewGuid().ToString("N").ToUpperInvariant();
		}

		/// <summary>SOAP Convert(taskAML) of a task whose rule names the converter; the response body, fault or not.</summary>
		internal static string Convert(string converterName, string fileId, string userData)
		{
			// The user data is escaped into the task AML, and the whole task is escaped again into
			// the SOAP body, so it arrives as the text of taskAML.
			var task = "<Item type=\"ConversionTask\" id=\"" + NewId() + "\"><file_id>" + fileId + "</file_id><user_data>" + SecurityElement.Escape(userData)
				+ "</user_data><rule_id><Item type=\"ConversionRule\"><name>rule</name><converter_type><Item type=\"ConverterType\"><name>"
				+ converterName + "</name></Item></converter_type></Item></rule_id></Item>";
			var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<Convert xmlns=\"http://www.aras.example/Conversion\"><taskAML>" + SecurityElement.Escape(task) + "</taskAML></Convert></soap:Body></soap:Envelope>");
			var request = (HttpWebRequest)WebRequest.Create(BaseUrl + "/ConversionServer/ConversionService.asmx");
			request.Method = "POST";
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers["SOAPAction"] = "\"http://www.aras.example/Conversion/Convert\"";
			// The database and credentials travel as HTTP headers, alongside the SOAP body.
			request.Headers["DB"] = Database;
			request.Headers["AUTHUSER"] = "admin";
			request.Headers["AUTHPASSWORD"] = "innovator";
			using (var stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);
			WebResponse response;
			// A SOAP fault comes back with an error status, which GetResponse raises as a
			// WebException. Its attached response is read instead, so callers can assert on the
			// fault text. Failures with no response still propagate.
			try
			{
				response = request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				response = ex.Response;
			}
			// Disposing the response also closes the stream the reader reads.
			using (response)
			using (var reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}
	}
}
