/*
 * Maps a chart Marker element for XmlSerializer. Type, Size and Style children are each held in a
 * public x__ collection field that carries the XML mapping, and code reaches each one through an
 * XmlIgnore property that creates the collection when it is first read. Any and AnyAttr hold child
 * elements and attributes that no member maps.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using System.Xml.Schema;
    

    

    [Serializable()]
    [XmlType(TypeName="MarkerType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class MarkerType {
        [XmlAnyElement()]
        public System.Xml.XmlElement Any;
        /// <summary>
        /// Gives code a non-null collection; the serializer ignores this property and uses
        /// x__TypeCollection.
        /// </summary>
        [XmlIgnore]
        public TypeCollection TypeCollection {
            get {
                if ((this.x__TypeCollection == null)) {
                    this.x__TypeCollection = new TypeCollection();
                }
                return this.x__TypeCollection;
            }
            set {
                this.x__TypeCollection = value;
            }
        }
        [XmlIgnore]
        public SizeCollection SizeCollection {
            get {
                if ((this.x__SizeCollection == null)) {
                    this.x__SizeCollection = new SizeCollection();
                }
                return this.x__SizeCollection;
            }
            set {
                this.x__SizeCollection = value;
            }
        }
        [XmlIgnore]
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
        /// Names inside namespace Rdl are looked up before those brought in by using System. So
        /// typeof(Type) means Rdl.Type when that class exists, not System.Type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(Type), ElementName="Type", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public TypeCollection x__TypeCollection;
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Size values are mapped as XSD normalizedString and written as separate Size elements.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="Size", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public SizeCollection x__SizeCollection;
        
        /// <summary>
        /// Each Style element is read into a StyleType item.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(StyleType), ElementName="Style", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public StyleTypeCollection x__StyleCollection;
    }
}
