/*
 * Maps one Filter element: FilterExpression, Operator and FilterValues children, each read and
 * written by XmlSerializer through a public x__ collection field. Code uses the matching XmlIgnore
 * property, which creates an empty collection on first read, so adding to a new filter needs no
 * setup. Children and attributes the class does not map go to Any and AnyAttr.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using System.Xml.Schema;
    

    

    [Serializable()]
    [XmlType(TypeName="FilterType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class FilterType {
        /// <summary>
        /// Holds a single unmapped child element.
        /// </summary>
        [XmlAnyElement()]
        public System.Xml.XmlElement Any;
        [XmlIgnore]
        public FilterExpressionCollection FilterExpressionCollection {
            get {
                if ((this.x__FilterExpressionCollection == null)) {
                    this.x__FilterExpressionCollection = new FilterExpressionCollection();
                }
                return this.x__FilterExpressionCollection;
            }
            set {
                this.x__FilterExpressionCollection = value;
            }
        }
        /// <summary>
        /// The getter creates an empty OperatorCollection when none exists yet; after that the same
        /// instance is returned until the setter replaces it.
        /// </summary>
        [XmlIgnore]
        public OperatorCollection OperatorCollection {
            get {
                if ((this.x__OperatorCollection == null)) {
                    this.x__OperatorCollection = new OperatorCollection();
                }
                return this.x__OperatorCollection;
            }
            set {
                this.x__OperatorCollection = value;
            }
        }
        /// <summary>
        /// The property name drops the word Type that the collection class name carries, and it
        /// wraps x__FilterValuesCollection.
        /// </summary>
        [XmlIgnore]
        public FilterValuesTypeCollection FilterValuesCollection {
            get {
                if ((this.x__FilterValuesCollection == null)) {
                    this.x__FilterValuesCollection = new FilterValuesTypeCollection();
                }
                return this.x__FilterValuesCollection;
            }
            set {
                this.x__FilterValuesCollection = value;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="FilterExpression", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public FilterExpressionCollection x__FilterExpressionCollection;
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        
        /// <summary>
        /// Each Operator element is read into an Operator object as named by Type; the items are
        /// written back as Operator elements in document namespace form.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(Operator), ElementName="Operator", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public OperatorCollection x__OperatorCollection;
        
        /// <summary>
        /// FilterValues children become FilterValuesType items; a null collection here writes no
        /// FilterValues elements.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(FilterValuesType), ElementName="FilterValues", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public FilterValuesTypeCollection x__FilterValuesCollection;
    }
}
