/*
 * Wraps the Parameter elements of a report as a collection. Add, the indexer, Count, Clear, both
 * Remove overloads and GetEnumerator all forward to ParameterCollection, whose getter creates
 * x__ParameterCollection on first use. Only that field and AnyAttr take part in XML mapping.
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
    [XmlType(TypeName="ParametersType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ParametersType {
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Adds through the property, so the first Add also creates the backing collection.
        /// </summary>
        public ParameterType Add(ParameterType obj) {
            return this.ParameterCollection.Add(obj);
        }

		[XmlIgnore]
       public ParameterType this[int index] 
	   {
			get{ return this.ParameterCollection[index];} 
		}

		[XmlIgnore]
		public int Count
		{
			// A fresh instance reports 0 here; reading Count already creates the empty collection.
			get{ return this.ParameterCollection.Count;}
		}

		public void Clear()
		{
			this.ParameterCollection.Clear();
			}

		/// <summary>
		/// Returns the removed parameter so the caller can keep or move it; removal goes by value
		/// after the indexed lookup.
		/// </summary>
		public ParameterType Remove(int index)
		{
			ParameterType oj = this.ParameterCollection[index];
			this.ParameterCollection.Remove(oj);
			return oj;
		}

		/// <summary>
		/// Takes object, so any value is passed straight to the collection's Remove.
		/// </summary>
		public void Remove(object obj)
		{
			this.ParameterCollection.Remove(obj);
		}
       
       
		/// <summary>
		/// The setter can swap in a whole collection or null; a null is replaced by an empty
		/// collection on the next read.
		/// </summary>
		[XmlIgnore]
        public ParameterTypeCollection ParameterCollection {
            get {
                if ((this.x__ParameterCollection == null)) {
                    this.x__ParameterCollection = new ParameterTypeCollection();
                }
                return this.x__ParameterCollection;
            }
            set {
                this.x__ParameterCollection = value;
            }
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(ParameterType), ElementName="Parameter", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public ParameterTypeCollection x__ParameterCollection;
        /// <summary>
        /// Makes the wrapper usable in foreach by pattern and, through DispId(-4), by COM
        /// enumeration.
        /// </summary>
        [DispId(-4)]
		public System.Collections.IEnumerator GetEnumerator() 
		{
			return this.ParameterCollection.GetEnumerator();
		}
	}
}
