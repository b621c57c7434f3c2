// The vault's resource class namespace (Utils.cs imports it); the vault reads no resources from it.
namespace Aras.Server.Vault.Properties
{
    internal static class Resources
    {
    }
}
