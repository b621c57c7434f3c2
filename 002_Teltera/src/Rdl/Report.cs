/*
 * Maps a report definition document to objects for XmlSerializer. Report is the root element. Each
 * public x__ field binds one child element name, in the namespace held by RdlNamespace, to a typed
 * collection. AnyAttr and Any keep attributes and an element that match no field. Deserializing
 * fills only the fields whose elements appear and leaves the rest null. Code that builds or edits
 * a report uses the XmlIgnore properties instead; their getters create an empty collection on
 * first read and store it in the field, so the serializer later sees the same instance the caller
 * changed.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Rdl
{
    /// <summary>
    /// Serializable allows runtime serialization of the instance fields. XmlRoot makes a Report the
    /// Report element in the RDL namespace, so a document whose root has another name or namespace
    /// does not deserialize into this class.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Report", Namespace = RdlNamespace, IsNullable = false)]
    public class Report
    {
        /// <summary>
        /// Attribute arguments must be compile-time constants, so this is a const. Every element
        /// mapping below repeats it, so changing it moves the root and all mapped children to the
        /// new namespace together.
        /// </summary>
        private const string RdlNamespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition";

        /// <summary>
        /// On deserialization, attributes of the Report element that no member maps are gathered
        /// here instead of being dropped. On serialization they are written back onto the Report
        /// element.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] AnyAttr;

        /// <summary>
        /// Each x__ field binds one child element name. Form Qualified with Namespace places the
        /// element in the RDL namespace. IsNullable false means a null field is left out instead of
        /// being written with xsi:nil. The fields are public because XmlSerializer binds only
        /// public members, and EditorBrowsable Advanced hides them from editor member lists by
        /// default.
        /// </summary>
        [XmlElement(ElementName = "Description", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DescriptionCollection x__DescriptionCollection;

        [XmlElement(ElementName = "Author", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public AuthorCollection x__AuthorCollection;

        /// <summary>
        /// Type typeof(int) with DataType int tells the serializer that each AutoRefresh item is an
        /// xsd int. Element text that does not parse as an integer therefore makes deserialization
        /// throw instead of being kept as text.
        /// </summary>
        [XmlElement(Type = typeof(int), ElementName = "AutoRefresh", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "int", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public AutoRefreshCollection x__AutoRefreshCollection;

        /// <summary>
        /// Type names the item type that the serializer reads each DataSources element into and
        /// expects when writing items back out.
        /// </summary>
        [XmlElement(Type = typeof(DataSourcesType), ElementName = "DataSources", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataSourcesTypeCollection x__DataSourcesCollection;

        [XmlElement(Type = typeof(DataSetsType), ElementName = "DataSets", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataSetsTypeCollection x__DataSetsCollection;

        [XmlElement(Type = typeof(BodyType), ElementName = "Body", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public BodyTypeCollection x__BodyCollection;

        [XmlElement(Type = typeof(ReportParametersType), ElementName = "ReportParameters", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ReportParametersTypeCollection x__ReportParametersCollection;

        [XmlElement(ElementName = "Code", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public CodeCollection x__CodeCollection;

        /// <summary>
        /// DataType normalizedString maps each Width element's text to a string under that XSD
        /// type. The text is kept as written and is not parsed into a number by this class.
        /// </summary>
        [XmlElement(ElementName = "Width", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public WidthCollection x__WidthCollection;

        /// <summary>
        /// PageHeader and PageFooter share PageHeaderFooterType and its collection type. Only
        /// ElementName tells the serializer which of the two fields an element belongs to, so
        /// swapping the two names would swap header and footer.
        /// </summary>
        [XmlElement(Type = typeof(PageHeaderFooterType), ElementName = "PageHeader", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public PageHeaderFooterTypeCollection x__PageHeaderCollection;

        [XmlElement(Type = typeof(PageHeaderFooterType), ElementName = "PageFooter", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public PageHeaderFooterTypeCollection x__PageFooterCollection;

        /// <summary>
        /// Like Width, the page size, interactive size and four margin mappings below carry
        /// normalizedString text per element, so any units stay exactly as the document wrote them.
        /// </summary>
        [XmlElement(ElementName = "PageHeight", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public PageHeightCollection x__PageHeightCollection;

        [XmlElement(ElementName = "PageWidth", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public PageWidthCollection x__PageWidthCollection;

        [XmlElement(ElementName = "InteractiveHeight", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public InteractiveHeightCollection x__InteractiveHeightCollection;

        [XmlElement(ElementName = "InteractiveWidth", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public InteractiveWidthCollection x__InteractiveWidthCollection;

        [XmlElement(ElementName = "LeftMargin", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public LeftMarginCollection x__LeftMarginCollection;

        [XmlElement(ElementName = "RightMargin", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public RightMarginCollection x__RightMarginCollection;

        [XmlElement(ElementName = "TopMargin", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public TopMarginCollection x__TopMarginCollection;

        [XmlElement(ElementName = "BottomMargin", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public BottomMarginCollection x__BottomMarginCollection;

        [XmlElement(Type = typeof(EmbeddedImagesType), ElementName = "EmbeddedImages", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public EmbeddedImagesTypeCollection x__EmbeddedImagesCollection;

        [XmlElement(ElementName = "Language", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public LanguageCollection x__LanguageCollection;

        [XmlElement(Type = typeof(CodeModulesType), ElementName = "CodeModules", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public CodeModulesTypeCollection x__CodeModulesCollection;

        [XmlElement(Type = typeof(ClassesType), ElementName = "Classes", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ClassesTypeCollection x__ClassesCollection;

        [XmlElement(Type = typeof(CustomPropertiesType), ElementName = "CustomProperties", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public CustomPropertiesTypeCollection x__CustomPropertiesCollection;

        [XmlElement(ElementName = "DataTransform", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataTransformCollection x__DataTransformCollection;

        [XmlElement(ElementName = "DataSchema", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataSchemaCollection x__DataSchemaCollection;

        [XmlElement(ElementName = "DataElementName", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataElementNameCollection x__DataElementNameCollection;

        [XmlElement(Type = typeof(DataElementStyle), ElementName = "DataElementStyle", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = RdlNamespace)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataElementStyleCollection x__DataElementStyleCollection;

        /// <summary>
        /// Holds a child element of Report that matches none of the mapped names or namespaces, so
        /// content this class does not model is carried from a load to a save.
        /// </summary>
        [XmlAnyElement]
        public XmlElement Any;

        /// <summary>
        /// The XmlIgnore properties are the editing surface. XmlSerializer skips them, so each
        /// collection is written once, through its x__ field, and not a second time through the
        /// wrapper.
        /// </summary>
        [XmlIgnore]
        public DescriptionCollection DescriptionCollection
        {
            // The null-coalescing assignment creates the collection on first read and stores it,
            // so the getter never returns null. For a new Report, the first read of
            // DescriptionCollection yields an empty collection, and every later read returns that
            // same instance until the setter replaces it.
            get { return x__DescriptionCollection ?? (x__DescriptionCollection = new DescriptionCollection()); }
            // The setter stores whatever it is given, including null. After a null, the next get
            // creates a fresh empty collection, and the earlier contents are no longer reachable
            // through this Report.
            set { x__DescriptionCollection = value; }
        }

        [XmlIgnore]
        public AuthorCollection AuthorCollection
        {
            // After this getter runs once, x__AuthorCollection is non-null even if nothing was
            // added. Code that tests the raw field for null to learn whether the document had
            // Author elements will then get a misleading answer.
            get { return x__AuthorCollection ?? (x__AuthorCollection = new AuthorCollection()); }
            set { x__AuthorCollection = value; }
        }

        [XmlIgnore]
        public AutoRefreshCollection AutoRefreshCollection
        {
            // Values added through this property are written under the int mapping on the field,
            // as integer element text.
            get { return x__AutoRefreshCollection ?? (x__AutoRefreshCollection = new AutoRefreshCollection()); }
            set { x__AutoRefreshCollection = value; }
        }

        [XmlIgnore]
        public DataSourcesTypeCollection DataSourcesCollection
        {
            // The getter returns the same object the serializer fills, so data sources read from a
            // document are edited in place here, not copied.
            get { return x__DataSourcesCollection ?? (x__DataSourcesCollection = new DataSourcesTypeCollection()); }
            set { x__DataSourcesCollection = value; }
        }

        [XmlIgnore]
        public DataSetsTypeCollection DataSetsCollection
        {
            get { return x__DataSetsCollection ?? (x__DataSetsCollection = new DataSetsTypeCollection()); }
            set { x__DataSetsCollection = value; }
        }

        [XmlIgnore]
        public BodyTypeCollection BodyCollection
        {
            get { return x__BodyCollection ?? (x__BodyCollection = new BodyTypeCollection()); }
            set { x__BodyCollection = value; }
        }

        [XmlIgnore]
        public ReportParametersTypeCollection ReportParametersCollection
        {
            // Replacing this collection through the setter discards every parameter that
            // deserialization put into the field.
            get { return x__ReportParametersCollection ?? (x__ReportParametersCollection = new ReportParametersTypeCollection()); }
            set { x__ReportParametersCollection = value; }
        }

        [XmlIgnore]
        public CodeCollection CodeCollection
        {
            get { return x__CodeCollection ?? (x__CodeCollection = new CodeCollection()); }
            set { x__CodeCollection = value; }
        }

        [XmlIgnore]
        public WidthCollection WidthCollection
        {
            // Strings placed here are written verbatim as Width text. Nothing in this class checks
            // their format before serialization.
            get { return x__WidthCollection ?? (x__WidthCollection = new WidthCollection()); }
            set { x__WidthCollection = value; }
        }

        [XmlIgnore]
        public PageHeaderFooterTypeCollection PageHeaderCollection
        {
            // This property shares its collection type with PageFooterCollection, but each
            // property backs its own field, so a header added here never appears in the footer.
            get { return x__PageHeaderCollection ?? (x__PageHeaderCollection = new PageHeaderFooterTypeCollection()); }
            set { x__PageHeaderCollection = value; }
        }

        [XmlIgnore]
        public PageHeaderFooterTypeCollection PageFooterCollection
        {
            get { return x__PageFooterCollection ?? (x__PageFooterCollection = new PageHeaderFooterTypeCollection()); }
            set { x__PageFooterCollection = value; }
        }

        [XmlIgnore]
        public PageHeightCollection PageHeightCollection
        {
            // Like the other size and margin properties, the getter creates an empty collection if
            // the document had no PageHeight element.
            get { return x__PageHeightCollection ?? (x__PageHeightCollection = new PageHeightCollection()); }
            set { x__PageHeightCollection = value; }
        }

        [XmlIgnore]
        public PageWidthCollection PageWidthCollection
        {
            get { return x__PageWidthCollection ?? (x__PageWidthCollection = new PageWidthCollection()); }
            set { x__PageWidthCollection = value; }
        }

        [XmlIgnore]
        public InteractiveHeightCollection InteractiveHeightCollection
        {
            // The interactive size properties work like the page size ones: the getter creates a
            // collection on first read, and the text is kept unparsed.
            get { return x__InteractiveHeightCollection ?? (x__InteractiveHeightCollection = new InteractiveHeightCollection()); }
            set { x__InteractiveHeightCollection = value; }
        }

        [XmlIgnore]
        public InteractiveWidthCollection InteractiveWidthCollection
        {
            get { return x__InteractiveWidthCollection ?? (x__InteractiveWidthCollection = new InteractiveWidthCollection()); }
            set { x__InteractiveWidthCollection = value; }
        }

        [XmlIgnore]
        public LeftMarginCollection LeftMarginCollection
        {
            // All four margin properties follow the same pattern, and each backs its own field, so
            // setting one margin never touches the others.
            get { return x__LeftMarginCollection ?? (x__LeftMarginCollection = new LeftMarginCollection()); }
            set { x__LeftMarginCollection = value; }
        }

        [XmlIgnore]
        public RightMarginCollection RightMarginCollection
        {
            get { return x__RightMarginCollection ?? (x__RightMarginCollection = new RightMarginCollection()); }
            set { x__RightMarginCollection = value; }
        }

        [XmlIgnore]
        public TopMarginCollection TopMarginCollection
        {
            get { return x__TopMarginCollection ?? (x__TopMarginCollection = new TopMarginCollection()); }
            set { x__TopMarginCollection = value; }
        }

        [XmlIgnore]
        public BottomMarginCollection BottomMarginCollection
        {
            get { return x__BottomMarginCollection ?? (x__BottomMarginCollection = new BottomMarginCollection()); }
            set { x__BottomMarginCollection = value; }
        }

        [XmlIgnore]
        public EmbeddedImagesTypeCollection EmbeddedImagesCollection
        {
            // Embedded images read from a document stay in this one collection, and the getter
            // hands back that instance for adding or removing entries.
            get { return x__EmbeddedImagesCollection ?? (x__EmbeddedImagesCollection = new EmbeddedImagesTypeCollection()); }
            set { x__EmbeddedImagesCollection = value; }
        }

        [XmlIgnore]
        public LanguageCollection LanguageCollection
        {
            get { return x__LanguageCollection ?? (x__LanguageCollection = new LanguageCollection()); }
            set { x__LanguageCollection = value; }
        }

        [XmlIgnore]
        public CodeModulesTypeCollection CodeModulesCollection
        {
            get { return x__CodeModulesCollection ?? (x__CodeModulesCollection = new CodeModulesTypeCollection()); }
            set { x__CodeModulesCollection = value; }
        }

        [XmlIgnore]
        public ClassesTypeCollection ClassesCollection
        {
            get { return x__ClassesCollection ?? (x__ClassesCollection = new ClassesTypeCollection()); }
            set { x__ClassesCollection = value; }
        }

        [XmlIgnore]
        public CustomPropertiesTypeCollection CustomPropertiesCollection
        {
            get { return x__CustomPropertiesCollection ?? (x__CustomPropertiesCollection = new CustomPropertiesTypeCollection()); }
            set { x__CustomPropertiesCollection = value; }
        }

        [XmlIgnore]
        public DataTransformCollection DataTransformCollection
        {
            // Reading this property just to inspect it still assigns the backing field, so a read
            // has a side effect on the object's state.
            get { return x__DataTransformCollection ?? (x__DataTransformCollection = new DataTransformCollection()); }
            set { x__DataTransformCollection = value; }
        }

        [XmlIgnore]
        public DataSchemaCollection DataSchemaCollection
        {
            get { return x__DataSchemaCollection ?? (x__DataSchemaCollection = new DataSchemaCollection()); }
            set { x__DataSchemaCollection = value; }
        }

        [XmlIgnore]
        public DataElementNameCollection DataElementNameCollection
        {
            get { return x__DataElementNameCollection ?? (x__DataElementNameCollection = new DataElementNameCollection()); }
            set { x__DataElementNameCollection = value; }
        }

        [XmlIgnore]
        public DataElementStyleCollection DataElementStyleCollection
        {
            // The last mapped collection follows the same rule as the others: it is never null
            // when read through the property, but it may be null in the raw field.
            get { return x__DataElementStyleCollection ?? (x__DataElementStyleCollection = new DataElementStyleCollection()); }
            set { x__DataElementStyleCollection = value; }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the root before it
        /// fills any fields. Nothing is created here, so every mapped field starts null until
        /// deserialization or the first read of its property sets it.
        /// </summary>
        public Report()
        {
        }
    }
}
