using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Aras.TDF.Base;
using Aras.TDF.HttpHandlers;
using Aras.Net;
using Aras.IOM;

namespace Aras.Publishing.Rendering
{
/// <summary>
/// Responsible for rendering the content of a DocumentationContent into a Http Web Page
/// </summary>
public class DocumentRenderer
{
    #region public properties

    /// <summary>
    /// Gets the innovator instance
    /// </summary>
    public Innovator InnovatorInstance { get; protected set; }

    /// <summary>
    /// Gets the current document namespace manager
    /// </summary>
    public XmlNamespaceManager NamespaceManager { get; protected set; }

    /// <summary>
    /// Gets the document conversion settings instance
    /// </summary>
    public ConversionSettings Settings { get; protected set; }

    #endregion

    #region protected properties

    /// <summary>
    /// Gets or sets the element factory for the current document
    /// </summary>
    protected SchemaElementFactory ElementFactory { get; set; }

    /// <summary>
    /// Gets or sets the current schema validator, it is the helper for current documentation element factory ValidationHelper
    /// </summary>
    protected XmlSchemaValidatorHelper SchemaValidator { get; set; }

    /// <summary>
    /// Hashtable the cache with element renders for better performance.
    /// </summary>
    protected System.Collections.Hashtable RenderersCache { get; private set; }

    /// <summary>
    /// Gets the cache for previous used element factories
    /// </summary>
    protected IDictionary<string, SchemaElementFactory> ElementFactoryCache { get; private set; }

    #endregion

    #region Public Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="innovator">current innovator instance</param>
    public DocumentRenderer(Innovator innovator) : this(innovator, new ConversionSettings()) { }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="innovator">current innovator instance</param>
    /// <param name="settings">The ConversionSettings instance</param>
    public DocumentRenderer(Innovator innovator, ConversionSettings settings)
    {
        this.InnovatorInstance = innovator;
        this.Settings = settings;
        this.RenderersCache = new System.Collections.Hashtable();
        // Factories are cached per schema id for the renderer's lifetime, while element renderers
        // are cleared per document.
        this.ElementFactoryCache = new System.Collections.Generic.Dictionary<string, SchemaElementFactory>();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Inits the factory information based on the content schema.
    /// </summary>
    /// <param name="documentInfo">DocumentConversionInfo instance</param>
    protected virtual void Init(DocumentConversionInfo documentInfo)
    {
        if (documentInfo == null) { throw new ArgumentNullException("documentInfo"); }

        // Factories are reused across documents that share a schema.
        this.ElementFactory = this.GetFactory(documentInfo.SchemaId);
        this.SchemaValidator = this.ElementFactory.ValidationHelper;
        this.NamespaceManager = documentInfo.NamespaceManager;
        // The cache is keyed by node type only, so it must be cleared when the schema changes or
        // renderers from the old schema would be reused.
        this.RenderersCache.Clear();
    }

    /// <summary>
    /// Gets the schema factory based from a schema ID
    /// </summary>
    /// <param name="schemaId">Schema ID</param>
    /// <returns>SchemaElementFactory instance</returns>
    protected SchemaElementFactory GetFactory(string schemaId)
    {
        if (!this.ElementFactoryCache.ContainsKey(schemaId))
        {
            this.ElementFactoryCache.Add(schemaId, new SchemaElementFactory(this.InnovatorInstance, schemaId));
        }

        return this.ElementFactoryCache[schemaId];
    }

    /// <summary>
    /// Generates the XHTML output based on a content object
    /// </summary>
    /// <param name="contentDocument">XmlDocument instance</param>
    /// <returns>
    /// DocumentRenderer content output
    /// </returns>
    [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
    public virtual string Render(XmlDocument contentDocument)
    {
        StringBuilder output = new StringBuilder();
        if (contentDocument != null)
        {
            // The renderer is chosen before the namespace manager is replaced, so it is picked
            // with the previous document's state.
            XmlElement rootElement = contentDocument.DocumentElement as XmlElement;
            ElementRenderer root = this.GetElementRenderer(rootElement);
            this.NamespaceManager = DocumentationUtilities.CreateNamespaceManager(contentDocument);

            output.Append(root.RenderElement(rootElement));
        }

        return output.ToString();
    }

    /// <summary>
    /// Generates the output based on a content list
    /// </summary>
    /// <param name="conversionList">XmlDocument list</param>
    /// <returns>
    /// DocumentRenderer content output
    /// </returns>
    public virtual string RenderGroup(IList<DocumentConversionInfo> conversionList)
    {
        StringBuilder output = new StringBuilder();
        if (conversionList != null && conversionList.Count > 0)
        {
            foreach (DocumentConversionInfo info in conversionList)
            {
                if (info != null)
                {
                    // Cached renderers are dropped for each document, since documents in a group
                    // may use different schemas.
                    this.ClearCache();
                    this.Init(info);

                    // This reads info.Xml directly, after Init has set the element factory
                    // and validator for this document.
                    XmlElement rootElement = info.Xml.DocumentElement;
                    ElementRenderer root = this.GetElementRenderer(rootElement);
                    this.NamespaceManager = info.NamespaceManager;

                    output.Append(root.RenderElement(rootElement));
                }
            }
        }

        return output.ToString();
    }

    /// <summary>
    /// Gets the element renderer for a schema node
    /// </summary>
    /// <param name="targetElement">The target xml node</param>
    /// <returns>Element renderer</returns>
    [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
    public virtual ElementRenderer GetElementRenderer(XmlNode targetElement)
    {
        if (targetElement != null)
        {
            // Without a validator every node maps to the default type and shares one renderer.
            SchemaNodeDataTypes nodeDataType = default(SchemaNodeDataTypes);
            if (this.SchemaValidator != null)
            {
                var nameType = this.SchemaValidator.GetXmlQualifiedNameByNodeName(targetElement.Name);
                nodeDataType = SchemaElementFactory.AddPublishingKinds(this.SchemaValidator.GetXmlSchemaTypeByNodeName(nameType));
            }

            // Renderers are shared by every node of the same type until the cache is cleared.
            if (!this.RenderersCache.ContainsKey(nodeDataType))
            {
                this.RenderersCache.Add(nodeDataType, this.CreateElementRenderer(nodeDataType));
            }

            return this.RenderersCache[nodeDataType] as ElementRenderer;
        }

        return null;
    }

    /// <summary>
    /// Gets the element renderer for a schema node
    /// </summary>
    /// <param name="targetElement">The target xml node</param>
    /// <returns>Element renderer</returns>
    public virtual ElementRenderer GetElementRenderer(DocumentSchemaNode targetElement)
    {
        if (targetElement != null)
        {
            SchemaNodeDataTypes nodeDataType = targetElement.SchemaType;
            if (!this.RenderersCache.ContainsKey(nodeDataType))
            {
                this.RenderersCache.Add(nodeDataType, this.CreateElementRenderer(nodeDataType));
            }

            return this.RenderersCache[nodeDataType] as ElementRenderer;
        }

        return null;
    }

    /// <summary>
    /// Gets the renderer instance for an schema element node
    /// </summary>
    /// <param name="schemaNodeType">data type</param>
    /// <returns>
    /// element renderer instance
    /// </returns>
    protected virtual ElementRenderer CreateElementRenderer(SchemaNodeDataTypes schemaNodeType)
    {
        // The default renderer is type-agnostic; subclasses override this to pick one per type.
        return new ElementRenderer(this);
    }

    /// <summary>
    /// Clears the renderers cache
    /// </summary>
    protected void ClearCache()
    {
        this.RenderersCache.Clear();
    }

    #endregion
}
}
