/*
 * Builds a VaultServer from the given HttpContext when constructed, and WebVaultMain passes
 * control straight to that server's main entry.
 */
using System.Web;
using Aras.Server.Vault;

namespace Aras.Web.Vault
{
  public class WebVaultServer
  {      
    private VaultServer _server;

    public WebVaultServer(HttpContext callingContext)
    {
      _server = new VaultServer(callingContext);
    }

    public void WebVaultMain()
    {
      _server.VaultServerMain();
    }
  }
}
