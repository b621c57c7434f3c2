/*
 * Maps the RDL ChartSeries element to and from XML through XmlSerializer. Each DataPoints and
 * PlotType child is read into, or written from, a public x__ collection field. An XmlIgnore
 * property over that field gives callers the same collection, creating it empty on first read.
 * Attributes and child elements that match no member are captured in AnyAttr and Any so they can
 * be written back out.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
namespace Rdl {
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "ChartSeriesType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[System.Serializable()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class ChartSeriesType {
		/// <summary>
		/// Receives every attribute of the element that no member maps, so those attributes survive
		/// a read-and-write round trip.
		/// </summary>
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(DataPointsType), ElementName = "DataPoints", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public DataPointsTypeCollection x__DataPointsCollection;
		/// <summary>
		/// Reading this on a fresh object stores a new empty collection in the field. Assigning
		/// null makes the next read create a fresh one, so the getter never returns null.
		/// </summary>
		[XmlIgnore()]
		public DataPointsTypeCollection DataPointsCollection {
			get {
				if ((this.x__DataPointsCollection == null)) {
					this.x__DataPointsCollection = new DataPointsTypeCollection();
				}
				return this.x__DataPointsCollection;
			}
			set {
				this.x__DataPointsCollection = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(PlotType), ElementName = "PlotType", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public PlotTypeCollection x__PlotTypeCollection;
		[XmlIgnore()]
		public PlotTypeCollection PlotTypeCollection {
			get {
				if ((this.x__PlotTypeCollection == null)) {
					this.x__PlotTypeCollection = new PlotTypeCollection();
				}
				return this.x__PlotTypeCollection;
			}
			set {
				this.x__PlotTypeCollection = value;
			}
		}
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement Any;
    }
}
