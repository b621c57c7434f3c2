/*
 * Maps the report-definition Action element to and from XML through XmlSerializer. Each child kind
 * (Hyperlink, Drillthrough, BookmarkLink, Label) is stored in a public x__ collection field that
 * carries the XML mapping. A matching property marked XmlIgnore gives code access to that same
 * field and creates an empty collection on first read. Child elements and attributes that no
 * member maps are kept in Any and AnyAttr so they can be written out again.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using System.Xml.Schema;
    

    

    [Serializable()]
    [XmlType(TypeName="ActionType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ActionType {
        /// <summary>
        /// Receives a child element whose name matches none of the mapped members, so it is not
        /// lost when the object is saved again; being a single XmlElement, it holds one element,
        /// not a list.
        /// </summary>
        [XmlAnyElement()]
        public System.Xml.XmlElement Any;
        /// <summary>
        /// Marked XmlIgnore so the serializer does not emit the Hyperlink items a second time; the
        /// x__HyperlinkCollection field carries the mapping, and this property reads and writes
        /// that same field.
        /// </summary>
        [XmlIgnore]
        public HyperlinkCollection HyperlinkCollection {
            get {
                // A new object starts with a null field, so the first read creates an empty
                // collection and stores it. Later reads then return that same instance.
                if ((this.x__HyperlinkCollection == null)) {
                    this.x__HyperlinkCollection = new HyperlinkCollection();
                }
                return this.x__HyperlinkCollection;
            }
            // Null may be assigned; the next read replaces it with a new empty collection, so a
            // read through the property never returns null.
            set {
                this.x__HyperlinkCollection = value;
            }
        }
        [XmlIgnore]
        public DrillthroughTypeCollection DrillthroughCollection {
            get {
                if ((this.x__DrillthroughCollection == null)) {
                    this.x__DrillthroughCollection = new DrillthroughTypeCollection();
                }
                return this.x__DrillthroughCollection;
            }
            set {
                this.x__DrillthroughCollection = value;
            }
        }
        [XmlIgnore]
        public BookmarkLinkCollection BookmarkLinkCollection {
            get {
                if ((this.x__BookmarkLinkCollection == null)) {
                    this.x__BookmarkLinkCollection = new BookmarkLinkCollection();
                }
                return this.x__BookmarkLinkCollection;
            }
            set {
                this.x__BookmarkLinkCollection = value;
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
        /// Public because XmlSerializer maps only public members. XmlElement on a collection writes
        /// each item as a separate Hyperlink element directly under Action, with no wrapper
        /// element, and a null or empty collection writes none.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="Hyperlink", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public HyperlinkCollection x__HyperlinkCollection;
        
        /// <summary>
        /// Type names the item class the serializer builds for each Drillthrough element it reads
        /// into this collection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(DrillthroughType), ElementName="Drillthrough", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DrillthroughTypeCollection x__DrillthroughCollection;
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="BookmarkLink", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public BookmarkLinkCollection x__BookmarkLinkCollection;
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(ElementName="Label", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public LabelCollection x__LabelCollection;
        
        /// <summary>
        /// Collects attributes on the element that no member maps and writes them back out when the
        /// object is serialized.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
    }
}
