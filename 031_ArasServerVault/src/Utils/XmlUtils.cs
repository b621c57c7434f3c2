using System.Text;
using System.Xml;

namespace Aras.Server.Vault.Utils
{
    /// <summary>
    /// SOAP envelopes, faults and AML item properties as the vault reads and writes them.
    /// </summary>
    internal static class XmlUtils
    {
        private const string SoapEnvNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string FaultXPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Fault' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]";

        internal static XmlDocument CreateXmlDocument()
        {
            return new XmlDocument { XmlResolver = null };
        }

        internal static void XmlDocumentToResponse(XmlDocument doc, IHttpResponse response)
        {
            response.Charset = "utf-8";
            response.Output.Write(doc.OuterXml);
        }

        /// <summary>
        /// Makes doc a SOAP envelope with an empty Body and returns the Body.
        /// </summary>
        internal static XmlElement MakeBody(XmlDocument doc)
        {
            doc.RemoveAll();
            var envelope = doc.CreateElement("SOAP-ENV", "Envelope", SoapEnvNamespace);
            doc.AppendChild(envelope);
            return (XmlElement)envelope.AppendChild(doc.CreateElement("SOAP-ENV", "Body", SoapEnvNamespace));
        }

        internal static XmlDocument MakeFault(string message)
        {
            return MakeFault(message, true);
        }

        /// <summary>
        /// A SOAP fault with the message; with legacyDetail its detail holds legacy_detail and an
        /// empty legacy_faultactor (where the stack trace may go).
        /// </summary>
        internal static XmlDocument MakeFault(string message, bool legacyDetail)
        {
            var doc = CreateXmlDocument();
            var fault = doc.CreateElement("SOAP-ENV", "Fault", SoapEnvNamespace);
            MakeBody(doc).AppendChild(fault);
            fault.AppendChild(doc.CreateElement("faultcode")).InnerText = "SOAP-ENV:Server";
            fault.AppendChild(doc.CreateElement("faultstring")).InnerText = message ?? string.Empty;
            var detail = fault.AppendChild(doc.CreateElement("detail"));
            if (legacyDetail)
            {
                detail.AppendChild(doc.CreateElement("legacy_detail")).InnerText = message ?? string.Empty;
                detail.AppendChild(doc.CreateElement("legacy_faultactor"));
            }
            return doc;
        }

        internal static bool HasFault(XmlDocument doc)
        {
            return HasFault(doc, true);
        }

        /// <summary>
        /// Whether the document is a SOAP fault; a "no items" fault (code 0) counts only when
        /// zeroFaultIsFault.
        /// </summary>
        internal static bool HasFault(XmlDocument doc, bool zeroFaultIsFault)
        {
            var fault = doc?.SelectSingleNode(FaultXPath);
            if (fault == null)
            {
                return false;
            }
            return zeroFaultIsFault || fault.SelectSingleNode("faultcode")?.InnerText != "0";
        }

        internal static string GetFaultString(XmlDocument doc)
        {
            return doc?.SelectSingleNode(FaultXPath + "/faultstring")?.InnerText ?? string.Empty;
        }

        /// <summary>
        /// The authentication schema a fault's detail names as supported (e.g. "SHA256"), or null.
        /// </summary>
        internal static string GetSupportedAuthenticationSchema(XmlDocument doc)
        {
            return doc?.SelectSingleNode(FaultXPath + "/detail//*[local-name()='supported_authentication_schema']")?.InnerText;
        }

        /// <summary>
        /// Text of the item's property element, or an empty string when it has none.
        /// </summary>
        internal static string GetItemProperty(XmlElement item, string name)
        {
            return item?.SelectSingleNode(name)?.InnerText ?? string.Empty;
        }

        internal static void SetItemProperty(XmlDocument doc, XmlElement item, string name, string value)
        {
            var property = item.SelectSingleNode(name) ?? item.AppendChild(doc.CreateElement(name));
            property.InnerText = value ?? string.Empty;
        }

        internal static void RemoveItemProperty(XmlElement item, string name)
        {
            var property = item.SelectSingleNode(name);
            if (property != null)
            {
                item.RemoveChild(property);
            }
        }
    }
}
