/*
 * Maps a report parameter's ValidValues element, which can list DataSetReference and
 * ParameterValues children. XmlSerializer reads and writes each kind through its own public x__
 * collection field. An XmlIgnore property over each field creates the collection when it is first
 * read. Any and AnyAttr keep unmapped XML for output.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using System.Xml.Schema;
    

    

    [Serializable()]
    [XmlType(TypeName="ValidValuesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ValidValuesType {
        /// <summary>
        /// Holds one child element that matches neither mapped name.
        /// </summary>
        [XmlAnyElement()]
        public System.Xml.XmlElement Any;
        /// <summary>
        /// Never returns null; reading it on a new instance creates and stores an empty collection.
        /// </summary>
        [XmlIgnore]
        public DataSetReferenceTypeCollection DataSetReferenceCollection {
            get {
                if ((this.x__DataSetReferenceCollection == null)) {
                    this.x__DataSetReferenceCollection = new DataSetReferenceTypeCollection();
                }
                return this.x__DataSetReferenceCollection;
            }
            set {
                this.x__DataSetReferenceCollection = value;
            }
        }
        /// <summary>
        /// Filled separately from DataSetReferenceCollection; the class does not check that only
        /// one of them has items.
        /// </summary>
        [XmlIgnore]
        public ParameterValuesTypeCollection ParameterValuesCollection {
            get {
                if ((this.x__ParameterValuesCollection == null)) {
                    this.x__ParameterValuesCollection = new ParameterValuesTypeCollection();
                }
                return this.x__ParameterValuesCollection;
            }
            set {
                this.x__ParameterValuesCollection = value;
            }
        }
        /// <summary>
        /// Each ParameterValues element becomes a ParameterValuesType item; a null or empty
        /// collection writes no ParameterValues elements.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(ParameterValuesType), ElementName="ParameterValues", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ParameterValuesTypeCollection x__ParameterValuesCollection;
        
        /// <summary>
        /// Unmapped attributes are collected here on reading and emitted again on writing.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Type tells the serializer to build a DataSetReferenceType for each DataSetReference
        /// element.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(DataSetReferenceType), ElementName="DataSetReference", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DataSetReferenceTypeCollection x__DataSetReferenceCollection;
    }
}
