/*
 * Holds the vault server's settings. The private constructor names two XML files for the
 * ServerConfig base, and GetServerConfig gets the instance from the base under the key
 * "CachedServerConfig", with CreateNewInstance as the factory. ParseXmlConfig keeps the loaded
 * document, and GetParameter reads from it, so that call must have happened first.
 */
using System.Xml;
using Aras.Web.Configuration;

namespace Aras.Server.Vault.Configuration
{
    /// <summary>
    /// Used for definition and retrieving global parameters of Vault server configuration
    /// </summary>
    public class VaultServerConfig : ServerConfig
    {
        private XmlDocument _appXmlConfig;
        private const string VaultXPath = "/VaultServer/";


        private VaultServerConfig() : base("VaultServer.xml", "VaultServerConfig.xml")
        {
        }

        public static VaultServerConfig GetServerConfig()
        {
            return (VaultServerConfig)GetServerConfig("CachedServerConfig", CreateNewInstance);
        }

        protected static ServerConfig CreateNewInstance(params object[] parameters)
        {
            return new VaultServerConfig();
        }

        protected override void ParseXmlConfig(XmlDocument xmlConfig)
        {
            _appXmlConfig = xmlConfig;
        }

        public string GetParameter(string name)
        {
            return GetParameter(name, null);
        }

        [Veracode.Attributes.FilePathCleanser()]
        public string GetParameter(string parName, string defaultValue)
        {
            // Looks up /VaultServer/<name>, so 'LogPath' selects /VaultServer/LogPath; an empty
            // element returns "" rather than defaultValue.
            XmlNode node = _appXmlConfig.SelectSingleNode(VaultXPath + parName);
            string parValue = node != null ? node.InnerText : null;

            return parValue ?? defaultValue;
        }
    }
}
