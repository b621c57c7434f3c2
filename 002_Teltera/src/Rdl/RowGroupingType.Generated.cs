/*
 * Maps a row-grouping element: collections of Width strings, boolean FixedHeader flags,
 * DynamicRows entries and StaticRows entries. The XML serializer works on the public fields. Each
 * XmlIgnore property returns the matching field's collection and creates it on first read, so
 * callers never see null from a property. Unknown attributes go to AnyAttr, and an unmatched child
 * element goes to Any.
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
	[XmlType(TypeName = "RowGroupingType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class RowGroupingType
	{
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// Width entries are read and written as normalizedString values; no Type is given, so the
		/// entry type comes from WidthCollection.
		/// </summary>
		[XmlElement(ElementName = "Width", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public WidthCollection x__WidthCollection;
		/// <summary>
		/// Each FixedHeader entry is a bool serialized as xs:boolean text.
		/// </summary>
		[XmlElement(Type = typeof(bool), ElementName = "FixedHeader", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public FixedHeaderCollection x__FixedHeaderCollection;
		/// <summary>
		/// The element name DynamicRows maps to entries of type DynamicColumnsRowsType; the class
		/// name and element name differ, and ElementName decides what appears in the XML.
		/// </summary>
		[XmlElement(Type = typeof(DynamicColumnsRowsType), ElementName = "DynamicRows", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DynamicColumnsRowsTypeCollection x__DynamicRowsCollection;
		[XmlElement(Type = typeof(StaticRowsType), ElementName = "StaticRows", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StaticRowsTypeCollection x__StaticRowsCollection;
		/// <summary>
		/// Holds one child element that no mapped field matches.
		/// </summary>
		[XmlAnyElement()]
		public XmlElement Any;
		[XmlIgnore()]
		public WidthCollection WidthCollection
		{
			get
			{
				// First read stores a new empty collection; a later set to null is undone by the
				// next read.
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
		[XmlIgnore()]
		public FixedHeaderCollection FixedHeaderCollection
		{
			get
			{
				if (x__FixedHeaderCollection == null)
				{
					x__FixedHeaderCollection = new FixedHeaderCollection();
				}
				return x__FixedHeaderCollection;
			}
			set
			{
				x__FixedHeaderCollection = value;
			}
		}
		[XmlIgnore()]
		public DynamicColumnsRowsTypeCollection DynamicRowsCollection
		{
			get
			{
				if (x__DynamicRowsCollection == null)
				{
					x__DynamicRowsCollection = new DynamicColumnsRowsTypeCollection();
				}
				return x__DynamicRowsCollection;
			}
			set
			{
				x__DynamicRowsCollection = value;
			}
		}
		[XmlIgnore()]
		public StaticRowsTypeCollection StaticRowsCollection
		{
			get
			{
				if (x__StaticRowsCollection == null)
				{
					x__StaticRowsCollection = new StaticRowsTypeCollection();
				}
				return x__StaticRowsCollection;
			}
			set
			{
				x__StaticRowsCollection = value;
			}
		}
	}
}
