using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using Aras.IOM;
using Xunit;

namespace ConversionFramework.Tests
{
	/// <summary>The web applications at PLM_BASE_URL (default http://127.0.0.1:8780), started by web/start.sh.</summary>
	internal static class Web
	{
		internal const string Database = "InnovatorSolutions";
		internal static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/');
		internal static readonly string ConversionServiceUrl = BaseUrl + "/ConversionServer/ConversionService.asmx";

		private static readonly object CopyLock = new object();
		private static bool _converterPlaced;
		private static string _webConfig;

		internal static Innovator Login()
		{
			var connection = IomFactory.CreateHttpServerConnection(BaseUrl + "/Server/InnovatorServer.aspx", Database, "admin", "innovator");
			var login = connection.Login();
			Assert.False(login.isError(), login.getErrorString());
			return IomFactory.CreateInnovator(connection);
		}

		/// <summary>This assembly's file where it was built (not a shadow copy).</summary>
		private static string AssemblyFile
		{
			get { return new Uri(typeof(TestConverter.ReportConverter).Assembly.CodeBase).LocalPath; }
		}

		/// <summary>The folder of this work tree's web applications, found above the test assembly.</summary>
		internal static string WebFolder
		{
			get
			{
				for (var dir = new DirectoryInfo(Path.GetDirectoryName(AssemblyFile)); dir != null; dir = dir.Parent)
				{
					if (Directory.Exists(Path.Combine(dir.FullName, "web", "ConversionServer")))
						return Path.Combine(dir.FullName, "web");
				}
				throw new InvalidOperationException("No web/ConversionServer folder above the test assembly.");
			}
		}

		private static string WebConfig
		{
			get { return Path.Combine(WebFolder, "ConversionServer", "web.config"); }
		}

		/// <summary>
		/// Puts this assembly (with the TestReport converter) in /ConversionServer's bin/, registers the converter
		/// in its web.config (the shipped one names no test class) and waits until the service can create that
		/// converter (a new assembly in bin/ or a changed web.config restarts the application).
		/// </summary>
		internal static void PlaceTestConverter()
		{
			lock (CopyLock)
			{
				if (_converterPlaced)
					return;
				var source = AssemblyFile;
				var target = Path.Combine(WebFolder, "ConversionServer", "bin", Path.GetFileName(source));
				if (!File.Exists(target) || !FilesEqual(source, target))
					File.Copy(source, target, true);
				_webConfig = File.ReadAllText(WebConfig);
				File.WriteAllText(WebConfig, _webConfig.Replace("<Converters>", "<Converters>\n      <Converter name=\"TestReport\" type=\"ConversionFramework.TestConverter.ReportConverter, ConversionFramework.Tests\" />"));
				var probe = TaskAml("PROBE" + Guid.NewGuid().ToString("N"), "TestReport", "F1000000000000000000000000000001", "probe");
				string response = null;
				for (var i = 0; i < 30; i++)
				{
					response = Convert(probe, Database, "admin", "innovator");
					if (response.Contains("<Status>"))
					{
						_converterPlaced = true;
						return;
					}
					Thread.Sleep(1000);
				}
				throw new InvalidOperationException("The conversion server does not run the test converter: " + response);
			}
		}

		/// <summary>Gives /ConversionServer its shipped web.config back.</summary>
		internal static void RemoveTestConverter()
		{
			lock (CopyLock)
			{
				if (_webConfig != null)
					File.WriteAllText(WebConfig, _webConfig);
				_webConfig = null;
				_converterPlaced = false;
			}
		}

		private static bool FilesEqual(string a, string b)
		{
			var x = File.ReadAllBytes(a);
			var y = File.ReadAllBytes(b);
			if (x.Length != y.Length)
				return false;
			for (var i = 0; i < x.Length; i++)
				if (x[i] != y[i])
					return false;
			return true;
		}

		/// <summary>A task with its rule and converter type inside, as the processing cycle sends it.</summary>
		internal static string TaskAml(string id, string converterName, string fileId, string userData)
		{
			return "<Item type=\"ConversionTask\" id=\"" + SecurityElement.Escape(id) + "\"><file_id>" + fileId + "</file_id><user_data>" + userData
				+ "</user_data><rule_id><Item type=\"ConversionRule\"><name>rule</name><converter_type><Item type=\"ConverterType\"><name>"
				+ converterName + "</name></Item></converter_type></Item></rule_id></Item>";
		}

		/// <summary>SOAP Convert(taskAML) with the given headers (a null one is left out); the response body, fault or not.</summary>
		internal static string Convert(string taskAml, string database, string user, string password)
		{
			var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<Convert xmlns=\"http://www.aras.example/Conversion\"><taskAML>" + SecurityElement.Escape(taskAml) + "</taskAML></Convert></soap:Body></soap:Envelope>");
			var request = (HttpWebRequest)WebRequest.Create(ConversionServiceUrl);
			request.Method = "POST";
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers["SOAPAction"] = "\"http://www.aras.example/Conversion/Convert\"";
			if (database != null)
				request.Headers["DB"] = database;
			if (user != null)
				request.Headers["AUTHUSER"] = user;
			if (password != null)
				request.Headers["AUTHPASSWORD"] = password;
			using (var stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);
			WebResponse response;
			try
			{
				response = request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				response = ex.Response;
			}
			using (response)
			using (var reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}
	}

	/// <summary>The tests that convert with TestReport: it is registered before the first of them and unregistered after the last.</summary>
	[CollectionDefinition("TestReport")]
	public class TestReportCollection : ICollectionFixture<TestReportRegistration>
	{
	}

	public sealed class TestReportRegistration : IDisposable
	{
		public TestReportRegistration()
		{
			Web.PlaceTestConverter();
		}

		public void Dispose()
		{
			Web.RemoveTestConverter();
		}
	}
}
