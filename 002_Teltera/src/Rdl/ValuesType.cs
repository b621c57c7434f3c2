/*
 * Keeps the data-bound Value elements as a string list: the serializer reads and writes the public
 * field, while the lazy property backs every list-style member, so they never meet a null
 * collection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Rdl
{
	/// <summary>
	/// The data bound values.
	/// </summary>
	/// <remarks>
	/// Contains a collection of string values.
	/// </remarks>
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[XmlType(TypeName="ValuesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	public class ValuesType
	{
		/// <summary>
		/// Holds attributes that no member maps, so they are kept when the object is written back.
		/// </summary>
		[XmlAnyAttribute()] public XmlAttribute[] AnyAttr;

		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(ElementName="Value", IsNullable=false, Form=XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public ValueCollection x__ValueCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public ValueCollection ValueCollection
		{
			// A missing Value list becomes an empty collection on first read rather than null.
			get {if (x__ValueCollection == null) {x__ValueCollection = new ValueCollection();} return x__ValueCollection;}
			set {x__ValueCollection = value;}
		}
		/// <summary>
		/// DispId -4 marks the COM enumerator; the public method also lets foreach walk the values.
		/// </summary>
		[DispId(-4)] public IEnumerator GetEnumerator() {return this.ValueCollection.GetEnumerator();}
		public String Add(string obj) {return this.ValueCollection.Add(obj);}
		[XmlIgnore] public string this[int index] {get {return this.ValueCollection[index];}}
		[XmlIgnore] public int Count {get {return this.ValueCollection.Count;}}
		public void Clear() {this.ValueCollection.Clear();}
		/// <summary>
		/// Removal goes by the fetched string, not the position, and the removed string is
		/// returned.
		/// </summary>
		public string Remove(int index) {string value=this.ValueCollection[index]; this.ValueCollection.Remove(value); return value;}
		public void Remove(object obj) {((ArrayList)this.ValueCollection).Remove(obj);}
	}
}
