/*
 * Wraps a list of DataRow elements so the object behaves as a list and serializes as repeated
 * qualified children. Every list operation goes through the DataRowCollection property. That
 * property lazily creates the collection held in the public field the XML serializer populates.
 * Reading Count or enumerating therefore allocates an empty collection even when no rows exist.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
namespace Rdl
{
	[Serializable]
	[XmlType(TypeName = "DataRowsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataRowsType
	{
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// ElementName fixes the XML name, so renaming this field would not change the document
		/// format; IsNullable false means null entries get no xsi:nil element.
		/// </summary>
		[XmlElement(Type = typeof(DataRowType), ElementName = "DataRow", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataRowTypeCollection x__DataRowCollection;
		/// <summary>
		/// The COM enumerator dispatch id lets COM callers iterate the rows.
		/// </summary>
		[DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			return this.DataRowCollection.GetEnumerator();
		}
		public DataRowType Add(DataRowType obj)
		{
			return this.DataRowCollection.Add(obj);
		}
		[XmlIgnore()]
		public DataRowType this[int index]
		{
			get
			{
				return this.DataRowCollection[index];
			}
		}
		[XmlIgnore()]
		public int Count
		{
			get
			{
				return this.DataRowCollection.Count;
			}
		}
		public void Clear()
		{
			this.DataRowCollection.Clear();
		}
		/// <summary>
		/// Removal is by reference, after looking the row up at the given index.
		/// </summary>
		public DataRowType Remove(int index)
		{
			DataRowType local = this.DataRowCollection[index];
			this.DataRowCollection.Remove(local);
			return local;
		}
		public void Remove(object obj)
		{
			this.DataRowCollection.Remove(obj);
		}
		[XmlIgnore()]
		public DataRowTypeCollection DataRowCollection
		{
			get
			{
				// Creating the collection here lets callers add rows without a null check.
				if (x__DataRowCollection == null)
				{
					x__DataRowCollection = new DataRowTypeCollection();
				}
				return x__DataRowCollection;
			}
			set
			{
				x__DataRowCollection = value;
			}
		}
	}
}
