/*
 * Models a custom report item for XmlSerializer. It has a Name attribute and a long run of
 * optional child elements covering the item's type, style, placement, size, stacking order,
 * visibility, labels, bookmarks, custom properties, a fallback set of report items, custom data
 * and data output settings. Every child is stored in a collection field, so repeated elements are
 * all kept. Unknown attributes go to AnyAttr and one unknown element goes to Any. Each XmlIgnore
 * property either passes Name through or creates its collection on first read, so callers can fill
 * the object without preparing any field.
 */
namespace Rdl
{
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using System.ComponentModel;

	[System.Xml.Serialization.XmlTypeAttribute(TypeName="CustomReportItemType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[System.Serializable()]public class CustomReportItemType {
		
		/// <summary>
		/// Written as the Name attribute and typed as xs:normalizedString. A null value makes the
		/// serializer leave the attribute out rather than write an empty one.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Name", DataType = "normalizedString")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string x__Name;
		
		/// <summary>
		/// Collects attributes not mapped to Name, so they are kept on a read-then-write round
		/// trip.
		/// </summary>
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] AnyAttr;
		
		/// <summary>
		/// This file does not import System, so typeof(Type) cannot mean System.Type. Each Type
		/// element is read as the type named Type visible in this namespace and stored in
		/// TypeCollection.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(Type), ElementName="Type", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TypeCollection x__TypeCollection;
		
		/// <summary>
		/// Style elements are read as StyleType. Because the field is a collection, more than one
		/// Style element is accepted and kept in order.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(StyleType), ElementName="Style", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StyleTypeCollection x__StyleCollection;
		
		/// <summary>
		/// Top, Left, Height and Width share one shape: untyped collections whose items map to
		/// xs:normalizedString. The serializer does not turn these items into numbers.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Top", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TopCollection x__TopCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Left", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public LeftCollection x__LeftCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Height", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public HeightCollection x__HeightCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Width", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public WidthCollection x__WidthCollection;
		
		/// <summary>
		/// Each ZIndex element must hold xs:int text. Non-numeric text, or a value outside the
		/// 32-bit range, makes deserialization fail.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(int), ElementName="ZIndex", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType="int", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public ZIndexCollection x__ZIndexCollection;
		
		/// <summary>
		/// Visibility elements are read as VisibilityType objects, not simple values.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(VisibilityType), ElementName="Visibility", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public VisibilityTypeCollection x__VisibilityCollection;
		
		/// <summary>
		/// Label, Bookmark and RepeatWith carry no Type or DataType, so their item types come from
		/// the collection classes themselves.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Label", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public LabelCollection x__LabelCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Bookmark", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public BookmarkCollection x__BookmarkCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(ElementName="RepeatWith", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public RepeatWithCollection x__RepeatWithCollection;
		
		/// <summary>
		/// The CustomProperties element maps to CustomPropertiesType, whose name differs from the
		/// collection's item name.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(CustomPropertiesType), ElementName="CustomProperties", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public CustomPropertiesTypeCollection x__CustomPropertiesCollection;
		
		/// <summary>
		/// The element name AltReportItem maps to ReportItemsType, so each AltReportItem child is
		/// read as a whole ReportItemsType. The Type argument links the two names.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(ReportItemsType), ElementName="AltReportItem", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public ReportItemsTypeCollection x__AltReportItemCollection;
		
		/// <summary>
		/// CustomData elements are read as CustomDataType and kept in document order.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(CustomDataType), ElementName="CustomData", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public CustomDataTypeCollection x__CustomDataCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(ElementName="DataElementName", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataElementNameCollection x__DataElementNameCollection;
		
		/// <summary>
		/// Each DataElementOutput element is read as the DataElementOutput type named in the Type
		/// argument.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(DataElementOutput), ElementName="DataElementOutput", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataElementOutputCollection x__DataElementOutputCollection;
		
		/// <summary>
		/// A single XmlElement rather than an array, so it has room for only one element that
		/// matches no member above.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;

        /// <summary>
        /// Unlike the collection properties, this is a plain pass-through with no lazy creation, so
        /// it can return null. XmlIgnore stops it from mapping the Name attribute a second time.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Name
        {
            get
            {
                return this.x__Name;
            }
            set
            {
                this.x__Name = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TypeCollection TypeCollection
        {
            // First read stores an empty TypeCollection; later reads return that same instance, so
            // items added through it are kept for serialization.
            get {
				if ((this.x__TypeCollection == null)) {
					this.x__TypeCollection = new TypeCollection();
				}
                return this.x__TypeCollection;
            }
            // Setting null is allowed; the next read replaces it with a new empty collection.
            set {
                this.x__TypeCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StyleTypeCollection StyleCollection
        {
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
        /// Top, Left, Height and Width follow the same lazy pattern. Reading any of them on a
        /// freshly built object creates an empty collection that writes no elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TopCollection TopCollection
        {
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
        public LeftCollection LeftCollection
        {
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
        public HeightCollection HeightCollection
        {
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
        public WidthCollection WidthCollection
        {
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
        /// Creates the ZIndex collection on first read so callers can add values at once.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ZIndexCollection ZIndexCollection
        {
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
        public VisibilityTypeCollection VisibilityCollection
        {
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
        public LabelCollection LabelCollection
        {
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
        public BookmarkCollection BookmarkCollection
        {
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
        public RepeatWithCollection RepeatWithCollection
        {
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
        public CustomPropertiesTypeCollection CustomPropertiesCollection
        {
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
        /// Creates the fallback report item collection on demand. Assigning one replaces whatever
        /// the serializer read in.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ReportItemsTypeCollection AltReportItemCollection
        {
            get {
				if ((this.x__AltReportItemCollection == null)) {
					this.x__AltReportItemCollection = new ReportItemsTypeCollection();
				}
                return this.x__AltReportItemCollection;
            }
            set {
                this.x__AltReportItemCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CustomDataTypeCollection CustomDataCollection
        {
            get {
				if ((this.x__CustomDataCollection == null)) {
					this.x__CustomDataCollection = new CustomDataTypeCollection();
				}
                return this.x__CustomDataCollection;
            }
            set {
                this.x__CustomDataCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataElementNameCollection DataElementNameCollection
        {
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
        /// Last of the lazy properties: like every collection getter in this class, it never
        /// returns null, and the setter writes straight to the field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataElementOutputCollection DataElementOutputCollection
        {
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
