/*
 * Wraps a list of Filter elements so it behaves like a collection. Add, the indexer, Count, Clear,
 * both Remove overloads and GetEnumerator all pass through to FilterCollection, which creates its
 * backing field on first use. Only x__FilterCollection and AnyAttr are mapped to XML.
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
    [XmlType(TypeName="FiltersType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class FiltersType {
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Returns whatever the collection's Add returns for the added filter.
        /// </summary>
        public FilterType Add(FilterType obj) {
            return this.FilterCollection.Add(obj);
        }

		[XmlIgnore]
       public FilterType this[int index] 
	   {
			get{ return this.FilterCollection[index];} 
		}

		[XmlIgnore]
		public int Count
		{
			get{ return this.FilterCollection.Count;}
		}

		public void Clear()
		{
			this.FilterCollection.Clear();
			}

		/// <summary>
		/// Looks up the item at index first, then removes it by value and returns it. If the same
		/// instance occurs more than once, the collection's Remove decides which entry is removed.
		/// </summary>
		public FilterType Remove(int index)
		{
			FilterType oj = this.FilterCollection[index];
			this.FilterCollection.Remove(oj);
			return oj;
		}

		public void Remove(object obj)
		{
			this.FilterCollection.Remove(obj);
		}
       
       
		[XmlIgnore]
        public FilterTypeCollection FilterCollection {
            get {
                if ((this.x__FilterCollection == null)) {
                    this.x__FilterCollection = new FilterTypeCollection();
                }
                return this.x__FilterCollection;
            }
            set {
                this.x__FilterCollection = value;
            }
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(FilterType), ElementName="Filter", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public FilterTypeCollection x__FilterCollection;
        /// <summary>
        /// DispId(-4) marks this as the enumerator for COM clients. C# foreach also works on this
        /// class through this public method, even though the class declares no IEnumerable
        /// interface.
        /// </summary>
        [DispId(-4)]
		public System.Collections.IEnumerator GetEnumerator() 
		{
			return this.FilterCollection.GetEnumerator();
		}
	}
}
