/*
 * Wraps a list of CategoryGrouping report-definition elements for XML serialization. The
 * serializer reads and writes the public field x__CategoryGroupingCollection. Callers go through
 * the CategoryGroupingCollection property and the list-style members, which all forward to that
 * same collection. Because the property creates an empty collection on first read, none of these
 * members ever works on a null list.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml;
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="CategoryGroupingsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class CategoryGroupingsType {
        /// <summary>
        /// Keeps attributes on this element that no member maps, so reading and then rewriting the
        /// XML carries them over instead of dropping them.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// Each item is written as its own CategoryGrouping element directly under this one, with
        /// no wrapper element. The field stays null until the property below is read or set, and a
        /// null or empty list writes no element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(CategoryGroupingType), ElementName="CategoryGrouping", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CategoryGroupingTypeCollection x__CategoryGroupingCollection;
        /// <summary>
        /// DispId -4 marks this as the enumerator for COM clients. Items come out as untyped
        /// objects, so C# foreach over this class yields object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.CategoryGroupingCollection.GetEnumerator();
        }
        public CategoryGroupingType Add(CategoryGroupingType obj) {
            return this.CategoryGroupingCollection.Add(obj);
        }
        [System.Xml.Serialization.XmlIgnore()]
        public CategoryGroupingType this[int index] {
            get {
                return this.CategoryGroupingCollection[index];
            }
        }
        [System.Xml.Serialization.XmlIgnore()]
        public int Count {
            get {
                return this.CategoryGroupingCollection.Count;
            }
        }
        public void Clear() {
            this.CategoryGroupingCollection.Clear();
        }
        /// <summary>
        /// Fetches the item at the index, then hands that item back to the collection's Remove, so
        /// it is looked up again by value rather than removed by position. The fetched item is
        /// returned.
        /// </summary>
        public CategoryGroupingType Remove(int index) {
            CategoryGroupingType obj = this.CategoryGroupingCollection[index];
            this.CategoryGroupingCollection.Remove(obj);
            return obj;
        }
        /// <summary>
        /// Casts to ArrayList so that any object, not only a CategoryGroupingType, can be passed.
        /// ArrayList.Remove leaves the list unchanged when no equal item is found.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)this.CategoryGroupingCollection).Remove(obj);
        }
        /// <summary>
        /// XmlIgnore keeps the serializer off this property, so the items map only once, through
        /// the field. Assigning null is allowed, and the next read then creates a fresh empty
        /// collection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public CategoryGroupingTypeCollection CategoryGroupingCollection {
            get {
                if ((this.x__CategoryGroupingCollection == null)) {
                    this.x__CategoryGroupingCollection = new CategoryGroupingTypeCollection();
                }
                return x__CategoryGroupingCollection;
            }
            set {
                this.x__CategoryGroupingCollection = value;
            }
        }
    }
}
