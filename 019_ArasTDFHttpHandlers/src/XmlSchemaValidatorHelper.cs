/*
 * Classifies the elements of two compiled XML schemas, a default one and an "aras" one, into flag
 * categories, and works out which elements an editor may insert or append at a given place in a
 * document. Both constructors end in Initialize, which compiles the schemas into one set and maps
 * the "aras" prefix and the empty prefix to their target namespaces; every later name lookup
 * depends on that mapping. Insert and append queries each build a fresh XmlSchemaValidator rooted
 * at the context element and collect its candidates. Wildcards are then expanded and abstract
 * elements dropped, each candidate is re-checked at its position, and the survivors are returned
 * as Hashtable descriptions. Read and compile errors share one list, and type classifications are
 * cached per qualified name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Aras.TDF.HttpHandlers
{
    /// <summary>
    /// Values are single bits so that GetXmlSchemaTypeByNodeName can OR several together; for
    /// example a mixed aras:block gets Block | InteractiveElement | Mixed = 16 + 2 + 32 = 50.
    /// </summary>
    [Flags]
    public enum SchemaNodeDataTypes
    {
        None                = 0,
        /// <summary>
        /// Set for elements in the aras namespace other than "block"; the "External Content"
        /// pseudo-entry carries it together with InteractiveElement.
        /// </summary>
        SystemElement       = 1 << 0,
        /// <summary>
        /// Set for every element outside the aras namespace and for aras:block.
        /// </summary>
        InteractiveElement  = 1 << 1,
            
        /// <summary>
        /// Node can contains only plain text.
        /// </summary>
        Text                = 1 << 2,
            
        /// <summary>
        /// Node can contains only plain text plus carriage return.
        /// </summary>
        String              = 1 << 3,

        /// <summary>
        /// Node is a block - second level content element
        /// </summary>
        Block               = 1 << 4,

        /// <summary>
        /// Node its text and other child nodes as a content.
        /// </summary>
        Mixed               = 1 << 5,

        /// <summary>
        /// Node is a list component
        /// </summary>
        List                = 1 << 6,

        /// <summary>
        /// Node is an item in the list
        /// </summary>
        ListItem            = 1 << 7,

        /// <summary>
        /// Node is an image component
        /// </summary>
        Image               = 1 << 8,

        /// <summary>
        /// Node is an item that is generated dynamically on client 
        /// and can be used by any other node on any level.
        /// Item can perform any of actions with its content 
        /// like instance add/ remove, value addition or so.
        /// </summary>
        Item                = 1 << 9,

        /// <summary>
        /// Node is a table component
        /// </summary>
        Table               = 1 << 10,
        
        /// <summary>
        /// Node is a table row
        /// </summary>
        TableRow            = 1 << 11,

        /// <summary>
        /// Node is a table cell
        /// </summary>
        TableCell           = 1 << 12,

        /// <summary>
        /// Node is a shortcut of an item: published as its tag alone, without the item's content.
        /// </summary>
        ItemShortcut        = 1 << 13,

        /// <summary>
        /// Node is the aras:block that a block reference resolves to: published as its content alone.
        /// </summary>
        BlockReferenceTarget = 1 << 14,
    }

    internal interface ISchemaReadProvider
    {
        /// <summary>
        /// The returned error list is passed straight to List.AddRange by the reading constructor,
        /// so implementations must return a list, possibly empty, and never null.
        /// </summary>
        XmlSchema ReadSchema(out IList<XmlSchemaValidationError> errorList);
    }

    public class XmlSchemaValidatorHelper
    {
        /// <summary>
        /// Gathers errors reported while reading the schemas and while compiling them; nothing
        /// removes entries, so it reflects everything since construction.
        /// </summary>
        private readonly List<XmlSchemaValidationError> validationErrors = new List<XmlSchemaValidationError>();
        private readonly XmlSchema defaultSchema;
        private XmlSchema arasSchema;
        /// <summary>
        /// Caches the result of GetXmlSchemaTypeByNodeName per qualified name, including names that
        /// are not in the schema, which are cached as None.
        /// </summary>
        private readonly Dictionary<XmlQualifiedName, SchemaNodeDataTypes> schemaTypesHash = new Dictionary<XmlQualifiedName, SchemaNodeDataTypes>();

        /// <summary>
        /// Stays null when either schema is null, because Initialize only builds the set when both
        /// are present; the lookups below assume it is set.
        /// </summary>
        public XmlSchemaSet schemaSet { get; private set; }
        /// <summary>
        /// Has a public setter, so replacing it changes how every prefix in this class resolves,
        /// while type classifications already cached keep their old results.
        /// </summary>
        public XmlNamespaceManager XmlNamespaceManager { get; set; }

        /// <summary>
        /// The constructor that takes schema objects records only compile events here, never read
        /// errors.
        /// </summary>
        public bool IsSchemaValid
        {
            get { return validationErrors.Count == 0; }
        }

        internal XmlSchemaValidationError[] ValidationErrors
        {
            // Returns a copy, so callers cannot alter the internal list.
            get { return validationErrors.ToArray(); }
        }

        internal XmlSchemaValidatorHelper(ISchemaReadProvider defaultSchemaProvider, ISchemaReadProvider arasSchemaProvider)
        {
            // The default schema is read before the aras schema, and both error lists are stored
            // before Initialize runs, so compile errors follow the read errors.
            defaultSchema = defaultSchemaProvider.ReadSchema(out var errors);
            validationErrors.AddRange(errors);
            arasSchema = arasSchemaProvider.ReadSchema(out errors);
            validationErrors.AddRange(errors);
            Initialize();
        }

        internal XmlSchemaValidatorHelper(XmlSchema defaultSchema, XmlSchema arasSchema)
        {
            this.defaultSchema = defaultSchema;
            this.arasSchema = arasSchema;
            Initialize();
        }

        /// <summary>
        /// Returns whether the schema set was built.
        /// </summary>
        private bool Initialize()
        {
            if (defaultSchema != null && arasSchema != null)
            {
                schemaSet = new XmlSchemaSet();
                // The handler is attached before Add and Compile so that problems reported by
                // either call reach validationErrors instead of being thrown.
                schemaSet.ValidationEventHandler += SchemaValidationEventHandler;
                schemaSet.Add(arasSchema);
                schemaSet.Add(defaultSchema);
                schemaSet.Compile();

                XmlNamespaceManager = new XmlNamespaceManager(new NameTable());
                XmlNamespaceManager.AddNamespace("aras", arasSchema.TargetNamespace);
                // Unprefixed node names resolve to the default schema's namespace; names with
                // "aras:" resolve to the aras schema.
                XmlNamespaceManager.AddNamespace(string.Empty, defaultSchema.TargetNamespace);
            }
            return schemaSet != null;
        }

        /// <summary>
        /// Records each compile event as an error with its position and severity; warnings land in
        /// the list too, so they also make IsSchemaValid false.
        /// </summary>
        private void SchemaValidationEventHandler(object sender, ValidationEventArgs e)
        {
            validationErrors.Add(new XmlSchemaValidationError
            {
                Message = e.Exception.Message,
                LineNumber = e.Exception.LineNumber,
                ColumnNumber = e.Exception.LinePosition,
                Severity = e.Severity.ToString(),
                ValidationType = XmlValidationType.Compiliation
            });
        }

        /// <summary>
        /// Builds the display name, for example "aras:block" for the aras block element, or just
        /// the local name when the namespace maps to the empty prefix. Null input gives an empty
        /// string.
        /// </summary>
        internal string GetXmlSchemaElementName(XmlSchemaElement schemaElement)
        {
            if (schemaElement != null)
            {
                var elementName = XmlNamespaceManager.LookupPrefix(schemaElement.QualifiedName.Namespace);
                return (!string.IsNullOrEmpty(elementName) ? elementName + ":" : string.Empty) + schemaElement.QualifiedName.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts the context node and each value node to qualified names, then asks a validator
        /// rooted at the context element whether those nodes can stand at the given position.
        /// </summary>
        internal bool TryCandidatesAt(XmlNode contextNode, XmlNodeList valueNodes, int position)
        {
            var contextNodeName = GetXmlQualifiedNameByNodeName(contextNode.Name);
            var valueNodeNames = new List<XmlQualifiedName>();
            for (int i = 0; i < valueNodes.Count; i++)
                valueNodeNames.Add(GetXmlQualifiedNameByNodeName(valueNodes[i].Name));

            var validator = InitializeNewValidator(contextNodeName);
            return validator.TryCandidatesAt(this, contextNode, position, valueNodeNames);
        }

        /// <summary>
        /// An element counts as abstract when either the element itself or its complex type is
        /// declared abstract; such elements cannot appear in a document, so callers filter them
        /// out.
        /// </summary>
        private static bool CheckForAbstract(XmlSchemaElement candidate)
        {
            var complexType = candidate.ElementSchemaType as XmlSchemaComplexType;
            var complexIsAbstractDeclared = complexType != null && complexType.IsAbstract;
            var elementIsAbstract = candidate.IsAbstract;

            return complexIsAbstractDeclared || elementIsAbstract;
        }

        /// <summary>
        /// Describes pseudo-entries such as "#text" and "External Content" with minOccurs 0 and
        /// type None, and no maxOccurs; an empty name yields null.
        /// </summary>
        private static Hashtable GetElementDescriptionJSON(string elementName)
        {
            if (!string.IsNullOrEmpty(elementName))
                return new Hashtable {{"name", elementName}, {"minOccurs", 0}, {"schemaType", SchemaNodeDataTypes.None}};
            return null;
        }

        /// <summary>
        /// Produces the name, minOccurs and schemaType keys, and maxOccurs only when the bound is
        /// numeric. For maxOccurs "3" the entry gets 3; for "unbounded" or an unset bound the key
        /// is left out. Convert.ToInt32 turns a null MinOccursString into 0.
        /// </summary>
        private Hashtable GetElementDescriptionJSON(XmlSchemaElement schemaElement)
        {
            if (schemaElement != null)
            {
                var xmlSchemaElement = new Hashtable();
                var elementPrefix = XmlNamespaceManager.LookupPrefix(schemaElement.QualifiedName.Namespace);
                var elementName = string.IsNullOrEmpty(elementPrefix)
                    ? schemaElement.QualifiedName.Name
                    : string.Format(CultureInfo.InvariantCulture, "{0}:{1}", elementPrefix, schemaElement.QualifiedName.Name);

                SchemaNodeDataTypes schemaType = GetXmlSchemaTypeByNodeName(schemaElement.QualifiedName);

                xmlSchemaElement.Add("name", elementName);
                xmlSchemaElement.Add("minOccurs", Convert.ToInt32(schemaElement.MinOccursString, CultureInfo.InvariantCulture));
                xmlSchemaElement.Add("schemaType", schemaType);
                if (!string.IsNullOrEmpty(schemaElement.MaxOccursString) && !string.Equals(schemaElement.MaxOccursString, "unbounded"))
                    xmlSchemaElement.Add("maxOccurs", Convert.ToInt32(schemaElement.MaxOccursString, CultureInfo.InvariantCulture));
                return xmlSchemaElement;
            }

            return null;
        }

        /// <summary>
        /// Get possible schema node candidates that can be instantiated before specified node.
        /// Actually it's a child nodes for specified parent node without any child node
        /// </summary>
        /// <param name="contextNode">Context node</param>
        /// <returns>Array of possible SchemaNode items</returns>
        internal Hashtable[] GetInsertElements(XmlNode contextNode)
        {
            var xmlSchemaElements = new List<Hashtable>();
            var contextNodeName = GetXmlQualifiedNameByNodeName(contextNode.Name);
            var nodeSchemaType = GetXmlSchemaTypeByNodeName(contextNodeName);
            // Nodes classified as Text accept no child elements, so they get an empty result.
            if (!nodeSchemaType.HasFlag(SchemaNodeDataTypes.Text))
            {
                // Mixed content allows text, so "#text" is offered first.
                if ((nodeSchemaType & SchemaNodeDataTypes.Mixed) != 0)
                    xmlSchemaElements.Add(GetElementDescriptionJSON("#text"));

                var validator = InitializeNewValidator(contextNodeName);
                var candidates = validator.GetInsertCandidates(this, contextNode);
                // A wildcard stands for any element, so it is replaced by every global
                // element of the default schema.
                candidates = ExpandAnyCandidates(candidates);

                foreach (XmlSchemaElement candidate in candidates)
                {
                    if (!CheckForAbstract(candidate))
                    {
                        // A new validator is created for each candidate because XmlSchemaValidator
                        // is stateful, and each check must start from the empty content of the
                        // context element, at position 0.
                        if (InitializeNewValidator(contextNodeName).TryCandidateAt(this, contextNode, 0, candidate.QualifiedName))
                            xmlSchemaElements.Add(GetElementDescriptionJSON(candidate));
                    }
                }

                // The "External Content" entry is prepended only for non-mixed nodes that have at
                // least one other entry; two candidates a and b give [External Content, a, b].
                if ((nodeSchemaType & SchemaNodeDataTypes.Mixed) == 0 && xmlSchemaElements.Count > 0)
                    xmlSchemaElements.Insert(0, GetElementDescriptionJSON("External Content"));
            }
            return xmlSchemaElements.ToArray();
        }

        /// <summary>
        /// Get possible schema node candidates that can be instantiated after specified node.
        /// Actually it's a candidates for next child node at specified parent node after any child node
        /// </summary>
        /// <param name="contextNode">Context node</param>
        /// <param name="childIndexInContextNode">Child index of base node in context node child collection</param>
        /// <returns>Array of possible SchemaNode items</returns>
        internal Hashtable[] GetAppendElements(XmlNode contextNode, int childIndexInContextNode)
        {
            // Unlike GetInsertElements, this has no Text check, so candidates are gathered for
            // Text-classified nodes too.
            var xmlSchemaElements = new List<Hashtable>();
            var contextNodeName = GetXmlQualifiedNameByNodeName(contextNode.Name);
            var nodeSchemaType = GetXmlSchemaTypeByNodeName(contextNodeName);
            var validator = InitializeNewValidator(contextNodeName);
            var candidates = validator.GetAppendCandidates(this, contextNode, childIndexInContextNode);

            if ((nodeSchemaType & SchemaNodeDataTypes.Mixed) != 0)
                xmlSchemaElements.Add(GetElementDescriptionJSON("#text"));

            candidates = ExpandAnyCandidates(candidates);

            foreach (XmlSchemaElement candidate in candidates)
            {
                if (!CheckForAbstract(candidate))
                {
                    // Candidates are checked at the slot after the base child;
                    // childIndexInContextNode 2 checks position 3.
                    if (InitializeNewValidator(contextNodeName).TryCandidateAt(this, contextNode, childIndexInContextNode + 1, candidate.QualifiedName))
                        xmlSchemaElements.Add(GetElementDescriptionJSON(candidate));
                }
            }

            if ((nodeSchemaType & SchemaNodeDataTypes.Mixed) == 0 && xmlSchemaElements.Count > 0)
                xmlSchemaElements.Insert(0, GetElementDescriptionJSON("External Content"));

            return xmlSchemaElements.ToArray();
        }

        /// <summary>
        /// Returns the input array itself when no wildcard is present; otherwise each XmlSchemaAny
        /// is replaced in place by the global elements of the default schema.
        /// </summary>
        private XmlSchemaParticle[] ExpandAnyCandidates(XmlSchemaParticle[] candidates)
        {
            if (!candidates.Any(c => c is XmlSchemaAny))
                return candidates;
            var expanded = new List<XmlSchemaParticle>();
            foreach (var candidate in candidates)
            {
                if (candidate is XmlSchemaAny)
                    expanded.AddRange(GetAnyCandidates((XmlSchemaAny)candidate));
                else
                    expanded.Add(candidate);
            }
            // An element named beside the wildcard is also among its global elements; it is listed once.
            return expanded.GroupBy(c => ((XmlSchemaElement)c).QualifiedName).Select(g => g.First()).ToArray();
        }

        /// <summary>
        /// Takes every global element of the default schema, in the order the schema table yields
        /// them; aras schema elements are never included.
        /// </summary>
        internal XmlSchemaParticle[] GetAnyCandidates(XmlSchemaAny xmlSchemaAny)
        {
            var xmlSchemaParticles = new List<XmlSchemaParticle>();
            foreach (var element in defaultSchema.Elements.Values)
            {
                if (element is XmlSchemaElement)
                    xmlSchemaParticles.Add((XmlSchemaParticle) element);
            }
            return xmlSchemaParticles.ToArray();
        }

        /// <summary>
        /// A null name starts validation at document level; otherwise the validator is initialized
        /// for partial validation of the named global element, so candidates describe that
        /// element's children.
        /// </summary>
        private XmlSchemaValidator InitializeNewValidator(XmlQualifiedName nodeName)
        {
            var validator = new XmlSchemaValidator(new NameTable(), schemaSet, new XmlNamespaceManager(new NameTable()), XmlSchemaValidationFlags.None);
            if (nodeName != null)
            {
                var xmlSchemaElement = GetXmlSchemaElementByName(nodeName);
                validator.Initialize(xmlSchemaElement);
            }
            else
                validator.Initialize();
            return validator;
        }

        /// <summary>
        /// The global element table returns null for a name it does not hold, so callers such as
        /// IsSchemaContains test the result against null.
        /// </summary>
        public XmlSchemaElement GetXmlSchemaElementByName(XmlQualifiedName nodeName)
        {
            return (XmlSchemaElement)schemaSet.GlobalElements[nodeName];
        }

        /// <summary>
        /// Keeps non-abstract global elements whose classification contains every bit of
        /// schemaType. Asking for Block | InteractiveElement needs both bits. Asking for None
        /// matches every non-abstract element, because HasFlag(None) is always true.
        /// </summary>
        public IList<XmlSchemaElement> GetSchemaElementsByType(SchemaNodeDataTypes schemaType)
        {
            var elements = new List<XmlSchemaElement>();
            foreach (XmlSchemaElement element in schemaSet.GlobalElements.Values)
            {
                if (!CheckForAbstract(element))
                {
                    var elementSchemaType = GetXmlSchemaTypeByNodeName(element.QualifiedName);
                    if (elementSchemaType.HasFlag(schemaType))
                        elements.Add(element);
                }
            }
            return elements;
        }

        /// <summary>
        /// Keys are display names from GetXmlSchemaElementName. Each entry holds the classification
        /// and the attribute list, and abstract elements are skipped.
        /// </summary>
        public IDictionary<string, Hashtable> GetAllSchemaElementsInfo()
        {
            var elements = new Dictionary<string, Hashtable>();
            foreach (XmlSchemaElement element in schemaSet.GlobalElements.Values)
            {
                if (!CheckForAbstract(element))
                {
                    var schemaType = GetXmlSchemaTypeByNodeName(element.QualifiedName);
                    var elementName = GetXmlSchemaElementName(element);
                    var elementInfo = new Hashtable();
                    elementInfo.Add("schemaType", schemaType);
                    elementInfo.Add("elementAttributes", GetNodeAttributesExByNodeName(element.QualifiedName));
                    elements.Add(elementName, elementInfo);
                }
            }

            // "External Content" is added last, typed SystemElement | InteractiveElement = 1 + 2 =
            // 3.
            elements.Add("External Content", new Hashtable {{"schemaType", SchemaNodeDataTypes.SystemElement | SchemaNodeDataTypes.InteractiveElement}});
            return elements;
        }

        public XmlSchemaElement GetXmlSchemaElementByName(string nodeNameWithPrefix)
        {
            var nodeName = GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);

            return GetXmlSchemaElementByName(nodeName);
        }

        public bool IsSchemaContains(string nodeNameWithPrefix)
        {
            var nodeName = GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);

            return GetXmlSchemaElementByName(nodeName) != null;
        }

        /// <summary>
        /// A name with exactly one colon splits into prefix and local name, so "aras:block" becomes
        /// local "block" in the aras namespace. A name without a colon uses the empty prefix, so it
        /// resolves to the default namespace. With two or more colons only the first segment is
        /// kept as the local name, under the empty prefix.
        /// </summary>
        public XmlQualifiedName GetXmlQualifiedNameByNodeName(string nodeNameWithPrefix)
        {
            var strArr = nodeNameWithPrefix.Split(':');
            var prefix = string.Empty;
            var nameWithoutPrefix = string.Empty;
            if (strArr.Length == 2)
            {
                prefix = strArr[0];
                nameWithoutPrefix = strArr[1];
            }
            else
                nameWithoutPrefix = strArr[0];
            var nodeNamspace = XmlNamespaceManager.LookupNamespace(prefix);

            return new XmlQualifiedName(nameWithoutPrefix, nodeNamspace);
        }

        public SchemaNodeDataTypes GetXmlSchemaTypeByNodeName(string nodeNameWithPrefix)
        {
            var contextNodeName = GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);

            return GetXmlSchemaTypeByNodeName(contextNodeName);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public SchemaNodeDataTypes GetXmlSchemaTypeByNodeName(XmlQualifiedName nodeName)
        {
            if (nodeName == null)
                throw new ArgumentNullException("nodeName");
            SchemaNodeDataTypes schemaType;
            if (!schemaTypesHash.TryGetValue(nodeName, out schemaType))
            {
                var xmlSchemaElement = GetXmlSchemaElementByName(nodeName);
                var type             = new SchemaNodeDataTypes();
                if (xmlSchemaElement != null)
                {
                    var rootElementName = xmlSchemaElement.QualifiedName;
                    // Namespace membership is decided through the "aras" prefix mapping in
                    // XmlNamespaceManager, not by comparing with arasSchema directly.
                    if (rootElementName.Namespace == XmlNamespaceManager.LookupNamespace("aras"))
                    {
                        var elementName = rootElementName.Name;
                        if (elementName == "block")
                        {
                            type |= SchemaNodeDataTypes.Block;
                            type |= SchemaNodeDataTypes.InteractiveElement;
                        }
                        else
                            type |= SchemaNodeDataTypes.SystemElement;
                    }
                    else
                        type |= SchemaNodeDataTypes.InteractiveElement;

                    // Mixed content is taken from the element's type or its immediate base type;
                    // ancestors further up the chain are not examined.
                    if (xmlSchemaElement.ElementSchemaType.IsMixed ||
                        (xmlSchemaElement.ElementSchemaType.BaseXmlSchemaType   != null &&
                            xmlSchemaElement.ElementSchemaType.BaseXmlSchemaType.IsMixed))
                        type |= SchemaNodeDataTypes.Mixed;

                    var baseXmlSchemaType = xmlSchemaElement.ElementSchemaType.BaseXmlSchemaType;
                    if (baseXmlSchemaType                   != null)
                    {
                        var baseTypeName = baseXmlSchemaType.QualifiedName;
                        if (baseTypeName.Namespace == XmlNamespaceManager.LookupNamespace("aras"))
                        {
                            // Only the immediate base type's local name is matched, and only when
                            // that type is in the aras namespace; any other name adds no flag.
                            switch (baseTypeName.Name)
                            {
                                case "text":
                                    type |= SchemaNodeDataTypes.Text;
                                    break;
                                case "string":
                                    type |= SchemaNodeDataTypes.String;
                                    break;
                                case "list":
                                    type |= SchemaNodeDataTypes.List;
                                    break;
                                case "listitemType":
                                    type |= SchemaNodeDataTypes.ListItem;
                                    break;
                                case "imageType":
                                    type |= SchemaNodeDataTypes.Image;
                                    break;
                                case "itemType":
                                    type |= SchemaNodeDataTypes.Item;
                                    break;
                                case "table":
                                    type |= SchemaNodeDataTypes.Table;
                                    break;
                                case "tr":
                                    type |= SchemaNodeDataTypes.TableRow;
                                    break;
                                case "td":
                                    type |= SchemaNodeDataTypes.TableCell;
                                    break;
                            }
                        }
                    }
                }
                schemaType = type;
                // Entries are never removed, so each name is classified only once per instance.
                schemaTypesHash.Add(nodeName, schemaType);
            }
            return schemaType;
        }

        /// <summary>
        /// Lists the attribute uses of the element's complex type, which after compilation include
        /// inherited ones, each wrapped in XmlSchemaAttributeExtended. A simple-typed element
        /// yields an empty list.
        /// </summary>
        internal IList<XmlSchemaAttributeExtended> GetNodeAttributesExByNodeName(XmlQualifiedName nodeName)
        {
            var xmlSchemaElement = GetXmlSchemaElementByName(nodeName);
            var result           = new List<XmlSchemaAttributeExtended>();
            var complexType      = xmlSchemaElement.ElementSchemaType as XmlSchemaComplexType;
            if (complexType != null)
            {
                var attributesList = complexType.AttributeUses.Values.Cast<XmlSchemaAttribute>().ToList();
                foreach (var attribute in attributesList)
                {
                    var schemaAttribute = new XmlSchemaAttributeExtended(attribute);
                    result.Add(schemaAttribute);
                }
            }

            return result;
        }
    }
}
