/*
 * Wraps the MatrixColumn elements of a matrix as a collection. Every member forwards to
 * MatrixColumnCollection, whose getter creates x__MatrixColumnCollection on first use, so a new
 * instance can be filled with Add at once. The XML mapping is carried by that field; the indexer,
 * Count and the wrapper property are ignored by the serializer.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services;
    using System;
    using System.Xml.Schema;
    using System.Collections;
    using System.Runtime.InteropServices;
    

    

    [Serializable()]
    [XmlType(TypeName="MatrixColumnsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class MatrixColumnsType {
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Appends to the backing collection, creating it if needed, and returns the collection's
        /// result.
        /// </summary>
        public MatrixColumnType Add(MatrixColumnType obj) {
            return this.MatrixColumnCollection.Add(obj);
        }

		[XmlIgnore]
       public MatrixColumnType this[int index] 
	   {
			// Read-only: columns are replaced by removing and adding, not by assigning to an
			// index.
			get{ return this.MatrixColumnCollection[index];} 
		}

		[XmlIgnore]
		public int Count
		{
			get{ return this.MatrixColumnCollection.Count;}
		}

		/// <summary>
		/// Clears the existing collection instance instead of swapping in a new one, so references
		/// taken earlier now see it empty.
		/// </summary>
		public void Clear()
		{
			this.MatrixColumnCollection.Clear();
			}

		public MatrixColumnType Remove(int index)
		{
			MatrixColumnType oj = this.MatrixColumnCollection[index];
			this.MatrixColumnCollection.Remove(oj);
			return oj;
		}

		/// <summary>
		/// Removes by value through the collection; the item type is not checked here.
		/// </summary>
		public void Remove(object obj)
		{
			this.MatrixColumnCollection.Remove(obj);
		}
       
       
		[XmlIgnore]
        public MatrixColumnTypeCollection MatrixColumnCollection {
            get {
                if ((this.x__MatrixColumnCollection == null)) {
                    this.x__MatrixColumnCollection = new MatrixColumnTypeCollection();
                }
                return this.x__MatrixColumnCollection;
            }
            set {
                this.x__MatrixColumnCollection = value;
            }
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(MatrixColumnType), ElementName="MatrixColumn", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public MatrixColumnTypeCollection x__MatrixColumnCollection;
        /// <summary>
        /// Enumerates the live collection, so adding or removing columns during a loop follows the
        /// collection's own enumerator rules.
        /// </summary>
        [DispId(-4)]
		public System.Collections.IEnumerator GetEnumerator() 
		{
			return this.MatrixColumnCollection.GetEnumerator();
		}
	}
}
