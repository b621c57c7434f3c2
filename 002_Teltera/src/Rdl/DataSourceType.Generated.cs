/*
 * Maps a data-source element: a Name attribute and collections of Transaction,
 * ConnectionProperties and DataSourceReference children. The XML serializer fills the public x__
 * fields. The XmlIgnore properties wrap them, so the same data is not serialized twice. Each
 * collection property creates its collection on first read, so it never returns null.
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
	[XmlType(TypeName = "DataSourceType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataSourceType
	{
		/// <summary>
		/// Unlike the data set's Name, this attribute is typed as a plain string rather than
		/// normalizedString.
		/// </summary>
		[XmlAttribute(AttributeName = "Name", DataType = "string")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string x__Name;
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// Each Transaction entry is a bool written as xs:boolean text, one qualified element per
		/// entry.
		/// </summary>
		[XmlElement(Type = typeof(bool), ElementName = "Transaction", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TransactionCollection x__TransactionCollection;
		[XmlElement(Type = typeof(ConnectionPropertiesType), ElementName = "ConnectionProperties", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public ConnectionPropertiesTypeCollection x__ConnectionPropertiesCollection;
		/// <summary>
		/// Without a Type argument the entry type comes from DataSourceReferenceCollection itself.
		/// </summary>
		[XmlElement(ElementName = "DataSourceReference", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataSourceReferenceCollection x__DataSourceReferenceCollection;
		/// <summary>
		/// Holds one child element that no mapped field matches.
		/// </summary>
		[XmlAnyElement()]
		public XmlElement Any;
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
		public TransactionCollection TransactionCollection
		{
			get
			{
				// First read stores a new empty collection in the field; later reads return that
				// same instance.
				if (x__TransactionCollection == null)
				{
					x__TransactionCollection = new TransactionCollection();
				}
				return x__TransactionCollection;
			}
			// Setting null is accepted; the next read replaces it with a new empty collection.
			set
			{
				x__TransactionCollection = value;
			}
		}
		[XmlIgnore()]
		public ConnectionPropertiesTypeCollection ConnectionPropertiesCollection
		{
			get
			{
				if (x__ConnectionPropertiesCollection == null)
				{
					x__ConnectionPropertiesCollection = new ConnectionPropertiesTypeCollection();
				}
				return x__ConnectionPropertiesCollection;
			}
			set
			{
				x__ConnectionPropertiesCollection = value;
			}
		}
		[XmlIgnore()]
		public DataSourceReferenceCollection DataSourceReferenceCollection
		{
			get
			{
				if (x__DataSourceReferenceCollection == null)
				{
					x__DataSourceReferenceCollection = new DataSourceReferenceCollection();
				}
				return x__DataSourceReferenceCollection;
			}
			set
			{
				x__DataSourceReferenceCollection = value;
			}
		}
	}
}
