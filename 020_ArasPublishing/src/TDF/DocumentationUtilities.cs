using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Aras.TDF.Base
{
    /// <summary>Helpers for documents: namespaces, attributes and the kinds of image URLs.</summary>
    public static class DocumentationUtilities
    {
        /// <summary>Vault image URLs name the file by id: vault:///?fileId=&lt;id&gt;.</summary>
        private const string VaultUrlPrefix = "vault:///?fileId=";

        /// <summary>The namespaces declared on the document element: its prefixes, and its default namespace under the empty prefix.</summary>
        public static XmlNamespaceManager CreateNamespaceManager(XmlDocument document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            var manager = new XmlNamespaceManager(document.NameTable);
            if (document.DocumentElement != null)
            {
                foreach (XmlAttribute attribute in document.DocumentElement.Attributes)
                {
                    if (attribute.Name == "xmlns")
                        manager.AddNamespace(string.Empty, attribute.Value);
                    else if (attribute.Prefix == "xmlns")
                        manager.AddNamespace(attribute.LocalName, attribute.Value);
                }
            }
            return manager;
        }

        public static bool IsVaultUrl(string url)
        {
            return url != null && url.StartsWith(VaultUrlPrefix, StringComparison.OrdinalIgnoreCase);
        }

        public static string ExtractFileIdFromVaultUrl(string url)
        {
            return IsVaultUrl(url) ? url.Substring(VaultUrlPrefix.Length) : null;
        }

        /// <summary>A URL relative to the client ("../images/a.png").</summary>
        public static bool IsLocalUrl(string url)
        {
            return url != null && url.StartsWith("../", StringComparison.Ordinal);
        }

        /// <summary>The attribute declares the default namespace (xmlns="...").</summary>
        public static bool IsDefaultNamespaceAttribute(XmlAttribute attribute, XmlNamespaceManager namespaceManager)
        {
            return attribute != null && attribute.Name == "xmlns";
        }

        /// <summary>Removes the node's attributes of the prefix's namespace (or written with the prefix).</summary>
        public static void RemoveNodeAttributesByPrefix(XmlNode node, string prefix, XmlNamespaceManager namespaceManager)
        {
            if (node == null || node.Attributes == null)
                return;
            var namespaceUri = namespaceManager != null ? namespaceManager.LookupNamespace(prefix) : null;
            List<XmlAttribute> attributes = node.Attributes.Cast<XmlAttribute>()
                .Where(attribute => attribute.Prefix == prefix || (namespaceUri != null && attribute.NamespaceURI == namespaceUri)).ToList();
            foreach (var attribute in attributes)
                node.Attributes.Remove(attribute);
        }
    }
}
