using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace Aras.TDF.Base
{
    /// <summary>
    /// Compiles a document schema with the built-in aras schema into one set and classifies its global
    /// elements into SchemaNodeDataTypes. Element names use the prefix "aras" for the built-in schema and
    /// no prefix for the document schema.
    /// </summary>
    public class XmlSchemaValidatorHelper
    {
        private readonly Dictionary<XmlQualifiedName, SchemaNodeDataTypes> schemaTypesHash = new Dictionary<XmlQualifiedName, SchemaNodeDataTypes>();
        private readonly List<string> validationErrors = new List<string>();

        public XmlSchemaValidatorHelper(XmlSchema defaultSchema, XmlSchema arasSchema)
        {
            if (defaultSchema == null)
                throw new ArgumentNullException("defaultSchema");
            if (arasSchema == null)
                throw new ArgumentNullException("arasSchema");

            SchemaSet = new XmlSchemaSet();
            SchemaSet.ValidationEventHandler += (sender, e) => validationErrors.Add(e.Message);
            SchemaSet.Add(arasSchema);
            SchemaSet.Add(defaultSchema);
            SchemaSet.Compile();

            XmlNamespaceManager = new XmlNamespaceManager(new NameTable());
            XmlNamespaceManager.AddNamespace("aras", arasSchema.TargetNamespace);
            XmlNamespaceManager.AddNamespace(string.Empty, defaultSchema.TargetNamespace ?? string.Empty);
        }

        public XmlSchemaSet SchemaSet { get; private set; }

        public XmlNamespaceManager XmlNamespaceManager { get; private set; }

        /// <summary>Messages of the schema compilation; empty when both schemas are valid.</summary>
        public IList<string> ValidationErrors
        {
            get { return validationErrors.AsReadOnly(); }
        }

        /// <summary>"aras:block" names block in the aras namespace; "para" names para in the document schema's namespace.</summary>
        public XmlQualifiedName GetXmlQualifiedNameByNodeName(string nodeNameWithPrefix)
        {
            if (nodeNameWithPrefix == null)
                throw new ArgumentNullException("nodeNameWithPrefix");
            var parts = nodeNameWithPrefix.Split(':');
            var prefix = parts.Length == 2 ? parts[0] : string.Empty;
            var name = parts.Length == 2 ? parts[1] : parts[0];
            return new XmlQualifiedName(name, XmlNamespaceManager.LookupNamespace(prefix) ?? string.Empty);
        }

        /// <summary>
        /// Kinds of a global element: aras:block is a block (and what block references resolve to),
        /// other aras elements are system elements, document schema elements are interactive; mixed
        /// content; the content kind from the name of the element type's base type in the aras
        /// namespace. Names that are no global element give None.
        /// </summary>
        public SchemaNodeDataTypes GetXmlSchemaTypeByNodeName(XmlQualifiedName nodeName)
        {
            if (nodeName == null)
                throw new ArgumentNullException("nodeName");
            SchemaNodeDataTypes type;
            if (schemaTypesHash.TryGetValue(nodeName, out type))
                return type;

            type = SchemaNodeDataTypes.None;
            var element = SchemaSet.GlobalElements[nodeName] as XmlSchemaElement;
            if (element != null)
            {
                var arasNamespace = XmlNamespaceManager.LookupNamespace("aras");
                if (element.QualifiedName.Namespace == arasNamespace)
                {
                    type |= element.QualifiedName.Name == "block"
                        ? SchemaNodeDataTypes.Block | SchemaNodeDataTypes.InteractiveElement | SchemaNodeDataTypes.BlockReferenceTarget
                        : SchemaNodeDataTypes.SystemElement;
                }
                else
                {
                    type |= SchemaNodeDataTypes.InteractiveElement;
                }

                var elementType = element.ElementSchemaType;
                if (elementType.IsMixed || (elementType.BaseXmlSchemaType != null && elementType.BaseXmlSchemaType.IsMixed))
                    type |= SchemaNodeDataTypes.Mixed;

                var baseType = elementType.BaseXmlSchemaType;
                if (baseType != null && baseType.QualifiedName.Namespace == arasNamespace)
                {
                    switch (baseType.QualifiedName.Name)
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
                            type |= SchemaNodeDataTypes.Item | SchemaNodeDataTypes.ItemShortcut;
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
            schemaTypesHash.Add(nodeName, type);
            return type;
        }
    }
}
