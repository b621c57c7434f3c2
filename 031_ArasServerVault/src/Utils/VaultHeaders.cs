/*
 * Names the HTTP headers, and the dbName request parameter, that carry the database, SOAP action,
 * user name, password, user token and vault id.
 */
using System.Web;

namespace Aras.Server.Vault.Utils
{
    /// <summary>
    /// Description of HTTP headers names
    /// </summary>
    internal class VaultHeaders
    {
        public const string DbNameHeader = "DATABASE";
        public const string DbNameParam = "dbName";
        public const string SoapActionHeader = "SOAPAction";
        public const string UserHeader = "AUTHUSER";
        public const string UserPasswordHeader = "AUTHPASSWORD";
        public const string UserToken = "AUTHUSERTOKEN";
        public const string VaultIdHeader = "VAULTID";
    }
}
