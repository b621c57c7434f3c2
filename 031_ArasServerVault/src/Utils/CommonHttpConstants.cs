namespace Aras.Server.Vault.Utils
{
    /// <summary>
    /// HTTP names the vault compares against and sends.
    /// </summary>
    internal static class CommonHttpConstants
    {
        public const string ContentTypeOctetStream = "application/octet-stream";
        public const string HttpMethodGet = "GET";
    }
}
