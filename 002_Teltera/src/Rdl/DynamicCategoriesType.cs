/*
 * Stores the Grouping, Sorting and Label child elements of a dynamic-categories element as three
 * separate lists that XmlSerializer fills. Unknown attributes and one unknown child element are
 * kept in catch-all members. Each list has a property that creates it empty when first read, so
 * callers can add items without a null check. A list that is never touched stays null and writes
 * nothing. Because the kinds are stored apart, written output groups them by field order: every
 * Grouping element first, then every Sorting element, then every Label element.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DynamicCategoriesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DynamicCategoriesType {
        
        /// <summary>
        /// Every attribute of the element ends up here, because no member of this type maps one.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each Grouping child element becomes a GroupingType item. With IsNullable=false, null
        /// items are not written with xsi:nil.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(GroupingType), ElementName="Grouping", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public GroupingTypeCollection x__GroupingCollection;
        
        /// <summary>
        /// Each Sorting child element is read as a SortingType. In SortingType, its SortBy children
        /// are kept in a list of their own.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(SortingType), ElementName="Sorting", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public SortingTypeCollection x__SortingCollection;
        
        /// <summary>
        /// No Type is given here, so the type of each Label item comes from LabelCollection itself.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName="Label", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public LabelCollection x__LabelCollection;
        
        /// <summary>
        /// This is a single slot rather than an array, and it holds a child element that matches
        /// none of the three names above.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// On read, a null field is replaced by a new empty list. Assigning a list stores that
        /// reference as-is, so the caller and this object then share the same list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public GroupingTypeCollection GroupingCollection {
            get {
                if (this.x__GroupingCollection == null)
                    this.x__GroupingCollection = new GroupingTypeCollection();
                return this.x__GroupingCollection;
            }
            set {
                this.x__GroupingCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public SortingTypeCollection SortingCollection {
            get {
                if (this.x__SortingCollection == null)
                    this.x__SortingCollection = new SortingTypeCollection();
                return this.x__SortingCollection;
            }
            set {
                this.x__SortingCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public LabelCollection LabelCollection {
            get {
                if (this.x__LabelCollection == null)
                    this.x__LabelCollection = new LabelCollection();
                return this.x__LabelCollection;
            }
            set {
                this.x__LabelCollection = value;
            }
        }
    }
}
