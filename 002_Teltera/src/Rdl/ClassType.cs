/*
 * Maps a Class element holding ClassName and InstanceName children for XmlSerializer. Each child
 * is kept in a public x__ collection field, and an XmlIgnore property creates that collection on
 * first read. Any and AnyAttr keep unmapped XML.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using System.Xml.Schema;
    

    

    [Serializable()]
    [XmlType(TypeName="ClassType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ClassType {
        [XmlAnyElement()]
        public System.Xml.XmlElement Any;
        /// <summary>
        /// Both this property and the serializer go through the same x__ClassNameCollection field,
        /// so items added here are serialized.
        /// </summary>
        [XmlIgnore]
        public ClassNameCollection ClassNameCollection {
            // Fills a null field with an empty collection before returning it, so callers can call
            // Add right away.
            get {
                if ((this.x__ClassNameCollection == null)) {
                    this.x__ClassNameCollection = new ClassNameCollection();
                }
                return this.x__ClassNameCollection;
            }
            set {
                this.x__ClassNameCollection = value;
            }
        }
        [XmlIgnore]
        public InstanceNameCollection InstanceNameCollection {
            get {
                if ((this.x__InstanceNameCollection == null)) {
                    this.x__InstanceNameCollection = new InstanceNameCollection();
                }
                return this.x__InstanceNameCollection;
            }
            set {
                this.x__InstanceNameCollection = value;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="ClassName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ClassNameCollection x__ClassNameCollection;
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// DataType tells the serializer to treat each InstanceName value as an XSD
        /// normalizedString, not a plain string.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="InstanceName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public InstanceNameCollection x__InstanceNameCollection;
    }
}
