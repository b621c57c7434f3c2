/*
 * Declares three classes that XmlSerializer maps to types in the 2005 report definition namespace.
 * Each collection is stored in a public x__ field, which the serializer reads and writes as
 * repeated elements, and is also reached through an XmlIgnore'd property of the same base name
 * that creates an empty collection on first read. Code should go through the property so it never
 * meets a null collection. AnyAttr and Any keep attributes and elements the mapping does not name,
 * so they can be written back out.
 */
namespace Rdl {
    /// <summary>
    /// Wraps a collection of code module strings and forwards its list operations (enumerate, add,
    /// index, count, clear, remove) to that collection, so callers can treat the type itself as the
    /// list.
    /// </summary>
    [System.Serializable()]
    [System.Xml.Serialization.XmlType(TypeName = "CodeModulesType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class CodeModulesType {

        /// <summary>
        /// Any attribute on the element that has no mapped member lands here, so reading and then
        /// writing a document keeps it.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Each string becomes one qualified CodeModule element; an empty collection writes no
        /// elements, and a null field is replaced by the property getter before use.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "CodeModule", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CodeModuleCollection x__CodeModuleCollection;


        /// <summary>
        /// Dispatch id -4 is the standard COM id for an enumerator, so COM clients can iterate this
        /// object directly.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return CodeModuleCollection.GetEnumerator();
        }

        /// <summary>
        /// Goes through the lazy property, so adding to a fresh instance first creates the
        /// collection; the return value is whatever the collection's Add returns.
        /// </summary>
        public string Add(string obj) {
            return CodeModuleCollection.Add(obj);
        }

        /// <summary>
        /// XmlIgnore keeps the serializer from treating this read-only view as data; an index
        /// outside the range fails in the collection, not here.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string this[int index] {
            get {
                return CodeModuleCollection[index];
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public int Count {
            get {
                return CodeModuleCollection.Count;
            }
        }

        public void Clear() {
            CodeModuleCollection.Clear();
        }

        /// <summary>
        /// Reads the string at the index and then removes it by value, so the element taken out is
        /// whichever one the collection's Remove matches for that string.
        /// </summary>
        public string Remove(int index) {
            string Result = CodeModuleCollection[index];
            CodeModuleCollection.Remove(Result);
            return Result;
        }

        /// <summary>
        /// Calls ArrayList.Remove through a cast, which drops the first element equal to the object
        /// and does nothing when none matches.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)CodeModuleCollection).Remove(obj);
        }

        /// <summary>
        /// The getter never returns null: if the field is null, say after construction or after
        /// setting null, it creates and stores a new empty collection. The setter stores what it is
        /// given, null included.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public CodeModuleCollection CodeModuleCollection {
            get {
                if ((x__CodeModuleCollection == null)) {
                    x__CodeModuleCollection = new CodeModuleCollection();
                }
                return x__CodeModuleCollection;
            }
            set {
                x__CodeModuleCollection = value;
            }
        }
    }
}
namespace Rdl {
    /// <summary>
    /// Holds the grouping, sorting, subtotal, report item and visibility children of a dynamic row
    /// or column, each as a collection of the typed element named in its attribute.
    /// </summary>
    [System.Serializable()]
    [System.Xml.Serialization.XmlType(TypeName = "DynamicColumnsRowsType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class DynamicColumnsRowsType {

        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Type = typeof(GroupingType) tells the serializer that items of that class are written as
        /// Grouping elements; the next four fields map their item types to element names the same
        /// way.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(GroupingType), ElementName = "Grouping", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GroupingTypeCollection x__GroupingCollection;

        [System.Xml.Serialization.XmlElement(Type = typeof(SortingType), ElementName = "Sorting", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SortingTypeCollection x__SortingCollection;

        [System.Xml.Serialization.XmlElement(Type = typeof(SubtotalType), ElementName = "Subtotal", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SubtotalTypeCollection x__SubtotalCollection;

        [System.Xml.Serialization.XmlElement(Type = typeof(ReportItemsType), ElementName = "ReportItems", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ReportItemsTypeCollection x__ReportItemsCollection;

        [System.Xml.Serialization.XmlElement(Type = typeof(VisibilityType), ElementName = "Visibility", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public VisibilityTypeCollection x__VisibilityCollection;

        /// <summary>
        /// Keeps one child element the mapped members do not recognise; XmlElement holds only one,
        /// unlike the AnyAttr array.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// The five properties below share one pattern: lazy creation on read, plain assignment on
        /// write, and XmlIgnore so each collection is serialized only once, through its x__ field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public GroupingTypeCollection GroupingCollection {
            get {
                if ((x__GroupingCollection == null)) {
                    x__GroupingCollection = new GroupingTypeCollection();
                }
                return x__GroupingCollection;
            }
            set {
                x__GroupingCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public SortingTypeCollection SortingCollection {
            get {
                if ((x__SortingCollection == null)) {
                    x__SortingCollection = new SortingTypeCollection();
                }
                return x__SortingCollection;
            }
            set {
                x__SortingCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public SubtotalTypeCollection SubtotalCollection {
            get {
                if ((x__SubtotalCollection == null)) {
                    x__SubtotalCollection = new SubtotalTypeCollection();
                }
                return x__SubtotalCollection;
            }
            set {
                x__SubtotalCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public ReportItemsTypeCollection ReportItemsCollection {
            get {
                if ((x__ReportItemsCollection == null)) {
                    x__ReportItemsCollection = new ReportItemsTypeCollection();
                }
                return x__ReportItemsCollection;
            }
            set {
                x__ReportItemsCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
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
}
namespace Rdl {
    /// <summary>
    /// Describes one table column by its width, visibility and fixed-header values, each held in a
    /// collection that follows the same lazy pattern as the classes above.
    /// </summary>
    [System.Serializable()]
    [System.Xml.Serialization.XmlType(TypeName = "TableColumnType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class TableColumnType {

        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// DataType normalizedString makes each width string be written and read as that XML schema
        /// type rather than as plain string.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Width", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public WidthCollection x__WidthCollection;

        [System.Xml.Serialization.XmlElement(Type = typeof(VisibilityType), ElementName = "Visibility", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public VisibilityTypeCollection x__VisibilityCollection;

        /// <summary>
        /// Items are bool values written as xs:boolean, so each FixedHeader element holds true or
        /// false.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(bool), ElementName = "FixedHeader", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FixedHeaderCollection x__FixedHeaderCollection;

        /// <summary>
        /// Catches one unknown child element, in the same way as Any in the dynamic rows and
        /// columns class.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        [System.Xml.Serialization.XmlIgnore()]
        public WidthCollection WidthCollection {
            get {
                if ((x__WidthCollection == null)) {
                    x__WidthCollection = new WidthCollection();
                }
                return x__WidthCollection;
            }
            set {
                x__WidthCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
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

        /// <summary>
        /// Reading this on a new column creates an empty collection, which writes no FixedHeader
        /// element; adding one value makes the column write exactly one.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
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
    }
}
