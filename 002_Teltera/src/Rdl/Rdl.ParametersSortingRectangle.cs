/*
 * Maps part of the 2005 report definition schema to classes that System.Xml.Serialization reads
 * and writes: parameter value and series grouping lists, sort settings, custom properties and
 * rectangle report items. Each schema child is stored in a public field whose name starts with x__
 * and which carries the XML attributes. A matching property marked XmlIgnore gives code access to
 * it, so each element is serialized once, through the field. Each collection-returning property
 * creates an empty collection on first read, so callers can add items without a null check.
 * Disabling warning 1591 stops the compiler asking for doc comments on these public members.
 */
#pragma warning disable 1591

namespace Rdl {
    /// <summary>
    /// Wraps a list of ParameterValue elements and passes enumeration, indexing, counting, adding,
    /// clearing and removal to ParameterValueCollection. No member here touches
    /// x__ParameterValueCollection directly, so each call goes through the lazy getter and works
    /// even on an instance the serializer filled with no ParameterValue elements at all.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ParameterValuesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ParameterValuesType {
        /// <summary>
        /// Holds any attributes on the element that no member maps. Keeping them here lets a
        /// document read and then written again carry those attributes through unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// This field, not the ParameterValueCollection property, is what the serializer binds.
        /// Each qualified ParameterValue child in the report definition namespace becomes one
        /// ParameterValueType item in it. IsNullable=false means a null entry is not written as an
        /// xsi:nil element. EditorBrowsable Advanced hides the field from code completion under
        /// default editor settings, which pushes callers toward the property.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(ParameterValueType), ElementName="ParameterValue", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ParameterValueTypeCollection x__ParameterValueCollection;

        /// <summary>
        /// DispId -4 is the COM identifier for a new-enumerator member, so COM clients can run a
        /// for-each loop over this object. The enumerator comes from the underlying collection, so
        /// it follows that collection's rules if items change during the loop.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
                return ParameterValueCollection.GetEnumerator();
        }

        /// <summary>
        /// Returns whatever the collection's Add returns, so callers can chain on the added item.
        /// An instance with no list yet gets an empty one first.
        /// </summary>
        public ParameterValueType Add(ParameterValueType obj)
        {
                return ParameterValueCollection.Add(obj);
        }

        /// <summary>
        /// XmlIgnore keeps the serializer from treating this indexer as data. The underlying
        /// collection's indexer decides what happens for an index outside 0 to Count - 1.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ParameterValueType this[int index]
        {
                get{return ParameterValueCollection[index];}
        }

        /// <summary>
        /// Reading Count on a new instance returns 0. It also leaves an empty collection in
        /// x__ParameterValueCollection as a side effect of the lazy getter.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public int Count
        {
                get{return ParameterValueCollection.Count;}
        }

        /// <summary>
        /// Empties the existing collection rather than replacing it. Any reference a caller already
        /// holds from ParameterValueCollection sees the change.
        /// </summary>
        public void Clear()
        {
                ParameterValueCollection.Clear();
        }

        /// <summary>
        /// Removes by position and hands back the removed item. The item is read first and then
        /// removed by reference, because the collection's Remove is given an object, not an index.
        /// </summary>
        public ParameterValueType Remove(int index)
        {
                // This read runs before any change. An index outside range therefore fails here
                // and leaves the collection untouched.
                ParameterValueType objectToRemove = ParameterValueCollection[index];
                // Removal goes by object, so the underlying collection chooses which entry goes
                // when the same instance appears more than once.
                ParameterValueCollection.Remove(objectToRemove);
                return objectToRemove;
        }

        /// <summary>
        /// Gives no result, so the caller cannot tell from this method whether obj was present.
        /// </summary>
        public void Remove(object obj)
        {
                ParameterValueCollection.Remove(obj);

        }


        /// <summary>
        /// The getter never returns null. If x__ParameterValueCollection is null, because the XML
        /// had no ParameterValue elements or a caller set null, a new empty collection is created
        /// and stored in the field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ParameterValueTypeCollection ParameterValueCollection
        {
            get
            {
                // Because the new collection is stored in the field, later reads return the same
                // instance. Additions made through one reference are therefore seen by the
                // serializer.
                if ((this.x__ParameterValueCollection == null))
                {
                    this.x__ParameterValueCollection = new ParameterValueTypeCollection();
                }
                return this.x__ParameterValueCollection;
            }
            // Setting null is allowed. The next get replaces it with a fresh empty collection, so
            // setting null works as a reset.
            set
            {
                this.x__ParameterValueCollection = value;
            }
        }
    }

    /// <summary>
    /// Same delegating list wrapper as ParameterValuesType, here over SeriesGrouping elements.
    /// Every list operation goes through the lazy SeriesGroupingCollection property.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SeriesGroupingsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SeriesGroupingsType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// Serialized storage for the SeriesGrouping children. Each qualified SeriesGrouping
        /// element in the report definition namespace becomes one SeriesGroupingType.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(SeriesGroupingType), ElementName="SeriesGrouping", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SeriesGroupingTypeCollection x__SeriesGroupingCollection;

        /// <summary>
        /// The COM new-enumerator identifier, -4, lets COM clients loop over the series groupings.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
                return SeriesGroupingCollection.GetEnumerator();
        }

        public SeriesGroupingType Add(SeriesGroupingType obj)
        {
                return SeriesGroupingCollection.Add(obj);
        }

        [System.Xml.Serialization.XmlIgnore()]
        public SeriesGroupingType this[int index]
        {
                get{return SeriesGroupingCollection[index];}
        }

        [System.Xml.Serialization.XmlIgnore()]
        public int Count
        {
                get{return SeriesGroupingCollection.Count;}
        }

        public void Clear()
        {
                SeriesGroupingCollection.Clear();
        }

        /// <summary>
        /// Reads the item at index before removing it by reference. A bad index fails before any
        /// change is made, and the removed grouping is returned.
        /// </summary>
        public SeriesGroupingType Remove(int index)
        {
                SeriesGroupingType objectToRemove = SeriesGroupingCollection[index];
                SeriesGroupingCollection.Remove(objectToRemove);
                return objectToRemove;
        }

        public void Remove(object obj)
        {
                SeriesGroupingCollection.Remove(obj);

        }


        /// <summary>
        /// Creates and stores an empty SeriesGroupingTypeCollection on first read. Assigning null
        /// here only resets the list until the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public SeriesGroupingTypeCollection SeriesGroupingCollection
        {
            get
            {
                if ((this.x__SeriesGroupingCollection == null))
                {
                    this.x__SeriesGroupingCollection = new SeriesGroupingTypeCollection();
                }
                return this.x__SeriesGroupingCollection;
            }
            set
            {
                this.x__SeriesGroupingCollection = value;
            }
        }
    }

    /// <summary>
    /// Holds sort settings as two independent lists, SortExpression values and Direction values.
    /// Nothing in this class checks that the two lists have the same length or pairs their entries.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SortByType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SortByType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// Serialized storage for the SortExpression children. No Type is given in the attribute,
        /// so the serializer works out the item type from the collection itself.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="SortExpression", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SortExpressionCollection x__SortExpressionCollection;
        /// <summary>
        /// Type=typeof(Direction) tells the serializer that each Direction child maps to the
        /// Direction type.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Direction), ElementName="Direction", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DirectionCollection x__DirectionCollection;
        /// <summary>
        /// Takes a child element that matches no named field. As a single XmlElement rather than an
        /// array, it holds one such element.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// Lazy access to the sort expressions. A SortByType read from XML without SortExpression
        /// children still returns an empty collection here, not null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public SortExpressionCollection SortExpressionCollection
        {
            get
            {
                if ((this.x__SortExpressionCollection == null))
                {
                    this.x__SortExpressionCollection = new SortExpressionCollection();
                }
                return this.x__SortExpressionCollection;
            }
            set
            {
                this.x__SortExpressionCollection = value;
            }
        }


        /// <summary>
        /// Lazy access to the directions. It is independent of SortExpressionCollection, so adding
        /// to one does not change the other.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DirectionCollection DirectionCollection
        {
            get
            {
                if ((this.x__DirectionCollection == null))
                {
                    this.x__DirectionCollection = new DirectionCollection();
                }
                return this.x__DirectionCollection;
            }
            set
            {
                this.x__DirectionCollection = value;
            }
        }

    }

    /// <summary>
    /// Holds a custom property as separate Name and Value collections. The class does not limit
    /// either list to one entry or keep their counts in step.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="CustomPropertyType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class CustomPropertyType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// Serialized storage for the Name children, qualified in the report definition namespace.
        /// A Name element in another namespace does not bind here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Name", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NameCollection x__NameCollection;
        /// <summary>
        /// Serialized storage for the Value children. It is filled independently of
        /// x__NameCollection, in whatever order the XML supplies them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Value", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ValueCollection x__ValueCollection;
        /// <summary>
        /// Catches an element that matches neither Name nor Value, so it is not silently dropped
        /// when read and can be written back.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        [System.Xml.Serialization.XmlIgnore()]
        public NameCollection NameCollection
        {
            get
            {
                if ((this.x__NameCollection == null))
                {
                    this.x__NameCollection = new NameCollection();
                }
                return this.x__NameCollection;
            }
            set
            {
                this.x__NameCollection = value;
            }
        }


        [System.Xml.Serialization.XmlIgnore()]
        public ValueCollection ValueCollection
        {
            get
            {
                if ((this.x__ValueCollection == null))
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

    }

    /// <summary>
    /// Represents a rectangle report item. Each possible child element, from Style to
    /// DataElementOutput, is kept in its own collection field, and the item's name is kept as an
    /// XML attribute. Apart from Name, every member follows one pattern: a field the serializer
    /// binds and an XmlIgnore property that creates an empty collection on first read.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="RectangleType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class RectangleType {
        /// <summary>
        /// Maps the Name XML attribute rather than an element. DataType normalizedString tells the
        /// serializer to treat the value as xs:normalizedString, the string type that is not meant
        /// to hold tabs or line breaks.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Name", DataType="normalizedString")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string x__Name;
        /// <summary>
        /// Keeps attributes other than Name that appear on the rectangle element, so they survive a
        /// read and write cycle.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// Type=typeof(StyleType) binds each Style child to a StyleType item. The attributes on the
        /// fields below follow the same shape, changing only the element name, the item type and
        /// sometimes the DataType.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(StyleType), ElementName="Style", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StyleTypeCollection x__StyleCollection;
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(ActionType), ElementName="Action", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ActionTypeCollection x__ActionCollection;
        /// <summary>
        /// The Top, Left, Height and Width children are each read as normalizedString text into
        /// their own collection. The serializer does not parse the text into numbers or units.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Top", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TopCollection x__TopCollection;
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Left", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LeftCollection x__LeftCollection;
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Height", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HeightCollection x__HeightCollection;
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Width", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public WidthCollection x__WidthCollection;
        /// <summary>
        /// ZIndex children are read as xs:int values into ZIndexCollection. A child whose text is
        /// not a valid integer makes deserialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(int), ElementName="ZIndex", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="int", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ZIndexCollection x__ZIndexCollection;
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(VisibilityType), ElementName="Visibility", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public VisibilityTypeCollection x__VisibilityCollection;
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ToolTip", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ToolTipCollection x__ToolTipCollection;
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Label", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LabelCollection x__LabelCollection;
        [System.Xml.Serialization.XmlElementAttribute(ElementName="LinkToChild", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LinkToChildCollection x__LinkToChildCollection;
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Bookmark", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BookmarkCollection x__BookmarkCollection;
        [System.Xml.Serialization.XmlElementAttribute(ElementName="RepeatWith", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RepeatWithCollection x__RepeatWithCollection;
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(CustomPropertiesType), ElementName="CustomProperties", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CustomPropertiesTypeCollection x__CustomPropertiesCollection;
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(ReportItemsType), ElementName="ReportItems", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ReportItemsTypeCollection x__ReportItemsCollection;
        /// <summary>
        /// PageBreakAtStart and PageBreakAtEnd are read as xs:boolean. The serializer accepts true,
        /// false, 1 and 0 for these.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(bool), ElementName="PageBreakAtStart", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PageBreakAtStartCollection x__PageBreakAtStartCollection;
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(bool), ElementName="PageBreakAtEnd", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PageBreakAtEndCollection x__PageBreakAtEndCollection;
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DataElementName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementNameCollection x__DataElementNameCollection;
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(DataElementOutput), ElementName="DataElementOutput", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementOutputCollection x__DataElementOutputCollection;
        /// <summary>
        /// Catches an unrecognised child element of the rectangle, including a known element name
        /// in a different namespace.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// A plain pass-through to x__Name, with no lazy creation. Unlike the collection
        /// properties, it returns null when the XML has no Name attribute.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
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


        /// <summary>
        /// Creates and stores an empty StyleTypeCollection on first read, so code can add styles to
        /// a rectangle that had none in the XML. Each collection property below works the same way,
        /// differing only in its field and collection type.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public StyleTypeCollection StyleCollection
        {
            get
            {
                if ((this.x__StyleCollection == null))
                {
                    this.x__StyleCollection = new StyleTypeCollection();
                }
                return this.x__StyleCollection;
            }
            set
            {
                this.x__StyleCollection = value;
            }
        }


        [System.Xml.Serialization.XmlIgnore()]
        public ActionTypeCollection ActionCollection
        {
            get
            {
                if ((this.x__ActionCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public TopCollection TopCollection
        {
            get
            {
                if ((this.x__TopCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public LeftCollection LeftCollection
        {
            get
            {
                if ((this.x__LeftCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public HeightCollection HeightCollection
        {
            get
            {
                if ((this.x__HeightCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public WidthCollection WidthCollection
        {
            get
            {
                if ((this.x__WidthCollection == null))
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


        /// <summary>
        /// Returns the ZIndex values as a collection. Code that expects a single z-order value has
        /// to decide itself which entry to use when there are zero or several.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ZIndexCollection ZIndexCollection
        {
            get
            {
                if ((this.x__ZIndexCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public VisibilityTypeCollection VisibilityCollection
        {
            get
            {
                if ((this.x__VisibilityCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public ToolTipCollection ToolTipCollection
        {
            get
            {
                if ((this.x__ToolTipCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public LabelCollection LabelCollection
        {
            get
            {
                if ((this.x__LabelCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public LinkToChildCollection LinkToChildCollection
        {
            get
            {
                if ((this.x__LinkToChildCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public BookmarkCollection BookmarkCollection
        {
            get
            {
                if ((this.x__BookmarkCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public RepeatWithCollection RepeatWithCollection
        {
            get
            {
                if ((this.x__RepeatWithCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public CustomPropertiesTypeCollection CustomPropertiesCollection
        {
            get
            {
                if ((this.x__CustomPropertiesCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public ReportItemsTypeCollection ReportItemsCollection
        {
            get
            {
                if ((this.x__ReportItemsCollection == null))
                {
                    this.x__ReportItemsCollection = new ReportItemsTypeCollection();
                }
                return this.x__ReportItemsCollection;
            }
            set
            {
                this.x__ReportItemsCollection = value;
            }
        }


        /// <summary>
        /// Reading this property on a rectangle with no PageBreakAtStart element leaves an empty
        /// collection in the field. Writing that rectangle back out still adds no PageBreakAtStart
        /// element, because an empty collection produces no children.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public PageBreakAtStartCollection PageBreakAtStartCollection
        {
            get
            {
                if ((this.x__PageBreakAtStartCollection == null))
                {
                    this.x__PageBreakAtStartCollection = new PageBreakAtStartCollection();
                }
                return this.x__PageBreakAtStartCollection;
            }
            set
            {
                this.x__PageBreakAtStartCollection = value;
            }
        }


        [System.Xml.Serialization.XmlIgnore()]
        public PageBreakAtEndCollection PageBreakAtEndCollection
        {
            get
            {
                if ((this.x__PageBreakAtEndCollection == null))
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


        [System.Xml.Serialization.XmlIgnore()]
        public DataElementNameCollection DataElementNameCollection
        {
            get
            {
                if ((this.x__DataElementNameCollection == null))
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


        /// <summary>
        /// This is the last lazy collection property of the rectangle. A null set here is replaced
        /// by an empty DataElementOutputCollection on the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataElementOutputCollection DataElementOutputCollection
        {
            get
            {
                if ((this.x__DataElementOutputCollection == null))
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
    }
}
#pragma warning restore 1591
