/*
 * Maps the DataSourcesType schema type of the 2005/01 report definition namespace for
 * XmlSerializer and exposes its DataSource children through list-style members. The serializer
 * fills the public field directly. Every caller-facing member goes through DataSourceCollection,
 * whose getter creates the collection on first access, so no setup call is needed before Add,
 * Count, indexing or enumeration.
 */
namespace Rdl
{
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DataSourcesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Serializable()]
    public class DataSourcesType
    {
        
        /// <summary>
        /// Receives any attribute on the element that no member binds, and the serializer writes
        /// those attributes back out on serialization.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each qualified DataSource child becomes one DataSourceType item here, in document order.
        /// The field stays null until the serializer or the property getter fills it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.DataSourceType), ElementName="DataSource", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.DataSourceTypeCollection x__DataSourceCollection;
        
        /// <summary>
        /// Hidden from the serializer so that only the field maps DataSource. The setter stores the
        /// caller's instance as is, so later changes made through either reference are shared.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.DataSourceTypeCollection DataSourceCollection
        {
            get
            {
                if ((this.x__DataSourceCollection == null)) {
                    this.x__DataSourceCollection = new Rdl.DataSourceTypeCollection();
                }
                return this.x__DataSourceCollection;
            }
            set
            {
                x__DataSourceCollection = value;
            }
        }

        /// <summary>
        /// DispId -4 is the COM dispatch ID for enumeration. The public GetEnumerator also lets
        /// foreach run over a DataSourcesType directly.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.DataSourceCollection.GetEnumerator();
        }
        
        public Rdl.DataSourceType Add(Rdl.DataSourceType obj)
        {
            return this.DataSourceCollection.Add(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.DataSourceType this[int index]
        {
            get
            {
                return this.DataSourceCollection[index];
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count
        {
            get
            {
                return this.DataSourceCollection.Count;
            }
        }
        
        public void Clear()
        {
            this.DataSourceCollection.Clear();
        }
        
        /// <summary>
        /// Looks up the item at index and passes that item, not the index, to the collection's
        /// Remove, then returns it to the caller.
        /// </summary>
        public Rdl.DataSourceType Remove(int index)
        {
            Rdl.DataSourceType obj = this.DataSourceCollection[index];
            this.DataSourceCollection.Remove(obj);
            return obj;
        }
        
        public void Remove(object obj)
        {
            ((System.Collections.ArrayList)this.DataSourceCollection).Remove(obj);
        }
    }
}
