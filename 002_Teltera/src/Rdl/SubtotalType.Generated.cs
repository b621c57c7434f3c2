/*
 * Maps a subtotal element: collections of ReportItems, Style, Position, DataElementName and
 * DataElementOutput children, plus catch-alls for unknown attributes and elements. As in the other
 * mapped classes, the XML serializer works on the public x__ fields. The XmlIgnore properties give
 * typed access and create each collection the first time it is read. Assigning null through a
 * setter lasts only until the next read, which puts a fresh empty collection in its place.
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
	[XmlType(TypeName = "SubtotalType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class SubtotalType
	{
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// Each ReportItemsType entry is written as a qualified ReportItems element directly under
		/// the subtotal.
		/// </summary>
		[XmlElement(Type = typeof(ReportItemsType), ElementName = "ReportItems", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public ReportItemsTypeCollection x__ReportItemsCollection;
		/// <summary>
		/// Style entries use StyleType, named explicitly through Type.
		/// </summary>
		[XmlElement(Type = typeof(StyleType), ElementName = "Style", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StyleTypeCollection x__StyleCollection;
		/// <summary>
		/// Position entries are of the Position type given in Type; how a value is written depends
		/// on that type.
		/// </summary>
		[XmlElement(Type = typeof(Position), ElementName = "Position", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public PositionCollection x__PositionCollection;
		/// <summary>
		/// No Type is given, so the entry type comes from DataElementNameCollection.
		/// </summary>
		[XmlElement(ElementName = "DataElementName", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataElementNameCollection x__DataElementNameCollection;
		/// <summary>
		/// DataElementOutput entries use the DataElementOutput type named in Type.
		/// </summary>
		[XmlElement(Type = typeof(DataElementOutput), ElementName = "DataElementOutput", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataElementOutputCollection x__DataElementOutputCollection;
		/// <summary>
		/// Holds one child element that no mapped field matches.
		/// </summary>
		[XmlAnyElement()]
		public XmlElement Any;
		[XmlIgnore()]
		public ReportItemsTypeCollection ReportItemsCollection
		{
			get
			{
				// Creating the collection on read lets callers add report items without first
				// checking for null.
				if (x__ReportItemsCollection == null)
				{
					x__ReportItemsCollection = new ReportItemsTypeCollection();
				}
				return x__ReportItemsCollection;
			}
			// Replacing the collection swaps the whole list; any earlier reference to the old one
			// is no longer used here.
			set
			{
				x__ReportItemsCollection = value;
			}
		}
		[XmlIgnore()]
		public StyleTypeCollection StyleCollection
		{
			get
			{
				if (x__StyleCollection == null)
				{
					x__StyleCollection = new StyleTypeCollection();
				}
				return x__StyleCollection;
			}
			set
			{
				x__StyleCollection = value;
			}
		}
		[XmlIgnore()]
		public PositionCollection PositionCollection
		{
			get
			{
				// The same lazy pattern holds for every collection property in this class.
				if (x__PositionCollection == null)
				{
					x__PositionCollection = new PositionCollection();
				}
				return x__PositionCollection;
			}
			set
			{
				x__PositionCollection = value;
			}
		}
		[XmlIgnore()]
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
		[XmlIgnore()]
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
	}
}
