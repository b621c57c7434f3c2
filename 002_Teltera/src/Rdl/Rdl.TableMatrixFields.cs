/*
 * Maps parts of a report definition XML document onto classes that XmlSerializer reads and writes:
 * table rows and headers, row and column groupings, matrix rows and cells, visibility settings,
 * query parameters, fields and data cells. Each repeating child element is held in a public
 * collection field that carries the element name and the schema namespace. A matching property
 * returns that field and creates an empty collection on first read, so callers can add items
 * without a null check. Attributes that no member maps go to AnyAttr, and in most classes unmapped
 * child elements go to Any, so they are kept when a document is read and written back.
 * MatrixCellsType, FieldsType and DataCellType also expose Add, Remove, Clear, Count, an indexer
 * and an enumerator, and each of these forwards to their one list.
 */
namespace Rdl {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Serializable lets runtime serialization copy every field, including the x__ backing fields.
    /// XmlType names the schema type and namespace that XmlSerializer uses for this class. A row
    /// carries three lists of child elements: cells, height and visibility.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="TableRowType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class TableRowType {
        
        /// <summary>
        /// On deserialization this receives each attribute of the row element that no other member
        /// maps, and on serialization those attributes are written back.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each TableCells child in the schema namespace is read as a TableCellsType and appended
        /// here, with no wrapping element. Form=Qualified means an element must carry that
        /// namespace to bind here. IsNullable=false means no xsi:nil marker is written for null
        /// entries. EditorBrowsable Advanced hides the field from ordinary code completion, so
        /// callers reach it through the property.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(TableCellsType), ElementName="TableCells", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TableCellsTypeCollection x__TableCellsCollection;
        
        /// <summary>
        /// No item type is given, so Height elements take the collection's own item type. DataType
        /// tags their text with the XML Schema normalizedString type.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Height", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HeightCollection x__HeightCollection;
        
        /// <summary>
        /// Visibility children are read as VisibilityType items, in the order they appear in the
        /// row element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(VisibilityType), ElementName="Visibility", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public VisibilityTypeCollection x__VisibilityCollection;
        
        /// <summary>
        /// Holds a child element of the row that none of the fields above map, so unknown content
        /// is not simply dropped on read.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// XmlIgnore keeps the serializer from mapping TableCells a second time through this
        /// property, since the field above already binds them.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TableCellsTypeCollection TableCellsCollection {
            get {
                // The first read that finds the field null stores a new empty collection in it.
                // The getter then returns a non-null list and code can call Add directly, so a
                // plain read also changes the field.
                if ((x__TableCellsCollection == null)) {
                    x__TableCellsCollection = new TableCellsTypeCollection();
                }
                return x__TableCellsCollection;
            }
            // Stores the given collection as it is, null included. After a null is set, the next
            // get replaces it with a fresh empty collection.
            set {
                x__TableCellsCollection = value;
            }
        }
        
        /// <summary>
        /// Same lazy pattern as TableCellsCollection: a read on a new row creates and stores an
        /// empty HeightCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public HeightCollection HeightCollection {
            get {
                if ((x__HeightCollection == null)) {
                    x__HeightCollection = new HeightCollection();
                }
                return x__HeightCollection;
            }
            set {
                x__HeightCollection = value;
            }
        }
        
        /// <summary>
        /// Returns the visibility list, creating it on first use; setting it replaces the list that
        /// the field serializes.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public VisibilityTypeCollection VisibilityCollection {
            get {
                if ((x__VisibilityCollection == null)) {
                    x__VisibilityCollection = new VisibilityTypeCollection();
                }
                return x__VisibilityCollection;
            }
            set {
                x__VisibilityCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds a header block's rows plus two boolean settings, FixedHeader and RepeatOnNewPage. Each
    /// is kept as a list of child elements bound to the schema namespace.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="HeaderType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class HeaderType {
        
        /// <summary>
        /// Collects, and writes back, any attributes of the header element that the members below
        /// do not name.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each TableRows child element becomes one TableRowsType entry in this list.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(TableRowsType), ElementName="TableRows", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TableRowsTypeCollection x__TableRowsCollection;
        
        /// <summary>
        /// typeof(bool) with DataType boolean makes each FixedHeader element an xs:boolean value.
        /// For example, &lt;FixedHeader&gt;true&lt;/FixedHeader&gt; adds true, and text other than
        /// true, false, 1 or 0 fails to read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(bool), ElementName="FixedHeader", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FixedHeaderCollection x__FixedHeaderCollection;
        
        /// <summary>
        /// Bound the same way as FixedHeader: each RepeatOnNewPage element adds one bool to this
        /// list.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(bool), ElementName="RepeatOnNewPage", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RepeatOnNewPageCollection x__RepeatOnNewPageCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Lazily created on first get; XmlIgnore leaves the rows to be serialized only through the
        /// field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TableRowsTypeCollection TableRowsCollection {
            get {
                if ((x__TableRowsCollection == null)) {
                    x__TableRowsCollection = new TableRowsTypeCollection();
                }
                return x__TableRowsCollection;
            }
            set {
                x__TableRowsCollection = value;
            }
        }
        
        /// <summary>
        /// The returned list holds the parsed bool values and is empty when the header had no
        /// FixedHeader element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FixedHeaderCollection FixedHeaderCollection {
            get {
                if ((x__FixedHeaderCollection == null)) {
                    x__FixedHeaderCollection = new FixedHeaderCollection();
                }
                return x__FixedHeaderCollection;
            }
            set {
                x__FixedHeaderCollection = value;
            }
        }
        
        /// <summary>
        /// Same lazy pattern for RepeatOnNewPage; assigning null here is undone by the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public RepeatOnNewPageCollection RepeatOnNewPageCollection {
            get {
                if ((x__RepeatOnNewPageCollection == null)) {
                    x__RepeatOnNewPageCollection = new RepeatOnNewPageCollection();
                }
                return x__RepeatOnNewPageCollection;
            }
            set {
                x__RepeatOnNewPageCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds the grouping list for the row axis, a list of DataGroupings elements plus unmapped
    /// extras. Its members match DataColumnGroupingsType, and the two differ only in their schema
    /// type name.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DataRowGroupingsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class DataRowGroupingsType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each DataGroupings child is read as a DataGroupingsType and appended in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(DataGroupingsType), ElementName="DataGroupings", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataGroupingsTypeCollection x__DataGroupingsCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Returns the groupings list, storing an empty one first if the field is null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataGroupingsTypeCollection DataGroupingsCollection {
            get {
                if ((x__DataGroupingsCollection == null)) {
                    x__DataGroupingsCollection = new DataGroupingsTypeCollection();
                }
                return x__DataGroupingsCollection;
            }
            set {
                x__DataGroupingsCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Column-axis counterpart of DataRowGroupingsType, with the same members and the same lazy
    /// list handling.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DataColumnGroupingsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class DataColumnGroupingsType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Binds DataGroupings children the same way as the row type does, as DataGroupingsType
        /// items.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(DataGroupingsType), ElementName="DataGroupings", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataGroupingsTypeCollection x__DataGroupingsCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// A get on a new object creates the empty list, so adding groupings needs no prior setup.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataGroupingsTypeCollection DataGroupingsCollection {
            get {
                if ((x__DataGroupingsCollection == null)) {
                    x__DataGroupingsCollection = new DataGroupingsTypeCollection();
                }
                return x__DataGroupingsCollection;
            }
            set {
                x__DataGroupingsCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds one matrix row: its height values and its MatrixCells blocks, both kept as lists of
    /// child elements.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="MatrixRowType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class MatrixRowType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Height text is tagged as normalizedString; items take the collection's own item type
        /// because no typeof is given.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Height", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HeightCollection x__HeightCollection;
        
        /// <summary>
        /// Each MatrixCells child becomes a MatrixCellsType, which itself wraps the list of
        /// individual cells.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(MatrixCellsType), ElementName="MatrixCells", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public MatrixCellsTypeCollection x__MatrixCellsCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Lazily created on first get, and the field is set as a side effect of reading.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public HeightCollection HeightCollection {
            get {
                if ((x__HeightCollection == null)) {
                    x__HeightCollection = new HeightCollection();
                }
                return x__HeightCollection;
            }
            set {
                x__HeightCollection = value;
            }
        }
        
        /// <summary>
        /// Returns the cells-block list; a null set through this setter is replaced on the next
        /// get.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public MatrixCellsTypeCollection MatrixCellsCollection {
            get {
                if ((x__MatrixCellsCollection == null)) {
                    x__MatrixCellsCollection = new MatrixCellsTypeCollection();
                }
                return x__MatrixCellsCollection;
            }
            set {
                x__MatrixCellsCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Wraps one list of MatrixCell elements and adds list operations that forward to
    /// MatrixCellCollection. This lets code index, count and foreach over a MatrixCellsType as if
    /// it were the list. Every operation goes through the property, so the first call of any of
    /// them creates the list.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="MatrixCellsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class MatrixCellsType {
        
        /// <summary>
        /// Receives attributes of the MatrixCells element that no member maps. This class has no
        /// Any element field, so it keeps no unmapped child elements.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// MatrixCell children are read as MatrixCellType items directly into this list, with no
        /// extra wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(MatrixCellType), ElementName="MatrixCell", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public MatrixCellTypeCollection x__MatrixCellCollection;
        
        /// <summary>
        /// DispId -4 is the COM id for a new-enumerator member, so COM clients can iterate the
        /// cells. In C#, foreach works through this public GetEnumerator even though the class does
        /// not declare IEnumerable.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.MatrixCellCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Passes the cell to the collection's Add and returns that call's result, creating the
        /// list first if needed.
        /// </summary>
        public MatrixCellType Add(MatrixCellType obj) {
            return this.MatrixCellCollection.Add(obj);
        }
        
        /// <summary>
        /// Read-only access by position. The index goes straight to the collection's indexer, so
        /// range handling is that collection's.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public MatrixCellType this[int index] {
            get {
                return this.MatrixCellCollection[index];
            }
        }
        
        /// <summary>
        /// Number of cells in the list. On a new object the read creates an empty list and yields
        /// 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.MatrixCellCollection.Count;
            }
        }
        
        /// <summary>
        /// Empties the current list but keeps the same collection object, so references to it see
        /// the change.
        /// </summary>
        public void Clear() {
            this.MatrixCellCollection.Clear();
        }
        
        /// <summary>
        /// Looks up the cell at index, asks the collection to remove that cell by value, and
        /// returns it so the caller keeps the removed object.
        /// </summary>
        public MatrixCellType Remove(int index) {
            MatrixCellType obj = this.MatrixCellCollection[index];
            this.MatrixCellCollection.Remove(obj);
            return obj;
        }

        /// <summary>
        /// Removal by object: the argument goes unchanged to the collection's Remove.
        /// </summary>
        public void Remove(object obj) {
            this.MatrixCellCollection.Remove(obj);
        }
        
        /// <summary>
        /// Backing list for every forwarding member above; it is created on first read, and setting
        /// it replaces what they all operate on.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public MatrixCellTypeCollection MatrixCellCollection {
            get {
                if ((x__MatrixCellCollection == null)) {
                    x__MatrixCellCollection = new MatrixCellTypeCollection();
                }
                return x__MatrixCellCollection;
            }
            set {
                x__MatrixCellCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds visibility settings as two lists of child elements, Hidden and ToggleItem, bound to
    /// the schema namespace.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="VisibilityType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class VisibilityType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Hidden elements take the collection's own item type, because neither typeof nor DataType
        /// is given.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Hidden", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HiddenCollection x__HiddenCollection;
        
        /// <summary>
        /// ToggleItem elements are bound the same way, using the item type of ToggleItemCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ToggleItem", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ToggleItemCollection x__ToggleItemCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Returns the Hidden list, storing a new empty one when the field is null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public HiddenCollection HiddenCollection {
            get {
                if ((x__HiddenCollection == null)) {
                    x__HiddenCollection = new HiddenCollection();
                }
                return x__HiddenCollection;
            }
            set {
                x__HiddenCollection = value;
            }
        }
        
        /// <summary>
        /// Same lazy pattern for the ToggleItem list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ToggleItemCollection ToggleItemCollection {
            get {
                if ((x__ToggleItemCollection == null)) {
                    x__ToggleItemCollection = new ToggleItemCollection();
                }
                return x__ToggleItemCollection;
            }
            set {
                x__ToggleItemCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds one query parameter: a Name attribute plus a list of Value child elements.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="QueryParameterType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class QueryParameterType {
        
        /// <summary>
        /// Name is read from an XML attribute as xs:string. Unlike the lists, it has no lazy
        /// default and stays null until it is read or set, and XmlSerializer omits a null attribute
        /// when writing.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Name", DataType="string")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string x__Name;

        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Value children are appended in document order, using the item type of ValueCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Value", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ValueCollection x__ValueCollection;

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// Plain pass-through to x__Name with no default; XmlIgnore leaves the attribute mapped
        /// only through the field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Name {
            get {
                return this.x__Name;
            }
            set {
                this.x__Name = value;
            }
        }
        
        /// <summary>
        /// Created empty on first read, so parameters built in code can add values without setup.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ValueCollection ValueCollection {
            get {
                if ((x__ValueCollection == null)) {
                    x__ValueCollection = new ValueCollection();
                }
                return x__ValueCollection;
            }
            set {
                x__ValueCollection = value;
            }
        }
    }
    
    /// <summary>
    /// List wrapper for Field elements, built like MatrixCellsType: each list operation forwards to
    /// FieldCollection.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="FieldsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class FieldsType {
        
        /// <summary>
        /// Only attributes are captured here; this class has no Any field for unmapped child
        /// elements.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each Field child is read as a FieldType and appended in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(FieldType), ElementName="Field", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FieldTypeCollection x__FieldCollection;
        
        /// <summary>
        /// DispId -4 marks this as the COM enumerator; C# foreach also binds to this public method.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.FieldCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Returns the result of the collection's Add after creating the list if needed.
        /// </summary>
        public FieldType Add(FieldType obj) {
            return this.FieldCollection.Add(obj);
        }
        
        /// <summary>
        /// Positional read that delegates index handling to FieldCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FieldType this[int index] {
            get {
                return this.FieldCollection[index];
            }
        }
        
        /// <summary>
        /// Yields 0 on a new object after creating the empty list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.FieldCollection.Count;
            }
        }
        
        /// <summary>
        /// Clears the existing list in place rather than replacing it.
        /// </summary>
        public void Clear() {
            this.FieldCollection.Clear();
        }
        
        /// <summary>
        /// Fetches the field at index, removes that object through the collection, and returns it.
        /// </summary>
        public FieldType Remove(int index) {
            FieldType obj = this.FieldCollection[index];
            this.FieldCollection.Remove(obj);
            return obj;
        }

        /// <summary>
        /// Passes any object to the collection's Remove without a type check here.
        /// </summary>
        public void Remove(object obj) {
            this.FieldCollection.Remove(obj);
        }

        /// <summary>
        /// Backing list shared by every forwarding member of FieldsType.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FieldTypeCollection FieldCollection {
            get {
                if ((x__FieldCollection == null)) {
                    x__FieldCollection = new FieldTypeCollection();
                }
                return x__FieldCollection;
            }
            set {
                x__FieldCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds one field: a Name attribute and two element lists, DataField and Value.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="FieldType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class FieldType {
        
        /// <summary>
        /// Here the Name attribute is typed as normalizedString, whereas QueryParameterType uses
        /// string.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Name", DataType="normalizedString")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string x__Name;

        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// DataField children take the item type of DataFieldCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DataField", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataFieldCollection x__DataFieldCollection;

        /// <summary>
        /// Value children are collected separately from DataField, each list keeping its own
        /// document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Value", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ValueCollection x__ValueCollection;

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// Returns and stores x__Name directly; null means no Name attribute was read or set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Name {
            get {
                return this.x__Name;
            }
            set {
                this.x__Name = value;
            }
        }
        
        /// <summary>
        /// Lazily creates the DataField list on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataFieldCollection DataFieldCollection {
            get {
                if ((x__DataFieldCollection == null)) {
                    x__DataFieldCollection = new DataFieldCollection();
                }
                return x__DataFieldCollection;
            }
            set {
                x__DataFieldCollection = value;
            }
        }
        
        /// <summary>
        /// Lazily creates the Value list on first read; a null set is replaced on the next get.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ValueCollection ValueCollection {
            get {
                if ((x__ValueCollection == null)) {
                    x__ValueCollection = new ValueCollection();
                }
                return x__ValueCollection;
            }
            set {
                x__ValueCollection = value;
            }
        }
    }
    
    /// <summary>
    /// List wrapper for DataValue elements, with the same forwarding members as FieldsType and
    /// MatrixCellsType.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DataCellType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinit" +
        "ion")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class DataCellType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each DataValue child is read as a DataValueType and appended here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(DataValueType), ElementName="DataValue", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataValueTypeCollection x__DataValueCollection;
        
        /// <summary>
        /// COM enumerator id -4; C# foreach over a DataCellType uses this method.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.DataValueCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Forwards to the collection's Add and returns its result.
        /// </summary>
        public DataValueType Add(DataValueType obj) {
            return this.DataValueCollection.Add(obj);
        }
        
        /// <summary>
        /// Positional access forwarded to DataValueCollection's indexer.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataValueType this[int index] {
            get {
                return this.DataValueCollection[index];
            }
        }
        
        /// <summary>
        /// Counts the values, creating an empty list first when none exists yet.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.DataValueCollection.Count;
            }
        }
        
        /// <summary>
        /// Empties the list in place.
        /// </summary>
        public void Clear() {
            this.DataValueCollection.Clear();
        }

        /// <summary>
        /// Reads the value at index, removes that object through the collection, and hands it back.
        /// </summary>
        public DataValueType Remove(int index) {
            DataValueType obj = this.DataValueCollection[index];
            this.DataValueCollection.Remove(obj);
            return obj;
        }

        /// <summary>
        /// Object overload that forwards unchanged to the collection's Remove.
        /// </summary>
        public void Remove(object obj) {
            this.DataValueCollection.Remove(obj);
        }

        /// <summary>
        /// Backing list for all of DataCellType's members; created on first get, and replaced
        /// wholesale by set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataValueTypeCollection DataValueCollection {
            get {
                if ((x__DataValueCollection == null)) {
                    x__DataValueCollection = new DataValueTypeCollection();
                }
                return x__DataValueCollection;
            }
            set {
                x__DataValueCollection = value;
            }
        }
    }
}
