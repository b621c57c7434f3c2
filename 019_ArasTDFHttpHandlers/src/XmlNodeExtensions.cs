using System.Xml;

namespace Aras.TDF.HttpHandlers
{
    /// <summary>
    /// The extensions for classes system.
    /// </summary>
    internal static class XmlNodeExtensions
    {
        /// <summary>
        /// Retrieves node by index in <see cref="XmlNode"/> object.
        /// </summary>
        /// <param name="node">
        /// The node used as parent to search for child node.
        /// </param>
        /// /// <param name="childIndex">
        /// The child node index in parent list.
        /// </param>
        /// <returns>
        /// The child node.
        /// </returns>
        internal static XmlNode GetNodeByIndex(this XmlNode node, int childIndex)
        {
            // Counts only element and text children, so comments and whitespace nodes do not take
            // up an index. An index out of range returns null.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                var childNode = node.ChildNodes[i];
                if (childNode.NodeType == XmlNodeType.Element || childNode.NodeType == XmlNodeType.Text)
                {
                    childIndex--;
                    if (childIndex == -1)
                        return childNode;
                }
            }

            return null;
        }
    }
}
