/*
 * Builds a `CmfStyle` from an AML style node by reading eight named child elements as text. A null
 * node yields a null style, and any missing child yields an empty string for that value.
 */
using System.Xml;

namespace Aras.Cmf.Publishing.Core {
    internal static class QmsUtils {        
        public static CmfStyle GetCmfStyleFromAmlNode(XmlNode styleAmlNode) {
            if (styleAmlNode == null) {
                return null;
            }
            return new CmfStyle() {
                backgroundColor = getItemProperty(styleAmlNode, "background_color"),
                textColor = getItemProperty(styleAmlNode, "text_color"),
                fontFamily = getItemProperty(styleAmlNode, "font_family"),
                fontStyle = getItemProperty(styleAmlNode, "font_style"),
                fontSize = getItemProperty(styleAmlNode, "font_size"),
                fontWeight = getItemProperty(styleAmlNode, "font_weight"),
                textDecoration = getItemProperty(styleAmlNode, "text_decoration"),
                textAlign = getItemProperty(styleAmlNode, "text_align")
            };
        }

        /// <summary>
        /// Evaluates `property` as an XPath relative to `node` and returns the text of the first
        /// match. Returns an empty string when the node is null or nothing matches, so callers
        /// never get null back.
        /// </summary>
        public static string getItemProperty(XmlNode node, string property)
        {
            if (node == null)
            {
                return string.Empty;
            }
            XmlNode propertyNode = node.SelectSingleNode(property);
            if (propertyNode != null)
            {
                return propertyNode.InnerText;
            }

            return string.Empty;
        }
    }
}
