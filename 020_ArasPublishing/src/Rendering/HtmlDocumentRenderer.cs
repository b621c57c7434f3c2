/*
 * Turns parsed content documents into HTML written through an XmlWriter, either one document at a
 * time or a group of documents merged into one html page. Each document is parsed by the schema
 * element factory into a tree of DocumentSchemaNode objects. The root is handed to the
 * HtmlElementRenderer chosen for its schema type, which recurses through its children by calling
 * GetElementRenderer again. Renderers are created lazily by CreateElementRenderer and kept in
 * RenderersCache, so one instance serves every node of the same type. Render sets ElementFactory,
 * SchemaValidator and NamespaceManager itself, while RenderGroup calls Init for each document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Aras.IOM;
using Aras.TDF.Base;
using Aras.TDF.HttpHandlers;

namespace Aras.Publishing.Rendering
{
    public class HtmlDocumentRenderer : XmlDocumentRenderer
    {
        public HtmlDocumentRenderer(Innovator innovator) : base(innovator)
        {
        }

        public HtmlDocumentRenderer(Innovator innovator, ConversionSettings settings) : base(innovator, settings)
        {
        }

        /// <summary>
        /// Does nothing when either argument is null; the factory must be chosen for schemaId
        /// before the document can be parsed.
        /// </summary>
        public override void Render(XmlDocument contentDocument, string schemaId, XmlWriter xmlWriter)
        {
            if (contentDocument != null && xmlWriter != null)
            {
                xmlWriter.WriteStartDocument();

                this.ElementFactory = this.GetFactory(schemaId);
                this.SchemaValidator = this.ElementFactory.ValidationHelper;

                // Cached renderers are keyed only by node type, so clearing here keeps renderers
                // built for an earlier schema or document from being reused.
                this.ClearCache();

                DocumentSchemaNode rootSchemaNode = this.ElementFactory.ParseDocument(contentDocument);
                // A root whose renderer is not an HtmlElementRenderer is skipped, leaving an empty
                // document.
                HtmlElementRenderer renderer = this.GetElementRenderer(rootSchemaNode) as HtmlElementRenderer;

                if (renderer != null)
                {
                    // Set before rendering because HtmlElementRenderer.RenderAttributes consults
                    // it to leave default namespace declarations out of the HTML.
                    this.NamespaceManager = DocumentationUtilities.CreateNamespaceManager(contentDocument);

                    renderer.RenderElement(rootSchemaNode, xmlWriter);
                }

                xmlWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// Writes one HTML page for all conversions: a head holding CSS taken from the first entry
        /// only, and a body with one div per document. Documents that fail to parse, or whose root
        /// has no HTML renderer, are left out without a trace. An empty list gets only the start of
        /// the document.
        /// </summary>
        public override void RenderGroup(IList<DocumentConversionInfo> conversionList, XmlWriter xmlWriter)
        {
            if (conversionList != null && xmlWriter != null)
            {
                xmlWriter.WriteStartDocument();
                if (conversionList.Count > 0)
                {
                    // The stylesheet is read from the first entry's AdditionalSettings under this
                    // key and written raw, without escaping, into a style element; styles on the
                    // other entries are ignored.
                    string stylesKey = "HtmlCssStyles";
                    DocumentConversionInfo stylesHolder = conversionList[0];

                    // The doctype is written raw because it must precede the html element.
                    xmlWriter.WriteRaw("<!DOCTYPE html>\n");
                    xmlWriter.WriteStartElement("html");
                    xmlWriter.WriteStartElement("head");
                    if (stylesHolder.AdditionalSettings.ContainsKey(stylesKey))
                    {
                        xmlWriter.WriteStartElement("style");
                        xmlWriter.WriteRaw((string)stylesHolder.AdditionalSettings[stylesKey]);
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("body");

                    foreach (DocumentConversionInfo conversionInfo in conversionList)
                    {
                        this.Init(conversionInfo);
                        DocumentSchemaNode schemaRootNode = this.ElementFactory.ParseDocument(conversionInfo.Xml);

                        if (schemaRootNode != null)
                        {
                            HtmlElementRenderer htmlRenderer = this.GetElementRenderer(schemaRootNode) as HtmlElementRenderer;

                            if (htmlRenderer != null)
                            {
                                // The wrapping div carries documentId so the section of the page
                                // for each source document can be located.
                                xmlWriter.WriteStartElement("div");
                                xmlWriter.WriteAttributeString("documentId", conversionInfo.DocumentId);
                                htmlRenderer.RenderElement(schemaRootNode, xmlWriter);
                                xmlWriter.WriteEndElement();
                            }
                        }
                    }
                    // Closes body and then html, in reverse order of opening.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                }
            }
        }

        /// <summary>
        /// Returns null for a null node. Text nodes share one renderer stored under a string key,
        /// while every other node is keyed by its SchemaNodeDataTypes value, so the cache mixes two
        /// kinds of keys and each distinct flag combination gets its own entry. Because one
        /// instance is shared by every node of a type, renderers must not keep per-node state.
        /// </summary>
        public override ElementRenderer GetElementRenderer(DocumentSchemaNode targetElement)
        {
            ElementRenderer renderer = null;
            if (targetElement != null)
            {
                if (targetElement is DocumentTextNode)
                {
                    string key = "TextNodeRenderer";
                    if (!this.RenderersCache.ContainsKey(key))
                    {
                        renderer = new TextHtmlNodeRenderer(this);
                        this.RenderersCache.Add(key, renderer);
                    }
                    else
                    {
                        renderer = (ElementRenderer)this.RenderersCache[key];
                    }
                }
                else
                {
                    SchemaNodeDataTypes schemaNodeType = targetElement.SchemaType;
                    if (!this.RenderersCache.ContainsKey(schemaNodeType))
                    {
                        renderer = this.CreateElementRenderer(schemaNodeType);
                        this.RenderersCache.Add(schemaNodeType, renderer);
                    }
                    else
                    {
                        renderer = (ElementRenderer)this.RenderersCache[schemaNodeType];
                    }
                }
            }
            return renderer;
        }

        /// <summary>
        /// Picks a renderer from the type flags in a fixed order, and the first set flag wins, so a
        /// value carrying both List and ListItem gets the list renderer; Item is checked last. A
        /// value with none of these flags falls back to the plain div renderer.
        /// </summary>
        protected override ElementRenderer CreateElementRenderer(SchemaNodeDataTypes schemaNodeType)
        {
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.List))
            {
                return new ListHtmlElementRenderer(this);
            }

            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.ListItem))
            {
                return new ListItemHtmlElementRenderer(this);
            }

            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.Text))
            {
                return new TextHtmlElementRenderer(this);
            }

            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.String))
            {
                return new StringHtmlElementRenderer(this);
            }

            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.Table))
            {
                return new TableHtmlElementRenderer(this);
            }

            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.TableRow))
            {
                return new TableRowHtmlElementRenderer(this);
            }

            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.TableCell))
            {
                return new TableCellHtmlElementRenderer(this);
            }

            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.Image))
            {
                return new ImageHtmlElementRenderer(this);
            }

            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.Item))
            {
                return new ItemHtmlElementRenderer(this);
            }

            return new HtmlElementRenderer(this);
        }
    }
}
