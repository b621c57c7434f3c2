/*
 * Maps the MatrixCellType schema type for XmlSerializer. Its ReportItems children are kept in a
 * collection that the property creates on first read, and unbound attributes and child elements go
 * to AnyAttr and Any.
 */
namespace Rdl
{
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="MatrixCellType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Serializable()]
    public class MatrixCellType
    {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// One ReportItemsType item per qualified ReportItems child, the same mapping ListType
        /// uses.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.ReportItemsType), ElementName="ReportItems", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.ReportItemsTypeCollection x__ReportItemsCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// Hidden from the serializer. The getter never returns null, and the setter keeps whatever
        /// reference it is given, including null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.ReportItemsTypeCollection ReportItemsCollection
        {
            get
            {
                if ((this.x__ReportItemsCollection == null)) {
                    this.x__ReportItemsCollection = new Rdl.ReportItemsTypeCollection();
                }
                return this.x__ReportItemsCollection;
            }
            set
            {
                this.x__ReportItemsCollection = value;
            }
        }
    }
}
