/*
 * Wraps the StaticMember elements of a static series as a collection. All members forward to
 * StaticMemberCollection, which creates x__StaticMemberCollection when it is first read. That
 * field, marked with XmlElement, is what the serializer maps, so items added through Add are the
 * ones written out.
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
    [XmlType(TypeName="StaticSeriesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class StaticSeriesType {
        
        [XmlAnyAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Forwards to the lazily created collection and returns its Add result.
        /// </summary>
        public StaticMemberType Add(StaticMemberType obj) {
            return this.StaticMemberCollection.Add(obj);
        }

		[XmlIgnore]
       public StaticMemberType this[int index] 
	   {
			// Returns the item at index without copying it, so changes to it show up in the
			// series.
			get{ return this.StaticMemberCollection[index];} 
		}

		[XmlIgnore]
		public int Count
		{
			get{ return this.StaticMemberCollection.Count;}
		}

		public void Clear()
		{
			this.StaticMemberCollection.Clear();
			}

		/// <summary>
		/// Fetches by position, removes by value, and returns the removed member.
		/// </summary>
		public StaticMemberType Remove(int index)
		{
			StaticMemberType oj = this.StaticMemberCollection[index];
			this.StaticMemberCollection.Remove(oj);
			return oj;
		}

		public void Remove(object obj)
		{
			this.StaticMemberCollection.Remove(obj);
		}
       
       
		/// <summary>
		/// The getter guarantees a non-null collection, so every wrapper member above can use it
		/// without a null check.
		/// </summary>
		[XmlIgnore]
        public StaticMemberTypeCollection StaticMemberCollection {
            get {
                if ((this.x__StaticMemberCollection == null)) {
                    this.x__StaticMemberCollection = new StaticMemberTypeCollection();
                }
                return this.x__StaticMemberCollection;
            }
            set {
                this.x__StaticMemberCollection = value;
            }
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(Type=typeof(StaticMemberType), ElementName="StaticMember", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public StaticMemberTypeCollection x__StaticMemberCollection;
        /// <summary>
        /// The enumerator comes straight from the collection; DispId(-4) exposes it as the COM
        /// enumerator.
        /// </summary>
        [DispId(-4)]
		public System.Collections.IEnumerator GetEnumerator() 
		{
			return this.StaticMemberCollection.GetEnumerator();
		}
	}
}
