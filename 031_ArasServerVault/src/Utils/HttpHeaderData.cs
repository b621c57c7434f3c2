namespace Aras.Server.Vault.Utils
{
    /// <summary>
    /// Auxiliary class for storing HTTP headers data for is final setting into the HTTP header
    /// </summary>
    internal class HttpHeaderData
    {
        /// <summary>
        /// Holds the values a header callback later writes into an outgoing request; the password
        /// is kept as plain text.
        /// </summary>
        internal string Db;
        internal string Pwd;
        internal string SoapAction;
        internal string User;

        internal HttpHeaderData(string soap_action, string user, string pwd, string db)
        {
            SoapAction = soap_action;
            User = user;
            Pwd = pwd;
            Db = db;
        }
    }
}
