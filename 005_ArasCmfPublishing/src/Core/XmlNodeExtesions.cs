/*
 * Adds a getAttribute extension to XmlNode that reads an attribute's value by name and returns
 * null instead of throwing when the node is null or has no such attribute.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace Aras.Cmf.Publishing.Core
{
    public static class XmlNodeExtesions
    {
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public static string getAttribute(this XmlNode node, string attributeName)
        {
            if (node == null)
                return null;

            var attribute = node.Attributes[attributeName];
            if (attribute == null)
                return null;

            return attribute.Value;
        }
    }
}
