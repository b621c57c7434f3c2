/*
 * Wraps the MatrixRow child elements of a matrix-rows element in one list that XmlSerializer reads
 * and writes. It also exposes Add, an indexer, Count, Clear, Remove and GetEnumerator, all of
 * which forward to that list. The forwarding goes through the MatrixRowCollection property, which
 * creates an empty list on demand. Attributes that no member maps are kept in AnyAttr.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="MatrixRowsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
    public class MatrixRowsType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each child named MatrixRow is read as a MatrixRowType and appended in document order,
        /// with no wrapper element around them.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(MatrixRowType), ElementName="MatrixRow", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public MatrixRowTypeCollection x__MatrixRowCollection;
        
        /// <summary>
        /// DispId -4 marks this as the COM enumerator. The public GetEnumerator also lets foreach
        /// walk the rows directly on this object.
        /// </summary>
        [DispId(-4)]
        public IEnumerator GetEnumerator() {
            return this.MatrixRowCollection.GetEnumerator();
        }
        
        public MatrixRowType Add(MatrixRowType obj) {
            return this.MatrixRowCollection.Add(obj);
        }
        
        [XmlIgnore()]
        public MatrixRowType this[int index] {
            get {
                return this.MatrixRowCollection[index];
            }
        }
        
        [XmlIgnore()]
        public int Count {
            get {
                return this.MatrixRowCollection.Count;
            }
        }
        
        public void Clear() {
            this.MatrixRowCollection.Clear();
        }
        
        /// <summary>
        /// The row is fetched first so it can be handed back after it has left the list.
        /// </summary>
        public MatrixRowType Remove(int index) {
            MatrixRowType tmpobj1 = this.MatrixRowCollection[index];
            this.MatrixRowCollection.Remove(tmpobj1);
            return tmpobj1;
        }
        
        /// <summary>
        /// The cast to ArrayList selects Remove(object), so a value that is not a MatrixRowType can
        /// be passed as well.
        /// </summary>
        public void Remove(object obj) {
            ((ArrayList)(this.MatrixRowCollection)).Remove(obj);
        }

        /// <summary>
        /// This getter never returns null. A field that is null, whether never set or explicitly
        /// nulled, becomes a new empty list on the next read.
        /// </summary>
        [XmlIgnore()]
        public MatrixRowTypeCollection MatrixRowCollection {
            get {
                if (this.x__MatrixRowCollection == null)
                    this.x__MatrixRowCollection = new MatrixRowTypeCollection();
                return this.x__MatrixRowCollection;
            }
            set {
                this.x__MatrixRowCollection = value;
            }
        }
    }
}
