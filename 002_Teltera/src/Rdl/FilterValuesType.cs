/*
 * Keeps a report definition's FilterValue elements as a string list: the XmlSerializer uses the
 * public field, and the list-style members below all go through the lazily creating property, so
 * none of them sees null.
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
	/// Contains one or more filter values.
	/// </summary>
	/// <remarks>
	/// Contains a collection of string values.
	/// </remarks>
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[XmlType(TypeName="FilterValuesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	public class FilterValuesType
	{
		[XmlAnyAttribute()] public XmlAttribute[] AnyAttr;

		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(ElementName="FilterValue", IsNullable=false, Form=XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public FilterValueCollection x__FilterValueCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public FilterValueCollection FilterValueCollection
		{
			// Creates an empty collection on first read, so a definition without FilterValue
			// elements gives Count 0.
			get {if (x__FilterValueCollection == null) {x__FilterValueCollection = new FilterValueCollection();} return x__FilterValueCollection;}
			// Null may be assigned; the next read replaces it with an empty collection.
			set {x__FilterValueCollection = value;}
		}
		[DispId(-4)] public IEnumerator GetEnumerator() {return this.FilterValueCollection.GetEnumerator();}
		public String Add(string obj) {return this.FilterValueCollection.Add(obj);}
		[XmlIgnore] public string this[int index] {get {return this.FilterValueCollection[index];}}
		[XmlIgnore] public int Count {get {return this.FilterValueCollection.Count;}}
		public void Clear() {this.FilterValueCollection.Clear();}
		/// <summary>
		/// Fetches by position, then removes by value; an index the indexer rejects throws before
		/// anything is removed.
		/// </summary>
		public string Remove(int index) {string value=this.FilterValueCollection[index]; this.FilterValueCollection.Remove(value); return value;}
		/// <summary>
		/// The cast requires the collection to derive from ArrayList, which lets any object be
		/// passed to Remove.
		/// </summary>
		public void Remove(object obj) {((ArrayList)this.FilterValueCollection).Remove(obj);}
	}
}
