/*
 * Maps an RDL page header or footer element to and from XML through XmlSerializer. It binds the
 * height, the first-page and last-page print flags, the contained report items and the style, each
 * to a collection of repeated child elements. The serializer fills and writes the public x__
 * fields. A matching XmlIgnore property hands callers the same collection, creating an empty one
 * on first read. Unmatched attributes and elements are kept in AnyAttr and Any.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
namespace Rdl {
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "PageHeaderFooterType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[System.Serializable()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class PageHeaderFooterType {
		/// <summary>
		/// Receives attributes of the header or footer element that no member maps, so they are not
		/// lost when the object is written back.
		/// </summary>
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// Height is text typed as normalizedString. It is stored as given and not parsed here.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "Height", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "normalizedString", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public HeightCollection x__HeightCollection;
		[XmlIgnore()]
		public HeightCollection HeightCollection {
			get {
				if ((this.x__HeightCollection == null)) {
					this.x__HeightCollection = new HeightCollection();
				}
				return this.x__HeightCollection;
			}
			set {
				this.x__HeightCollection = value;
			}
		}
		/// <summary>
		/// Print flags are bound as bool items with the XML Schema boolean type. The serializer
		/// accepts true, false, 1 and 0, and fails the read on any other text.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(bool), ElementName = "PrintOnFirstPage", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public PrintOnFirstPageCollection x__PrintOnFirstPageCollection;
		[XmlIgnore()]
		public PrintOnFirstPageCollection PrintOnFirstPageCollection {
			get {
				if ((this.x__PrintOnFirstPageCollection == null)) {
					this.x__PrintOnFirstPageCollection = new PrintOnFirstPageCollection();
				}
				return this.x__PrintOnFirstPageCollection;
			}
			set {
				this.x__PrintOnFirstPageCollection = value;
			}
		}
		/// <summary>
		/// Same boolean mapping as PrintOnFirstPage. An absent element leaves the field null, and
		/// the getter then returns an empty collection rather than a default false.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(bool), ElementName = "PrintOnLastPage", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public PrintOnLastPageCollection x__PrintOnLastPageCollection;
		[XmlIgnore()]
		public PrintOnLastPageCollection PrintOnLastPageCollection {
			get {
				if ((this.x__PrintOnLastPageCollection == null)) {
					this.x__PrintOnLastPageCollection = new PrintOnLastPageCollection();
				}
				return this.x__PrintOnLastPageCollection;
			}
			set {
				this.x__PrintOnLastPageCollection = value;
			}
		}
		/// <summary>
		/// Each ReportItems element becomes one ReportItemsType item in this collection.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(ReportItemsType), ElementName = "ReportItems", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public ReportItemsTypeCollection x__ReportItemsCollection;
		/// <summary>
		/// Reading this before serializing turns a null field into an empty collection. The
		/// serializer writes no ReportItems element in either case.
		/// </summary>
		[XmlIgnore()]
		public ReportItemsTypeCollection ReportItemsCollection {
			get {
				if ((this.x__ReportItemsCollection == null)) {
					this.x__ReportItemsCollection = new ReportItemsTypeCollection();
				}
				return this.x__ReportItemsCollection;
			}
			set {
				this.x__ReportItemsCollection = value;
			}
		}
		/// <summary>
		/// Style children are read and written as StyleType items, directly under the header or
		/// footer element with no wrapping element.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(StyleType), ElementName = "Style", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public StyleTypeCollection x__StyleCollection;
		[XmlIgnore()]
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
		/// Keeps a child element that matches no member. Being a single XmlElement, it holds at
		/// most one such element.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement Any;
    }
}
