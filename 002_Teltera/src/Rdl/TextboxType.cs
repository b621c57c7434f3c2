/*
 * Models a report textbox for XmlSerializer: position and size (Top, Left, Height, Width), ZIndex,
 * Style, Action, Visibility, Value, grow and shrink flags, toggle image, user sort, data-output
 * settings and a Name attribute. Each child element is held in a public x__ field that carries the
 * XML mapping. A same-named XmlIgnore property wraps that field and creates an empty collection
 * the first time it is read. Reading a textbox element fills only the fields whose elements
 * appear, and the rest stay null until their property is read. Attributes and an element that
 * match nothing go to AnyAttr and Any, and output element order follows the declaration order of
 * the fields.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
    /// <summary>
    /// The type name and namespace must match the input XML, or the textbox's child elements will
    /// not bind.
    /// </summary>
    [Serializable, EditorBrowsable(EditorBrowsableState.Advanced), XmlType(TypeName = "TextboxType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class TextboxType
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object before it
        /// assigns any field.
        /// </summary>
        public TextboxType()
        {
        }
        [XmlIgnore]
        public StyleTypeCollection StyleCollection
        {
            // If x__StyleCollection is null, the getter stores a new empty collection and then
            // returns it, so the result is never null. Code that reads x__StyleCollection directly
            // can still see null.
            get
            {
                if (this.x__StyleCollection == null)
                {
                    this.x__StyleCollection = new StyleTypeCollection();
                }
                return this.x__StyleCollection;
            }
            // Assigning null is allowed, and a later get replaces it with an empty collection.
            set
            {
                this.x__StyleCollection = value;
            }
        }

        [XmlIgnore]
        public ActionTypeCollection ActionCollection
        {
            // Same lazy pattern: reading Action on a textbox without an Action element returns an
            // empty collection and leaves the field set.
            get
            {
                if (this.x__ActionCollection == null)
                {
                    this.x__ActionCollection = new ActionTypeCollection();
                }
                return this.x__ActionCollection;
            }
            set
            {
                this.x__ActionCollection = value;
            }
        }

        [XmlIgnore]
        public TopCollection TopCollection
        {
            // TopCollection is the same type the border model uses, but here its field adds a
            // normalizedString DataType. That mapping belongs to the field, not to the type.
            get
            {
                if (this.x__TopCollection == null)
                {
                    this.x__TopCollection = new TopCollection();
                }
                return this.x__TopCollection;
            }
            set
            {
                this.x__TopCollection = value;
            }
        }

        [XmlIgnore]
        public LeftCollection LeftCollection
        {
            get
            {
                if (this.x__LeftCollection == null)
                {
                    this.x__LeftCollection = new LeftCollection();
                }
                return this.x__LeftCollection;
            }
            set
            {
                this.x__LeftCollection = value;
            }
        }

        [XmlIgnore]
        public HeightCollection HeightCollection
        {
            // Lazy accessor for Height. The serializer writes the field directly, so reading this
            // property never triggers it.
            get
            {
                if (this.x__HeightCollection == null)
                {
                    this.x__HeightCollection = new HeightCollection();
                }
                return this.x__HeightCollection;
            }
            set
            {
                this.x__HeightCollection = value;
            }
        }

        [XmlIgnore]
        public WidthCollection WidthCollection
        {
            get
            {
                if (this.x__WidthCollection == null)
                {
                    this.x__WidthCollection = new WidthCollection();
                }
                return this.x__WidthCollection;
            }
            set
            {
                this.x__WidthCollection = value;
            }
        }

        [XmlIgnore]
        public ZIndexCollection ZIndexCollection
        {
            // Creates the ZIndex collection on first read. Its items are ints, as set by the field
            // mapping below.
            get
            {
                if (this.x__ZIndexCollection == null)
                {
                    this.x__ZIndexCollection = new ZIndexCollection();
                }
                return this.x__ZIndexCollection;
            }
            set
            {
                this.x__ZIndexCollection = value;
            }
        }

        [XmlIgnore]
        public VisibilityTypeCollection VisibilityCollection
        {
            // Visibility items are VisibilityType objects. The getter supplies an empty collection
            // when none were read.
            get
            {
                if (this.x__VisibilityCollection == null)
                {
                    this.x__VisibilityCollection = new VisibilityTypeCollection();
                }
                return this.x__VisibilityCollection;
            }
            set
            {
                this.x__VisibilityCollection = value;
            }
        }

        [XmlIgnore]
        public ToolTipCollection ToolTipCollection
        {
            get
            {
                if (this.x__ToolTipCollection == null)
                {
                    this.x__ToolTipCollection = new ToolTipCollection();
                }
                return this.x__ToolTipCollection;
            }
            set
            {
                this.x__ToolTipCollection = value;
            }
        }

        [XmlIgnore]
        public LabelCollection LabelCollection
        {
            get
            {
                if (this.x__LabelCollection == null)
                {
                    this.x__LabelCollection = new LabelCollection();
                }
                return this.x__LabelCollection;
            }
            set
            {
                this.x__LabelCollection = value;
            }
        }

        [XmlIgnore]
        public LinkToChildCollection LinkToChildCollection
        {
            // Lazy accessor for LinkToChild. Its item type comes from LinkToChildCollection,
            // because the field gives no Type argument.
            get
            {
                if (this.x__LinkToChildCollection == null)
                {
                    this.x__LinkToChildCollection = new LinkToChildCollection();
                }
                return this.x__LinkToChildCollection;
            }
            set
            {
                this.x__LinkToChildCollection = value;
            }
        }

        [XmlIgnore]
        public BookmarkCollection BookmarkCollection
        {
            get
            {
                if (this.x__BookmarkCollection == null)
                {
                    this.x__BookmarkCollection = new BookmarkCollection();
                }
                return this.x__BookmarkCollection;
            }
            set
            {
                this.x__BookmarkCollection = value;
            }
        }

        [XmlIgnore]
        public RepeatWithCollection RepeatWithCollection
        {
            get
            {
                if (this.x__RepeatWithCollection == null)
                {
                    this.x__RepeatWithCollection = new RepeatWithCollection();
                }
                return this.x__RepeatWithCollection;
            }
            set
            {
                this.x__RepeatWithCollection = value;
            }
        }

        [XmlIgnore]
        public CustomPropertiesTypeCollection CustomPropertiesCollection
        {
            get
            {
                if (this.x__CustomPropertiesCollection == null)
                {
                    this.x__CustomPropertiesCollection = new CustomPropertiesTypeCollection();
                }
                return this.x__CustomPropertiesCollection;
            }
            set
            {
                this.x__CustomPropertiesCollection = value;
            }
        }

        [XmlIgnore]
        public ValueCollection ValueCollection
        {
            // Returns the Value collection, creating it empty if the textbox had no Value element.
            get
            {
                if (this.x__ValueCollection == null)
                {
                    this.x__ValueCollection = new ValueCollection();
                }
                return this.x__ValueCollection;
            }
            set
            {
                this.x__ValueCollection = value;
            }
        }

        [XmlIgnore]
        public CanGrowCollection CanGrowCollection
        {
            // Returns the CanGrow flags, created empty on first read. Each item is a bool parsed
            // from the element text.
            get
            {
                if (this.x__CanGrowCollection == null)
                {
                    this.x__CanGrowCollection = new CanGrowCollection();
                }
                return this.x__CanGrowCollection;
            }
            set
            {
                this.x__CanGrowCollection = value;
            }
        }

        [XmlIgnore]
        public CanShrinkCollection CanShrinkCollection
        {
            get
            {
                if (this.x__CanShrinkCollection == null)
                {
                    this.x__CanShrinkCollection = new CanShrinkCollection();
                }
                return this.x__CanShrinkCollection;
            }
            set
            {
                this.x__CanShrinkCollection = value;
            }
        }

        [XmlIgnore]
        public HideDuplicatesCollection HideDuplicatesCollection
        {
            // Lazy accessor for HideDuplicates. Unlike CanGrow, its field names no Type or
            // DataType.
            get
            {
                if (this.x__HideDuplicatesCollection == null)
                {
                    this.x__HideDuplicatesCollection = new HideDuplicatesCollection();
                }
                return this.x__HideDuplicatesCollection;
            }
            set
            {
                this.x__HideDuplicatesCollection = value;
            }
        }

        [XmlIgnore]
        public ToggleImageTypeCollection ToggleImageCollection
        {
            // ToggleImage items are ToggleImageType objects. An empty collection is created on
            // demand.
            get
            {
                if (this.x__ToggleImageCollection == null)
                {
                    this.x__ToggleImageCollection = new ToggleImageTypeCollection();
                }
                return this.x__ToggleImageCollection;
            }
            set
            {
                this.x__ToggleImageCollection = value;
            }
        }

        [XmlIgnore]
        public UserSortTypeCollection UserSortCollection
        {
            // UserSort items are UserSortType objects, and the collection is created the first
            // time it is read.
            get
            {
                if (this.x__UserSortCollection == null)
                {
                    this.x__UserSortCollection = new UserSortTypeCollection();
                }
                return this.x__UserSortCollection;
            }
            set
            {
                this.x__UserSortCollection = value;
            }
        }

        [XmlIgnore]
        public DataElementNameCollection DataElementNameCollection
        {
            get
            {
                if (this.x__DataElementNameCollection == null)
                {
                    this.x__DataElementNameCollection = new DataElementNameCollection();
                }
                return this.x__DataElementNameCollection;
            }
            set
            {
                this.x__DataElementNameCollection = value;
            }
        }

        [XmlIgnore]
        public DataElementOutputCollection DataElementOutputCollection
        {
            get
            {
                if (this.x__DataElementOutputCollection == null)
                {
                    this.x__DataElementOutputCollection = new DataElementOutputCollection();
                }
                return this.x__DataElementOutputCollection;
            }
            set
            {
                this.x__DataElementOutputCollection = value;
            }
        }

        [XmlIgnore]
        public DataElementStyleCollection DataElementStyleCollection
        {
            // This is the last lazy collection accessor. DataElementStyle items use the
            // DataElementStyle type named in the field mapping.
            get
            {
                if (this.x__DataElementStyleCollection == null)
                {
                    this.x__DataElementStyleCollection = new DataElementStyleCollection();
                }
                return this.x__DataElementStyleCollection;
            }
            set
            {
                this.x__DataElementStyleCollection = value;
            }
        }
        [XmlIgnore]
        public string Name
        {
            // A plain pass-through with no default: it is null when the input had no Name
            // attribute.
            get
            {
                return this.x__Name;
            }
            set
            {
                this.x__Name = value;
            }
        }

        /// <summary>
        /// Maps Name to an attribute, not an element. DataType marks its schema type as
        /// normalizedString.
        /// </summary>
        [XmlAttribute(AttributeName = "Name", DataType = "normalizedString"), EditorBrowsable(EditorBrowsableState.Advanced)]
        public string x__Name;

        /// <summary>
        /// Keeps unmapped attributes from the textbox element so they are written back on output.
        /// </summary>
        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Each Style element becomes a StyleType item, written flat with no wrapper element.
        /// IsNullable false means a null item is not written as xsi:nil.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(StyleType), ElementName = "Style", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public StyleTypeCollection x__StyleCollection;

        /// <summary>
        /// Each Action element becomes an ActionType item. Several Action elements in the input all
        /// land in this collection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(ActionType), ElementName = "Action", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ActionTypeCollection x__ActionCollection;

        /// <summary>
        /// Top text is mapped as xsd normalizedString. Because this is a collection, two Top
        /// elements in the input give two entries rather than an error.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Top", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public TopCollection x__TopCollection;

        /// <summary>
        /// Left uses the same normalizedString mapping as Top.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Left", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public LeftCollection x__LeftCollection;

        /// <summary>
        /// Height is mapped as normalizedString element text.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Height", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public HeightCollection x__HeightCollection;

        /// <summary>
        /// Width is mapped as normalizedString element text, matching Top, Left and Height.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Width", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public WidthCollection x__WidthCollection;

        /// <summary>
        /// Each ZIndex element is parsed as an xsd int. For example, "2" reads as 2, while "2.5",
        /// empty text or a value past the Int32 range such as 3000000000 makes deserialization
        /// fail.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(int), ElementName = "ZIndex", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "int", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ZIndexCollection x__ZIndexCollection;

        /// <summary>
        /// Visibility elements map to VisibilityType items.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(VisibilityType), ElementName = "Visibility", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public VisibilityTypeCollection x__VisibilityCollection;

        /// <summary>
        /// ToolTip takes its item type from ToolTipCollection, because no Type argument is given.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "ToolTip", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ToolTipCollection x__ToolTipCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Label", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public LabelCollection x__LabelCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "LinkToChild", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public LinkToChildCollection x__LinkToChildCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Bookmark", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public BookmarkCollection x__BookmarkCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "RepeatWith", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public RepeatWithCollection x__RepeatWithCollection;

        /// <summary>
        /// CustomProperties elements become CustomPropertiesType items, the same mapping the
        /// grouping model uses.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(CustomPropertiesType), ElementName = "CustomProperties", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public CustomPropertiesTypeCollection x__CustomPropertiesCollection;

        /// <summary>
        /// Value has no Type or DataType argument, so its item type comes from ValueCollection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Value", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ValueCollection x__ValueCollection;

        /// <summary>
        /// CanGrow items are bools read as xsd boolean: "true" or "1" gives true, "false" or "0"
        /// gives false, and any other text fails deserialization.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(bool), ElementName = "CanGrow", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public CanGrowCollection x__CanGrowCollection;

        /// <summary>
        /// CanShrink uses the same boolean mapping as CanGrow.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(bool), ElementName = "CanShrink", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public CanShrinkCollection x__CanShrinkCollection;

        /// <summary>
        /// With no Type or DataType, HideDuplicates items use ValueCollection's sibling type
        /// HideDuplicatesCollection's own element type, not a bool mapping.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "HideDuplicates", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public HideDuplicatesCollection x__HideDuplicatesCollection;

        /// <summary>
        /// ToggleImage elements map to ToggleImageType items.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(ToggleImageType), ElementName = "ToggleImage", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ToggleImageTypeCollection x__ToggleImageCollection;

        /// <summary>
        /// UserSort elements map to UserSortType items.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(UserSortType), ElementName = "UserSort", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public UserSortTypeCollection x__UserSortCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "DataElementName", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DataElementNameCollection x__DataElementNameCollection;

        /// <summary>
        /// DataElementOutput elements map to DataElementOutput items, the same mapping the grouping
        /// model uses.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(DataElementOutput), ElementName = "DataElementOutput", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DataElementOutputCollection x__DataElementOutputCollection;

        /// <summary>
        /// DataElementStyle elements map to DataElementStyle items. This is the last mapped field,
        /// so on output it is written after every other element above.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(DataElementStyle), ElementName = "DataElementStyle", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DataElementStyleCollection x__DataElementStyleCollection;

        /// <summary>
        /// Catches an element that no mapped field matches. Being a single XmlElement, it holds at
        /// most one.
        /// </summary>
        [XmlAnyElement]
        public System.Xml.XmlElement Any;
    }
}
