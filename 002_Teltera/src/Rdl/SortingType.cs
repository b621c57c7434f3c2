/*
 * Holds the SortBy child elements of a sorting element in one list that XmlSerializer reads and
 * writes. The list-style members Add, the indexer, Count, Clear, Remove and GetEnumerator forward
 * to that list through the SortByCollection property. That property creates the list empty on
 * first use, so these members work even on a new instance.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SortingType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
    public class SortingType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each child named SortBy is read as a SortByType and appended in document order. Null
        /// entries are not written with xsi:nil.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(SortByType), ElementName="SortBy", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public SortByTypeCollection x__SortByCollection;
        
        /// <summary>
        /// DispId -4 marks this as the COM enumeration member. The public GetEnumerator also makes
        /// the object usable directly in foreach.
        /// </summary>
        [DispId(-4)]
        public IEnumerator GetEnumerator() {
            return this.SortByCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Add goes through the lazy property, so calling it first on a new instance creates the
        /// list.
        /// </summary>
        public SortByType Add(SortByType obj) {
            return this.SortByCollection.Add(obj);
        }
        
        [XmlIgnore()]
        public SortByType this[int index] {
            get {
                return this.SortByCollection[index];
            }
        }
        
        [XmlIgnore()]
        public int Count {
            get {
                return this.SortByCollection.Count;
            }
        }
        
        public void Clear() {
            this.SortByCollection.Clear();
        }
        
        /// <summary>
        /// The entry is read first so it can be returned after it has been taken out of the list.
        /// </summary>
        public SortByType Remove(int index) {
            SortByType tmpobj1 = this.SortByCollection[index];
            this.SortByCollection.Remove(tmpobj1);
            return tmpobj1;
        }
        
        /// <summary>
        /// Casting to ArrayList selects the Remove(object) overload, so any object can be passed as
        /// the argument.
        /// </summary>
        public void Remove(object obj) {
            ((ArrayList)(this.SortByCollection)).Remove(obj);
        }

        /// <summary>
        /// XmlIgnore keeps this property out of serialization. Only the backing field is written.
        /// </summary>
        [XmlIgnore()]
        public SortByTypeCollection SortByCollection {
            get {
                if (this.x__SortByCollection == null)
                    this.x__SortByCollection = new SortByTypeCollection();
                return this.x__SortByCollection;
            }
            set {
                this.x__SortByCollection = value;
            }
        }
    }
}
