using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Rdl
{
	/// <summary>
	/// Defines how to group data.
	/// </summary>
	/// <remarks>
	/// Contains a collection of <see cref="Rdl.GroupingType"/> objects,
	/// a collection of <see cref="Rdl.SortingType"/> objects,
	/// a collection of <see cref="Rdl.CustomPropertiesType"/> objects,
	/// a collection of bool values.
	/// </remarks>
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[XmlType(TypeName="DataGroupingType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	public class DataGroupingType
	{
		/// <summary>
		/// Attributes that map to no member are kept here on read and written back on write, so
		/// unknown markup survives a round trip. Null means there are none.
		/// </summary>
		[XmlAnyAttribute()] public XmlAttribute[] AnyAttr;

		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(Type=typeof(Boolean), ElementName="Static", IsNullable=false, Form=XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StaticCollection x__StaticCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public StaticCollection StaticCollection
		{
			// Reading the property never returns null. It creates and stores an empty collection
			// on first use, so callers can add items without checking. The serializer works on the
			// x__ field directly, so a collection that is never touched stays null.
			get {if (x__StaticCollection == null) {x__StaticCollection = new StaticCollection();} return x__StaticCollection;}
			// Null is accepted here. The next read then replaces it with a new empty collection,
			// so reading after clearing this way still gives an empty list rather than null.
			set {x__StaticCollection = value;}
		}


		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(Type=typeof(GroupingType), ElementName="Grouping", IsNullable=false, Form=XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public GroupingTypeCollection x__GroupingCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public GroupingTypeCollection GroupingCollection
		{
			// Same lazy rule as the other lists. Each item becomes one Grouping element, in list
			// order.
			get {if (x__GroupingCollection == null) {x__GroupingCollection = new GroupingTypeCollection();} return x__GroupingCollection;}
			// Assigning a collection shares that instance rather than copying it, so later changes
			// made through the caller's reference show up here.
			set {x__GroupingCollection = value;}
		}


		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(Type=typeof(SortingType), ElementName="Sorting", IsNullable=false, Form=XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public SortingTypeCollection x__SortingCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public SortingTypeCollection SortingCollection
		{
			// Sorting items are written as Sorting elements after the Grouping elements. The order
			// follows member order, not insertion time across lists.
			get {if (x__SortingCollection == null) {x__SortingCollection = new SortingTypeCollection();} return x__SortingCollection;}
			set {x__SortingCollection = value;}
		}


		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(Type=typeof(Boolean), ElementName="Subtotal", IsNullable=false, Form=XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public SubtotalCollection x__SubtotalCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public SubtotalCollection SubtotalCollection
		{
			// Items are typed as Boolean with the schema type "boolean", so they serialize as true
			// or false.
			get {if (x__SubtotalCollection == null) {x__SubtotalCollection = new SubtotalCollection();} return x__SubtotalCollection;}
			set {x__SubtotalCollection = value;}
		}


		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(Type=typeof(CustomPropertiesType), ElementName="CustomProperties", IsNullable=false, Form=XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public CustomPropertiesTypeCollection x__CustomPropertiesCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public CustomPropertiesTypeCollection CustomPropertiesCollection
		{
			// Lazy creation as above. An empty collection and a null field both produce no
			// CustomProperties elements.
			get {if (x__CustomPropertiesCollection == null) {x__CustomPropertiesCollection = new CustomPropertiesTypeCollection();} return x__CustomPropertiesCollection;}
			set {x__CustomPropertiesCollection = value;}
		}


		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(Type=typeof(DataGroupingsType), ElementName="DataGroupings", IsNullable=false, Form=XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataGroupingsTypeCollection x__DataGroupingsCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public DataGroupingsTypeCollection DataGroupingsCollection
		{
			// Nested DataGroupings elements allow grouping to recurse to any depth; each child is
			// again a DataGroupingsType.
			get {if (x__DataGroupingsCollection == null) {x__DataGroupingsCollection = new DataGroupingsTypeCollection();} return x__DataGroupingsCollection;}
			set {x__DataGroupingsCollection = value;}
		}

		/// <summary>
		/// Use this property to create custom XML elements of any namespace.
		/// </summary>
		[XmlAnyElement()] public XmlElement Any;
	}
}
