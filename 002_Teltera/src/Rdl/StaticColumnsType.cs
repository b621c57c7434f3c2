/*
 * Wraps the StaticColumn child elements of a static-columns element in one list for XmlSerializer.
 * Add, the indexer, Count, Clear, Remove and GetEnumerator pass straight through to that list.
 * Each of them goes through the StaticColumnCollection property, which creates an empty list when
 * the field is null. Attributes that no member maps end up in AnyAttr.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StaticColumnsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
    public class StaticColumnsType {
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each child named StaticColumn is read as a StaticColumnType and appended. A null list
        /// writes no elements on save.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(StaticColumnType), ElementName="StaticColumn", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public StaticColumnTypeCollection x__StaticColumnCollection;
        
        /// <summary>
        /// DispId -4 marks this as the COM enumerator. The public method is also enough for foreach
        /// over the columns in C#.
        /// </summary>
        [DispId(-4)]
        public IEnumerator GetEnumerator() {
            return this.StaticColumnCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Add forwards to the list, creating the list first if the field is still null.
        /// </summary>
        public StaticColumnType Add(StaticColumnType obj) {
            return this.StaticColumnCollection.Add(obj);
        }
        
        [XmlIgnore()]
        public StaticColumnType this[int index] {
            get {
                return this.StaticColumnCollection[index];
            }
        }
        
        [XmlIgnore()]
        public int Count {
            get {
                return this.StaticColumnCollection.Count;
            }
        }
        
        public void Clear() {
            this.StaticColumnCollection.Clear();
        }
        
        /// <summary>
        /// The column is looked up by index first so that it can be returned after removal.
        /// </summary>
        public StaticColumnType Remove(int index) {
            StaticColumnType tmpobj1 = this.StaticColumnCollection[index];
            this.StaticColumnCollection.Remove(tmpobj1);
            return tmpobj1;
        }
        
        /// <summary>
        /// The cast to ArrayList makes the call use Remove(object), so the argument type is not
        /// limited to StaticColumnType.
        /// </summary>
        public void Remove(object obj) {
            ((ArrayList)(this.StaticColumnCollection)).Remove(obj);
        }

        /// <summary>
        /// On read, a null field becomes a new empty list. Assigning a list stores that reference
        /// without copying it.
        /// </summary>
        [XmlIgnore()]
        public StaticColumnTypeCollection StaticColumnCollection {
            get {
                if (this.x__StaticColumnCollection == null)
                    this.x__StaticColumnCollection = new StaticColumnTypeCollection();
                return this.x__StaticColumnCollection;
            }
            set {
                this.x__StaticColumnCollection = value;
            }
        }
    }
}
