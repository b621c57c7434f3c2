/*
 * Turns an XML content node into markup text by joining its open tag, escaped text, rendered
 * children and close tag. For each child it asks the owning DocumentRenderer for a renderer, so a
 * subclass that renderer hands out can change the output for particular nodes while this class
 * walks the tree recursively.
 */
using System.Security;
using System.Text;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    /// <summary>
    /// Renders one content node as text: an element as its open tag with attributes, its text, its
    /// children (each by the renderer the document renderer gives for it) and its close tag; a text node
    /// as escaped text. Subclasses override the steps they change.
    /// </summary>
    public class ElementRenderer
    {
        /// <summary>
        /// The document renderer that picks a renderer for each child; RenderChildsContent calls it
        /// for every element or text child.
        /// </summary>
        protected DocumentRenderer documentRenderer;

        public ElementRenderer(DocumentRenderer ownerDocumentRenderer)
        {
            this.documentRenderer = ownerDocumentRenderer;
        }

        public virtual string RenderElement(XmlNode targetNode)
        {
            if (targetNode == null)
            {
                return string.Empty;
            }
            // For an element the inner-content step is empty; for a text node the tag steps are
            // empty and it has no children. Each node kind therefore yields only its own parts,
            // and null yields an empty string.
            return this.RenderOpenTag(targetNode) + this.RenderInnerContent(targetNode) + this.RenderChildsContent(targetNode) + this.RenderCloseTag(targetNode);
        }

        protected virtual string RenderOpenTag(XmlNode targetNode)
        {
            if (targetNode == null || targetNode.NodeType != XmlNodeType.Element)
            {
                return string.Empty;
            }
            return "<" + targetNode.Name + this.RenderAttributes(targetNode) + ">";
        }

        protected virtual string RenderAttributes(XmlNode targetNode)
        {
            var attributes = new StringBuilder();
            if (targetNode != null && targetNode.Attributes != null)
            {
                foreach (XmlAttribute attribute in targetNode.Attributes)
                {
                    // Attribute values pass through SecurityElement.Escape, which turns &, <, >,
                    // quotes and apostrophes into entities; attribute names are written unescaped.
                    attributes.Append(' ').Append(attribute.Name).Append("=\"").Append(SecurityElement.Escape(attribute.Value)).Append('"');
                }
            }
            return attributes.ToString();
        }

        protected virtual string RenderInnerContent(XmlNode targetNode)
        {
            if (targetNode == null || targetNode.NodeType != XmlNodeType.Text)
            {
                return string.Empty;
            }
            return SecurityElement.Escape(targetNode.Value);
        }

        protected virtual string RenderChildsContent(XmlNode targetNode)
        {
            var content = new StringBuilder();
            if (targetNode != null)
            {
                foreach (XmlNode child in targetNode.ChildNodes)
                {
                    // Comments, whitespace, CDATA and processing instructions are skipped; when
                    // the document renderer returns null, that child and its whole subtree are
                    // left out.
                    if (child.NodeType == XmlNodeType.Element || child.NodeType == XmlNodeType.Text)
                    {
                        ElementRenderer renderer = this.documentRenderer.GetElementRenderer(child);
                        if (renderer != null)
                        {
                            content.Append(renderer.RenderElement(child));
                        }
                    }
                }
            }
            return content.ToString();
        }

        protected virtual string RenderCloseTag(XmlNode targetNode)
        {
            if (targetNode == null || targetNode.NodeType != XmlNodeType.Element)
            {
                return string.Empty;
            }
            return "</" + targetNode.Name + ">";
        }
    }
}
