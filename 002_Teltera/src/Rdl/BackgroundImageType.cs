/*
 * Maps a BackgroundImage element onto four collections (Source, Value, MIMEType,
 * BackgroundRepeat), each in a public x__ field that XmlSerializer reads and writes. Code reaches
 * each field through an XmlIgnore property whose getter fills a null field with a new empty
 * collection before returning it. Unmapped child elements and attributes land in Any and AnyAttr
 * so they can be serialized again.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using System.Xml.Schema;
    

    

    [Serializable()]
    [XmlType(TypeName="BackgroundImageType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class BackgroundImageType {
        /// <summary>
        /// Catches one child element that matches none of the mapped element names.
        /// </summary>
        [XmlAnyElement()]
        public System.Xml.XmlElement Any;
        /// <summary>
        /// Same field as x__SourceCollection; the property is ignored by the serializer and only
        /// gives code a never-null view of it.
        /// </summary>
        [XmlIgnore]
        public SourceCollection SourceCollection {
            get {
                if ((this.x__SourceCollection == null)) {
                    this.x__SourceCollection = new SourceCollection();
                }
                return this.x__SourceCollection;
            }
            // Replaces the field itself, so a collection assigned here is what the serializer
            // writes next.
            set {
                this.x__SourceCollection = value;
            }
        }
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
        public MIMETypeCollection MIMETypeCollection {
            get {
                if ((this.x__MIMETypeCollection == null)) {
                    this.x__MIMETypeCollection = new MIMETypeCollection();
                }
                return this.x__MIMETypeCollection;
            }
            set {
                this.x__MIMETypeCollection = value;
            }
        }
        [XmlIgnore]
        public BackgroundRepeatCollection BackgroundRepeatCollection {
            get {
                if ((this.x__BackgroundRepeatCollection == null)) {
                    this.x__BackgroundRepeatCollection = new BackgroundRepeatCollection();
                }
                return this.x__BackgroundRepeatCollection;
            }
            set {
                this.x__BackgroundRepeatCollection = value;
            }
        }
        /// <summary>
        /// Each Value item becomes its own Value element in the report-definition namespace.
        /// IsNullable=false means a null entry is left out instead of being written as an xsi:nil
        /// element.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="Value", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ValueCollection x__ValueCollection;
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="MIMEType", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public MIMETypeCollection x__MIMETypeCollection;
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="BackgroundRepeat", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public BackgroundRepeatCollection x__BackgroundRepeatCollection;
        
        /// <summary>
        /// Unmapped attributes from the source XML are stored here and emitted again on output.
        /// </summary>
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Declared after AnyAttr, but it belongs with the other element fields; Type tells the
        /// serializer to build a Source object for each Source element it reads.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(Source), ElementName="Source", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public SourceCollection x__SourceCollection;
    }
}
