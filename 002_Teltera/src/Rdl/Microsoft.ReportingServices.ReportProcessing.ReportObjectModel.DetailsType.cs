/*
 * Maps the DetailsType schema type for XmlSerializer, holding TableRows, Grouping, Sorting and
 * Visibility children in separate collection fields that the serializer fills directly. Each field
 * has a matching property that the serializer ignores. Its getter creates the collection when the
 * field is null, so callers can add items without setup, and its setter stores the given reference
 * unchanged. Attributes and child elements that bind to no member are kept in AnyAttr and Any, so
 * they are not lost between reading and writing.
 */
namespace Rdl
{
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DetailsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Serializable()]
    public class DetailsType
    {
        
        /// <summary>
        /// Holds attributes of this element that no member binds, so they are emitted again when
        /// the object is serialized.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// One TableRowsType item per qualified TableRows child, in document order. The field is
        /// null until the serializer or the getter fills it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.TableRowsType), ElementName="TableRows", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.TableRowsTypeCollection x__TableRowsCollection;
        
        /// <summary>
        /// Grouping children mapped to GroupingType, the same mapping ListType declares for its own
        /// Grouping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.GroupingType), ElementName="Grouping", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.GroupingTypeCollection x__GroupingCollection;
        
        /// <summary>
        /// Sorting children mapped to SortingType, shared with ListType in the same way.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.SortingType), ElementName="Sorting", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.SortingTypeCollection x__SortingCollection;
        
        /// <summary>
        /// Visibility children mapped to VisibilityType; IsNullable=false means no xsi:nil marker
        /// is written for these elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.VisibilityType), ElementName="Visibility", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.VisibilityTypeCollection x__VisibilityCollection;
        
        /// <summary>
        /// Receives a child element whose name or namespace matches none of the four fields above.
        /// It holds one XmlElement rather than an array.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// Hidden so that only the field maps TableRows. This property never returns null, so to
        /// learn whether TableRows appeared in the input, read x__TableRowsCollection instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.TableRowsTypeCollection TableRowsCollection
        {
            get
            {
                if ((this.x__TableRowsCollection == null)) {
                    this.x__TableRowsCollection = new Rdl.TableRowsTypeCollection();
                }
                return this.x__TableRowsCollection;
            }
            // Assigning null is allowed, and the next read replaces it with a new collection.
            set
            {
                this.x__TableRowsCollection = value;
            }
        }
        
        /// <summary>
        /// Uses the same lazy creation. Reading it on a parsed element that has no Grouping leaves
        /// an empty collection behind, which writes no Grouping elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.GroupingTypeCollection GroupingCollection
        {
            get
            {
                if ((this.x__GroupingCollection == null)) {
                    this.x__GroupingCollection = new Rdl.GroupingTypeCollection();
                }
                return this.x__GroupingCollection;
            }
            set
            {
                this.x__GroupingCollection = value;
            }
        }
        
        /// <summary>
        /// Sorting accessor that creates the collection on first read and stores set values as
        /// given.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.SortingTypeCollection SortingCollection
        {
            get
            {
                if ((this.x__SortingCollection == null)) {
                    this.x__SortingCollection = new Rdl.SortingTypeCollection();
                }
                return this.x__SortingCollection;
            }
            set
            {
                this.x__SortingCollection = value;
            }
        }
        
        /// <summary>
        /// Visibility accessor with the same lazy get and direct set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.VisibilityTypeCollection VisibilityCollection
        {
            get
            {
                if ((this.x__VisibilityCollection == null)) {
                    this.x__VisibilityCollection = new Rdl.VisibilityTypeCollection();
                }
                return this.x__VisibilityCollection;
            }
            set
            {
                this.x__VisibilityCollection = value;
            }
        }
    }
}
