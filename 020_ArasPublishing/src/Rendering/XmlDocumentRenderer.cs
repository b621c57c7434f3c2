using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.TDF.Base;
using Aras.TDF.HttpHandlers;

namespace Aras.Publishing.Rendering
{
    /// <summary>
    /// Xml document renderer implementation.
    /// </summary>
    public class XmlDocumentRenderer : DocumentRenderer
    {
        /// <summary>
        /// Renders content documents to XML, either one XmlDocument directly or a list of
        /// conversion infos wrapped in a single ConversionResult element.
        /// </summary>
        public XmlDocumentRenderer(Innovator innovator)
            : base(innovator)
        {
        }

        public XmlDocumentRenderer(Innovator innovator, ConversionSettings settings)
            : base(innovator, settings)
        {
        }

        #region Render Methods

        /// <summary>
        /// Render specified <paramref name="contentDocument"/> to <paramref name="xmlWriter"/> output 
        /// using element factory with schema which identified by <paramref name="schemaId"/>.
        /// </summary>
        /// <param name="contentDocument">Content document to render.</param>
        /// <param name="schemaId">Schema identifier for element factory.</param>
        /// <param name="xmlWriter">Writer used to write result.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public virtual void Render(XmlDocument contentDocument, string schemaId, XmlWriter xmlWriter)
        {
            // check validity of operation
            if (contentDocument != null
                &&
                xmlWriter != null)
            {
                // begin write
                xmlWriter.WriteStartDocument();
                // retrieve element factory for specified schema
                this.ElementFactory = this.GetFactory(schemaId);
                // retrieve schema validator
                this.SchemaValidator = this.ElementFactory.ValidationHelper;
                // prepare renderer for current document
                XmlElement rootDocument = contentDocument.DocumentElement;
                // If the root has no XmlElementRenderer, only the XML declaration is written,
                // giving a document with no root element.
                XmlElementRenderer renderer = GetElementRenderer(rootDocument) as XmlElementRenderer;
                // NamespaceManager is set before rendering because element renderers read it for
                // the default namespace and for removing prefixed attributes.
                if (renderer != null)
                {
                    // create namespaces info
                    this.NamespaceManager = DocumentationUtilities.CreateNamespaceManager(contentDocument);
                    // render content from root element
                    renderer.RenderElement(rootDocument, xmlWriter);
                }
                // end write
                xmlWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// Render document from <see cref="Aras.Publishing.Rendering.DocumentConversionInfo">conversion information</see>.
        /// </summary>
        /// <param name="documentInfo"><see cref="Aras.Publishing.Rendering.DocumentConversionInfo">Conversion information</see> represents document to render.</param>
        /// <param name="xmlWriter">Writer used to write result.</param>
        public virtual void Render(DocumentConversionInfo documentInfo, XmlWriter xmlWriter)
        {
            // A single document goes through the group path, so its output is also wrapped in
            // ConversionResult and Document elements.
            List<DocumentConversionInfo> conversionList = new List<DocumentConversionInfo>();
            conversionList.Add(documentInfo);
            this.RenderGroup(conversionList, xmlWriter);
        }

        /// <summary>
        /// Render documents from list of <see cref="Aras.Publishing.Rendering.DocumentConversionInfo">conversion informations</see>.
        /// </summary>
        /// <param name="conversionList">Collection of <see cref="Aras.Publishing.Rendering.DocumentConversionInfo">conversion informations</see> to render.</param>
        /// <param name="xmlWriter">Writer used to write result.</param>
        public virtual void RenderGroup(IList<DocumentConversionInfo> conversionList, XmlWriter xmlWriter)
        {
            // check validity of operation
            if (conversionList != null
                &&
                xmlWriter != null)
            {
                // ConversionResult is always written, so an empty list still gives a well-formed
                // document with an empty root.
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("ConversionResult");
                // Each document must have a DocumentElement, because it is dereferenced without a
                // check.
                if (conversionList.Count > 0)
                {
                    foreach (DocumentConversionInfo converionInfo in conversionList)
                    {
                        // NOTE: Special duplication of checking prior to init, 
                        // exclude redundant initialization cycle for documents without content
                        if (converionInfo.Xml.DocumentElement.SelectSingleNode(
                                "aras:content", converionInfo.NamespaceManager) != null)
                        {
                            // Init runs per document, and ElementFactory is used right after it,
                            // so Init has to set it up for that document.
                            this.Init(converionInfo);
                            // prepare schema node to render
                            DocumentSchemaNode rootSchema = this.ElementFactory.ParseDocument(converionInfo.Xml);
                            // Documents whose schema parse or renderer lookup yields nothing are
                            // skipped with no Document element, so the output can hold fewer
                            // Document entries than the list.
                            if (rootSchema != null)
                            {   // prepare renderer for current document
                                XmlElementRenderer renderer =
                                    GetElementRenderer(rootSchema) as XmlElementRenderer;
                                if (renderer != null)
                                {
                                    // The Document wrapper is opened only once a renderer exists,
                                    // so an opened wrapper is always closed.
                                    xmlWriter.WriteStartElement("Document");
                                    xmlWriter.WriteAttributeString("documentId", converionInfo.DocumentId);
                                    // render content from root element
                                    renderer.RenderElement(rootSchema, xmlWriter);
                                    xmlWriter.WriteEndElement();
                                }
                            }
                        }
                    }
                }
                // This closes ConversionResult.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
        }

        #endregion

        #region Renderer selection

        /// <summary>
        /// ItemShortcut is tested before BlockReferenceTarget, so a node flagged with both gets the
        /// item renderer.
        /// </summary>
        protected override ElementRenderer CreateElementRenderer(SchemaNodeDataTypes schemaNodeType)
        {
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.ItemShortcut))
            {
                return new ItemXmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.BlockReferenceTarget))
            {
                return new BlockXmlElementRenderer(this);
            }
            return new XmlElementRenderer(this);
        }

        #endregion
    }
}
