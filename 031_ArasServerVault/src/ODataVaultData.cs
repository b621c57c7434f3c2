/*
 * Exposes an ODataVaultServer's server URL, request and response documents, last error response
 * and batch parts through IODataVaultData. Each getter reads the server's property at call time,
 * so values reflect the server's state when read, not when this wrapper was made.
 */
using System.Xml;

namespace Aras.Server.Vault
{
    internal class ODataVaultData : IODataVaultData
    {
        private ODataVaultServer _vaultServer;

        internal ODataVaultData(ODataVaultServer vaultServer)
        {
            _vaultServer = vaultServer;
        }

        string IODataVaultData.InnovatorServerUrl
        {
            get
            {
                return _vaultServer.InnovatorServerUrl;
            }
        }

        XmlDocument IODataVaultData.InDom
        {
            get
            {
                return _vaultServer.InDom;
            }
        }

        XmlDocument IODataVaultData.OutDom
        {
            get
            {
                return _vaultServer.OutDom;
            }
        }

        XmlDocument IODataVaultData.LastXMLErrorResponse
        {
            get
            {
                return _vaultServer.LastXMLErrorResponse;
            }
        }

        IBatchRequestPart[] IODataVaultData.BatchRequestParts
        {
            get
            {
                return _vaultServer.RequestParts;
            }
        }
    }
}
