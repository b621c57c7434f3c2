/*
 * Maps a set of report-definition schema types onto classes that XmlSerializer reads and writes.
 * Each class keeps its XML content in public x__ fields that carry the element and attribute
 * mappings. Each field has a matching XmlIgnore property over the same object, and the getters for
 * collections create an empty one on first read so callers never get null. Unmapped attributes go
 * into AnyAttr and, in most classes, an unmapped child element into Any, so content the mappings
 * don't cover is not lost on a read. DataValuesType and QueryParametersType also act as lists,
 * forwarding enumeration, indexing, counting, adding and removal to their single inner collection.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Collections;
    
    
    /// <summary>
    /// The type name and namespace tie this class to its schema type. Every element member below
    /// repeats the same namespace with Qualified form, so child elements are only matched when they
    /// are in that namespace.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="EmbeddedImageType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class EmbeddedImageType {
        /// <summary>
        /// Mapped as an XML attribute rather than a child element, typed normalizedString in the
        /// schema. The serializer works on this field directly; the Name property below only
        /// forwards to it.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Name", DataType="normalizedString")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string x__Name;
        /// <summary>
        /// Receives every attribute on the element that no member maps, so those attributes are
        /// written back out on serialization instead of being dropped.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// XmlIgnore keeps the serializer from also treating this public property as content.
        /// Without it the same value would be emitted twice, once from the field as an attribute
        /// and once from the property as an element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string Name {
            get {
                return this.x__Name;
            }
            set {
                this.x__Name = value;
            }
        }

        /// <summary>
        /// XmlElement on a collection member makes each item its own MIMEType element directly
        /// under the image element, with no wrapper element. IsNullable false means a null field is
        /// omitted rather than written as an xsi:nil element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("MIMEType", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MIMETypeCollection x__MIMETypeCollection;
        
        /// <summary>
        /// When the field is null the getter creates an empty collection and stores it, so it never
        /// returns null and a plain read changes the object. Setting null is allowed; the next read
        /// replaces it with a fresh empty collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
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
        /// Mapped like MIMEType: each item in this collection is written as its own ImageData
        /// element, in collection order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ImageData", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ImageDataCollection x__ImageDataCollection;
        
        /// <summary>
        /// Same lazy pattern as MIMETypeCollection: code that adds images can call Add on this
        /// property without checking for null first.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ImageDataCollection ImageDataCollection {
            get {
                if ((this.x__ImageDataCollection == null)) {
                    this.x__ImageDataCollection = new ImageDataCollection();
                }
                return this.x__ImageDataCollection;
            }
            set {
                this.x__ImageDataCollection = value;
            }
        }

		/// <summary>
		/// Receives an unmapped child element. Unlike AnyAttr this is a single XmlElement, not an
		/// array.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;
    }
    
    /// <summary>
    /// Every child element of a data point is held as a collection, so each may appear zero or more
    /// times in what the serializer reads or writes. No member here checks how many items a
    /// collection holds.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DataPointType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataPointType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// The typeof argument names the item type the serializer maps to the DataValues element
        /// name. Each DataValuesType in the collection becomes one DataValues element, and its own
        /// DataValue children come from that object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(DataValuesType), ElementName="DataValues", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataValuesTypeCollection x__DataValuesCollection;
        
        /// <summary>
        /// Lazily created like the other collection getters, so chart code can append values
        /// without first assigning a collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataValuesTypeCollection DataValuesCollection {
            get {
                if ((this.x__DataValuesCollection == null)) {
                    this.x__DataValuesCollection = new DataValuesTypeCollection();
                }
                return this.x__DataValuesCollection;
            }
            set {
                this.x__DataValuesCollection = value;
            }
        }
        
        /// <summary>
        /// DataLabel items are mapped to DataLabelType; the same flattening applies, one DataLabel
        /// element per item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(DataLabelType), ElementName="DataLabel", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataLabelTypeCollection x__DataLabelCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public DataLabelTypeCollection DataLabelCollection {
            get {
                if ((this.x__DataLabelCollection == null)) {
                    this.x__DataLabelCollection = new DataLabelTypeCollection();
                }
                return this.x__DataLabelCollection;
            }
            set {
                this.x__DataLabelCollection = value;
            }
        }
        
        /// <summary>
        /// Each ActionType item becomes one Action element under the data point.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(ActionType), ElementName="Action", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ActionTypeCollection x__ActionCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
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
        /// Style items use StyleType, the same item type MinorGridLinesType maps for its Style
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(StyleType), ElementName="Style", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public StyleTypeCollection x__StyleCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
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
        /// Marker items map to MarkerType, one Marker element per item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(MarkerType), ElementName="Marker", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public MarkerTypeCollection x__MarkerCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public MarkerTypeCollection MarkerCollection {
            get {
                if ((this.x__MarkerCollection == null)) {
                    this.x__MarkerCollection = new MarkerTypeCollection();
                }
                return this.x__MarkerCollection;
            }
            set {
                this.x__MarkerCollection = value;
            }
        }
        
        /// <summary>
        /// No typeof is given here, so the serializer takes the item type from the collection's
        /// element type.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataElementName", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataElementNameCollection x__DataElementNameCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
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
        /// The item type shares its name with the element it maps, DataElementOutput; each item is
        /// written as one element of that name.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(DataElementOutput), ElementName="DataElementOutput", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataElementOutputCollection x__DataElementOutputCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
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
		/// Holds an unmapped child element of the data point, as in EmbeddedImageType.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;
    }
    
    /// <summary>
    /// Wraps one collection of DataValue items and exposes list members over it, so callers can
    /// treat a DataValues element as the list of its DataValue children. Unlike most classes here
    /// it has no Any member, only AnyAttr.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DataValuesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataValuesType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// The only element mapping in the class. Each DataValueType item becomes a DataValue
        /// element directly inside DataValues.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(DataValueType), ElementName="DataValue", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataValueTypeCollection x__DataValueCollection;
        
        /// <summary>
        /// DispId -4 is the COM dispatch id reserved for a new enumerator, so COM clients can
        /// iterate this object with For Each. The enumerator comes from the inner collection, which
        /// the getter creates if it is missing.
        /// </summary>
        [DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.DataValueCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Forwards to the inner collection's Add and returns whatever that call returns.
        /// </summary>
        public DataValueType Add(DataValueType obj)
        {
            return this.DataValueCollection.Add(obj);
        }

        /// <summary>
        /// Read-only indexer: replacing an item has to go through DataValueCollection. The range
        /// check is left to the inner collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataValueType this[int index]
        {
	        get
	        {
				return this.DataValueCollection[index];
	        }
        }
        
        /// <summary>
        /// On a fresh object this creates the empty inner collection and reports 0, rather than
        /// failing on a null field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public int Count
        {
	        get
	        {
				return this.DataValueCollection.Count;
	        }
        }
		/// <summary>
		/// Empties the inner collection but keeps the same collection object, so references
		/// obtained earlier see the change.
		/// </summary>
		public void Clear() {this.DataValueCollection.Clear();}
        /// <summary>
        /// Looks up the item by position, then removes it by value. If an equal item appears more
        /// than once, the first equal entry is removed, which may sit before index. An index out of
        /// range fails on the lookup before anything is removed. Returns the item that was read.
        /// </summary>
        public DataValueType Remove(int index) 
        {
            DataValueType obj = this.DataValueCollection[index];
			this.DataValueCollection.Remove(obj);
			return obj;
        }

		/// <summary>
		/// Calls Remove through an ArrayList reference, so the argument may be of any type.
		/// ArrayList.Remove takes out the first equal element and leaves the list unchanged when
		/// there is none.
		/// </summary>
		public void Remove(object obj) {((System.Collections.ArrayList)this.DataValueCollection).Remove(obj);}
        
        /// <summary>
        /// Backing accessor used by every list member above. Assigning a new collection here
        /// changes what all of them operate on.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataValueTypeCollection DataValueCollection {
            get {
                if ((this.x__DataValueCollection == null)) {
                    this.x__DataValueCollection = new DataValueTypeCollection();
                }
                return this.x__DataValueCollection;
            }
            set {
                this.x__DataValueCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Grid-line settings: a set of flags and a set of styles, each kept as a repeatable element
    /// collection.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="MinorGridLinesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class MinorGridLinesType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// Items are mapped as xs:boolean, so each bool in the collection is written as its own
        /// ShowGridLines element with the text true or false. On read, the element text is parsed
        /// back into a bool.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(bool), ElementName="ShowGridLines", DataType="boolean", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ShowGridLinesCollection x__ShowGridLinesCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public ShowGridLinesCollection ShowGridLinesCollection {
            get {
                if ((this.x__ShowGridLinesCollection == null)) {
                    this.x__ShowGridLinesCollection = new ShowGridLinesCollection();
                }
                return this.x__ShowGridLinesCollection;
            }
            set {
                this.x__ShowGridLinesCollection = value;
            }
        }
        
        /// <summary>
        /// Each StyleType item becomes one Style element under the grid-lines element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(StyleType), ElementName="Style", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public StyleTypeCollection x__StyleCollection;
        
        /// <summary>
        /// Lazily created like the other collection getters.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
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
		/// Holds an unmapped child element of the grid-lines element.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;
    }
    
    /// <summary>
    /// Holds the grouping, sorting and label parts of a series, each as a collection of repeatable
    /// elements.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DynamicSeriesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DynamicSeriesType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// Each GroupingType item becomes one Grouping element under the series element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(GroupingType), ElementName="Grouping", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public GroupingTypeCollection x__GroupingCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public GroupingTypeCollection GroupingCollection {
            get {
                if ((this.x__GroupingCollection == null)) {
                    this.x__GroupingCollection = new GroupingTypeCollection();
                }
                return this.x__GroupingCollection;
            }
            set {
                this.x__GroupingCollection = value;
            }
        }
        
        /// <summary>
        /// Each SortingType item becomes one Sorting element, written after the Grouping elements
        /// because fields are serialized in declaration order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(SortingType), ElementName="Sorting", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SortingTypeCollection x__SortingCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public SortingTypeCollection SortingCollection {
            get {
                if ((this.x__SortingCollection == null)) {
                    this.x__SortingCollection = new SortingTypeCollection();
                }
                return this.x__SortingCollection;
            }
            set {
                this.x__SortingCollection = value;
            }
        }
        
        /// <summary>
        /// As with DataElementName, no typeof is given, so the item type comes from
        /// LabelCollection's element type.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Label", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public LabelCollection x__LabelCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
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
		/// Holds an unmapped child element of the series element.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;
    }
    
    /// <summary>
    /// Same list-wrapper shape as DataValuesType, here over QueryParameter items. It has AnyAttr
    /// but no Any member.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="QueryParametersType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class QueryParametersType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// Each QueryParameterType item becomes a QueryParameter element directly inside
        /// QueryParameters.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(QueryParameterType), ElementName="QueryParameter", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public QueryParameterTypeCollection x__QueryParameterCollection;
        
        /// <summary>
        /// DispId -4 marks this as the COM new-enumerator member; it iterates the inner collection,
        /// creating it first if needed.
        /// </summary>
        [DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.QueryParameterCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Forwards to the inner collection's Add; the returned value is whatever that Add returns.
        /// </summary>
        public QueryParameterType Add(QueryParameterType obj)
        {
            return this.QueryParameterCollection.Add(obj);
        }

        /// <summary>
        /// Read-only by index. Writes go through QueryParameterCollection, and range errors come
        /// from that collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public QueryParameterType this[int index]
        {
	        get
	        {
				return this.QueryParameterCollection[index];
	        }
        }
        
        /// <summary>
        /// Reports 0 on a fresh object, creating the inner collection as a side effect.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public int Count
        {
	        get
	        {
				return this.QueryParameterCollection.Count;
	        }
        }
		/// <summary>
		/// Clears in place, keeping the same collection object.
		/// </summary>
		public void Clear() {this.QueryParameterCollection.Clear();}
        /// <summary>
        /// Reads by position, then removes by value, so with duplicate equal items the first match
        /// is removed rather than necessarily the one at index. A bad index fails before any
        /// change.
        /// </summary>
        public QueryParameterType Remove(int index) 
        {
            QueryParameterType obj = this.QueryParameterCollection[index];
			this.QueryParameterCollection.Remove(obj);
			return obj;
        }

		/// <summary>
		/// The ArrayList cast lets any object be passed. A value not in the list leaves it
		/// unchanged.
		/// </summary>
		public void Remove(object obj) {((System.Collections.ArrayList)this.QueryParameterCollection).Remove(obj);}
        
        /// <summary>
        /// Shared backing accessor for all list members of this class.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public QueryParameterTypeCollection QueryParameterCollection {
            get {
                if ((this.x__QueryParameterCollection == null)) {
                    this.x__QueryParameterCollection = new QueryParameterTypeCollection();
                }
                return this.x__QueryParameterCollection;
            }
            set {
                this.x__QueryParameterCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Connection settings for a data source: provider, connect string, integrated-security flag
    /// and prompt, each kept as a repeatable element collection.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ConnectionPropertiesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ConnectionPropertiesType {
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// Element name DataProvider with no typeof, so the item type is taken from
        /// DataProviderCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataProvider", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataProviderCollection x__DataProviderCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public DataProviderCollection DataProviderCollection {
            get {
                if ((this.x__DataProviderCollection == null)) {
                    this.x__DataProviderCollection = new DataProviderCollection();
                }
                return this.x__DataProviderCollection;
            }
            set {
                this.x__DataProviderCollection = value;
            }
        }
        
        /// <summary>
        /// Each item is written as its own ConnectString element, in collection order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ConnectString", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ConnectStringCollection x__ConnectStringCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public ConnectStringCollection ConnectStringCollection {
            get {
                if ((this.x__ConnectStringCollection == null)) {
                    this.x__ConnectStringCollection = new ConnectStringCollection();
                }
                return this.x__ConnectStringCollection;
            }
            set {
                this.x__ConnectStringCollection = value;
            }
        }
        
        /// <summary>
        /// Each bool item is written as an IntegratedSecurity element in xs:boolean form, the same
        /// mapping ShowGridLines uses.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(bool), ElementName="IntegratedSecurity", DataType="boolean", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IntegratedSecurityCollection x__IntegratedSecurityCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public IntegratedSecurityCollection IntegratedSecurityCollection {
            get {
                if ((this.x__IntegratedSecurityCollection == null)) {
                    this.x__IntegratedSecurityCollection = new IntegratedSecurityCollection();
                }
                return this.x__IntegratedSecurityCollection;
            }
            set {
                this.x__IntegratedSecurityCollection = value;
            }
        }
        
        /// <summary>
        /// Each item becomes one Prompt element; no typeof is given, so the item type comes from
        /// PromptCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Prompt", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public PromptCollection x__PromptCollection;
        
        /// <summary>
        /// Lazily created like the other collection getters, so reading it never yields null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public PromptCollection PromptCollection {
            get {
                if ((this.x__PromptCollection == null)) {
                    this.x__PromptCollection = new PromptCollection();
                }
                return this.x__PromptCollection;
            }
            set {
                this.x__PromptCollection = value;
            }
        }

		/// <summary>
		/// Holds an unmapped child element of the connection-properties element.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;
    }
}
