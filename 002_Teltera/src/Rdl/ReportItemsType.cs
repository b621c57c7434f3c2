/*
 * Represents a container of report items as ten typed lists, one for each item kind from Line
 * through CustomReportItem. XmlSerializer fills each list from the child elements with the
 * matching name. Because each kind has its own list, the order across kinds in the source is not
 * kept. For example, reading Textbox, Line, Textbox and saving gives Line, Textbox, Textbox, since
 * the lists are written in field order. Each list has a property that creates it empty on first
 * read. Attributes that no member maps go to AnyAttr, and one unmatched child element goes to Any.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ReportItemsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ReportItemsType {
        
        /// <summary>
        /// No member maps an attribute, so every attribute of the element is collected here and
        /// written back on save.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// This list is declared first, so Line elements come first in written output. Each child
        /// named Line is read as a LineType.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(LineType), ElementName="Line", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public LineTypeCollection x__LineCollection;
        
        /// <summary>
        /// Rectangle children are read as RectangleType into this list. On save they are written
        /// after every Line element.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(RectangleType), ElementName="Rectangle", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public RectangleTypeCollection x__RectangleCollection;
        
        /// <summary>
        /// Only the order of Textbox elements among themselves survives a round trip. Their
        /// position relative to other item kinds is lost.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(TextboxType), ElementName="Textbox", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public TextboxTypeCollection x__TextboxCollection;
        
        /// <summary>
        /// Image children are read as ImageType. On save they follow all Textbox elements.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(ImageType), ElementName="Image", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public ImageTypeCollection x__ImageCollection;
        
        /// <summary>
        /// Subreport children are read as SubreportType and kept in document order within this
        /// list.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(SubreportType), ElementName="Subreport", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public SubreportTypeCollection x__SubreportCollection;
        
        /// <summary>
        /// List children are read as ListType. The element name List is fixed here, and the item
        /// type is fixed by Type.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(ListType), ElementName="List", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public ListTypeCollection x__ListCollection;
        
        /// <summary>
        /// Matrix children are read as MatrixType. On save they are written after all List
        /// elements.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(MatrixType), ElementName="Matrix", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public MatrixTypeCollection x__MatrixCollection;
        
        /// <summary>
        /// Table children are read as TableType. IsNullable=false means a null entry is not written
        /// with xsi:nil.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(TableType), ElementName="Table", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public TableTypeCollection x__TableCollection;
        
        /// <summary>
        /// Chart children are read as ChartType. On save they come before custom report items.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(ChartType), ElementName="Chart", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public ChartTypeCollection x__ChartCollection;
        
        /// <summary>
        /// This is the last typed list, so CustomReportItem elements are written after every
        /// built-in item kind.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(CustomReportItemType), ElementName="CustomReportItem", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public CustomReportItemTypeCollection x__CustomReportItemCollection;
        
        /// <summary>
        /// There is only one slot, so it holds a child element whose name matches none of the ten
        /// lists, not all of them.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Reading this property on an item set with no Line elements allocates an empty list. That
        /// list still writes no elements, so the saved XML is unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public LineTypeCollection LineCollection {
            get {
                if (this.x__LineCollection == null)
                    this.x__LineCollection = new LineTypeCollection();
                return this.x__LineCollection;
            }
            set {
                this.x__LineCollection = value;
            }
        }
        
        /// <summary>
        /// Assigning a list stores the caller's reference without copying it, so later changes made
        /// through either reference are seen by both.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public RectangleTypeCollection RectangleCollection {
            get {
                if (this.x__RectangleCollection == null)
                    this.x__RectangleCollection = new RectangleTypeCollection();
                return this.x__RectangleCollection;
            }
            set {
                this.x__RectangleCollection = value;
            }
        }
        
        /// <summary>
        /// Same lazy pattern as the other nine item-kind properties: a null field becomes a new
        /// empty list on read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public TextboxTypeCollection TextboxCollection {
            get {
                if (this.x__TextboxCollection == null)
                    this.x__TextboxCollection = new TextboxTypeCollection();
                return this.x__TextboxCollection;
            }
            set {
                this.x__TextboxCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public ImageTypeCollection ImageCollection {
            get {
                if (this.x__ImageCollection == null)
                    this.x__ImageCollection = new ImageTypeCollection();
                return this.x__ImageCollection;
            }
            set {
                this.x__ImageCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public SubreportTypeCollection SubreportCollection {
            get {
                if (this.x__SubreportCollection == null)
                    this.x__SubreportCollection = new SubreportTypeCollection();
                return this.x__SubreportCollection;
            }
            set {
                this.x__SubreportCollection = value;
            }
        }
        
        /// <summary>
        /// To test whether any List elements were read without allocating, check x__ListCollection
        /// for null instead of reading this property.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ListTypeCollection ListCollection {
            get {
                if (this.x__ListCollection == null)
                    this.x__ListCollection = new ListTypeCollection();
                return this.x__ListCollection;
            }
            set {
                this.x__ListCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public MatrixTypeCollection MatrixCollection {
            get {
                if (this.x__MatrixCollection == null)
                    this.x__MatrixCollection = new MatrixTypeCollection();
                return this.x__MatrixCollection;
            }
            set {
                this.x__MatrixCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public TableTypeCollection TableCollection {
            get {
                if (this.x__TableCollection == null)
                    this.x__TableCollection = new TableTypeCollection();
                return this.x__TableCollection;
            }
            set {
                this.x__TableCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public ChartTypeCollection ChartCollection {
            get {
                if (this.x__ChartCollection == null)
                    this.x__ChartCollection = new ChartTypeCollection();
                return this.x__ChartCollection;
            }
            set {
                this.x__ChartCollection = value;
            }
        }
        
        /// <summary>
        /// Assigning null here is allowed. The next read replaces it with a new empty list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public CustomReportItemTypeCollection CustomReportItemCollection {
            get {
                if (this.x__CustomReportItemCollection == null)
                    this.x__CustomReportItemCollection = new CustomReportItemTypeCollection();
                return this.x__CustomReportItemCollection;
            }
            set {
                this.x__CustomReportItemCollection = value;
            }
        }
    }
}
