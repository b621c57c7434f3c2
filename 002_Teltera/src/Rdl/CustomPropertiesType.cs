/*
 * Holds the CustomProperty child elements of one element from the 2005 report-definition namespace
 * in a single list that XmlSerializer fills on read and writes out on save. It also offers
 * list-style members (Add, indexer, Count, Clear, both Remove overloads, GetEnumerator) that pass
 * straight through to that list. Each of these members reaches the list through the
 * CustomPropertyCollection property, which creates an empty list the first time it finds the field
 * null.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="CustomPropertiesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
    public class CustomPropertiesType {
        
        /// <summary>
        /// No member here maps an XML attribute, so XmlSerializer keeps every attribute of the
        /// element in this array and writes them back on save.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Backing list for XmlSerializer: each child element named CustomProperty is read as a
        /// CustomPropertyType and appended, with no wrapper element around them. A null list writes
        /// no elements.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(CustomPropertyType), ElementName="CustomProperty", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public CustomPropertyTypeCollection x__CustomPropertyCollection;
        
        /// <summary>
        /// DispId -4 marks this as the enumeration member for COM clients. In C#, a public
        /// GetEnumerator is enough for foreach to walk the properties, even without IEnumerable.
        /// </summary>
        [DispId(-4)]
        public IEnumerator GetEnumerator() {
            return this.CustomPropertyCollection.GetEnumerator();
        }
        
        public CustomPropertyType Add(CustomPropertyType obj) {
            return this.CustomPropertyCollection.Add(obj);
        }
        
        [XmlIgnore()]
        public CustomPropertyType this[int index] {
            get {
                return this.CustomPropertyCollection[index];
            }
        }
        
        [XmlIgnore()]
        public int Count {
            get {
                return this.CustomPropertyCollection.Count;
            }
        }
        
        public void Clear() {
            this.CustomPropertyCollection.Clear();
        }
        
        /// <summary>
        /// The item is read before removal so that it can still be returned to the caller
        /// afterwards.
        /// </summary>
        public CustomPropertyType Remove(int index) {
            CustomPropertyType tmpobj1 = this.CustomPropertyCollection[index];
            this.CustomPropertyCollection.Remove(tmpobj1);
            return tmpobj1;
        }
        
        /// <summary>
        /// Casting to ArrayList binds the call to its Remove(object) signature, so an argument of
        /// any type can be passed.
        /// </summary>
        public void Remove(object obj) {
            ((ArrayList)(this.CustomPropertyCollection)).Remove(obj);
        }

        /// <summary>
        /// XmlIgnore stops the list from being written twice, once through the field and once
        /// through this property. Assigning null only resets the field, and the next read creates a
        /// new empty list.
        /// </summary>
        [XmlIgnore()]
        public CustomPropertyTypeCollection CustomPropertyCollection {
            get {
                if (this.x__CustomPropertyCollection == null)
                    this.x__CustomPropertyCollection = new CustomPropertyTypeCollection();
                return this.x__CustomPropertyCollection;
            }
            set {
                this.x__CustomPropertyCollection = value;
            }
        }
    }
}
