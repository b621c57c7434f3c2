/*
 * Maps an RDL toggle image element to and from XML through XmlSerializer. Its InitialState
 * children are held in a collection that the InitialStateCollection property creates empty on
 * first read. Unmatched attributes and elements are kept in AnyAttr and Any.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
namespace Rdl {
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "ToggleImageType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[System.Serializable()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class ToggleImageType {
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// InitialState carries no Type or DataType, so its item type and XML form come from the
		/// collection class.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName = "InitialState", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public InitialStateCollection x__InitialStateCollection;
		[XmlIgnore()]
		public InitialStateCollection InitialStateCollection {
			get {
				if ((this.x__InitialStateCollection == null)) {
					this.x__InitialStateCollection = new InitialStateCollection();
				}
				return this.x__InitialStateCollection;
			}
			set {
				this.x__InitialStateCollection = value;
			}
		}
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement Any;
    }
}
