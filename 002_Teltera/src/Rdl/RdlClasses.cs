/*
 * Declares XML-serializable classes for parts of a report definition: chart axis settings, a
 * static column's report items, embedded images, a parameter default value, a table group and
 * table rows. Each child element is held in a public x__ collection field that XmlSerializer reads
 * and writes as a flat run of same-named, namespace-qualified elements with no wrapper element. A
 * matching XmlIgnore property, named without the x__ prefix, wraps each field and creates an empty
 * collection on first read, so code using the properties never gets null. Attributes and elements
 * the mapping does not cover go to AnyAttr and Any. EmbeddedImagesType and TableRowsType also
 * forward list operations to their single collection, so callers can treat them as lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Xml.Serialization;
using System.Xml;
using System.Runtime.InteropServices;
using System.Xml.Schema;

namespace Rdl {
    #region AxisType Class
    /// <summary>
    /// Axis settings for a chart. Serializable allows runtime serialization, which also needs every
    /// field type to be serializable. EditorBrowsable Advanced hides the type from default
    /// IntelliSense lists.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="AxisType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class AxisType {
        /// <summary>
        /// Holds attributes on the axis element that no field maps. This lets them survive a read
        /// and a later write.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each bool item in this collection is written as its own Visible element in xs:boolean
        /// form, such as true or false. IsNullable=false means a null item is not written with
        /// xsi:nil.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Visible", typeof(bool), DataType="boolean", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, ElementName="Visible", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VisibleCollection x__VisibleCollection;

        /// <summary>
        /// Style children are held as StyleType items, one element per item, in the order the
        /// collection holds them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Style", typeof(StyleType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public StyleTypeCollection x__StyleCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Title", typeof(TitleType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public TitleTypeCollection x__TitleCollection;
        
        /// <summary>
        /// Margin uses the same bool and xs:boolean mapping as Visible, so items must be bool
        /// values to serialize.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Margin", typeof(bool), DataType="boolean", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MarginCollection x__MarginCollection;
        
        /// <summary>
        /// Tick mark settings are held as MajorTickMarks items. MinorTickMarks below uses the same
        /// pattern with its own item type.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("MajorTickMarks", typeof(MajorTickMarks), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MajorTickMarksCollection x__MajorTickMarksCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("MinorTickMarks", typeof(MinorTickMarks), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MinorTickMarksCollection x__MinorTickMarksCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("MajorGridLines", typeof(MajorGridLinesType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MajorGridLinesTypeCollection x__MajorGridLinesCollection;

        [System.Xml.Serialization.XmlElementAttribute("MinorGridLines", typeof(MinorGridLinesType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MinorGridLinesTypeCollection x__MinorGridLinesCollection;
        
        /// <summary>
        /// No item type is named here, so the serializer takes the element type from the collection
        /// class itself. MinorInterval, CrossAt, Min and Max follow the same rule.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("MajorInterval", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", ElementName = "MajorInterval")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MajorIntervalCollection x__MajorIntervalCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("MinorInterval", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", ElementName = "MinorInterval")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MinorIntervalCollection x__MinorIntervalCollection;
        
        /// <summary>
        /// Reverse, Interlaced, Scalar and LogScale below all use the same bool-to-xs:boolean
        /// element mapping as Visible.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Reverse", typeof(bool), DataType="boolean", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ReverseCollection x__ReverseCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("CrossAt", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public CrossAtCollection x__CrossAtCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Interlaced", typeof(bool), DataType="boolean", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public InterlacedCollection x__InterlacedCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Scalar", typeof(bool), DataType="boolean", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ScalarCollection x__ScalarCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Min", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MinCollection x__MinCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Max", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MaxCollection x__MaxCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("LogScale", typeof(bool), DataType="boolean", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public LogScaleCollection x__LogScaleCollection;
        
        /// <summary>
        /// Takes an element in the axis content that no field above maps. It is a single
        /// XmlElement, not an array.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// The first read replaces a null field with a new empty collection and keeps it. Later
        /// reads return that same instance, so items added through the property are serialized with
        /// the axis.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public VisibleCollection VisibleCollection {
            get {
                if (this.x__VisibleCollection == null) this.x__VisibleCollection = new VisibleCollection();
                return this.x__VisibleCollection;
            }
            // A null value is accepted. The next get then replaces it with a fresh empty
            // collection, so a read after clearing gives an empty list instead of null.
            set {
                this.x__VisibleCollection = value;
            }
        }
        
        /// <summary>
        /// Uses the same lazy pattern as VisibleCollection. Because XmlIgnore is set, the
        /// serializer uses only x__StyleCollection, which keeps the element from being written
        /// twice.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public StyleTypeCollection StyleCollection {
            get {
                if (this.x__StyleCollection == null) this.x__StyleCollection = new StyleTypeCollection();
                return this.x__StyleCollection;
            }
            set {
                this.x__StyleCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public TitleTypeCollection TitleCollection {
            get {
                if (this.x__TitleCollection == null) this.x__TitleCollection = new TitleTypeCollection();
                return this.x__TitleCollection;
            }
            set {
                this.x__TitleCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public MarginCollection MarginCollection {
            get {
                if (this.x__MarginCollection == null) this.x__MarginCollection = new MarginCollection();
                return this.x__MarginCollection;
            }
            set {
                this.x__MarginCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public MajorTickMarksCollection MajorTickMarksCollection {
            get {
                if (this.x__MajorTickMarksCollection == null) this.x__MajorTickMarksCollection = new MajorTickMarksCollection();
                return this.x__MajorTickMarksCollection;
            }
            set {
                this.x__MajorTickMarksCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public MinorTickMarksCollection MinorTickMarksCollection {
            get {
                if (this.x__MinorTickMarksCollection == null) this.x__MinorTickMarksCollection = new MinorTickMarksCollection();
                return this.x__MinorTickMarksCollection;
            }
            set {
                this.x__MinorTickMarksCollection = value;
            }
        }
        
        /// <summary>
        /// Grid line settings are built on first read in the same way. Assigning a collection
        /// shares that instance with the caller, and no copy is made.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public MajorGridLinesTypeCollection MajorGridLinesCollection {
            get {
                if (this.x__MajorGridLinesCollection == null) this.x__MajorGridLinesCollection = new MajorGridLinesTypeCollection();
                return this.x__MajorGridLinesCollection;
            }
            set {
                this.x__MajorGridLinesCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public MinorGridLinesTypeCollection MinorGridLinesCollection {
            get {
                if (this.x__MinorGridLinesCollection == null) this.x__MinorGridLinesCollection = new MinorGridLinesTypeCollection();
                return this.x__MinorGridLinesCollection;
            }
            set {
                this.x__MinorGridLinesCollection = value;
            }
        }
        
        /// <summary>
        /// Uses the same lazy creation. The field is typed as MajorIntervalCollection, which also
        /// decides what each MajorInterval element holds.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public MajorIntervalCollection MajorIntervalCollection {
            get {
                if (this.x__MajorIntervalCollection == null) this.x__MajorIntervalCollection = new MajorIntervalCollection();
                return this.x__MajorIntervalCollection;
            }
            set {
                this.x__MajorIntervalCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public MinorIntervalCollection MinorIntervalCollection {
            get {
                if (this.x__MinorIntervalCollection == null) this.x__MinorIntervalCollection = new MinorIntervalCollection();
                return this.x__MinorIntervalCollection;
            }
            set {
                this.x__MinorIntervalCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public ReverseCollection ReverseCollection {
            get {
                if (this.x__ReverseCollection == null) this.x__ReverseCollection = new ReverseCollection();
                return this.x__ReverseCollection;
            }
            set {
                this.x__ReverseCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public CrossAtCollection CrossAtCollection {
            get {
                if (this.x__CrossAtCollection == null) this.x__CrossAtCollection = new CrossAtCollection();
                return this.x__CrossAtCollection;
            }
            set {
                this.x__CrossAtCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public InterlacedCollection InterlacedCollection {
            get {
                if (this.x__InterlacedCollection == null) this.x__InterlacedCollection = new InterlacedCollection();
                return this.x__InterlacedCollection;
            }
            set {
                this.x__InterlacedCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public ScalarCollection ScalarCollection {
            get {
                if (this.x__ScalarCollection == null) this.x__ScalarCollection = new ScalarCollection();
                return this.x__ScalarCollection;
            }
            set {
                this.x__ScalarCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public MinCollection MinCollection {
            get {
                if (this.x__MinCollection == null) this.x__MinCollection = new MinCollection();
                return this.x__MinCollection;
            }
            set {
                this.x__MinCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public MaxCollection MaxCollection {
            get {
                if (this.x__MaxCollection == null) this.x__MaxCollection = new MaxCollection();
                return this.x__MaxCollection;
            }
            set {
                this.x__MaxCollection = value;
            }
        }
        
        /// <summary>
        /// Last of the lazy wrappers. Like the others, reading it leaves x__LogScaleCollection
        /// non-null even if no item is ever added.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public LogScaleCollection LogScaleCollection {
            get {
                if (this.x__LogScaleCollection == null) this.x__LogScaleCollection = new LogScaleCollection();
                return this.x__LogScaleCollection;
            }
            set {
                this.x__LogScaleCollection = value;
            }
        }
    }
    #endregion

    #region StaticColumnType Class
    /// <summary>
    /// Wraps the report items shown in a static table column. Its only mapped child is the
    /// ReportItems collection.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StaticColumnType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class StaticColumnType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each ReportItemsType item is written as a separate ReportItems element directly under
        /// the column element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ReportItems", typeof(ReportItemsType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ReportItemsTypeCollection x__ReportItemsCollection;

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// Creates the collection on first read, so callers can add report items without a null
        /// check.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ReportItemsTypeCollection ReportItemsCollection {
            get {
                if (this.x__ReportItemsCollection == null) this.x__ReportItemsCollection = new ReportItemsTypeCollection();
                return this.x__ReportItemsCollection;
            }
            set {
                this.x__ReportItemsCollection = value;
            }
        }
    }
    #endregion

    #region EmbeddedImagesType Class
    /// <summary>
    /// Holds a report's embedded images. It also acts as a list of EmbeddedImageType by forwarding
    /// enumeration, indexing, Count, Add, Clear and Remove to EmbeddedImageCollection. None of
    /// these members is serialized, because they are either XmlIgnore, read-only or methods.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="EmbeddedImagesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class EmbeddedImagesType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Each image is written as its own EmbeddedImage element directly under this element, with
        /// no extra wrapper between them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("EmbeddedImage", typeof(EmbeddedImageType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public EmbeddedImageTypeCollection x__EmbeddedImageCollection;

        /// <summary>
        /// DispId -4 marks this as the standard COM enumerator member. A public GetEnumerator also
        /// lets C# foreach run over the object directly, even though the class declares no
        /// IEnumerable interface.
        /// </summary>
        [DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.EmbeddedImageCollection.GetEnumerator();
        }
        /// <summary>
        /// Goes through the lazy property, so the first Add also creates the backing collection.
        /// The return value is whatever the collection's Add returns.
        /// </summary>
        public EmbeddedImageType Add(EmbeddedImageType obj) {
            return this.EmbeddedImageCollection.Add(obj);
        }
        /// <summary>
        /// Read-only access by position. Range checking is left to the collection's indexer, and on
        /// an empty list even index 0 is out of range.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public EmbeddedImageType this[int index] {
            get {
                return this.EmbeddedImageCollection[index];
            }
        }
        /// <summary>
        /// Reading Count on an empty object creates the empty backing collection and returns 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public int Count {
            get {
                return this.EmbeddedImageCollection.Count;
            }
        }
        /// <summary>
        /// Clears the existing collection in place. Any reference a caller already holds to
        /// EmbeddedImageCollection sees the cleared list.
        /// </summary>
        public void Clear() {
            this.EmbeddedImageCollection.Clear();
        }
        /// <summary>
        /// Reads the item at the index before removing it, so the removed image can be returned. An
        /// invalid index fails on the read, before anything is removed.
        /// </summary>
        public EmbeddedImageType Remove(int index) {
            EmbeddedImageType tmp0 = this.EmbeddedImageCollection[index];
            this.EmbeddedImageCollection.Remove(tmp0);
            return tmp0;
        }
        /// <summary>
        /// The cast reaches the ArrayList Remove(object), which removes the first item equal to obj
        /// and does nothing if none matches. A plain int argument binds to the index overload above
        /// instead.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)this.EmbeddedImageCollection).Remove(obj);
        }

        /// <summary>
        /// Backing list for all the forwarding members above. Setting it swaps out the list they
        /// all act on.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public EmbeddedImageTypeCollection EmbeddedImageCollection {
            get {
                if (this.x__EmbeddedImageCollection == null) this.x__EmbeddedImageCollection = new EmbeddedImageTypeCollection();
                return this.x__EmbeddedImageCollection;
            }
            set {
                this.x__EmbeddedImageCollection = value;
            }
        }
    }
    #endregion

    #region DefaultValueType Class
    /// <summary>
    /// Default value of a report parameter. It can carry a DataSetReference collection and a Values
    /// collection as sibling child elements.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DefaultValueType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DefaultValueType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each DataSetReferenceType item is written as a DataSetReference element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataSetReference", typeof(DataSetReferenceType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataSetReferenceTypeCollection x__DataSetReferenceCollection;

        /// <summary>
        /// Each ValuesType item is written as a Values element. Both lists are independent and can
        /// be filled at the same time.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Values", typeof(ValuesType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ValuesTypeCollection x__ValuesCollection;

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// Lazy wrapper. Reading it on a fresh object yields an empty list instead of null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataSetReferenceTypeCollection DataSetReferenceCollection {
            get {
                if (this.x__DataSetReferenceCollection == null) this.x__DataSetReferenceCollection = new DataSetReferenceTypeCollection();
                return this.x__DataSetReferenceCollection;
            }
            set {
                this.x__DataSetReferenceCollection = value;
            }
        }
        
        /// <summary>
        /// Lazy wrapper in the same pattern. Assigning null resets the list to empty on the next
        /// read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ValuesTypeCollection ValuesCollection {
            get {
                if (this.x__ValuesCollection == null) this.x__ValuesCollection = new ValuesTypeCollection();
                return this.x__ValuesCollection;
            }
            set {
                this.x__ValuesCollection = value;
            }
        }
    }
    #endregion

    #region TableGroupType Class
    /// <summary>
    /// One group level of a table. It holds its grouping, sorting, header, footer and visibility
    /// children, each as a list of elements.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="TableGroupType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class TableGroupType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Each GroupingType item is written as a Grouping element. The order of elements within
        /// the group follows the order of the fields.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Grouping", typeof(GroupingType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public GroupingTypeCollection x__GroupingCollection;
        
        /// <summary>
        /// Sort settings for the group. Each SortingType item is written as a Sorting element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Sorting", typeof(SortingType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SortingTypeCollection x__SortingCollection;
        
        /// <summary>
        /// Header and Footer items each become separately named elements, Header here and Footer in
        /// the next field.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Header", typeof(HeaderType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public HeaderTypeCollection x__HeaderCollection;
        
        [System.Xml.Serialization.XmlElementAttribute("Footer", typeof(FooterType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public FooterTypeCollection x__FooterCollection;
        
        /// <summary>
        /// Visibility settings, one Visibility element per item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Visibility", typeof(VisibilityType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VisibilityTypeCollection x__VisibilityCollection;

        /// <summary>
        /// Takes an element in the group content that no field maps. This keeps unrecognized
        /// children on a read.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// Each of the five group properties below creates its list on first read and keeps that
        /// same instance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public GroupingTypeCollection GroupingCollection {
            get {
                if (this.x__GroupingCollection == null) this.x__GroupingCollection = new GroupingTypeCollection();
                return this.x__GroupingCollection;
            }
            set {
                this.x__GroupingCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public SortingTypeCollection SortingCollection {
            get {
                if (this.x__SortingCollection == null) this.x__SortingCollection = new SortingTypeCollection();
                return this.x__SortingCollection;
            }
            set {
                this.x__SortingCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public HeaderTypeCollection HeaderCollection {
            get {
                if (this.x__HeaderCollection == null) this.x__HeaderCollection = new HeaderTypeCollection();
                return this.x__HeaderCollection;
            }
            set {
                this.x__HeaderCollection = value;
            }
        }
        
        /// <summary>
        /// Returns a new empty FooterTypeCollection the first time it is read while the field is
        /// null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public FooterTypeCollection FooterCollection {
            get {
                if (this.x__FooterCollection == null) this.x__FooterCollection = new FooterTypeCollection();
                return this.x__FooterCollection;
            }
            set {
                this.x__FooterCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public VisibilityTypeCollection VisibilityCollection {
            get {
                if (this.x__VisibilityCollection == null) this.x__VisibilityCollection = new VisibilityTypeCollection();
                return this.x__VisibilityCollection;
            }
            set {
                this.x__VisibilityCollection = value;
            }
        }
    }
    #endregion

    #region TableRowsType Class
    /// <summary>
    /// Rows of a table section. Like EmbeddedImagesType, it forwards list operations to one
    /// collection, here TableRowCollection, so callers can enumerate, index, add and remove rows
    /// directly on this object.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="TableRowsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class TableRowsType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Each row is written as its own TableRow element directly under this element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("TableRow", typeof(TableRowType), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public TableRowTypeCollection x__TableRowCollection;

        /// <summary>
        /// COM enumerator id -4 and the C# foreach pattern both resolve here. Enumeration runs over
        /// TableRowCollection.
        /// </summary>
        [DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.TableRowCollection.GetEnumerator();
        }
        /// <summary>
        /// The first Add goes through the lazy getter, so it creates the row list if none exists
        /// yet.
        /// </summary>
        public TableRowType Add(TableRowType obj) {
            return this.TableRowCollection.Add(obj);
        }
        /// <summary>
        /// Indexed read only. There is no setter, so rows are replaced through TableRowCollection
        /// itself.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public TableRowType this[int index] {
            get {
                return this.TableRowCollection[index];
            }
        }
        /// <summary>
        /// Row count. On a fresh object this creates the empty list and returns 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public int Count {
            get {
                return this.TableRowCollection.Count;
            }
        }
        /// <summary>
        /// Empties the shared list in place instead of replacing it with a new one.
        /// </summary>
        public void Clear() {
            this.TableRowCollection.Clear();
        }
        /// <summary>
        /// Fetches the row first so it can be returned. An index outside 0 to Count minus 1 fails
        /// before the list changes.
        /// </summary>
        public TableRowType Remove(int index) {
            TableRowType tmp0 = this.TableRowCollection[index];
            this.TableRowCollection.Remove(tmp0);
            return tmp0;
        }
        /// <summary>
        /// The ArrayList removal by equality removes the first match only. An int argument binds to
        /// the index overload instead.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)this.TableRowCollection).Remove(obj);
        }

        /// <summary>
        /// Single backing list behind every forwarding member in this class. Assigning a new list
        /// changes what they all read and modify.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public TableRowTypeCollection TableRowCollection {
            get {
                if (this.x__TableRowCollection == null) this.x__TableRowCollection = new TableRowTypeCollection();
                return this.x__TableRowCollection;
            }
            set {
                this.x__TableRowCollection = value;
            }
        }
    }
    #endregion
}
