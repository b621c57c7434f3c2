/*
 * Holds a column grouping for XmlSerializer: height text, a fixed-header flag, and dynamic or
 * static column definitions. Each is a collection field, so repeated child elements are kept in
 * document order rather than collapsed to one value. Anything unmapped goes to AnyAttr and Any.
 * Callers work through the XmlIgnore properties; their getters create an empty collection on first
 * read and their setters replace the field directly.
 */
namespace Rdl
{
	using System.Xml;
	using System.Xml.Serialization;
	using System;
	using System.ComponentModel;
	
	
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="ColumnGroupingType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[System.Serializable()]public class ColumnGroupingType {
		
		/// <summary>
		/// Receives every attribute on the element that no other member maps, so such attributes
		/// are kept when the object is written back.
		/// </summary>
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] AnyAttr;
		
		/// <summary>
		/// No Type is given here, so the serializer takes the item type from HeightCollection
		/// itself. DataType normalizedString maps each item to xs:normalizedString.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Height", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public HeightCollection x__HeightCollection;
		
		/// <summary>
		/// Each FixedHeader element is parsed as an xs:boolean, which accepts true, false, 1 or 0.
		/// Any other text makes deserialization fail.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(bool), ElementName="FixedHeader", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public FixedHeaderCollection x__FixedHeaderCollection;
		
		/// <summary>
		/// The item type is DynamicColumnsRowsType, whose name differs from the element name. The
		/// Type argument is what tells the serializer how to read each DynamicColumns element.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(DynamicColumnsRowsType), ElementName="DynamicColumns", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DynamicColumnsRowsTypeCollection x__DynamicColumnsCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(StaticColumnsType), ElementName="StaticColumns", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StaticColumnsTypeCollection x__StaticColumnsCollection;
		
		/// <summary>
		/// As a single XmlElement rather than an array, this field has room for only one unmapped
		/// child element.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;

        /// <summary>
        /// XmlIgnore keeps the property out of the mapping. If both the field and the property
        /// mapped Height, XmlSerializer would reject the type for the duplicate element name.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public HeightCollection HeightCollection
        {
            // Reading creates and stores an empty collection on first use, so the getter never
            // returns null.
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

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FixedHeaderCollection FixedHeaderCollection
        {
            get {
				if ((this.x__FixedHeaderCollection == null)) {
					this.x__FixedHeaderCollection = new FixedHeaderCollection();
				}
                return this.x__FixedHeaderCollection;
            }
            set {
                this.x__FixedHeaderCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DynamicColumnsRowsTypeCollection DynamicColumnsCollection
        {
            get {
				if ((this.x__DynamicColumnsCollection == null)) {
					this.x__DynamicColumnsCollection = new DynamicColumnsRowsTypeCollection();
				}
                return this.x__DynamicColumnsCollection;
            }
            set {
                this.x__DynamicColumnsCollection = value;
            }
        }

        /// <summary>
        /// Same lazy pattern as the other collections: null is allowed in the setter and is
        /// replaced by a fresh collection on the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StaticColumnsTypeCollection StaticColumnsCollection
        {
            get {
				if ((this.x__StaticColumnsCollection == null)) {
					this.x__StaticColumnsCollection = new StaticColumnsTypeCollection();
				}
                return this.x__StaticColumnsCollection;
            }
            set {
                this.x__StaticColumnsCollection = value;
            }
        }

    }
}
