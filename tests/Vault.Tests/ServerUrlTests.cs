using System.Collections.Specialized;
using Xunit;

namespace Vault.Tests
{
	/// <summary>The URL the vault builds from its AppServerURL pattern and the request's server variables.</summary>
	public class ServerUrlTests
	{
		[Fact]
		public void ClientHostWithoutPort_GivesNoColon()
		{
			var variables = new NameValueCollection
			{
				{ "SCRIPT_NAME", "/Vault/VaultServer.aspx" }, { "URL", "/Vault/VaultServer.aspx" },
				{ "SERVER_NAME", "plm.example" }, { "SERVER_PORT", "80" }, { "SERVER_PORT_SECURE", "0" },
				{ "HTTP_HOST", "plm.example" }, { "HTTPS", "off" }
			};
			var url = Aras.Server.Vault.Utils.Utils.TransformUrl("$[HTTP_PREFIX_CLIENT]$[HTTP_HOST_CLIENT]$[HTTP_PORT_CLIENT]/Server/InnovatorServer.aspx", variables);
			Assert.Equal("http://plm.example/Server/InnovatorServer.aspx", url);
		}
	}
}
