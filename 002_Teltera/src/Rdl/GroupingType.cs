/*
 * Models a report grouping: a Name attribute plus optional Label, GroupExpressions, page-break
 * flags, custom properties, filters, Parent and data-output settings, all read and written by
 * XmlSerializer. Each child element is stored in a public x__ field that carries the XML mapping.
 * The XmlIgnore property of the same name wraps that field and creates an empty collection the
 * first time it is read. Name is the exception: it maps to an attribute, and its property creates
 * no default, so it stays null when the attribute is absent. Attributes and elements that match
 * nothing land in AnyAttr and Any, and output element order follows the declaration order of the
 * x__ fields.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
    /// <summary>
    /// The schema type name and namespace must agree with the input XML for the fields below to
    /// bind.
    /// </summary>
    [Serializable, EditorBrowsable(EditorBrowsableState.Advanced), XmlType(TypeName = "GroupingType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class GroupingType
    {
        /// <summary>
        /// Left empty because XmlSerializer builds the object through a public parameterless
        /// constructor before it fills the fields.
        /// </summary>
        public GroupingType()
        {
        }
        [XmlIgnore]
        public LabelCollection LabelCollection
        {
            // Returns the stored collection, first replacing null with a new empty one, so the
            // result is never null. XmlIgnore keeps the serializer from also mapping this property
            // on top of its backing field.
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

        /// <summary>
        /// The property name drops "Type" while the collection type keeps it; both refer to
        /// x__GroupExpressionsCollection.
        /// </summary>
        [XmlIgnore]
        public GroupExpressionsTypeCollection GroupExpressionsCollection
        {
            get
            {
                if (this.x__GroupExpressionsCollection == null)
                {
                    this.x__GroupExpressionsCollection = new GroupExpressionsTypeCollection();
                }
                return this.x__GroupExpressionsCollection;
            }
            set
            {
                this.x__GroupExpressionsCollection = value;
            }
        }

        [XmlIgnore]
        public PageBreakAtStartCollection PageBreakAtStartCollection
        {
            // A first read on a grouping that had no PageBreakAtStart element returns an empty
            // collection, not null, and leaves the field set from then on.
            get
            {
                if (this.x__PageBreakAtStartCollection == null)
                {
                    this.x__PageBreakAtStartCollection = new PageBreakAtStartCollection();
                }
                return this.x__PageBreakAtStartCollection;
            }
            set
            {
                // Setting null clears the field, and the next get replaces it with an empty
                // collection instead of returning null.
                this.x__PageBreakAtStartCollection = value;
            }
        }

        [XmlIgnore]
        public PageBreakAtEndCollection PageBreakAtEndCollection
        {
            get
            {
                if (this.x__PageBreakAtEndCollection == null)
                {
                    this.x__PageBreakAtEndCollection = new PageBreakAtEndCollection();
                }
                return this.x__PageBreakAtEndCollection;
            }
            set
            {
                this.x__PageBreakAtEndCollection = value;
            }
        }

        [XmlIgnore]
        public CustomPropertiesTypeCollection CustomPropertiesCollection
        {
            // Creates the collection on demand like the other getters, and shares the
            // CustomPropertiesTypeCollection type with the textbox model.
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
        public FiltersTypeCollection FiltersCollection
        {
            get
            {
                if (this.x__FiltersCollection == null)
                {
                    this.x__FiltersCollection = new FiltersTypeCollection();
                }
                return this.x__FiltersCollection;
            }
            set
            {
                this.x__FiltersCollection = value;
            }
        }

        [XmlIgnore]
        public ParentCollection ParentCollection
        {
            // Lazy accessor for Parent. Reading it on a grouping without a Parent element yields
            // an empty collection, not null.
            get
            {
                if (this.x__ParentCollection == null)
                {
                    this.x__ParentCollection = new ParentCollection();
                }
                return this.x__ParentCollection;
            }
            set
            {
                this.x__ParentCollection = value;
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
        public DataCollectionNameCollection DataCollectionNameCollection
        {
            get
            {
                if (this.x__DataCollectionNameCollection == null)
                {
                    this.x__DataCollectionNameCollection = new DataCollectionNameCollection();
                }
                return this.x__DataCollectionNameCollection;
            }
            set
            {
                this.x__DataCollectionNameCollection = value;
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
        public string Name
        {
            // A plain pass-through with no default: it returns null when the input had no Name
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
        /// Maps to the Name attribute rather than to a child element. DataType marks its schema
        /// type as normalizedString.
        /// </summary>
        [XmlAttribute(AttributeName = "Name", DataType = "normalizedString"), EditorBrowsable(EditorBrowsableState.Advanced)]
        public string x__Name;

        /// <summary>
        /// Holds attributes that no member maps, so they are written back unchanged on output.
        /// </summary>
        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Label", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public LabelCollection x__LabelCollection;

        /// <summary>
        /// Type = typeof(GroupExpressionsType) tells the serializer that each GroupExpressions
        /// element becomes a GroupExpressionsType item.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(GroupExpressionsType), ElementName = "GroupExpressions", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public GroupExpressionsTypeCollection x__GroupExpressionsCollection;

        /// <summary>
        /// Each PageBreakAtStart element is read as an xsd boolean into a bool item. For example,
        /// "true" or "1" gives true, "0" gives false, and text such as "yes" makes deserialization
        /// fail.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(bool), ElementName = "PageBreakAtStart", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public PageBreakAtStartCollection x__PageBreakAtStartCollection;

        /// <summary>
        /// Uses the same boolean mapping. If the input has two PageBreakAtEnd elements, both land
        /// in the collection, because this mapping does not limit it to one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(bool), ElementName = "PageBreakAtEnd", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public PageBreakAtEndCollection x__PageBreakAtEndCollection;

        /// <summary>
        /// CustomProperties elements become CustomPropertiesType items. IsNullable false means a
        /// null item is not written as an xsi:nil element.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(CustomPropertiesType), ElementName = "CustomProperties", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public CustomPropertiesTypeCollection x__CustomPropertiesCollection;

        /// <summary>
        /// Each Filters element is read into a FiltersType item and written back in the same flat,
        /// unwrapped form.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(FiltersType), ElementName = "Filters", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public FiltersTypeCollection x__FiltersCollection;

        /// <summary>
        /// With no Type argument, the item type comes from ParentCollection's own element type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Parent", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ParentCollection x__ParentCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "DataElementName", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DataElementNameCollection x__DataElementNameCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "DataCollectionName", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DataCollectionNameCollection x__DataCollectionNameCollection;

        /// <summary>
        /// DataElementOutput elements map to DataElementOutput items, as the Type argument states.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(Type = typeof(DataElementOutput), ElementName = "DataElementOutput", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DataElementOutputCollection x__DataElementOutputCollection;

        /// <summary>
        /// Catches an element that no mapped field matches. As a single XmlElement, it holds at
        /// most one.
        /// </summary>
        [XmlAnyElement]
        public System.Xml.XmlElement Any;
    }
}
