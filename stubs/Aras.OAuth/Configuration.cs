// Stands in for Aras.OAuth.Configuration: the OAuth client and token-validation configuration,
// read from OAuth.config in the application folder. The signing certificate it names is made on
// first use (a test certificate, PKCS#12 in the legacy format that Mono reads).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Aras.OAuth.Configuration
{
	public interface IConfigurationReader
	{
		ClientConfiguration GetClientConfiguration();

		TokenValidationConfiguration GetTokenValidationConfiguration();
	}

	public class ClientConfiguration
	{
		public string Id { get; set; }

		public string Secret { get; set; }

		public string ServerLocationUrl { get; set; }
	}

	public class CacheConfiguration
	{
		public bool Enabled { get; set; }

		public TimeSpan Duration { get; set; }
	}

	public class TokenValidationConfiguration
	{
		public string ServerId { get; set; }

		public X509Certificate2 Certificate { get; set; }

		public CacheConfiguration CacheConfiguration { get; set; }
	}

	/// <summary>
	/// Reads &lt;OAuth&gt;&lt;Client id secret serverLocationUrl/&gt;&lt;TokenValidation serverId
	/// certificateFile certificatePassword&gt;&lt;Cache enabled duration/&gt;&lt;/TokenValidation&gt;&lt;/OAuth&gt;.
	/// Values may name environment variables as %NAME%; a relative certificateFile is taken from the
	/// config file's folder, an empty one is plm-oauth-signing.p12 in the temporary folder.
	/// </summary>
	public class ConfigurationReader : IConfigurationReader
	{
		public const string FileName = "OAuth.config";

		private static readonly object CertificateLock = new object();

		private readonly string _path;

		public ConfigurationReader()
			: this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName))
		{
		}

		public ConfigurationReader(string path)
		{
			_path = path;
		}

		public ClientConfiguration GetClientConfiguration()
		{
			var client = Element("Client");
			return new ClientConfiguration
			{
				Id = Value(client, "id"),
				Secret = Value(client, "secret"),
				ServerLocationUrl = Value(client, "serverLocationUrl")
			};
		}

		public TokenValidationConfiguration GetTokenValidationConfiguration()
		{
			var validation = Element("TokenValidation");
			var cache = validation.SelectSingleNode("Cache") as XmlElement;
			var file = Value(validation, "certificateFile");
			file = string.IsNullOrEmpty(file)
				? Path.Combine(Path.GetTempPath(), "plm-oauth-signing.p12")
				: Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_path)), file);
			return new TokenValidationConfiguration
			{
				ServerId = Value(validation, "serverId"),
				Certificate = LoadCertificate(file, Value(validation, "certificatePassword") ?? string.Empty),
				CacheConfiguration = new CacheConfiguration
				{
					Enabled = cache != null && string.Equals(Value(cache, "enabled"), "true", StringComparison.OrdinalIgnoreCase),
					Duration = cache != null && !string.IsNullOrEmpty(Value(cache, "duration"))
						? TimeSpan.Parse(Value(cache, "duration"), CultureInfo.InvariantCulture)
						: TimeSpan.Zero
				}
			};
		}

		private XmlElement Element(string name)
		{
			var document = new XmlDocument();
			document.Load(_path);
			var element = document.DocumentElement.SelectSingleNode(name) as XmlElement;
			if (element == null)
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} has no {1} element.", _path, name));
			return element;
		}

		private static string Value(XmlElement element, string attribute)
		{
			return element.HasAttribute(attribute) ? Environment.ExpandEnvironmentVariables(element.GetAttribute(attribute)) : null;
		}

		private static X509Certificate2 LoadCertificate(string file, string password)
		{
			lock (CertificateLock)
			{
				if (!File.Exists(file))
					MakeCertificate(file, password);
			}
			return new X509Certificate2(file, password, X509KeyStorageFlags.Exportable);
		}

		/// <summary>Makes a self-signed RSA certificate with openssl, exported with SHA1/3DES so that
		/// Mono can import it; moved into place whole, so parallel starts see one file.</summary>
		private static void MakeCertificate(string file, string password)
		{
			var work = Path.Combine(Path.GetTempPath(), "plm-oauth-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(work);
			try
			{
				RunOpenSsl(work, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 3650 -subj /CN=OAuthServerStandIn");
				RunOpenSsl(work, "pkcs12 -export -in cert.pem -inkey key.pem -out signing.p12 -passout pass:" + password
					+ " -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				try
				{
					File.Move(Path.Combine(work, "signing.p12"), file);
				}
				catch (IOException)
				{
					if (!File.Exists(file))
						throw;
				}
			}
			finally
			{
				Directory.Delete(work, true);
			}
		}

		private static void RunOpenSsl(string workingDirectory, string arguments)
		{
			var start = new ProcessStartInfo("openssl", arguments)
			{
				WorkingDirectory = workingDirectory,
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true
			};
			using (var process = Process.Start(start))
			{
				var error = process.StandardError.ReadToEnd();
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException("openssl " + arguments.Split(' ')[0] + " failed: " + error);
			}
		}
	}
}
