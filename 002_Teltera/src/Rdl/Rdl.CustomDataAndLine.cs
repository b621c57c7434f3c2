/*
 * Maps elements of the report-definition schema onto four classes that XmlSerializer can read and
 * write: a list wrapper for data groupings, a static member with labels, a custom data block and a
 * line report item. Each serialized child lives in a public x__ field that carries the XmlElement
 * mapping. A matching XmlIgnore property hands out the same collection and creates an empty one on
 * first read, so callers never see null while the serializer sees only the fields. Unmatched
 * attributes and an unmatched element land in AnyAttr and Any, so they are read in and written
 * back out. No call order is needed; reading a collection property is enough to bring it into
 * being.
 */
namespace Rdl {
    using System.Xml.Serialization;
    
    /// <summary>
    /// Binds the DataGroupings element as a thin list over one collection. Code can enumerate,
    /// index, add and remove DataGrouping items on the wrapper itself, and every such member
    /// forwards to DataGroupingCollection.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DataGroupingsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition" +
        "")]
    public class DataGroupingsType {
        
        /// <summary>
        /// Holds any attributes on this element that no field claims, so a load followed by a save
        /// writes them back instead of dropping them.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Because the XmlElement mapping sits on a collection field, each DataGrouping child
        /// appears directly inside this element with no extra wrapper element. Every child read is
        /// appended here in document order, and the field stays null until the serializer or the
        /// property below fills it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataGrouping", typeof(DataGroupingType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataGroupingTypeCollection x__DataGroupingCollection;
        
        /// <summary>
        /// DispId -4 is the COM dispatch id reserved for enumerators, so COM clients can loop over
        /// the groupings. The enumerator comes from the lazily created collection, so an untouched
        /// wrapper gives an empty loop rather than a null failure.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
				return DataGroupingCollection.GetEnumerator();
			}
        
        /// <summary>
        /// Creates the collection first if needed, appends to it and hands back whatever the
        /// collection's Add returns.
        /// </summary>
        public DataGroupingType Add(DataGroupingType obj) {
				return DataGroupingCollection.Add(obj);
			}
        
        /// <summary>
        /// XmlIgnore keeps the serializer from treating the indexer as data. The lookup goes
        /// through DataGroupingCollection, so on a fresh wrapper any index is out of range.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataGroupingType this[int index] { get { return DataGroupingCollection[index]; }
			}
        
        /// <summary>
        /// Reports the size of the lazily created collection, so a wrapper with no DataGrouping
        /// children gives 0 rather than failing.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count { get { return DataGroupingCollection.Count; }}
        
        /// <summary>
        /// Empties the existing collection in place. The field keeps the same instance, so a
        /// reference taken earlier through DataGroupingCollection sees the clear.
        /// </summary>
        public void Clear() { DataGroupingCollection.Clear(); }
        
        /// <summary>
        /// Fetches the item at index before changing anything, so a bad index fails in the lookup
        /// and leaves the list as it was. It then removes that object and returns it.
        /// </summary>
        public DataGroupingType Remove(int index) {
				DataGroupingType result = DataGroupingCollection[index];
				// Removal goes by the fetched object, not by position, so which entry is taken out
				// follows how the collection's Remove matches objects. If the same object is
				// stored twice, the entry removed may not be the one at index.
				DataGroupingCollection.Remove(result);
				return result;
			}
        
        /// <summary>
        /// Calls Remove through the ArrayList type, which takes any object and not just a
        /// DataGroupingType.
        /// </summary>
        public void Remove(object obj) { ((System.Collections.ArrayList)DataGroupingCollection).Remove(obj); }
        
        /// <summary>
        /// The public route to the groupings. XmlIgnore keeps the serializer on the x__ field so
        /// the items are not written twice.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataGroupingTypeCollection DataGroupingCollection {
            get {
                // Creating the collection on first read means the getter never returns null and
                // callers can add without setup. As a side effect, merely reading the property
                // turns a null field into an empty collection.
                if ((this.x__DataGroupingCollection == null)) {
                    this.x__DataGroupingCollection = new DataGroupingTypeCollection();
                }
                return this.x__DataGroupingCollection;
            }
            // Accepts null. The next read then replaces it with a fresh empty collection, so
            // setting null amounts to swapping in a new empty list.
            set {
                this.x__DataGroupingCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Binds a static member element whose only mapped children are Label elements. Other
    /// attributes go to AnyAttr and an unmatched element goes to Any.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StaticMemberType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition" +
        "")]
    public class StaticMemberType {
        
        /// <summary>
        /// Keeps attributes that have no mapping here, so they round-trip through load and save.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Every Label child is appended to this collection in document order, so an element with
        /// several Label children keeps them all.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Label", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LabelCollection x__LabelCollection;
        
        /// <summary>
        /// Catches an element whose name matches no mapped child. Because it is a single XmlElement
        /// rather than an array, it can hold only one such element.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Uses the same lazy pattern as DataGroupingCollection. A read never returns null, and a
        /// null set is replaced with an empty list on the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LabelCollection LabelCollection {
            get {
                if ((this.x__LabelCollection == null)) {
                    this.x__LabelCollection = new LabelCollection();
                }
                return this.x__LabelCollection;
            }
            set {
                this.x__LabelCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Binds a custom data block with DataSetName, Filters, DataColumnGroupings, DataRowGroupings
    /// and DataRows children. Each is kept as a list of the matching child elements, and all five
    /// are exposed through lazily created collection properties.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="CustomDataType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition" +
        "")]
    public class CustomDataType {
        
        /// <summary>
        /// Keeps unmapped attributes of the custom data element so they are written back on save.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// DataSetName is mapped without a typeof, so each element's item type comes from
        /// DataSetNameCollection itself. If the element appears more than once, every occurrence is
        /// kept.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataSetName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataSetNameCollection x__DataSetNameCollection;
        
        /// <summary>
        /// The typeof in this mapping tells the serializer to build a FiltersType object for each
        /// Filters child before appending it here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Filters", typeof(FiltersType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FiltersTypeCollection x__FiltersCollection;
        
        /// <summary>
        /// Column groupings and row groupings use separate element names and separate collection
        /// types, so the two kinds never mix when read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataColumnGroupings", typeof(DataColumnGroupingsType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataColumnGroupingsTypeCollection x__DataColumnGroupingsCollection;
        
        /// <summary>
        /// DataRowGroupings children each become a DataRowGroupingsType item, kept apart from the
        /// column groupings above.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataRowGroupings", typeof(DataRowGroupingsType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataRowGroupingsTypeCollection x__DataRowGroupingsCollection;
        
        /// <summary>
        /// DataRows children land in a DataRowsTypeCollection. If the element is absent, the field
        /// stays null until its property is read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataRows", typeof(DataRowsType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataRowsTypeCollection x__DataRowsCollection;
        
        /// <summary>
        /// Holds a single unmatched child element. A second unmatched element cannot be kept
        /// alongside the first.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// The five properties below share one pattern. Each getter fills a null field with an
        /// empty collection, and each setter stores whatever value it is given, null included.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataSetNameCollection DataSetNameCollection {
            get {
                if ((this.x__DataSetNameCollection == null)) {
                    this.x__DataSetNameCollection = new DataSetNameCollection();
                }
                return this.x__DataSetNameCollection;
            }
            set {
                this.x__DataSetNameCollection = value;
            }
        }
        
        /// <summary>
        /// Returns the same instance on every read once it is created, so filters added through one
        /// reference are visible through all of them.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FiltersTypeCollection FiltersCollection {
            get {
                if ((this.x__FiltersCollection == null)) {
                    this.x__FiltersCollection = new FiltersTypeCollection();
                }
                return this.x__FiltersCollection;
            }
            set {
                this.x__FiltersCollection = value;
            }
        }
        
        /// <summary>
        /// Reading this property on a block that had no DataColumnGroupings child creates an empty
        /// list. An empty list adds no element when the object is saved again.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataColumnGroupingsTypeCollection DataColumnGroupingsCollection {
            get {
                if ((this.x__DataColumnGroupingsCollection == null)) {
                    this.x__DataColumnGroupingsCollection = new DataColumnGroupingsTypeCollection();
                }
                return this.x__DataColumnGroupingsCollection;
            }
            set {
                this.x__DataColumnGroupingsCollection = value;
            }
        }
        
        /// <summary>
        /// The row groupings counterpart of the property above, with the same lazy creation and the
        /// same handling of null on set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataRowGroupingsTypeCollection DataRowGroupingsCollection {
            get {
                if ((this.x__DataRowGroupingsCollection == null)) {
                    this.x__DataRowGroupingsCollection = new DataRowGroupingsTypeCollection();
                }
                return this.x__DataRowGroupingsCollection;
            }
            set {
                this.x__DataRowGroupingsCollection = value;
            }
        }
        
        /// <summary>
        /// Replacing the collection through the setter drops the old one from this object. Whatever
        /// the new collection holds is what gets written on the next save.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataRowsTypeCollection DataRowsCollection {
            get {
                if ((this.x__DataRowsCollection == null)) {
                    this.x__DataRowsCollection = new DataRowsTypeCollection();
                }
                return this.x__DataRowsCollection;
            }
            set {
                this.x__DataRowsCollection = value;
            }
        }
    }
    /// <summary>
    /// Binds a line report item: the Name attribute plus position, size, z-order, style, action,
    /// visibility, label, bookmark and data-output children. Each child is held as a collection, so
    /// repeated elements are all kept rather than the last one winning.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="LineType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition" +
        "")]
    public class LineType {
        
        /// <summary>
        /// Name is the only mapped XML attribute here and is typed as normalizedString. When it is
        /// null, the serializer writes no Name attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("Name", DataType="normalizedString")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string x__Name;
        
        /// <summary>
        /// Keeps attributes other than Name that the line element carries, so they survive a round
        /// trip.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// The typeof in the mapping tells the serializer to build a StyleType for each Style
        /// child.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Style", typeof(StyleType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StyleTypeCollection x__StyleCollection;
        
        /// <summary>
        /// Each Action child becomes an ActionType item. Several Action children are all kept in
        /// document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Action", typeof(ActionType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ActionTypeCollection x__ActionCollection;
        
        /// <summary>
        /// Top, Left, Height and Width are mapped as normalizedString text, so their values are
        /// stored as written and are not parsed into numbers.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Top", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2" +
            "005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TopCollection x__TopCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Left", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reportin" +
            "g/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LeftCollection x__LeftCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Height", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporti" +
            "ng/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HeightCollection x__HeightCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Width", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reportin" +
            "g/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public WidthCollection x__WidthCollection;
        
        /// <summary>
        /// ZIndex items are mapped as int, so each element's text must parse as an xsd int. Text
        /// that does not parse makes deserialization fail rather than being skipped.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ZIndex", typeof(int), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="int", Namespace="http://schemas.microsoft.com/sqlserver/reporting/" +
            "2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ZIndexCollection x__ZIndexCollection;
        
        /// <summary>
        /// Each Visibility child becomes a VisibilityType object appended here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Visibility", typeof(VisibilityType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/rep" +
            "orting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public VisibilityTypeCollection x__VisibilityCollection;
        
        /// <summary>
        /// ToolTip, Label, LinkToChild, Bookmark and RepeatWith are mapped without a typeof, so
        /// each takes its item type from its own collection class.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ToolTip", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/repo" +
            "rting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ToolTipCollection x__ToolTipCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Label", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/" +
            "reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LabelCollection x__LabelCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("LinkToChild", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserv" +
            "er/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LinkToChildCollection x__LinkToChildCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Bookmark", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/rep" +
            "orting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BookmarkCollection x__BookmarkCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("RepeatWith", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/re" +
            "porting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RepeatWithCollection x__RepeatWithCollection;
        
        /// <summary>
        /// The typeof makes each CustomProperties child a CustomPropertiesType item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CustomProperties", typeof(CustomPropertiesType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sql" +
            "server/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CustomPropertiesTypeCollection x__CustomPropertiesCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("DataElementName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlse" +
            "rver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementNameCollection x__DataElementNameCollection;
        
        /// <summary>
        /// The item type for each DataElementOutput child is the DataElementOutput type named in
        /// the mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataElementOutput", typeof(DataElementOutput), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sq" +
            "lserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementOutputCollection x__DataElementOutputCollection;
        
        /// <summary>
        /// Catches one element that matches none of the names mapped above.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Unlike the collection properties, Name is a plain pass-through with no lazy default, so
        /// it reads null when the attribute was absent.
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
        /// From here on, each property repeats the lazy pattern: a null field becomes an empty
        /// collection on read, and the setter stores its value unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StyleTypeCollection StyleCollection {
            get {
                if ((this.x__StyleCollection == null)) {
                    this.x__StyleCollection = new StyleTypeCollection();
                }
                return this.x__StyleCollection;
            }
            set {
                this.x__StyleCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ActionTypeCollection ActionCollection {
            get {
                if ((this.x__ActionCollection == null)) {
                    this.x__ActionCollection = new ActionTypeCollection();
                }
                return this.x__ActionCollection;
            }
            set {
                this.x__ActionCollection = value;
            }
        }
        
        /// <summary>
        /// Top, Left, Height and Width each get their own collection, so setting one does not touch
        /// the others.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TopCollection TopCollection {
            get {
                if ((this.x__TopCollection == null)) {
                    this.x__TopCollection = new TopCollection();
                }
                return this.x__TopCollection;
            }
            set {
                this.x__TopCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LeftCollection LeftCollection {
            get {
                if ((this.x__LeftCollection == null)) {
                    this.x__LeftCollection = new LeftCollection();
                }
                return this.x__LeftCollection;
            }
            set {
                this.x__LeftCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public HeightCollection HeightCollection {
            get {
                if ((this.x__HeightCollection == null)) {
                    this.x__HeightCollection = new HeightCollection();
                }
                return this.x__HeightCollection;
            }
            set {
                this.x__HeightCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WidthCollection WidthCollection {
            get {
                if ((this.x__WidthCollection == null)) {
                    this.x__WidthCollection = new WidthCollection();
                }
                return this.x__WidthCollection;
            }
            set {
                this.x__WidthCollection = value;
            }
        }
        
        /// <summary>
        /// Reading ZIndexCollection on a line with no ZIndex child creates an empty list. A later
        /// save writes no ZIndex element, the same as before the read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ZIndexCollection ZIndexCollection {
            get {
                if ((this.x__ZIndexCollection == null)) {
                    this.x__ZIndexCollection = new ZIndexCollection();
                }
                return this.x__ZIndexCollection;
            }
            set {
                this.x__ZIndexCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public VisibilityTypeCollection VisibilityCollection {
            get {
                if ((this.x__VisibilityCollection == null)) {
                    this.x__VisibilityCollection = new VisibilityTypeCollection();
                }
                return this.x__VisibilityCollection;
            }
            set {
                this.x__VisibilityCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ToolTipCollection ToolTipCollection {
            get {
                if ((this.x__ToolTipCollection == null)) {
                    this.x__ToolTipCollection = new ToolTipCollection();
                }
                return this.x__ToolTipCollection;
            }
            set {
                this.x__ToolTipCollection = value;
            }
        }
        
        /// <summary>
        /// Each LineType owns its own Label list, separate from the one in StaticMemberType.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LabelCollection LabelCollection {
            get {
                if ((this.x__LabelCollection == null)) {
                    this.x__LabelCollection = new LabelCollection();
                }
                return this.x__LabelCollection;
            }
            set {
                this.x__LabelCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LinkToChildCollection LinkToChildCollection {
            get {
                if ((this.x__LinkToChildCollection == null)) {
                    this.x__LinkToChildCollection = new LinkToChildCollection();
                }
                return this.x__LinkToChildCollection;
            }
            set {
                this.x__LinkToChildCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public BookmarkCollection BookmarkCollection {
            get {
                if ((this.x__BookmarkCollection == null)) {
                    this.x__BookmarkCollection = new BookmarkCollection();
                }
                return this.x__BookmarkCollection;
            }
            set {
                this.x__BookmarkCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public RepeatWithCollection RepeatWithCollection {
            get {
                if ((this.x__RepeatWithCollection == null)) {
                    this.x__RepeatWithCollection = new RepeatWithCollection();
                }
                return this.x__RepeatWithCollection;
            }
            set {
                this.x__RepeatWithCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CustomPropertiesTypeCollection CustomPropertiesCollection {
            get {
                if ((this.x__CustomPropertiesCollection == null)) {
                    this.x__CustomPropertiesCollection = new CustomPropertiesTypeCollection();
                }
                return this.x__CustomPropertiesCollection;
            }
            set {
                this.x__CustomPropertiesCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataElementNameCollection DataElementNameCollection {
            get {
                if ((this.x__DataElementNameCollection == null)) {
                    this.x__DataElementNameCollection = new DataElementNameCollection();
                }
                return this.x__DataElementNameCollection;
            }
            set {
                this.x__DataElementNameCollection = value;
            }
        }
        
        /// <summary>
        /// The last property follows the same pattern. Assigning null here is undone by the next
        /// read, which supplies a fresh empty collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataElementOutputCollection DataElementOutputCollection {
            get {
                if ((this.x__DataElementOutputCollection == null)) {
                    this.x__DataElementOutputCollection = new DataElementOutputCollection();
                }
                return this.x__DataElementOutputCollection;
            }
            set {
                this.x__DataElementOutputCollection = value;
            }
        }
    }
}
