/*
 * Presents a list of StaticRow elements as a list object. The XML serializer fills the public
 * collection field. GetEnumerator, the indexer, Count, Add, Clear and both Remove overloads all go
 * through the StaticRowCollection property, which creates that collection on first read.
 * RowGroupingType holds instances of this class in its StaticRows collection.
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
	[XmlType(TypeName = "StaticRowsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class StaticRowsType
	{
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// Each StaticRowType entry is written as its own qualified StaticRow element, with no
		/// wrapper element.
		/// </summary>
		[XmlElement(Type = typeof(StaticRowType), ElementName = "StaticRow", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StaticRowTypeCollection x__StaticRowCollection;
		/// <summary>
		/// The COM enumerator dispatch id lets COM clients iterate the static rows.
		/// </summary>
		[DispId(-4)]
		public IEnumerator GetEnumerator()
		{
			return this.StaticRowCollection.GetEnumerator();
		}
		public StaticRowType Add(StaticRowType obj)
		{
			return this.StaticRowCollection.Add(obj);
		}
		[XmlIgnore()]
		public StaticRowType this[int index]
		{
			get
			{
				return this.StaticRowCollection[index];
			}
		}
		[XmlIgnore()]
		public int Count
		{
			get
			{
				return this.StaticRowCollection.Count;
			}
		}
		public void Clear()
		{
			this.StaticRowCollection.Clear();
		}
		/// <summary>
		/// Looks up the row at the index, then removes that same instance and hands it back.
		/// </summary>
		public StaticRowType Remove(int index)
		{
			StaticRowType local = this.StaticRowCollection[index];
			this.StaticRowCollection.Remove(local);
			return local;
		}
		public void Remove(object obj)
		{
			this.StaticRowCollection.Remove(obj);
		}
		[XmlIgnore()]
		public StaticRowTypeCollection StaticRowCollection
		{
			get
			{
				// A null field becomes a new empty collection here, so the list members never see
				// null.
				if (x__StaticRowCollection == null)
				{
					x__StaticRowCollection = new StaticRowTypeCollection();
				}
				return x__StaticRowCollection;
			}
			set
			{
				x__StaticRowCollection = value;
			}
		}
	}
}
