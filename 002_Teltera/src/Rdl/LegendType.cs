/*
 * Describes a chart legend for XmlSerializer. It has visibility and inside-plot-area flags, style
 * entries, a position and a layout, each held in a collection field so repeated child elements are
 * kept. Unknown attributes and one unknown element go to AnyAttr and Any. The XmlIgnore properties
 * create each collection on first read, so callers can add values without a null check, and their
 * setters replace the field outright.
 */
namespace Rdl
{
	using System.Xml.Serialization;
	using System;
	using System.ComponentModel;
	
	
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="LegendType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[System.Serializable()]public class LegendType {
		
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] AnyAttr;
		
		/// <summary>
		/// Each Visible element is parsed as xs:boolean, so only true, false, 1 or 0 is accepted,
		/// and other text fails deserialization.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(bool), ElementName="Visible", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public VisibleCollection x__VisibleCollection;
		
		/// <summary>
		/// Style elements become StyleType items in document order.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(StyleType), ElementName="Style", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StyleTypeCollection x__StyleCollection;
		
		/// <summary>
		/// Position elements are read as the Position type named in the Type argument; their text
		/// must match a value the serializer knows for that type.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(Position), ElementName="Position", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public PositionCollection x__PositionCollection;
		
		/// <summary>
		/// Layout follows the same pattern as Position, using the Layout type.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(Layout), ElementName="Layout", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public LayoutCollection x__LayoutCollection;
		
		/// <summary>
		/// InsidePlotArea is another xs:boolean collection, parsed the same way as Visible.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(bool), ElementName="InsidePlotArea", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public InsidePlotAreaCollection x__InsidePlotAreaCollection;
		
		/// <summary>
		/// Has room for one element that no member above maps.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;

        /// <summary>
        /// XmlIgnore keeps the property from mapping the Visible element a second time, which
        /// XmlSerializer would reject as a duplicate.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public VisibleCollection VisibleCollection
        {
            // Creates and stores an empty collection on first read; an empty collection writes no
            // elements, so reading alone does not change the output.
            get {
				if ((this.x__VisibleCollection == null)) {
					this.x__VisibleCollection = new VisibleCollection();
				}
                return this.x__VisibleCollection;
            }
            set {
                this.x__VisibleCollection = value;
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
            set {
                this.x__PositionCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LayoutCollection LayoutCollection
        {
            get {
				if ((this.x__LayoutCollection == null)) {
					this.x__LayoutCollection = new LayoutCollection();
				}
                return this.x__LayoutCollection;
            }
            set {
                this.x__LayoutCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public InsidePlotAreaCollection InsidePlotAreaCollection
        {
            get {
				if ((this.x__InsidePlotAreaCollection == null)) {
					this.x__InsidePlotAreaCollection = new InsidePlotAreaCollection();
				}
                return this.x__InsidePlotAreaCollection;
            }
            set {
                // Null is accepted; the next read creates a fresh collection.
                this.x__InsidePlotAreaCollection = value;
            }
        }

    }
}
