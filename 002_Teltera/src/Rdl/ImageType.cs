/*
 * Maps an RDL Image report item to and from XML through XmlSerializer. The Name attribute and each
 * child element bind to a public x__ field. For child elements that field is a collection, so an
 * element that appears several times is kept as several items in document order and written back
 * in list order. Each XmlIgnore property wraps one field, and the collection properties create an
 * empty collection on first read, so callers can add items without null checks. Attributes and
 * elements with no matching member fall into AnyAttr and Any.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
namespace Rdl {
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "ImageType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[System.Serializable()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class ImageType {
		/// <summary>
		/// Bound to the Name attribute, not to a child element, and declared with the XML Schema
		/// normalizedString type. A null value writes no attribute at all.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Name", DataType = "normalizedString")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public string x__Name;
		/// <summary>
		/// Receives every attribute on the Image element that no member maps, so such attributes
		/// can be written back unchanged.
		/// </summary>
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// A plain pass-through with no lazy creation, unlike the collection properties below, so
		/// it returns null when the attribute was absent.
		/// </summary>
		[XmlIgnore()]
		public string Name {
			get {
				return this.x__Name;
			}
			set {
				this.x__Name = value;
			}
		}
		/// <summary>
		/// The collection field carries XmlElement rather than XmlArray, so each Style item is a
		/// Style element placed directly under Image with no wrapping element. Each one is read and
		/// written as StyleType.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(StyleType), ElementName = "Style", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public StyleTypeCollection x__StyleCollection;
		/// <summary>
		/// The first read stores a new empty collection in the field, so the serializer later sees
		/// an empty list instead of null. Neither case writes a Style element.
		/// </summary>
		[XmlIgnore()]
		public StyleTypeCollection StyleCollection {
			get {
				if ((this.x__StyleCollection == null)) {
					this.x__StyleCollection = new StyleTypeCollection();
				}
				return this.x__StyleCollection;
			}
			// Null may be assigned. The next read through the getter replaces it with a new empty
			// collection, so callers of the property never see null.
			set {
				this.x__StyleCollection = value;
			}
		}
		/// <summary>
		/// Each Action element becomes one ActionType item. The qualified form puts it in the
		/// report-definition namespace on output.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(ActionType), ElementName = "Action", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public ActionTypeCollection x__ActionCollection;
		/// <summary>
		/// The property and the field are the same object, so reading ActionCollection and adding
		/// items is enough to have Action elements written on the next serialization.
		/// </summary>
		[XmlIgnore()]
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
		/// Top gives no Type, so the item type is taken from TopCollection itself. DataType marks
		/// the items as normalizedString text.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Top", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public TopCollection x__TopCollection;
		[XmlIgnore()]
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
		/// Left, like Top, Height and Width, is held as text. Nothing in this class parses or
		/// checks the value, so a malformed size passes through deserialization untouched.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Left", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public LeftCollection x__LeftCollection;
		[XmlIgnore()]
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
		/// Height uses the same normalizedString text mapping as Top and Left.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Height", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public HeightCollection x__HeightCollection;
		[XmlIgnore()]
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
		/// Width, like Height, is written back exactly as it is held in the collection.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Width", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public WidthCollection x__WidthCollection;
		[XmlIgnore()]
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
		/// ZIndex items are ints with the XML Schema int type. Text that is not a whole number
		/// within int range makes deserialization fail instead of being kept as a string.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(int), ElementName = "ZIndex", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "int", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public ZIndexCollection x__ZIndexCollection;
		/// <summary>
		/// Like the other collection getters, this one creates the list on demand, so a caller can
		/// check it or add to it on a fresh object without a null test.
		/// </summary>
		[XmlIgnore()]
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
		/// Visibility items are VisibilityType objects, so the element's nested content is mapped
		/// by that class rather than kept as text.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(VisibilityType), ElementName = "Visibility", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public VisibilityTypeCollection x__VisibilityCollection;
		[XmlIgnore()]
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
		/// ToolTip, Label, LinkToChild, Bookmark and RepeatWith set neither Type nor DataType, so
		/// their item type and XML form are taken from each collection class.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "ToolTip", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public ToolTipCollection x__ToolTipCollection;
		[XmlIgnore()]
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
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Label", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public LabelCollection x__LabelCollection;
		[XmlIgnore()]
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
		/// LinkToChild is stored as given. This class does not resolve it or check it against other
		/// items.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "LinkToChild", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public LinkToChildCollection x__LinkToChildCollection;
		[XmlIgnore()]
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
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Bookmark", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public BookmarkCollection x__BookmarkCollection;
		[XmlIgnore()]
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
		/// RepeatWith is stored as given. This class does not resolve or check its value.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "RepeatWith", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public RepeatWithCollection x__RepeatWithCollection;
		[XmlIgnore()]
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
		/// <summary>
		/// Each CustomProperties element is mapped through CustomPropertiesType.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(CustomPropertiesType), ElementName = "CustomProperties", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public CustomPropertiesTypeCollection x__CustomPropertiesCollection;
		[XmlIgnore()]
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
		/// Source items are typed as Source, so the element is read through that type rather than
		/// as free text.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(Source), ElementName = "Source", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public SourceCollection x__SourceCollection;
		[XmlIgnore()]
		public SourceCollection SourceCollection {
			get {
				if ((this.x__SourceCollection == null)) {
					this.x__SourceCollection = new SourceCollection();
				}
				return this.x__SourceCollection;
			}
			set {
				this.x__SourceCollection = value;
			}
		}
		/// <summary>
		/// Value, MIMEType and DataElementName give no Type, so their item type comes from the
		/// collection classes. Nothing here relates the Value to the MIMEType.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Value", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public ValueCollection x__ValueCollection;
		[XmlIgnore()]
		public ValueCollection ValueCollection {
			get {
				if ((this.x__ValueCollection == null)) {
					this.x__ValueCollection = new ValueCollection();
				}
				return this.x__ValueCollection;
			}
			set {
				this.x__ValueCollection = value;
			}
		}
		/// <summary>
		/// MIMEType is stored as given. No value is checked against a list of media types here.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "MIMEType", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public MIMETypeCollection x__MIMETypeCollection;
		[XmlIgnore()]
		public MIMETypeCollection MIMETypeCollection {
			get {
				if ((this.x__MIMETypeCollection == null)) {
					this.x__MIMETypeCollection = new MIMETypeCollection();
				}
				return this.x__MIMETypeCollection;
			}
			set {
				this.x__MIMETypeCollection = value;
			}
		}
		/// <summary>
		/// Sizing items are typed as Sizing, which maps the element through that type.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(Sizing), ElementName = "Sizing", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public SizingCollection x__SizingCollection;
		[XmlIgnore()]
		public SizingCollection SizingCollection {
			get {
				if ((this.x__SizingCollection == null)) {
					this.x__SizingCollection = new SizingCollection();
				}
				return this.x__SizingCollection;
			}
			set {
				this.x__SizingCollection = value;
			}
		}
		/// <summary>
		/// DataElementName is separate from the Name attribute above, and the two are stored and
		/// written independently.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "DataElementName", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public DataElementNameCollection x__DataElementNameCollection;
		[XmlIgnore()]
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
		/// DataElementOutput items are typed as DataElementOutput in the same way.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(DataElementOutput), ElementName = "DataElementOutput", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public DataElementOutputCollection x__DataElementOutputCollection;
		[XmlIgnore()]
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
		/// Holds a child element that matches no member. As a single XmlElement rather than an
		/// array, it has room for only one such element.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement Any;
    }
}
