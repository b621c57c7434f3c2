/*
 * Maps a category grouping from the 2005/01 report definition schema onto fields that
 * XmlSerializer reads and writes. Each DynamicCategories or StaticCategories child becomes one
 * item of the matching collection field. Attributes and elements the serializer cannot map land in
 * AnyAttr and Any. The XmlIgnore properties expose the same collections but create an empty one on
 * first read, so callers can add items without a null check.
 */
namespace Rdl
{
	using System.Xml.Serialization;
	using System.ComponentModel;
	
	
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="CategoryGroupingType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[System.Serializable()]public class CategoryGroupingType {
		
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] AnyAttr;
		
		/// <summary>
		/// The field, not the property, carries the mapping. Items are written as repeated
		/// DynamicCategories elements with no wrapper, so a null or empty collection writes
		/// nothing.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(DynamicCategoriesType), ElementName="DynamicCategories", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DynamicCategoriesTypeCollection x__DynamicCategoriesCollection;
		
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(StaticCategoriesType), ElementName="StaticCategories", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StaticCategoriesTypeCollection x__StaticCategoriesCollection;
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public System.Xml.XmlElement Any;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DynamicCategoriesTypeCollection DynamicCategoriesCollection
        {
            // Never returns null: the first read stores a new empty collection, which leaves the
            // written XML unchanged because an empty collection emits no elements.
            get {
				if ((this.x__DynamicCategoriesCollection == null)) {
					this.x__DynamicCategoriesCollection = new DynamicCategoriesTypeCollection();
				}
                return this.x__DynamicCategoriesCollection;
            }
            set {
                this.x__DynamicCategoriesCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StaticCategoriesTypeCollection StaticCategoriesCollection
        {
            get {
				if ((this.x__StaticCategoriesCollection == null)) {
					this.x__StaticCategoriesCollection = new StaticCategoriesTypeCollection();
				}
                return this.x__StaticCategoriesCollection;
            }
            // Null is accepted and only brings back lazy creation on the next read.
            set {
                this.x__StaticCategoriesCollection = value;
            }
        }

    }
}
