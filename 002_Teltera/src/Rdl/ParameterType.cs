/*
 * Models a named parameter for XmlSerializer. Name is an attribute; Value and Omit child elements
 * are kept in collection fields, and unknown content goes to AnyAttr and Any. Name passes straight
 * through and may be null. The collection properties create their collections on first read.
 */
namespace Rdl
{
	using System.Xml.Serialization;
	using System;
	using System.ComponentModel;
	
	
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="ParameterType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[System.Serializable()]public class ParameterType {
		
		/// <summary>
		/// Unlike the normalizedString names elsewhere, DataType string maps this attribute to
		/// xs:string. A null value leaves the attribute out of the output.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Name", DataType = "string")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string x__Name;
		
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] AnyAttr;
		
		/// <summary>
		/// Neither Value nor Omit gives a Type or DataType, so the serializer takes their item
		/// types from the collection classes.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Value", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public ValueCollection x__ValueCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Omit", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public OmitCollection x__OmitCollection;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;

        /// <summary>
        /// XmlIgnore stops this property from mapping the Name attribute alongside the field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Name
        {
            get
            {
                return this.x__Name;
            }
            set
            {
                this.x__Name = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ValueCollection ValueCollection
        {
            // The first read stores a new empty collection, so later Add calls reach the
            // serialized field.
            get {
				if ((this.x__ValueCollection == null)) {
					this.x__ValueCollection = new ValueCollection();
				}
                return this.x__ValueCollection;
            }
            set {
                this.x__ValueCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public OmitCollection OmitCollection
        {
            // Omit uses the same lazy creation; assigning null brings it back on the next read.
            get {
				if ((this.x__OmitCollection == null)) {
					this.x__OmitCollection = new OmitCollection();
				}
                return this.x__OmitCollection;
            }
            set {
                this.x__OmitCollection = value;
            }
        }

    }
}
