using System;
using System.Globalization;
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    /// <summary>
    /// Renders one content node to XML: an element becomes a start tag, its attributes, its
    /// children and an end tag, and a text node becomes escaped text. Child renderers are looked up
    /// per node from the owning document renderer, so subclasses only override the steps they
    /// change.
    /// </summary>
    public class XmlElementRenderer : ElementRenderer
    {
        public XmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }

        /// <summary>
        /// Implements preprocess operations. 
        /// This method also should be called in all RenderElement overloads.
        /// </summary>
        /// <param name="schemaNode">Schema node representation.</param>
        protected virtual void PreprocessElement(DocumentSchemaNode schemaNode)
        {
            // A null schema node is ignored, so callers need no null check of their own.
            if (schemaNode != null)
            {
                // Preprocessing always works on the underlying XML node, so both overloads strip
                // the same attributes.
                this.PreprocessElement(schemaNode.Origin);
            }
        }

        /// <summary>
        /// Implements preprocess operations.
        /// This method also should be called in all RenderElement overloads.
        /// </summary>
        /// <param name="targetNode">Element to render</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected virtual void PreprocessElement(XmlNode targetNode)
        {
            // This changes the source document in place, so attributes with the "aras" prefix are
            // gone from the content after rendering, not only from the output.
            DocumentationUtilities.RemoveNodeAttributesByPrefix(targetNode, "aras",
                                                                this.documentRenderer.NamespaceManager);
        }

        /// <summary>
        /// Renders open tag for string representation.
        /// </summary>
        /// <param name="targetNode">Element to render</param>
        protected override string RenderOpenTag(XmlNode targetNode)
        {
            // Only elements get a tag; text and other nodes yield an empty string so that
            // concatenating results still works.
            if (targetNode != null && targetNode.NodeType == XmlNodeType.Element)
            {
                return string.Format(CultureInfo.InvariantCulture, "<{0} {1}>", targetNode.LocalName,
                                     this.RenderAttributes(targetNode));
            }
            // An empty string rather than null keeps string concatenation by callers from needing
            // a null check.
            return string.Empty;
        }

        /// <summary>
        /// Renders attributes from <paramref name="targetNode"/>.
        /// </summary>
        /// <param name="targetNode">Element to render</param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        protected override string RenderAttributes(XmlNode targetNode)
        {
            // NOTE:    In default implementation no attributes to render. 
            //          Empty string should be returned for normal concatenation operation. 
            return string.Empty;
        }

        /// <summary>
        /// Renders close tag for string representation.
        /// </summary>
        /// <param name="targetNode">Element to render</param>
        /// <returns>String representation of <paramref name="targetNode"/>.</returns>
        protected override string RenderCloseTag(XmlNode targetNode)
        {
            // For anything that is not an element no close tag is produced, matching RenderOpenTag
            // so tags stay balanced.
            if (targetNode == null || targetNode.NodeType != XmlNodeType.Element)
            {
                return string.Empty;
            }
            // The local name is used, so a prefixed element "x:a" closes as "</a>", the same name
            // its open tag was given.
            return string.Format(CultureInfo.InvariantCulture, "</{0}>", targetNode.LocalName);
        }

        /// <summary>
        /// Renders node from document.
        /// </summary>
        /// <param name="targetNode">Node to render.</param>
        /// <param name="writer">Writer will be used to render node.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public virtual void RenderElement(XmlNode targetNode, XmlWriter writer)
        {
            // With a null node or writer nothing is written at all, so no partial element is left
            // open.
            if (targetNode != null
                &&
                writer != null)
            {
                // Preprocessing must come before the open tag, because the open tag writes
                // attributes and the internal ones have to be removed first.
                PreprocessElement(targetNode);
                // The five steps run in this order to nest output correctly: start tag and
                // attributes, own text, children, then end tag. Each step checks the node type
                // itself, so a text node only produces its text.
                this.RenderOpenTag(targetNode, writer);
                this.RenderInnerContent(targetNode, writer);
                this.RenderChildsContent(targetNode, writer);
                this.RenderCloseTag(targetNode, writer);
            }
        }

        /// <summary>
        /// Renders open tag and attributes with <paramref name="targetNode"/> by <paramref name="writer"/>.
        /// </summary>
        /// <param name="targetNode">Element to render</param>
        /// <param name="writer">Writer will be used to render open tags or attributes.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected virtual void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            // Non-element nodes get no start element here, and RenderCloseTag applies the same
            // check, so WriteStartElement and WriteEndElement calls stay paired.
            if (targetNode != null
                &&
                writer != null
                &&
                targetNode.NodeType == XmlNodeType.Element)
            {
                // open tag
                // save namespace information for root element
                if (targetNode == targetNode.OwnerDocument.DocumentElement)
                {
                    // Only the document root carries the default namespace URI. Descendants are
                    // written without a namespace argument, so the writer places them in the
                    // namespace of the enclosing scope instead of declaring it again on each
                    // element.
                    writer.WriteStartElement(targetNode.LocalName, this.documentRenderer.NamespaceManager.DefaultNamespace);
                }
                else
                {
                    // Prefixes are dropped here: an element "x:a" is written as "a".
                    writer.WriteStartElement(targetNode.LocalName);
                }
                // attributes
                this.RenderAttributes(targetNode, writer);
            }
        }

        /// <summary>
        /// Renders attributes from <paramref name="targetNode"/> by <paramref name="writer"/>.
        /// </summary>
        /// <param name="targetNode">Element to render</param>
        /// <param name="writer">Writer will be used to render open tags or attributes.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected virtual void RenderAttributes(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null
                &&
                writer != null
                &&
                targetNode.NodeType == XmlNodeType.Element)
            {
                // Attributes must be written right after WriteStartElement and before any content,
                // which is why this runs from RenderOpenTag.
                foreach (XmlAttribute targetNodeAttribute in targetNode.Attributes)
                {
                    // do not save attribute for default namespace
                    if (!DocumentationUtilities.IsDefaultNamespaceAttribute(targetNodeAttribute,
                                                                            this.documentRenderer.NamespaceManager))
                    {
                        // A prefixed attribute is written with its prefix and its own namespace
                        // URI, so the writer can declare the prefix if it is not already in
                        // scope.
                        if (!string.IsNullOrEmpty(targetNodeAttribute.Prefix))
                        {
                            writer.WriteAttributeString(targetNodeAttribute.Prefix, targetNodeAttribute.LocalName,
                                                        targetNodeAttribute.NamespaceURI,
                                                        targetNodeAttribute.Value);
                        }
                        else
                        {
                            // The full name is used here because, without a prefix, it equals the
                            // local name.
                            writer.WriteAttributeString(targetNodeAttribute.Name, targetNodeAttribute.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders content from <paramref name="targetNode"/> by <paramref name="writer"/> if it is text.
        /// </summary>
        /// <param name="targetNode">Element to render</param>
        /// <param name="writer">Writer will be used to render node.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected virtual void RenderInnerContent(XmlNode targetNode, XmlWriter writer)
        {
            // Only text nodes write anything; an element's text arrives through its text-node
            // children, which RenderChildsContent renders with their own renderer.
            if (targetNode != null
                &&
                writer != null
                &&
                targetNode.NodeType == XmlNodeType.Text)
            {
                // WriteString escapes markup characters, so "a<b" is written as "a&lt;b".
                writer.WriteString(targetNode.Value);
            }
        }

        /// <summary>
        /// Renders content from <paramref name="targetNode"/> childs by <paramref name="writer"/>.
        /// </summary>
        /// <param name="targetNode">Element to render</param>
        /// <param name="writer">Writer will be used to render childs.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected virtual void RenderChildsContent(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null
                &&
                writer != null
                &&
                targetNode.HasChildNodes)
            {
                // Comments, CDATA, whitespace and processing instructions are skipped, so they
                // never reach the output.
                foreach (XmlNode targetNodeChild in targetNode.ChildNodes)
                {
                    // ignore unknown nodes
                    if (targetNodeChild.NodeType == XmlNodeType.Element
                        ||
                        targetNodeChild.NodeType == XmlNodeType.Text)
                    {
                        // Each child may get a different renderer type from the document renderer;
                        // any renderer that is not an XmlElementRenderer causes the child and its
                        // whole subtree to be left out silently.
                        XmlElementRenderer renderer =
                            documentRenderer.GetElementRenderer(targetNodeChild) as XmlElementRenderer;
                        if (renderer != null)
                        {
                            // render child element
                            renderer.RenderElement(targetNodeChild, writer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders close tag with <paramref name="targetNode"/> by <paramref name="writer"/>.
        /// </summary>
        /// <param name="targetNode">Element to render</param>
        /// <param name="writer">Writer will be used to render node.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected virtual void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null
                &&
                writer != null
                &&
                targetNode.NodeType == XmlNodeType.Element)
            {
                // close tag
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Renders content from <paramref name="schemaNode"/> through <paramref name="writer"/>.
        /// </summary>
        /// <param name="schemaNode">Schema node to render.</param>
        /// <param name="writer">Writer will be used to render node.</param>        
        public virtual void RenderElement(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Non-element schema nodes (for example text) skip the blocked check and the tag steps
            // and only write inner content.
            if (schemaNode != null
                &&
                writer != null)
            {
                // A blocked element is left out together with its whole subtree, because its
                // children are never visited.
                DocumentSchemaElement schemaElement = schemaNode as DocumentSchemaElement;
                if (schemaElement != null)
                {
                    // if element blocked do not render any part of it
                    if (!schemaElement.IsBlocked)
                    {
                        // This is the same step order as the XmlNode overload, but children come
                        // from the schema tree rather than the XML child nodes.
                        this.PreprocessElement(schemaNode);
                        this.RenderOpenTag(schemaNode, writer);
                        this.RenderInnerContent(schemaNode, writer);
                        this.RenderChildsContent(schemaNode, writer);
                        this.RenderCloseTag(schemaNode, writer);
                    }
                }
                else
                {
                    // default render for other nodes
                    RenderInnerContent(schemaNode, writer);
                }
            }
        }

        /// <summary>
        /// Renders open tag and attributes of <paramref name="schemaNode"/> by <paramref name="writer"/>.
        /// </summary>
        /// <param name="schemaNode">Schema node to render.</param>
        /// <param name="writer">Writer will be used to render open tags or attributes.</param>
        protected virtual void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Unlike the XmlNode overload this does not check Origin for null, so every schema
            // node passed in is expected to have an origin node.
            if (schemaNode != null
                &&
                writer != null
                )
            {
                // Tag name and namespace come from the origin XML node; the schema node only
                // decides structure and blocking.
                XmlNode targetNode = schemaNode.Origin;
                if (targetNode.NodeType == XmlNodeType.Element)
                {
                    // open tag
                    // save namespace information for root element
                    if (targetNode == targetNode.OwnerDocument.DocumentElement)
                    {
                        writer.WriteStartElement(targetNode.LocalName, this.documentRenderer.NamespaceManager.DefaultNamespace);
                    }
                    else
                    {
                        writer.WriteStartElement(targetNode.LocalName);
                    }
                    // attributes
                    this.RenderAttributes(schemaNode, writer);
                }
            }
        }

        /// <summary>
        /// Renders attributes of <paramref name="schemaNode"/> by <paramref name="writer"/>.
        /// </summary>
        /// <param name="schemaNode">Schema node to render.</param>
        /// <param name="writer">Writer will be used to render attributes.</param>
        protected virtual void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Attributes always come from the origin node, so overriding the XmlNode overload also
            // changes schema rendering.
            if (schemaNode != null
                &&
                writer != null
                )
            {
                this.RenderAttributes(schemaNode.Origin, writer);
            }
        }

        /// <summary>
        /// Renders inner content of <paramref name="schemaNode"/> by <paramref name="writer"/>.
        /// </summary>
        /// <param name="schemaNode">Schema node to render.</param>
        /// <param name="writer">Writer will be used to render node content.</param>
        protected virtual void RenderInnerContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null
                &&
                writer != null
                )
            {
                this.RenderInnerContent(schemaNode.Origin, writer);
            }
        }

        /// <summary>
        /// Renders children of <paramref name="schemaNode"/> by <paramref name="writer"/>.
        /// </summary>
        /// <param name="schemaNode">Schema node to render.</param>
        /// <param name="writer">Writer will be used to render children.</param>
        protected virtual void RenderChildsContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Only schema children are walked, not Origin.ChildNodes, so whatever the schema tree
            // leaves out never appears in the output.
            if (schemaNode != null
                &&
                writer != null
                &&
                schemaNode.Childs.Count > 0
                )
            {
                // The schema tree decides the children, so XML nodes with no schema counterpart
                // are never rendered on this path.
                foreach (DocumentSchemaNode schemaNodeChild in schemaNode.Childs)
                {
                    XmlElementRenderer renderer =
                        documentRenderer.GetElementRenderer(schemaNodeChild) as XmlElementRenderer;
                    if (renderer != null)
                    {
                        // render child element
                        renderer.RenderElement(schemaNodeChild, writer);
                    }
                }
            }
        }

        /// <summary>
        /// Renders close tag with <paramref name="schemaNode"/> by <paramref name="writer"/>.
        /// </summary>
        /// <param name="schemaNode">Schema node to render.</param>
        /// <param name="writer">Writer will be used to render close tags.</param>
        protected virtual void RenderCloseTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // This delegates to the XmlNode overload, which only closes elements, keeping it
            // symmetric with RenderOpenTag.
            if (schemaNode != null
                &&
                writer != null
                )
            {
                this.RenderCloseTag(schemaNode.Origin, writer);
            }
        }
    }
}
