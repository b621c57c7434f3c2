/*
 * Maps the PlotAreaType schema type for XmlSerializer. It holds only Style children, plus AnyAttr
 * and Any for attributes and elements that bind to nothing else.
 */
namespace Rdl
{
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="PlotAreaType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Serializable()]
    public class PlotAreaType
    {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// One StyleType item per qualified Style child. The field stays null after parsing input
        /// that has no Style element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.StyleType), ElementName="Style", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.StyleTypeCollection x__StyleCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// The getter creates the collection when the field is null, so callers can add styles at
        /// once; the setter stores the reference unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.StyleTypeCollection StyleCollection
        {
            get
            {
                if ((this.x__StyleCollection == null)) {
                    this.x__StyleCollection = new Rdl.StyleTypeCollection();
                }
                return this.x__StyleCollection;
            }
            set
            {
                this.x__StyleCollection = value;
            }
        }
    }
}
