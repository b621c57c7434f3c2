/*
 * Maps an RDL query element to and from XML through XmlSerializer. The data source name, command
 * type, command text, query parameters and timeout are each held as a collection of repeated child
 * elements. The serializer works on the public x__ fields, and the XmlIgnore properties expose the
 * same objects. Those properties create an empty collection on first read, so callers can add
 * items without checking for null. Attributes and elements outside these members are kept in
 * AnyAttr and Any.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
namespace Rdl {
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "QueryType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[System.Serializable()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class QueryType {
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// DataSourceName gives no Type, so its item type and XML form come from the collection
		/// class.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "DataSourceName", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public DataSourceNameCollection x__DataSourceNameCollection;
		[XmlIgnore()]
		public DataSourceNameCollection DataSourceNameCollection {
			get {
				if ((this.x__DataSourceNameCollection == null)) {
					this.x__DataSourceNameCollection = new DataSourceNameCollection();
				}
				return this.x__DataSourceNameCollection;
			}
			set {
				this.x__DataSourceNameCollection = value;
			}
		}
		/// <summary>
		/// CommandType items are of the CommandType type, so the element content is mapped through
		/// that type rather than kept as free text.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(CommandType), ElementName = "CommandType", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public CommandTypeCollection x__CommandTypeCollection;
		[XmlIgnore()]
		public CommandTypeCollection CommandTypeCollection {
			get {
				if ((this.x__CommandTypeCollection == null)) {
					this.x__CommandTypeCollection = new CommandTypeCollection();
				}
				return this.x__CommandTypeCollection;
			}
			set {
				this.x__CommandTypeCollection = value;
			}
		}
		/// <summary>
		/// Command text is carried as given. Nothing here inspects or changes it.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "CommandText", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public CommandTextCollection x__CommandTextCollection;
		[XmlIgnore()]
		public CommandTextCollection CommandTextCollection {
			get {
				if ((this.x__CommandTextCollection == null)) {
					this.x__CommandTextCollection = new CommandTextCollection();
				}
				return this.x__CommandTextCollection;
			}
			set {
				this.x__CommandTextCollection = value;
			}
		}
		/// <summary>
		/// Each QueryParameters element becomes one QueryParametersType item.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(QueryParametersType), ElementName = "QueryParameters", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public QueryParametersTypeCollection x__QueryParametersCollection;
		[XmlIgnore()]
		public QueryParametersTypeCollection QueryParametersCollection {
			get {
				if ((this.x__QueryParametersCollection == null)) {
					this.x__QueryParametersCollection = new QueryParametersTypeCollection();
				}
				return this.x__QueryParametersCollection;
			}
			set {
				this.x__QueryParametersCollection = value;
			}
		}
		/// <summary>
		/// Timeout items are ints with the XML Schema int type. Text that is not a whole number in
		/// int range makes the read fail.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(int), ElementName = "Timeout", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "int", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public TimeoutCollection x__TimeoutCollection;
		/// <summary>
		/// On a fresh object the getter returns an empty collection, not null, so an absent Timeout
		/// shows up as no items.
		/// </summary>
		[XmlIgnore()]
		public TimeoutCollection TimeoutCollection {
			get {
				if ((this.x__TimeoutCollection == null)) {
					this.x__TimeoutCollection = new TimeoutCollection();
				}
				return this.x__TimeoutCollection;
			}
			set {
				this.x__TimeoutCollection = value;
			}
		}
		/// <summary>
		/// Keeps a child element that matches no member. Being a single XmlElement, it holds at
		/// most one such element.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement Any;
    }
}
