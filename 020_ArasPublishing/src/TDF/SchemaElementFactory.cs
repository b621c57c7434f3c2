/*
 * Loads a tp_XmlSchema item's schema and the aras schema embedded in the assembly into one
 * XmlSchemaValidatorHelper. It then parses documents recursively into typed DocumentSchemaNode
 * trees, choosing each node's class from the schema kinds of its element name. The current table
 * and row are passed down the recursion, so rows and cells are linked and indexed in document
 * order while the tree is built.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Aras.IOM;
using Aras.TDF.HttpHandlers;

namespace Aras.TDF.Base
{
    /// <summary>
    /// The document schema of a tp_XmlSchema item (its content, an XML schema) with the built-in aras
    /// schema; parses documents of that schema into trees of DocumentSchemaNode.
    /// </summary>
    public class SchemaElementFactory
    {
        private const string ArasSchemaResource = "Aras.TDF.Base.Aras.xsd";

        public SchemaElementFactory(Innovator innovator, string schemaId)
        {
            if (innovator == null)
                throw new ArgumentNullException("innovator");
            // A null item ends construction with an InvalidOperationException that names the id.
            Item schemaItem = innovator.getItemById("tp_XmlSchema", schemaId);
            if (schemaItem == null)
                throw new InvalidOperationException("Document schema " + schemaId + " was not found.");
            ValidationHelper = new XmlSchemaValidatorHelper(ReadSchema(new StringReader(schemaItem.getProperty("content") ?? string.Empty)), ReadArasSchema());
        }

        public XmlSchemaValidatorHelper ValidationHelper { get; private set; }

        private static XmlSchema ReadArasSchema()
        {
            using (var stream = typeof(SchemaElementFactory).Assembly.GetManifestResourceStream(ArasSchemaResource))
            using (var reader = new StreamReader(stream))
                return ReadSchema(reader);
        }

        private static XmlSchema ReadSchema(TextReader reader)
        {
            // DTDs are prohibited and no resolver is set, so reading fetches no external DTD or
            // entities; because a handler is given, XmlSchema.Read reports schema errors to it
            // instead of throwing them, and this handler ignores them.
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                return XmlSchema.Read(xmlReader, (sender, e) => { });
        }

        /// <summary>Publishing kinds the editor's classification leaves out: an item is published as a shortcut, aras:block as a reference target.</summary>
        internal static SchemaNodeDataTypes AddPublishingKinds(SchemaNodeDataTypes type)
        {
            // Example: a type that has only Item becomes Item | ItemShortcut; a type with neither
            // Item nor Block is returned unchanged.
            if (type.HasFlag(SchemaNodeDataTypes.Item))
                type |= SchemaNodeDataTypes.ItemShortcut;
            if (type.HasFlag(SchemaNodeDataTypes.Block))
                type |= SchemaNodeDataTypes.BlockReferenceTarget;
            return type;
        }

        /// <summary>The document's root element and, below it, its elements and text (whitespace, comments and the like are left out).</summary>
        public DocumentSchemaNode ParseDocument(XmlDocument document)
        {
            if (document == null || document.DocumentElement == null)
                return null;
            return Parse(document.DocumentElement, null, null, null);
        }

        private DocumentSchemaNode Parse(XmlNode node, DocumentSchemaElement parent, TableDocumentElement table, TableRowDocumentElement row)
        {
            if (node.NodeType == XmlNodeType.Text)
                return new DocumentTextNode(node, parent);

            var element = (XmlElement)node;
            var type = AddPublishingKinds(ValidationHelper.GetXmlSchemaTypeByNodeName(ValidationHelper.GetXmlQualifiedNameByNodeName(element.Name)));
            DocumentSchemaElement result;
            // The flags are tested in this order and the first match wins, so an element flagged
            // both Item and Table becomes an ItemDocumentElement and is never registered as a
            // table.
            if (type.HasFlag(SchemaNodeDataTypes.Item))
                result = new ItemDocumentElement(element, type, parent);
            else if (type.HasFlag(SchemaNodeDataTypes.String))
                result = new StringDocumentElement(element, type, parent);
            else if (type.HasFlag(SchemaNodeDataTypes.List))
                result = new ListDocumentElement(element, type, parent);
            else if (type.HasFlag(SchemaNodeDataTypes.ListItem))
                result = new ListItemDocumentElement(element, type, parent);
            else if (type.HasFlag(SchemaNodeDataTypes.Table))
                result = table = new TableDocumentElement(element, type, parent);
            else if (type.HasFlag(SchemaNodeDataTypes.TableRow))
            {
                // A row is appended to the enclosing table's Rows, and its Index is its position
                // there; a row outside any table keeps Index 0 and has no Table.
                var tableRow = new TableRowDocumentElement(element, type, parent);
                if (table != null)
                {
                    tableRow.Table = table;
                    tableRow.Index = table.Rows.Count;
                    table.Rows.Add(tableRow);
                }
                result = row = tableRow;
            }
            else if (type.HasFlag(SchemaNodeDataTypes.TableCell))
            {
                var cell = new TableCellDocumentElement(element, type, parent);
                if (row != null)
                {
                    cell.Row = row;
                    // A cell's Index counts the cells of its row in document order (first cell 0,
                    // second 1), matching the column positions read from the table's MergeMatrix.
                    cell.Index = row.Cells.Count;
                    row.Cells.Add(cell);
                }
                result = cell;
            }
            else
                result = new DocumentSchemaElement(element, type, parent);

            // Because table and row are parameters, a nested table or row replaces them only
            // within its own subtree; siblings that come after it still see the outer ones.
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element || child.NodeType == XmlNodeType.Text)
                    result.Childs.Add(Parse(child, result, table, row));
            }
            return result;
        }
    }
}
