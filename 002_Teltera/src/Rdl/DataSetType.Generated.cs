/*
 * Maps a data-set definition: a Name attribute plus collections of Fields, Query, sensitivity
 * settings, Collation and Filters children. The public x__ fields carry the XmlAttribute and
 * XmlElement mappings and are what the XML serializer reads and writes. The matching properties
 * are marked XmlIgnore so the same data is not mapped twice. Name is a plain pass-through. Each
 * collection property creates its collection the first time it is read, so callers can add items
 * without checking for null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
namespace Rdl
{
	[Serializable]
	[XmlType(TypeName = "DataSetType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataSetType
	{
		/// <summary>
		/// Bound as an XML attribute of type normalizedString rather than as a child element; a
		/// null value leaves the attribute out on output.
		/// </summary>
		[XmlAttribute(AttributeName = "Name", DataType = "normalizedString")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string x__Name;
		/// <summary>
		/// Collects attributes on the element that no field maps, so they can be written back.
		/// </summary>
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// Type names the class for each Fields entry; each entry is written as a qualified Fields
		/// element directly under the data set, with no wrapper element.
		/// </summary>
		[XmlElement(Type = typeof(FieldsType), ElementName = "Fields", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public FieldsTypeCollection x__FieldsCollection;
		[XmlElement(Type = typeof(QueryType), ElementName = "Query", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public QueryTypeCollection x__QueryCollection;
		/// <summary>
		/// The four sensitivity collections follow the same pattern, each with its own item type
		/// named by Type.
		/// </summary>
		[XmlElement(Type = typeof(CaseSensitivity), ElementName = "CaseSensitivity", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public CaseSensitivityCollection x__CaseSensitivityCollection;
		/// <summary>
		/// Collation has no Type argument, so the serializer works out the entry type from
		/// CollationCollection.
		/// </summary>
		[XmlElement(ElementName = "Collation", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public CollationCollection x__CollationCollection;
		[XmlElement(Type = typeof(AccentSensitivity), ElementName = "AccentSensitivity", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public AccentSensitivityCollection x__AccentSensitivityCollection;
		[XmlElement(Type = typeof(KanatypeSensitivity), ElementName = "KanatypeSensitivity", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public KanatypeSensitivityCollection x__KanatypeSensitivityCollection;
		[XmlElement(Type = typeof(WidthSensitivity), ElementName = "WidthSensitivity", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public WidthSensitivityCollection x__WidthSensitivityCollection;
		[XmlElement(Type = typeof(FiltersType), ElementName = "Filters", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public FiltersTypeCollection x__FiltersCollection;
		/// <summary>
		/// Receives one child element that none of the mapped fields match.
		/// </summary>
		[XmlAnyElement()]
		public XmlElement Any;
		/// <summary>
		/// No lazy default here: Name returns whatever the field holds, including null.
		/// </summary>
		[XmlIgnore()]
		public string Name
		{
			get
			{
				return x__Name;
			}
			set
			{
				x__Name = value;
			}
		}
		[XmlIgnore()]
		public FieldsTypeCollection FieldsCollection
		{
			get
			{
				// The first read replaces a null field with an empty collection, so the getter
				// never returns null.
				if (x__FieldsCollection == null)
				{
					x__FieldsCollection = new FieldsTypeCollection();
				}
				return x__FieldsCollection;
			}
			// Assigning null is allowed and only lasts until the next read of the getter.
			set
			{
				x__FieldsCollection = value;
			}
		}
		[XmlIgnore()]
		public QueryTypeCollection QueryCollection
		{
			get
			{
				if (x__QueryCollection == null)
				{
					x__QueryCollection = new QueryTypeCollection();
				}
				return x__QueryCollection;
			}
			set
			{
				x__QueryCollection = value;
			}
		}
		[XmlIgnore()]
		public CaseSensitivityCollection CaseSensitivityCollection
		{
			get
			{
				if (x__CaseSensitivityCollection == null)
				{
					x__CaseSensitivityCollection = new CaseSensitivityCollection();
				}
				return x__CaseSensitivityCollection;
			}
			set
			{
				x__CaseSensitivityCollection = value;
			}
		}
		[XmlIgnore()]
		public CollationCollection CollationCollection
		{
			get
			{
				// Creating the collection on read means that even inspecting Count allocates it.
				if (x__CollationCollection == null)
				{
					x__CollationCollection = new CollationCollection();
				}
				return x__CollationCollection;
			}
			set
			{
				x__CollationCollection = value;
			}
		}
		[XmlIgnore()]
		public AccentSensitivityCollection AccentSensitivityCollection
		{
			get
			{
				if (x__AccentSensitivityCollection == null)
				{
					x__AccentSensitivityCollection = new AccentSensitivityCollection();
				}
				return x__AccentSensitivityCollection;
			}
			set
			{
				x__AccentSensitivityCollection = value;
			}
		}
		[XmlIgnore()]
		public KanatypeSensitivityCollection KanatypeSensitivityCollection
		{
			get
			{
				if (x__KanatypeSensitivityCollection == null)
				{
					x__KanatypeSensitivityCollection = new KanatypeSensitivityCollection();
				}
				return x__KanatypeSensitivityCollection;
			}
			set
			{
				x__KanatypeSensitivityCollection = value;
			}
		}
		[XmlIgnore()]
		public WidthSensitivityCollection WidthSensitivityCollection
		{
			get
			{
				if (x__WidthSensitivityCollection == null)
				{
					x__WidthSensitivityCollection = new WidthSensitivityCollection();
				}
				return x__WidthSensitivityCollection;
			}
			set
			{
				x__WidthSensitivityCollection = value;
			}
		}
		[XmlIgnore()]
		public FiltersTypeCollection FiltersCollection
		{
			get
			{
				if (x__FiltersCollection == null)
				{
					x__FiltersCollection = new FiltersTypeCollection();
				}
				return x__FiltersCollection;
			}
			set
			{
				x__FiltersCollection = value;
			}
		}
	}
}
