/*
 * Represents one row of data cells. XmlSerializer fills it from repeated DataCell elements. The
 * class also acts as a thin list: enumeration, Add, indexer, Count, Clear and both Remove
 * overloads all go through the DataCellCollection property. That property creates the collection
 * on first use, so every member works on a freshly built row; for example, Count on a new row
 * creates an empty collection and returns 0.
 */
namespace Rdl
{
	using System.Collections;
	using System.Xml;
	using System.Xml.Serialization;
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	
	
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="DataRowType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[System.Serializable()]public class DataRowType {
		
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] AnyAttr;
		
		/// <summary>
		/// Repeated DataCell elements with no wrapper are read as DataCellType and appended in
		/// document order.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Type=typeof(DataCellType), ElementName="DataCell", IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataCellTypeCollection x__DataCellCollection;
        /// <summary>
        /// DispId(-4) is the COM dispatch ID reserved for the enumerator, which lets COM clients
        /// iterate the row. In C#, foreach works through this public GetEnumerator even though the
        /// class declares no IEnumerable.
        /// </summary>
        [DispId(-4)]

        public IEnumerator GetEnumerator()
        {
            return this.DataCellCollection.GetEnumerator();
        }

        /// <summary>
        /// Returns whatever the underlying collection's Add returns for the added cell.
        /// </summary>
        public DataCellType Add(DataCellType obj)
        {
            return this.DataCellCollection.Add(obj);
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataCellType this[int index]
        {
            get
            {
                return this.DataCellCollection[index];
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count
        {
            get
            {
                return this.DataCellCollection.Count;
            }
        }

        public void Clear()
        {
            this.DataCellCollection.Clear();
        }

        /// <summary>
        /// The cell is read at the index first, so an index outside the row fails before anything
        /// is removed. The cell is then removed by value and returned.
        /// </summary>
        public DataCellType Remove(int index)
        {
            DataCellType temp = this.DataCellCollection[index];
            this.DataCellCollection.Remove(temp);
            return temp;
        }

        /// <summary>
        /// The cast requires the collection object to be an ArrayList at run time, or the call
        /// throws InvalidCastException. ArrayList.Remove drops the first equal item and does
        /// nothing when none matches. An int argument selects the index overload instead.
        /// </summary>
        public void Remove(object obj)
        {
            ((ArrayList)(this.DataCellCollection)).Remove(obj);
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataCellTypeCollection DataCellCollection
        {
            get {
				if ((this.x__DataCellCollection == null)) {
					this.x__DataCellCollection = new DataCellTypeCollection();
				}
                return this.x__DataCellCollection;
            }
            set {
                this.x__DataCellCollection = value;
            }
        }
    }
}
