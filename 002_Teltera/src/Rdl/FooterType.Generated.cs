/*
 * Maps a footer element: a collection of TableRows children and a collection of boolean
 * RepeatOnNewPage values. Both collections sit in public fields that the XML serializer reads and
 * writes. XmlIgnore properties expose them and create each collection the first time it is read.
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
	[XmlType(TypeName = "FooterType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class FooterType
	{
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// Each TableRows entry is written as a qualified TableRows element directly under the
		/// footer.
		/// </summary>
		[XmlElement(Type = typeof(TableRowsType), ElementName = "TableRows", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TableRowsTypeCollection x__TableRowsCollection;
		/// <summary>
		/// Entries are bools written as xs:boolean text, one element each.
		/// </summary>
		[XmlElement(Type = typeof(bool), ElementName = "RepeatOnNewPage", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public RepeatOnNewPageCollection x__RepeatOnNewPageCollection;
		/// <summary>
		/// Holds one child element that no mapped field matches.
		/// </summary>
		[XmlAnyElement()]
		public XmlElement Any;
		[XmlIgnore()]
		public TableRowsTypeCollection TableRowsCollection
		{
			get
			{
				// The property never returns null; a missing collection is created and stored
				// here.
				if (x__TableRowsCollection == null)
				{
					x__TableRowsCollection = new TableRowsTypeCollection();
				}
				return x__TableRowsCollection;
			}
			set
			{
				x__TableRowsCollection = value;
			}
		}
		[XmlIgnore()]
		public RepeatOnNewPageCollection RepeatOnNewPageCollection
		{
			get
			{
				if (x__RepeatOnNewPageCollection == null)
				{
					x__RepeatOnNewPageCollection = new RepeatOnNewPageCollection();
				}
				return x__RepeatOnNewPageCollection;
			}
			set
			{
				x__RepeatOnNewPageCollection = value;
			}
		}
	}
}
