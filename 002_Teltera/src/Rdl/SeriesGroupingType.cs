/*
 * Maps a chart SeriesGrouping element that can hold DynamicSeries and StaticSeries children.
 * XmlSerializer reads and writes each kind through its own public x__ collection field. Code uses
 * the XmlIgnore properties, which create the collection the first time they are read. Any and
 * AnyAttr hold child elements and attributes that no member maps.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using System.Xml.Schema;
    

    

    [Serializable()]
    [XmlType(TypeName="SeriesGroupingType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class SeriesGroupingType {
        [XmlAnyElement()]
        public System.Xml.XmlElement Any;
        /// <summary>
        /// The serializer ignores this property; its getter returns x__DynamicSeriesCollection and
        /// first creates it if the field is null.
        /// </summary>
        [XmlIgnore]
        public DynamicSeriesTypeCollection DynamicSeriesCollection {
            get {
                if ((this.x__DynamicSeriesCollection == null)) {
                    this.x__DynamicSeriesCollection = new DynamicSeriesTypeCollection();
                }
                return this.x__DynamicSeriesCollection;
            }
            set {
                this.x__DynamicSeriesCollection = value;
            }
        }
        /// <summary>
        /// Independent of DynamicSeriesCollection; both may be filled at once, and the class does
        /// not enforce a choice between them.
        /// </summary>
        [XmlIgnore]
        public StaticSeriesTypeCollection StaticSeriesCollection {
            get {
                if ((this.x__StaticSeriesCollection == null)) {
                    this.x__StaticSeriesCollection = new StaticSeriesTypeCollection();
                }
                return this.x__StaticSeriesCollection;
            }
            set {
                this.x__StaticSeriesCollection = value;
            }
        }
        /// <summary>
        /// Each DynamicSeries element is read into a DynamicSeriesType item as named by Type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(DynamicSeriesType), ElementName="DynamicSeries", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DynamicSeriesTypeCollection x__DynamicSeriesCollection;
        
        /// <summary>
        /// Attributes that no member maps are kept here and written out again.
        /// </summary>
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Items are StaticSeriesType objects, each a wrapper around its own list of StaticMember
        /// entries.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(StaticSeriesType), ElementName="StaticSeries", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public StaticSeriesTypeCollection x__StaticSeriesCollection;
    }
}
