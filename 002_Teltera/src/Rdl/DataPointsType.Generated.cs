/*
 * Lets the XML serializer read and write a list of DataPoint elements while code treats the object
 * itself as a list. Every member forwards to one DataPointTypeCollection held in a public field.
 * The serializer fills that field directly. The indexer, Count, Add, Clear and both Remove
 * overloads reach it through the DataPointCollection property, which creates an empty collection
 * the first time it is read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
namespace Rdl
{
	[Serializable]
	[XmlType(TypeName = "DataPointsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataPointsType
	{
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// Each entry is written as its own qualified DataPoint element, with no wrapper element;
		/// the serializer uses this field and ignores the property below.
		/// </summary>
		[XmlElement(Type = typeof(DataPointType), ElementName = "DataPoint", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataPointTypeCollection x__DataPointCollection;
		/// <summary>
		/// Dispatch id -4 marks the method that returns the enumerator to COM clients.
		/// </summary>
		[DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			return this.DataPointCollection.GetEnumerator();
		}
		public DataPointType Add(DataPointType obj)
		{
			return this.DataPointCollection.Add(obj);
		}
		[XmlIgnore()]
		public DataPointType this[int index]
		{
			get
			{
				return this.DataPointCollection[index];
			}
		}
		[XmlIgnore()]
		public int Count
		{
			get
			{
				return this.DataPointCollection.Count;
			}
		}
		public void Clear()
		{
			this.DataPointCollection.Clear();
		}
		/// <summary>
		/// Fetches the item by position first so it can still be returned once removed by
		/// reference.
		/// </summary>
		public DataPointType Remove(int index)
		{
			DataPointType local = this.DataPointCollection[index];
			this.DataPointCollection.Remove(local);
			return local;
		}
		public void Remove(object obj)
		{
			this.DataPointCollection.Remove(obj);
		}
		[XmlIgnore()]
		public DataPointTypeCollection DataPointCollection
		{
			get
			{
				// The getter never returns null: a field left null, or set to null, is replaced
				// with a new empty collection.
				if (x__DataPointCollection == null)
				{
					x__DataPointCollection = new DataPointTypeCollection();
				}
				return x__DataPointCollection;
			}
			set
			{
				x__DataPointCollection = value;
			}
		}
	}
}
