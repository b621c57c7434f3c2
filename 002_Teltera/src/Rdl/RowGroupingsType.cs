/*
 * Wraps the RowGrouping child elements of a row-groupings element in one list that XmlSerializer
 * fills and writes. Add, the indexer, Count, Clear, Remove and GetEnumerator all forward to that
 * list. They reach it through the RowGroupingCollection property, which creates the list empty if
 * it is null. Attributes that no member maps are kept in AnyAttr.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="RowGroupingsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
    public class RowGroupingsType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each child named RowGrouping is read as a RowGroupingType and appended in the order it
        /// appears, with no wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(RowGroupingType), ElementName="RowGrouping", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public RowGroupingTypeCollection x__RowGroupingCollection;
        
        /// <summary>
        /// DispId -4 exposes this as the COM enumerator. foreach in C# works through this public
        /// method even without IEnumerable.
        /// </summary>
        [DispId(-4)]
        public IEnumerator GetEnumerator() {
            return this.RowGroupingCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Add forwards to the list and returns whatever the list's own Add returns.
        /// </summary>
        public RowGroupingType Add(RowGroupingType obj) {
            return this.RowGroupingCollection.Add(obj);
        }
        
        [XmlIgnore()]
        public RowGroupingType this[int index] {
            get {
                return this.RowGroupingCollection[index];
            }
        }
        
        [XmlIgnore()]
        public int Count {
            get {
                return this.RowGroupingCollection.Count;
            }
        }
        
        public void Clear() {
            this.RowGroupingCollection.Clear();
        }
        
        /// <summary>
        /// The item is fetched by index before removal so it can be returned to the caller.
        /// </summary>
        public RowGroupingType Remove(int index) {
            RowGroupingType tmpobj1 = this.RowGroupingCollection[index];
            this.RowGroupingCollection.Remove(tmpobj1);
            return tmpobj1;
        }
        
        /// <summary>
        /// The cast binds the call to ArrayList's Remove(object), so the argument type is not
        /// checked against RowGroupingType.
        /// </summary>
        public void Remove(object obj) {
            ((ArrayList)(this.RowGroupingCollection)).Remove(obj);
        }

        /// <summary>
        /// A null field, whether never set or set to null, is replaced by a new empty list on the
        /// next read.
        /// </summary>
        [XmlIgnore()]
        public RowGroupingTypeCollection RowGroupingCollection {
            get {
                if (this.x__RowGroupingCollection == null)
                    this.x__RowGroupingCollection = new RowGroupingTypeCollection();
                return this.x__RowGroupingCollection;
            }
            set {
                this.x__RowGroupingCollection = value;
            }
        }
    }
}
