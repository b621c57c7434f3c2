/*
 * Holds a title for XmlSerializer: caption elements, style elements and a position, each kept in a
 * collection field so repeats survive a round trip. Unknown attributes and one unknown element are
 * kept in AnyAttr and Any. Callers go through the XmlIgnore properties, which never return null
 * because each creates its collection on first read.
 */
namespace Rdl
{
	using System.Xml.Serialization;
	using System;
	using System.ComponentModel;
	
	
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="TitleType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[System.Serializable()]public class TitleType {
		
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] AnyAttr;
		
		/// <summary>
		/// Caption has no Type or DataType, so the item type comes from CaptionCollection. Each
		/// Caption element becomes one item in document order.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Caption", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public CaptionCollection x__CaptionCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(StyleType), ElementName="Style", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StyleTypeCollection x__StyleCollection;
		
		/// <summary>
		/// Position elements are read as the Position type. Text the serializer cannot match to
		/// that type fails deserialization.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(Position), ElementName="Position", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public PositionCollection x__PositionCollection;
		
		/// <summary>
		/// As a single element, this holds at most one unmapped child.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;

        /// <summary>
        /// XmlIgnore keeps Caption mapped only by the field, which avoids a duplicate element
        /// mapping.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CaptionCollection CaptionCollection
        {
            // Creates and stores an empty collection on first read, which writes no elements until
            // items are added.
            get {
				if ((this.x__CaptionCollection == null)) {
					this.x__CaptionCollection = new CaptionCollection();
				}
                return this.x__CaptionCollection;
            }
            set {
                this.x__CaptionCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StyleTypeCollection StyleCollection
        {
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

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PositionCollection PositionCollection
        {
            get {
				if ((this.x__PositionCollection == null)) {
					this.x__PositionCollection = new PositionCollection();
				}
                return this.x__PositionCollection;
            }
            // The setter writes the field directly; null is allowed and is replaced with a new
            // collection on the next read.
            set {
                this.x__PositionCollection = value;
            }
        }

    }
}
