/*
 * Keeps columns in a string-keyed collection, normally keyed by column name, for one table or
 * stored procedure. Adding or setting a column through this class points the column at the
 * collection's Table, so Table should be assigned before columns are added. The XML form wraps
 * Column elements in a Columns element and rebuilds the collection through Add.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;
using System.Collections.Specialized;

namespace Teltera.AdHoc.Database
{
	[Serializable]
	public class ColumnCollection : NameObjectCollectionBase, IXmlSerializable
	{
		private Table table;
		private StoredProcedure storepdProcedure;

		public Table Table
		{
			get { return table; }
			set { table = value; }
		}
		public StoredProcedure StoredProcedure
		{
			get { return storepdProcedure; }
			set { storepdProcedure = value; }
		}
		
		#region constructors

		public ColumnCollection()
			: base()
		{
		}

		public ColumnCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region properties

		public Column this[int index]
		{
			get { return (Column)BaseGet(index); }
			set { value.Table = Table; BaseSet(index, value); }
		}

		public Column this[string key]
		{
			get { return (Column)BaseGet(key); }
			set { value.Table = Table; BaseSet(key, value); }
		}

		public string[] AllKeys
		{
			get { return BaseGetAllKeys(); }
		}

		public Column[] AllValues
		{
			get { return (Column[])BaseGetAllValues(typeof(Column)); }
		}

		public bool HasKeys
		{
			get { return BaseHasKeys(); }
		}

		#endregion

		#region methods

		public void Add(string key, Column value)
		{
			value.Table = Table;
			base.BaseAdd(key, value);
		}

		public void Remove(string key)
		{
			BaseRemove(key);
		}

		public void Remove(int index)
		{
			BaseRemoveAt(index);
		}

		public void Clear()
		{
			BaseClear();
		}

		/// <summary>
		/// Matches by name only, so a different Column object with the same Name counts as
		/// contained.
		/// </summary>
		public bool Contains(Column value)
		{
			return BaseGet(value.Name) != null;
		}

		public bool Contains(string value)
		{
			return BaseGet(value) != null;
		}

		/// <summary>
		/// Replaces the content with the same Column objects as the other collection.
		/// </summary>
		public void ShallowCopyFrom(ColumnCollection other)
		{
			// Uses BaseAdd instead of Add, so copied columns keep whatever Table they already had
			// rather than taking this collection's Table.
			BaseClear();
			for (int i = 0; i < other.Count; i++)
				BaseAdd(other.BaseGetKey(i), other[i]);
		}

		#endregion

		#region IXmlSerializable

		/// <summary>
		/// Expects the reader on the Columns element. Each Column is read into a blank column and
		/// re-added under its own Name, so its Table becomes this collection's Table.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader.Name != "Columns")
				return;
			reader.Read(); // move to root element node
			reader.Read();

			while (reader.Name == "Column")
			{
				Column col = new Column("", SqlType.Unknown);
				col.ReadXml(reader);

				Add(col.Name, col);
				reader.Read();
			}

			reader.Read();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Columns");

			foreach (Column col in AllValues)
				col.WriteXml(writer);

			writer.WriteEndElement();
		}

		public XmlSchema GetSchema() { return null; }

		#endregion
	}
}
