/*
 * Maps one chart element of a report definition onto public fields that XmlSerializer reads and
 * writes, and puts a wrapper property beside each field for use from code. The chart's name comes
 * from an XML attribute. Every other known child element goes into a collection field, whose items
 * the serializer writes as repeated qualified elements in the report definition namespace, in the
 * order the fields are declared. Attributes that match no field are kept in AnyAttr, and one
 * unmatched element is kept in Any. The properties are hidden from the serializer, so XML passes
 * only through the fields. Code can read any collection property without a null check, because its
 * getter creates an empty collection on first use.
 */
namespace Rdl {
    using System.Xml.Serialization;

    /// <summary>
    /// Serializable allows runtime serialization of the public fields. The XmlType attribute fixes
    /// the schema type name and namespace, so the serializer maps this class to the ChartType of
    /// the report definition schema by that name and namespace, not by the CLR class alone.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "ChartType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ChartType {
        
        /// <summary>
        /// Bound to the Name attribute as normalizedString text. Unlike the collections it gets no
        /// default, so it stays null when the attribute is absent, and the serializer then writes
        /// no Name attribute. The Advanced browsability setting keeps these x__ fields out of
        /// default completion lists, which leaves the matching property as the visible member.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Name", DataType = "normalizedString")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string x__Name;
        
        /// <summary>
        /// Collects the attributes on the chart element that no field maps, and writes them back on
        /// output, so attributes this class does not model are not lost in a read-then-write cycle.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// The first attribute argument sets the element name, and typeof(Type) names the class
        /// each entry is read into. Each item becomes one qualified Type element. IsNullable=false
        /// means a null item is not written with an xsi:nil marker. No field sets an explicit
        /// Order, so the serializer follows declaration order, and moving this field moves where
        /// Type elements appear among the other children.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Type", typeof(Type), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TypeCollection x__TypeCollection;
        
        /// <summary>
        /// Holds the Subtype children. The element name and namespace in the attribute, not the
        /// field or class name, decide what is matched when reading, so renaming the field or
        /// SubtypeCollection leaves the XML unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Subtype", typeof(Subtype), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SubtypeCollection x__SubtypeCollection;
        
        /// <summary>
        /// The element is named Style while its item class is StyleType. Only the attribute's
        /// element name ties the two together, so changing that string changes which XML elements
        /// are read into StyleType items.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Style", typeof(StyleType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StyleTypeCollection x__StyleCollection;
        
        /// <summary>
        /// Holds the Action children as ActionType items. Like the other fields, it is written only
        /// when it holds items; the flat XmlElement mapping puts no wrapper element around the
        /// entries.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Action", typeof(ActionType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ActionTypeCollection x__ActionCollection;
        
        /// <summary>
        /// Top, Left, Height and Width give no item type in the attribute, so the serializer takes
        /// the item type from the collection class. The normalizedString DataType marks each value
        /// as schema text, not a number, so a value such as 2.5in is kept as written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Top", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TopCollection x__TopCollection;
        
        /// <summary>
        /// Left follows the same rules as Top: text values, one qualified Left element per item,
        /// and no null markers.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Left", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LeftCollection x__LeftCollection;
        
        /// <summary>
        /// Height is text like Top and Left, so any unit suffix stays inside the string and is not
        /// parsed here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Height", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HeightCollection x__HeightCollection;
        
        /// <summary>
        /// Width follows the same text mapping as Height; this class does no arithmetic on these
        /// values.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Width", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public WidthCollection x__WidthCollection;
        
        /// <summary>
        /// typeof(int) with DataType int makes each ZIndex item an xs:int. A ZIndex of 3 is read as
        /// the number 3 and written back as 3, while non-integer text makes deserialization throw
        /// instead of being stored.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ZIndex", typeof(int), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="int", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ZIndexCollection x__ZIndexCollection;
        
        /// <summary>
        /// Holds Visibility children as VisibilityType objects, so their nested content is mapped
        /// by that class and not by this one.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Visibility", typeof(VisibilityType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public VisibilityTypeCollection x__VisibilityCollection;
        
        /// <summary>
        /// Unlike Top, ToolTip declares no DataType, so values are handled according to the item
        /// type of ToolTipCollection without the normalizedString marking.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ToolTip", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ToolTipCollection x__ToolTipCollection;
        
        /// <summary>
        /// Label children, mapped with the same qualified-form and no-nil rules as ToolTip.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Label", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LabelCollection x__LabelCollection;
        
        /// <summary>
        /// LinkToChild children. This class keeps them as a collection and does not check that they
        /// refer to anything.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("LinkToChild", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LinkToChildCollection x__LinkToChildCollection;
        
        /// <summary>
        /// Bookmark children, one collection item per Bookmark element, in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Bookmark", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BookmarkCollection x__BookmarkCollection;
        
        /// <summary>
        /// Holds CustomProperties children as CustomPropertiesType objects. Their inner structure
        /// belongs to that type.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CustomProperties", typeof(CustomPropertiesType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CustomPropertiesTypeCollection x__CustomPropertiesCollection;
        
        /// <summary>
        /// typeof(bool) with DataType boolean maps each item to xs:boolean. On reading, true,
        /// false, 1 and 0 are accepted; on writing, the serializer emits true or false, so a source
        /// value of 1 comes back as true.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("KeepTogether", typeof(bool), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public KeepTogetherCollection x__KeepTogetherCollection;
        
        /// <summary>
        /// NoRows children, kept as text items with no DataType of their own.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("NoRows", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NoRowsCollection x__NoRowsCollection;
        
        /// <summary>
        /// DataSetName children. No link to an actual data set is made or checked here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataSetName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataSetNameCollection x__DataSetNameCollection;
        
        /// <summary>
        /// Boolean like KeepTogether, so the same xs:boolean read and write rules apply to each
        /// PageBreakAtStart item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PageBreakAtStart", typeof(bool), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PageBreakAtStartCollection x__PageBreakAtStartCollection;
        
        /// <summary>
        /// Boolean like PageBreakAtStart, with the same conversion rules.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PageBreakAtEnd", typeof(bool), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PageBreakAtEndCollection x__PageBreakAtEndCollection;
        
        /// <summary>
        /// Filters children, each read into a FiltersType object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Filters", typeof(FiltersType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FiltersTypeCollection x__FiltersCollection;
        
        /// <summary>
        /// SeriesGroupings children, each read into a SeriesGroupingsType object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("SeriesGroupings", typeof(SeriesGroupingsType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SeriesGroupingsTypeCollection x__SeriesGroupingsCollection;
        
        /// <summary>
        /// CategoryGroupings children, read into CategoryGroupingsType objects in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CategoryGroupings", typeof(CategoryGroupingsType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CategoryGroupingsTypeCollection x__CategoryGroupingsCollection;
        
        /// <summary>
        /// ChartData children, each read into a ChartDataType object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ChartData", typeof(ChartDataType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ChartDataTypeCollection x__ChartDataCollection;
        
        /// <summary>
        /// Legend children. The field allows any number of them, so limits on how many may appear
        /// are not checked here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Legend", typeof(LegendType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LegendTypeCollection x__LegendCollection;
        
        /// <summary>
        /// CategoryAxis children, each read into a CategoryAxisType object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CategoryAxis", typeof(CategoryAxisType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CategoryAxisTypeCollection x__CategoryAxisCollection;
        
        /// <summary>
        /// ValueAxis children, each read into a ValueAxisType object and kept separate from the
        /// category axis collection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ValueAxis", typeof(ValueAxisType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ValueAxisTypeCollection x__ValueAxisCollection;
        
        /// <summary>
        /// Title children, each read into a TitleType object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Title", typeof(TitleType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TitleTypeCollection x__TitleCollection;
        
        /// <summary>
        /// An int item like ZIndex: PointWidth values must parse as xs:int when read, or
        /// deserialization throws.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PointWidth", typeof(int), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="int", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PointWidthCollection x__PointWidthCollection;
        
        /// <summary>
        /// Palette items are read into the Palette type named in the attribute.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Palette", typeof(Palette), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PaletteCollection x__PaletteCollection;
        
        /// <summary>
        /// ThreeDProperties children, each read into a ThreeDPropertiesType object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ThreeDProperties", typeof(ThreeDPropertiesType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ThreeDPropertiesTypeCollection x__ThreeDPropertiesCollection;
        
        /// <summary>
        /// PlotArea children, each read into a PlotAreaType object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PlotArea", typeof(PlotAreaType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PlotAreaTypeCollection x__PlotAreaCollection;
        
        /// <summary>
        /// DataElementName children, text items with no DataType set.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataElementName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementNameCollection x__DataElementNameCollection;
        
        /// <summary>
        /// DataElementOutput items use the DataElementOutput type. If that type is an enum, text
        /// matching none of its values makes deserialization throw.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataElementOutput", typeof(DataElementOutput), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementOutputCollection x__DataElementOutputCollection;
        
        /// <summary>
        /// ChartElementOutput items use the ChartElementOutput type, under the same conversion
        /// rules as DataElementOutput.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ChartElementOutput", typeof(ChartElementOutput), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ChartElementOutputCollection x__ChartElementOutputCollection;
        
        /// <summary>
        /// Receives a child element that matches none of the named fields above. Because the field
        /// is a single XmlElement and not an array, it can hold at most one such element.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// A plain pass-through to x__Name with no validation and no default. XmlIgnore matters
        /// here: without it, the serializer would also write this public property as a Name child
        /// element next to the Name attribute.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Name {
            get {
                return this.x__Name;
            }
            // Any string is stored as is, including null, which removes the attribute from the
            // next output.
            set {
                this.x__Name = value;
            }
        }

        /// <summary>
        /// Lazy getter: when the field is null, the first read stores a new empty TypeCollection
        /// and returns it, and later reads return that same instance. Changes made through the
        /// returned reference therefore reach the field the serializer reads. An empty flat
        /// collection adds no Type elements, so reading the property alone does not change the
        /// output.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TypeCollection TypeCollection {
            get {
                // Only a null field is replaced. An existing collection, even an empty one or one
                // filled during deserialization, is returned unchanged.
                if ((this.x__TypeCollection == null)) {
                    this.x__TypeCollection = new TypeCollection();
                }
                return this.x__TypeCollection;
            }
            // Stores the value as given, including null. A later get then replaces null with a
            // fresh empty collection, so the property never returns null.
            set {
                this.x__TypeCollection = value;
            }
        }

        /// <summary>
        /// Same lazy pattern as TypeCollection. Reading it on a chart that had no Subtype elements
        /// returns an empty collection, not null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public SubtypeCollection SubtypeCollection {
            get {
                if ((this.x__SubtypeCollection == null)) {
                    this.x__SubtypeCollection = new SubtypeCollection();
                }
                return this.x__SubtypeCollection;
            }
            set {
                this.x__SubtypeCollection = value;
            }
        }

        /// <summary>
        /// The property is named StyleCollection while the field is x__StyleCollection and the type
        /// is StyleTypeCollection. All three refer to the same Style children.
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

        /// <summary>
        /// Returns the stored ActionTypeCollection, creating and keeping an empty one first if the
        /// field is null.
        /// </summary>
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
        /// Trace: if x__TopCollection already holds two entries, the getter returns that collection
        /// with both entries. If it is null, the getter assigns a new empty collection, returns it,
        /// and later reads see that same object.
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

        /// <summary>
        /// Lazy like Top. Assigning a collection through the setter replaces the previous one, and
        /// any reference a caller already held no longer affects serialization.
        /// </summary>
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

        /// <summary>
        /// Returns the HeightCollection that serialization uses, creating it on first read if
        /// needed.
        /// </summary>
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

        /// <summary>
        /// Same create-on-read behaviour as Height, for the Width text values.
        /// </summary>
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
        /// Exposes the int-typed ZIndex list. Because the getter creates the collection on demand,
        /// callers can add to it without checking for null.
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

        /// <summary>
        /// Returns the VisibilityTypeCollection, assigning an empty one first when the field is
        /// null.
        /// </summary>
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

        /// <summary>
        /// Lazy accessor for ToolTip items. Reading it on a freshly constructed ChartType leaves
        /// one new empty collection stored in x__ToolTipCollection.
        /// </summary>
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
        /// Lazy accessor for Label items, following the same null-then-create rule.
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

        /// <summary>
        /// Returns the LinkToChild collection, creating it when the field is null.
        /// </summary>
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

        /// <summary>
        /// Returns the Bookmark collection. Setting null here is allowed and is undone by the next
        /// get.
        /// </summary>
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

        /// <summary>
        /// Lazy accessor for the CustomProperties collection.
        /// </summary>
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

        /// <summary>
        /// Exposes the boolean KeepTogether list, created empty on first read if absent.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public KeepTogetherCollection KeepTogetherCollection {
            get {
                if ((this.x__KeepTogetherCollection == null)) {
                    this.x__KeepTogetherCollection = new KeepTogetherCollection();
                }
                return this.x__KeepTogetherCollection;
            }
            set {
                this.x__KeepTogetherCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for NoRows items.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public NoRowsCollection NoRowsCollection {
            get {
                if ((this.x__NoRowsCollection == null)) {
                    this.x__NoRowsCollection = new NoRowsCollection();
                }
                return this.x__NoRowsCollection;
            }
            set {
                this.x__NoRowsCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for DataSetName items. The getter does not check how many entries are
        /// present.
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
        /// Returns the boolean PageBreakAtStart list, created on demand.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PageBreakAtStartCollection PageBreakAtStartCollection {
            get {
                if ((this.x__PageBreakAtStartCollection == null)) {
                    this.x__PageBreakAtStartCollection = new PageBreakAtStartCollection();
                }
                return this.x__PageBreakAtStartCollection;
            }
            set {
                this.x__PageBreakAtStartCollection = value;
            }
        }

        /// <summary>
        /// Returns the boolean PageBreakAtEnd list, created on demand.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PageBreakAtEndCollection PageBreakAtEndCollection {
            get {
                if ((this.x__PageBreakAtEndCollection == null)) {
                    this.x__PageBreakAtEndCollection = new PageBreakAtEndCollection();
                }
                return this.x__PageBreakAtEndCollection;
            }
            set {
                this.x__PageBreakAtEndCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for the Filters collection.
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
        /// Lazy accessor for SeriesGroupings. The collection is created on first read even when no
        /// series groupings exist.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public SeriesGroupingsTypeCollection SeriesGroupingsCollection {
            get {
                if ((this.x__SeriesGroupingsCollection == null)) {
                    this.x__SeriesGroupingsCollection = new SeriesGroupingsTypeCollection();
                }
                return this.x__SeriesGroupingsCollection;
            }
            set {
                this.x__SeriesGroupingsCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for CategoryGroupings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CategoryGroupingsTypeCollection CategoryGroupingsCollection {
            get {
                if ((this.x__CategoryGroupingsCollection == null)) {
                    this.x__CategoryGroupingsCollection = new CategoryGroupingsTypeCollection();
                }
                return this.x__CategoryGroupingsCollection;
            }
            set {
                this.x__CategoryGroupingsCollection = value;
            }
        }

        /// <summary>
        /// Returns the ChartData collection, assigning an empty one when the field is null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ChartDataTypeCollection ChartDataCollection {
            get {
                if ((this.x__ChartDataCollection == null)) {
                    this.x__ChartDataCollection = new ChartDataTypeCollection();
                }
                return this.x__ChartDataCollection;
            }
            set {
                this.x__ChartDataCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Legend items.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LegendTypeCollection LegendCollection {
            get {
                if ((this.x__LegendCollection == null)) {
                    this.x__LegendCollection = new LegendTypeCollection();
                }
                return this.x__LegendCollection;
            }
            set {
                this.x__LegendCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for CategoryAxis items.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CategoryAxisTypeCollection CategoryAxisCollection {
            get {
                if ((this.x__CategoryAxisCollection == null)) {
                    this.x__CategoryAxisCollection = new CategoryAxisTypeCollection();
                }
                return this.x__CategoryAxisCollection;
            }
            set {
                this.x__CategoryAxisCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for ValueAxis items, independent of the category axis collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ValueAxisTypeCollection ValueAxisCollection {
            get {
                if ((this.x__ValueAxisCollection == null)) {
                    this.x__ValueAxisCollection = new ValueAxisTypeCollection();
                }
                return this.x__ValueAxisCollection;
            }
            set {
                this.x__ValueAxisCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Title items.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TitleTypeCollection TitleCollection {
            get {
                if ((this.x__TitleCollection == null)) {
                    this.x__TitleCollection = new TitleTypeCollection();
                }
                return this.x__TitleCollection;
            }
            set {
                this.x__TitleCollection = value;
            }
        }

        /// <summary>
        /// Exposes the int-typed PointWidth list, created empty on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PointWidthCollection PointWidthCollection {
            get {
                if ((this.x__PointWidthCollection == null)) {
                    this.x__PointWidthCollection = new PointWidthCollection();
                }
                return this.x__PointWidthCollection;
            }
            set {
                this.x__PointWidthCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Palette items.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PaletteCollection PaletteCollection {
            get {
                if ((this.x__PaletteCollection == null)) {
                    this.x__PaletteCollection = new PaletteCollection();
                }
                return this.x__PaletteCollection;
            }
            set {
                this.x__PaletteCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for ThreeDProperties items.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ThreeDPropertiesTypeCollection ThreeDPropertiesCollection {
            get {
                if ((this.x__ThreeDPropertiesCollection == null)) {
                    this.x__ThreeDPropertiesCollection = new ThreeDPropertiesTypeCollection();
                }
                return this.x__ThreeDPropertiesCollection;
            }
            set {
                this.x__ThreeDPropertiesCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for PlotArea items.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PlotAreaTypeCollection PlotAreaCollection {
            get {
                if ((this.x__PlotAreaCollection == null)) {
                    this.x__PlotAreaCollection = new PlotAreaTypeCollection();
                }
                return this.x__PlotAreaCollection;
            }
            set {
                this.x__PlotAreaCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for DataElementName items.
        /// </summary>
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
        /// Lazy accessor for DataElementOutput items.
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

        /// <summary>
        /// The last collection property, using the same null check, assignment and return as every
        /// other collection property in the class.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ChartElementOutputCollection ChartElementOutputCollection {
            get {
                if ((this.x__ChartElementOutputCollection == null)) {
                    this.x__ChartElementOutputCollection = new ChartElementOutputCollection();
                }
                return this.x__ChartElementOutputCollection;
            }
            set {
                this.x__ChartElementOutputCollection = value;
            }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// reading. This one leaves every field null, and defaults come only from the lazy getters.
        /// </summary>
        public ChartType() {
        }
    }
}
