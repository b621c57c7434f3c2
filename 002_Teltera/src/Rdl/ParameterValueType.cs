/*
 * Maps one parameter value entry, a Value and a Label child, each stored in a public x__
 * collection field for XmlSerializer. An XmlIgnore property over each field creates the collection
 * when it is first read. Unmapped XML goes to Any and AnyAttr.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using System.Xml.Schema;
    

    

    [Serializable()]
    [XmlType(TypeName="ParameterValueType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ParameterValueType {
        /// <summary>
        /// Receives one child element that is neither Value nor Label.
        /// </summary>
        [XmlAnyElement()]
        public System.Xml.XmlElement Any;
        /// <summary>
        /// Reads create and store an empty collection if none exists, so the serializer's field and
        /// this property hold the same object.
        /// </summary>
        [XmlIgnore]
        public ValueCollection ValueCollection {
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
        [XmlIgnore]
        public LabelCollection LabelCollection {
            get {
                if ((this.x__LabelCollection == null)) {
                    this.x__LabelCollection = new LabelCollection();
                }
                return this.x__LabelCollection;
            }
            set {
                this.x__LabelCollection = value;
            }
        }
        /// <summary>
        /// Value items are written as separate qualified Value elements; null entries are left out
        /// because IsNullable is false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="Value", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ValueCollection x__ValueCollection;
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Label items are written as Label elements.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="Label", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public LabelCollection x__LabelCollection;
    }
}
