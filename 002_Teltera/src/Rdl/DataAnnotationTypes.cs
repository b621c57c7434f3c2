/*
 * Maps report-definition XML onto .NET objects through XmlSerializer: a subreport item, a list of
 * data sets, and the 3-D settings of a chart. Each public x__ field carries the attribute that
 * ties it to an XML attribute or a run of child elements in the report definition namespace.
 * XmlSerializer reads and writes those fields, while the matching XmlIgnore properties give code
 * the same storage and create an empty collection on first read. DataSetsType also wraps its
 * single collection with list-style members (Add, indexer, Count, Remove, Clear), and every one of
 * them goes through the lazy property, so none meets a null collection.
 */
using System;

namespace Rdl
{
    /// <summary>
    /// Holds one subreport element: its Name attribute, unknown attributes and elements kept in
    /// AnyAttr and Any, and one collection per known child element. No constructor is declared, so
    /// every collection field starts null and is created only when its property is first read or
    /// when the serializer fills it.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName="SubreportType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SubreportType
    {

        #region Class Members

        /// <summary>
        /// Bound to the Name XML attribute. The normalizedString data type is the XML Schema type
        /// whose value holds no carriage return, line feed or tab characters. XmlSerializer writes
        /// no attribute when this field is null.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Name", DataType="normalizedString")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string x__Name;

        /// <summary>
        /// On reading, collects every attribute of the element that matches no other member. On
        /// writing, those attributes are emitted again, so unknown attributes survive a
        /// load-and-save cycle.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// A collection field with XmlElement and no XmlArray is written flat: each item becomes
        /// its own Style element directly under the subreport, with no wrapper. Example: reading a
        /// subreport with two Style children leaves a collection of Count 2, and writing it emits
        /// two Style elements again. An empty or null collection writes nothing.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(StyleType), ElementName = "Style", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StyleTypeCollection x__StyleCollection;

        /// <summary>
        /// Type names the item type the serializer builds for each Action element. IsNullable false
        /// means no xsi:nil element is written for a null item.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(ActionType), ElementName = "Action", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ActionTypeCollection x__ActionCollection;

        /// <summary>
        /// Holds the Top element values as text. The normalizedString type keeps each value free of
        /// line breaks and tabs, as with Name.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Top", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TopCollection x__TopCollection;

        /// <summary>
        /// Same flat, text-typed mapping as Top, for the Left element.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Left", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LeftCollection x__LeftCollection;

        /// <summary>
        /// Same flat, text-typed mapping as Top, for the Height element.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Height", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HeightCollection x__HeightCollection;

        /// <summary>
        /// Same flat, text-typed mapping as Top, for the Width element.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Width", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public WidthCollection x__WidthCollection;

        /// <summary>
        /// Each ZIndex item is read and written as an XML Schema int, a signed 32-bit integer from
        /// -2147483648 to 2147483647. Text outside that range or not numeric makes deserialization
        /// fail.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(int), ElementName = "ZIndex", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "int", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ZIndexCollection x__ZIndexCollection;

        /// <summary>
        /// Each Visibility child becomes a VisibilityType item, built by its own serializer
        /// mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(VisibilityType), ElementName = "Visibility", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public VisibilityTypeCollection x__VisibilityCollection;

        /// <summary>
        /// No Type or DataType is given here, so the item type comes from the collection class and
        /// is written with that type's default mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "ToolTip", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ToolTipCollection x__ToolTipCollection;

        /// <summary>
        /// Label children, mapped flat like ToolTip with the collection's own item type.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Label", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LabelCollection x__LabelCollection;

        /// <summary>
        /// LinkToChild children, mapped flat and qualified in the report definition namespace.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "LinkToChild", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LinkToChildCollection x__LinkToChildCollection;

        /// <summary>
        /// Bookmark children, mapped flat; an element that appears twice yields two items, in
        /// document order.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Bookmark", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BookmarkCollection x__BookmarkCollection;

        /// <summary>
        /// RepeatWith children, mapped flat like the other text-valued elements.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "RepeatWith", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RepeatWithCollection x__RepeatWithCollection;

        /// <summary>
        /// Each CustomProperties child becomes one CustomPropertiesType item.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(CustomPropertiesType), ElementName = "CustomProperties", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CustomPropertiesTypeCollection x__CustomPropertiesCollection;

        /// <summary>
        /// ReportName children, mapped flat. Qualified form with this Namespace means the elements
        /// must carry the report definition namespace on reading, or they are not matched here.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "ReportName", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ReportNameCollection x__ReportNameCollection;

        /// <summary>
        /// Each Parameters child becomes one ParametersType item.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(ParametersType), ElementName = "Parameters", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ParametersTypeCollection x__ParametersCollection;

        /// <summary>
        /// NoRows children, mapped flat with the collection's item type.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "NoRows", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NoRowsCollection x__NoRowsCollection;

        /// <summary>
        /// Each MergeTransactions item is an XML Schema boolean: written as true or false, and read
        /// from true, false, 1 or 0.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(bool), ElementName = "MergeTransactions", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public MergeTransactionsCollection x__MergeTransactionsCollection;

        /// <summary>
        /// DataElementName children, mapped flat with the collection's item type.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "DataElementName", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementNameCollection x__DataElementNameCollection;

        /// <summary>
        /// Each DataElementOutput child is read as the DataElementOutput type named in Type.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(DataElementOutput), ElementName = "DataElementOutput", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementOutputCollection x__DataElementOutputCollection;

        /// <summary>
        /// Receives a child element that matches none of the named elements above, and writes it
        /// back on output. It is a single XmlElement, not an array.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        #endregion

        #region Property Members

        /// <summary>
        /// XmlIgnore keeps the serializer away from the properties, so each XML value is read and
        /// written once, through its x__ field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string Name
        {
            // Unlike the collection properties, this getter creates nothing: a null name stays
            // null, and the Name attribute is left out of the output.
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
        /// Lazy accessor over x__StyleCollection. Trace: on a new object the field is null; the
        /// first get stores a new empty StyleTypeCollection and returns it; later gets return that
        /// same instance, so items added through it are the ones serialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public StyleTypeCollection StyleCollection
        {
            get
            {
                // Only a null field is replaced; a collection filled by the serializer or by the
                // setter is returned unchanged.
                if (x__StyleCollection == null)
                {
                    x__StyleCollection = new StyleTypeCollection();
                }
                return x__StyleCollection;
            }
            // The setter accepts null. The next get then puts a new empty collection in its place,
            // so reading through the property never yields null.
            set
            {
                // The reference is stored as given, so the caller and this object share one
                // collection: later changes made through either one show up in both.
                x__StyleCollection = value;
            }
        }

        /// <summary>
        /// Same lazy pattern as StyleCollection. Reading it on an object without actions turns the
        /// field from null into an empty collection, which still writes no Action elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ActionTypeCollection ActionCollection
        {
            get
            {
                if (x__ActionCollection == null)
                {
                    x__ActionCollection = new ActionTypeCollection();
                }
                return x__ActionCollection;
            }
            set
            {
                x__ActionCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Top values; the first read creates an empty TopCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public TopCollection TopCollection
        {
            // Code that reads x__TopCollection directly can still see null; only this getter
            // replaces it.
            get
            {
                if (x__TopCollection == null)
                {
                    x__TopCollection = new TopCollection();
                }
                return x__TopCollection;
            }
            set
            {
                x__TopCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Left values, same rules as TopCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public LeftCollection LeftCollection
        {
            get
            {
                if (x__LeftCollection == null)
                {
                    x__LeftCollection = new LeftCollection();
                }
                return x__LeftCollection;
            }
            set
            {
                x__LeftCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Height values, same rules as TopCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public HeightCollection HeightCollection
        {
            get
            {
                if (x__HeightCollection == null)
                {
                    x__HeightCollection = new HeightCollection();
                }
                return x__HeightCollection;
            }
            set
            {
                x__HeightCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Width values, same rules as TopCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public WidthCollection WidthCollection
        {
            get
            {
                if (x__WidthCollection == null)
                {
                    x__WidthCollection = new WidthCollection();
                }
                return x__WidthCollection;
            }
            set
            {
                x__WidthCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for ZIndex values. Items added here must hold int values for the Type =
        /// int mapping on the field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ZIndexCollection ZIndexCollection
        {
            get
            {
                if (x__ZIndexCollection == null)
                {
                    x__ZIndexCollection = new ZIndexCollection();
                }
                return x__ZIndexCollection;
            }
            set
            {
                x__ZIndexCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Visibility items; the first read creates an empty
        /// VisibilityTypeCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public VisibilityTypeCollection VisibilityCollection
        {
            get
            {
                if (x__VisibilityCollection == null)
                {
                    x__VisibilityCollection = new VisibilityTypeCollection();
                }
                return x__VisibilityCollection;
            }
            set
            {
                x__VisibilityCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for ToolTip values; setting null and reading again gives a fresh empty
        /// collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ToolTipCollection ToolTipCollection
        {
            get
            {
                if (x__ToolTipCollection == null)
                {
                    x__ToolTipCollection = new ToolTipCollection();
                }
                return x__ToolTipCollection;
            }
            set
            {
                x__ToolTipCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Label values, same pattern as ToolTipCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public LabelCollection LabelCollection
        {
            get
            {
                if (x__LabelCollection == null)
                {
                    x__LabelCollection = new LabelCollection();
                }
                return x__LabelCollection;
            }
            set
            {
                x__LabelCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for LinkToChild values, same pattern as ToolTipCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public LinkToChildCollection LinkToChildCollection
        {
            get
            {
                if (x__LinkToChildCollection == null)
                {
                    x__LinkToChildCollection = new LinkToChildCollection();
                }
                return x__LinkToChildCollection;
            }
            set
            {
                x__LinkToChildCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Bookmark values, same pattern as ToolTipCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public BookmarkCollection BookmarkCollection
        {
            get
            {
                if (x__BookmarkCollection == null)
                {
                    x__BookmarkCollection = new BookmarkCollection();
                }
                return x__BookmarkCollection;
            }
            set
            {
                x__BookmarkCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for RepeatWith values, same pattern as ToolTipCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public RepeatWithCollection RepeatWithCollection
        {
            get
            {
                if (x__RepeatWithCollection == null)
                {
                    x__RepeatWithCollection = new RepeatWithCollection();
                }
                return x__RepeatWithCollection;
            }
            set
            {
                x__RepeatWithCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for CustomProperties items; the first read creates an empty
        /// CustomPropertiesTypeCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public CustomPropertiesTypeCollection CustomPropertiesCollection
        {
            get
            {
                if (x__CustomPropertiesCollection == null)
                {
                    x__CustomPropertiesCollection = new CustomPropertiesTypeCollection();
                }
                return x__CustomPropertiesCollection;
            }
            set
            {
                x__CustomPropertiesCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for ReportName values. As with every lazy getter here, reading it never
        /// adds an item; it only creates the empty container.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ReportNameCollection ReportNameCollection
        {
            get
            {
                if (x__ReportNameCollection == null)
                {
                    x__ReportNameCollection = new ReportNameCollection();
                }
                return x__ReportNameCollection;
            }
            set
            {
                x__ReportNameCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Parameters items; the first read creates an empty
        /// ParametersTypeCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ParametersTypeCollection ParametersCollection
        {
            get
            {
                if (x__ParametersCollection == null)
                {
                    x__ParametersCollection = new ParametersTypeCollection();
                }
                return x__ParametersCollection;
            }
            set
            {
                x__ParametersCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for NoRows values, same pattern as the other collections.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public NoRowsCollection NoRowsCollection
        {
            get
            {
                if (x__NoRowsCollection == null)
                {
                    x__NoRowsCollection = new NoRowsCollection();
                }
                return x__NoRowsCollection;
            }
            set
            {
                x__NoRowsCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for MergeTransactions values. Items must be bool values to match the
        /// field's Type = bool mapping.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public MergeTransactionsCollection MergeTransactionsCollection
        {
            get
            {
                if (x__MergeTransactionsCollection == null)
                {
                    x__MergeTransactionsCollection = new MergeTransactionsCollection();
                }
                return x__MergeTransactionsCollection;
            }
            set
            {
                x__MergeTransactionsCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for DataElementName values, same pattern as the other collections.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataElementNameCollection DataElementNameCollection
        {
            get
            {
                if (x__DataElementNameCollection == null)
                {
                    x__DataElementNameCollection = new DataElementNameCollection();
                }
                return x__DataElementNameCollection;
            }
            set
            {
                x__DataElementNameCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for DataElementOutput values; the first read creates an empty
        /// DataElementOutputCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataElementOutputCollection DataElementOutputCollection
        {
            get
            {
                if (x__DataElementOutputCollection == null)
                {
                    x__DataElementOutputCollection = new DataElementOutputCollection();
                }
                return x__DataElementOutputCollection;
            }
            set
            {
                x__DataElementOutputCollection = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// A list of data sets that maps to the DataSetsType schema type. Its one serialized field
    /// holds the DataSet children flat, and the methods below forward list operations to that
    /// collection.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "DataSetsType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class DataSetsType
    {

        #region Class Members

        /// <summary>
        /// Keeps unknown attributes of the data sets element, so they are written back on output.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Each DataSet child becomes one DataSetType item, in document order. Example: three
        /// DataSet elements give Count 3, with the first at index 0.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(DataSetType), ElementName = "DataSet", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataSetTypeCollection x__DataSetCollection;

        /// <summary>
        /// Returns the collection's enumerator, so a foreach over this object walks the data sets.
        /// DispId -4 is the standard COM dispatch id for enumeration, which lets COM clients
        /// iterate the object as well.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Goes through the lazy property, so enumerating a new, empty object yields nothing
            // instead of failing on a null field.
            return DataSetCollection.GetEnumerator();
        }

        /// <summary>
        /// Appends through the lazy property and returns whatever the collection's Add returns.
        /// </summary>
        public DataSetType Add(DataSetType obj)
        {
            return DataSetCollection.Add((DataSetType)obj);
        }

        /// <summary>
        /// Read-only indexer; XmlIgnore keeps the serializer from treating it as data. The index is
        /// passed straight to the collection, whose indexer decides what happens when it is out of
        /// range.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataSetType this[int index]
        {
            // The collection's item is cast back to DataSetType before it is returned.
            get
            {
                return (DataSetType)DataSetCollection[index];
            }
        }

        /// <summary>
        /// Item count of the underlying collection; 0 on a new object, because the lazy getter
        /// creates the empty collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public int Count
        {
            get
            {
                return DataSetCollection.Count;
            }
        }

        /// <summary>
        /// Empties the collection but keeps the same instance, so references obtained earlier
        /// through DataSetCollection still point at it.
        /// </summary>
        public void Clear()
        {
            this.DataSetCollection.Clear();
        }

        /// <summary>
        /// Removes the item at an index and hands it back to the caller.
        /// </summary>
        public DataSetType Remove(int index)
        {
            // The item is read first, so that it can be returned after removal.
            DataSetType currObj = (DataSetType)this.DataSetCollection[index];
            // Removal is by value: it passes the object that was just read, not the index.
            this.DataSetCollection.Remove((DataSetType)currObj);
            // The caller gets the removed data set, for example to insert it again elsewhere.
            return currObj;
        }

        /// <summary>
        /// Untyped overload: the object is passed to the collection's Remove as it stands, and
        /// nothing is returned.
        /// </summary>
        public void Remove(object obj)
        {
            this.DataSetCollection.Remove(obj);
        }

        #endregion

        #region Property Members

        /// <summary>
        /// Lazy accessor shared by every method above; it guarantees they all work on one non-null
        /// collection instance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataSetTypeCollection DataSetCollection
        {
            get
            {
                if (x__DataSetCollection == null)
                {
                    x__DataSetCollection = new DataSetTypeCollection();
                }
                return x__DataSetCollection;
            }
            // Replacing the collection here changes what Count, the indexer, Add, the Remove
            // methods and enumeration all work on from then on.
            set
            {
                x__DataSetCollection = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds a chart's 3-D settings: each setting is a flat collection of its element values, with
    /// AnyAttr and Any keeping unknown attributes and elements.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "ThreeDPropertiesType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ThreeDPropertiesType
    {

        #region Class Members

        /// <summary>
        /// Keeps unknown attributes of the element so they round-trip.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Each Enabled item is an XML Schema boolean, written as true or false.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(bool), ElementName = "Enabled", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public EnabledCollection x__EnabledCollection;

        /// <summary>
        /// Each ProjectionMode child is read as the ProjectionMode type named in Type.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(ProjectionMode), ElementName = "ProjectionMode", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ProjectionModeCollection x__ProjectionModeCollection;

        /// <summary>
        /// XML Schema integer has no size limit, unlike the int used for Perspective and the ratios
        /// below, so Rotation values are not held to a 32-bit range by the schema type.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Rotation", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "integer", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RotationCollection x__RotationCollection;

        /// <summary>
        /// Inclination uses the same unbounded integer data type as Rotation.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Inclination", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "integer", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public InclinationCollection x__InclinationCollection;

        /// <summary>
        /// Each Perspective item is a 32-bit int, so values outside the int range fail to
        /// deserialize.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(int), ElementName = "Perspective", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "int", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PerspectiveCollection x__PerspectiveCollection;

        /// <summary>
        /// HeightRatio items are 32-bit ints, mapped like Perspective.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(int), ElementName = "HeightRatio", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "int", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HeightRatioCollection x__HeightRatioCollection;

        /// <summary>
        /// DepthRatio items are 32-bit ints, mapped like Perspective.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(int), ElementName = "DepthRatio", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "int", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DepthRatioCollection x__DepthRatioCollection;

        /// <summary>
        /// Each Shading child is read as the Shading type named in Type.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(Shading), ElementName = "Shading", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ShadingCollection x__ShadingCollection;

        /// <summary>
        /// GapDepth items are 32-bit ints, mapped like Perspective.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(int), ElementName = "GapDepth", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "int", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GapDepthCollection x__GapDepthCollection;

        /// <summary>
        /// WallThickness items are 32-bit ints, mapped like Perspective.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(int), ElementName = "WallThickness", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "int", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public WallThicknessCollection x__WallThicknessCollection;

        /// <summary>
        /// Each DrawingStyle child is read as the DrawingStyle type named in Type.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(DrawingStyle), ElementName = "DrawingStyle", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DrawingStyleCollection x__DrawingStyleCollection;

        /// <summary>
        /// Each Clustered item is an XML Schema boolean, like Enabled.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type = typeof(bool), ElementName = "Clustered", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ClusteredCollection x__ClusteredCollection;

        /// <summary>
        /// Keeps one child element that matches no named element, so it is written back on output.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        #endregion

        #region Property Members

        /// <summary>
        /// Lazy accessor for Enabled values: the first read creates an empty collection, and
        /// setting null is undone by the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public EnabledCollection EnabledCollection
        {
            get
            {
                if (x__EnabledCollection == null)
                {
                    x__EnabledCollection = new EnabledCollection();
                }
                return x__EnabledCollection;
            }
            set
            {
                x__EnabledCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for ProjectionMode items, same pattern as EnabledCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ProjectionModeCollection ProjectionModeCollection
        {
            get
            {
                if (x__ProjectionModeCollection == null)
                {
                    x__ProjectionModeCollection = new ProjectionModeCollection();
                }
                return x__ProjectionModeCollection;
            }
            set
            {
                x__ProjectionModeCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Rotation values, same pattern as EnabledCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public RotationCollection RotationCollection
        {
            get
            {
                if (x__RotationCollection == null)
                {
                    x__RotationCollection = new RotationCollection();
                }
                return x__RotationCollection;
            }
            set
            {
                x__RotationCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Inclination values, same pattern as EnabledCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public InclinationCollection InclinationCollection
        {
            get
            {
                if (x__InclinationCollection == null)
                {
                    x__InclinationCollection = new InclinationCollection();
                }
                return x__InclinationCollection;
            }
            set
            {
                x__InclinationCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Perspective values; items added must be int values to match the field
        /// mapping.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public PerspectiveCollection PerspectiveCollection
        {
            get
            {
                if (x__PerspectiveCollection == null)
                {
                    x__PerspectiveCollection = new PerspectiveCollection();
                }
                return x__PerspectiveCollection;
            }
            set
            {
                x__PerspectiveCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for HeightRatio values, same pattern as PerspectiveCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public HeightRatioCollection HeightRatioCollection
        {
            get
            {
                if (x__HeightRatioCollection == null)
                {
                    x__HeightRatioCollection = new HeightRatioCollection();
                }
                return x__HeightRatioCollection;
            }
            set
            {
                x__HeightRatioCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for DepthRatio values, same pattern as PerspectiveCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DepthRatioCollection DepthRatioCollection
        {
            get
            {
                if (x__DepthRatioCollection == null)
                {
                    x__DepthRatioCollection = new DepthRatioCollection();
                }
                return x__DepthRatioCollection;
            }
            set
            {
                x__DepthRatioCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Shading items, same pattern as EnabledCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ShadingCollection ShadingCollection
        {
            get
            {
                if (x__ShadingCollection == null)
                {
                    x__ShadingCollection = new ShadingCollection();
                }
                return x__ShadingCollection;
            }
            set
            {
                x__ShadingCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for GapDepth values, same pattern as PerspectiveCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public GapDepthCollection GapDepthCollection
        {
            get
            {
                if (x__GapDepthCollection == null)
                {
                    x__GapDepthCollection = new GapDepthCollection();
                }
                return x__GapDepthCollection;
            }
            set
            {
                x__GapDepthCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for WallThickness values, same pattern as PerspectiveCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public WallThicknessCollection WallThicknessCollection
        {
            get
            {
                if (x__WallThicknessCollection == null)
                {
                    x__WallThicknessCollection = new WallThicknessCollection();
                }
                return x__WallThicknessCollection;
            }
            set
            {
                x__WallThicknessCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for DrawingStyle items, same pattern as EnabledCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DrawingStyleCollection DrawingStyleCollection
        {
            get
            {
                if (x__DrawingStyleCollection == null)
                {
                    x__DrawingStyleCollection = new DrawingStyleCollection();
                }
                return x__DrawingStyleCollection;
            }
            set
            {
                x__DrawingStyleCollection = value;
            }
        }

        /// <summary>
        /// Lazy accessor for Clustered values; items added must be bool values to match the field's
        /// Type = bool mapping.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ClusteredCollection ClusteredCollection
        {
            get
            {
                if (x__ClusteredCollection == null)
                {
                    x__ClusteredCollection = new ClusteredCollection();
                }
                return x__ClusteredCollection;
            }
            set
            {
                x__ClusteredCollection = value;
            }
        }

        #endregion
    }
}
