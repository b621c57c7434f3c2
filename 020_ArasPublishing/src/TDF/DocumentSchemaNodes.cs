using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml;
using Aras.TDF.HttpHandlers;

namespace Aras.TDF.Base
{
    /// <summary>A node of a parsed document: its XML node, its schema kinds, its parent and children.</summary>
    public abstract class DocumentSchemaNode
    {
        protected DocumentSchemaNode(XmlNode origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent)
        {
            Origin = origin;
            SchemaType = schemaType;
            Parent = parent;
            Childs = new List<DocumentSchemaNode>();
        }

        public XmlNode Origin { get; private set; }

        public SchemaNodeDataTypes SchemaType { get; private set; }

        public DocumentSchemaElement Parent { get; private set; }

        public IList<DocumentSchemaNode> Childs { get; private set; }
    }

    /// <summary>A text node of the document.</summary>
    public class DocumentTextNode : DocumentSchemaNode
    {
        public DocumentTextNode(XmlNode origin, DocumentSchemaElement parent) : base(origin, SchemaNodeDataTypes.None, parent)
        {
        }

        public string Text
        {
            get { return Origin.Value; }
        }
    }

    /// <summary>An element of the document.</summary>
    public class DocumentSchemaElement : DocumentSchemaNode
    {
        public DocumentSchemaElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        /// <summary>The element is hidden from the reader (aras:blocked="true"): it is published with none of its content.</summary>
        public bool IsBlocked
        {
            get { return string.Equals(GetAttribute("aras:blocked"), "true", StringComparison.OrdinalIgnoreCase); }
        }

        public string GetAttribute(string name)
        {
            return ((XmlElement)Origin).GetAttribute(name);
        }

        public void RemoveAttribute(string name)
        {
            ((XmlElement)Origin).RemoveAttribute(name);
        }
    }

    public class ItemDocumentElement : DocumentSchemaElement
    {
        public ItemDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }
    }

    public class StringDocumentElement : DocumentSchemaElement
    {
        public StringDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        /// <summary>The string is a link: it has a link attribute (its target in url).</summary>
        public bool IsLink
        {
            get { return Origin.Attributes["link"] != null; }
        }

        public string Text
        {
            get { return Origin.InnerText; }
        }
    }

    public class ListDocumentElement : DocumentSchemaElement
    {
        public ListDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        /// <summary>The list's type attribute ("bullet", "numeric"...), "default" without one.</summary>
        public string ListType
        {
            get
            {
                var type = GetAttribute("type");
                return string.IsNullOrEmpty(type) ? "default" : type;
            }
        }
    }

    public class ListItemDocumentElement : DocumentSchemaElement
    {
        public ListItemDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        /// <summary>The nearest list above the item.</summary>
        public ListDocumentElement List
        {
            get
            {
                var node = Parent;
                while (node != null && !(node is ListDocumentElement))
                    node = node.Parent;
                return (ListDocumentElement)node;
            }
        }
    }

    /// <summary>
    /// A table. Its MergeMatrix attribute, a JSON array of rows of cells [width, height], gives the
    /// merged cells: a cell of width 1 spans one more column, of height 1 one more row.
    /// </summary>
    public class TableDocumentElement : DocumentSchemaElement
    {
        private readonly IList<IList<MergeInfo>> mergeMatrix = new List<IList<MergeInfo>>();

        /// <summary>The merge matrix is read here: renderers remove the attribute before they render the cells.</summary>
        public TableDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
            Rows = new List<TableRowDocumentElement>();
            var matrix = GetAttribute("MergeMatrix");
            if (!string.IsNullOrEmpty(matrix))
            {
                foreach (var cells in new JavaScriptSerializer().Deserialize<int[][][]>(matrix))
                    mergeMatrix.Add(cells.Select(cell => new MergeInfo(cell.Length > 0 ? cell[0] : 0, cell.Length > 1 ? cell[1] : 0)).ToList());
            }
        }

        public IList<TableRowDocumentElement> Rows { get; private set; }

        internal MergeInfo GetMergeInfo(int row, int column)
        {
            return row < mergeMatrix.Count && column < mergeMatrix[row].Count ? mergeMatrix[row][column] : new MergeInfo(0, 0);
        }
    }

    public class TableRowDocumentElement : DocumentSchemaElement
    {
        public TableRowDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
            Cells = new List<TableCellDocumentElement>();
        }

        public TableDocumentElement Table { get; internal set; }

        public int Index { get; internal set; }

        public IList<TableCellDocumentElement> Cells { get; private set; }
    }

    public class TableCellDocumentElement : DocumentSchemaElement
    {
        public TableCellDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        public TableRowDocumentElement Row { get; internal set; }

        public int Index { get; internal set; }

        public MergeInfo MergeInfo
        {
            get { return Row != null && Row.Table != null ? Row.Table.GetMergeInfo(Row.Index, Index) : new MergeInfo(0, 0); }
        }

        /// <summary>False when the cell lies inside another cell's merged range (that cell shows it).</summary>
        public bool IsMergeOrigin()
        {
            if (Row == null || Row.Table == null)
                return true;
            var rows = Row.Table.Rows;
            for (int r = 0; r <= Row.Index; r++)
            {
                for (int c = 0; c < rows[r].Cells.Count; c++)
                {
                    if (r == Row.Index && c == Index)
                        continue;
                    var merge = rows[r].Cells[c].MergeInfo;
                    if (r <= Row.Index && Row.Index <= r + merge.Height && c <= Index && Index <= c + merge.Width)
                        return false;
                }
            }
            return true;
        }
    }

    /// <summary>How many more columns (Width) and rows (Height) a cell spans.</summary>
    public struct MergeInfo
    {
        public MergeInfo(int width, int height) : this()
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }
}
