/*
 * Holds report data as columns, rows of value lists and a name-keyed property bag, and converts it
 * to and from System.Data.DataTable. The table owns its column and row collections; assigning
 * either one through its property points that collection back at this table. Clone and the copy
 * constructor both go through CopySchemaFrom, so they build columns and properties the same way.
 * Grids bound through IListSource get a view of a DataTable that is built from the current rows on
 * every GetList call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	internal class AdHocDataTableTitle : System.Collections.Generic.List<AdHocDataTableTitlePart>
	{
		public AdHocDataTableTitle()
		{
		}

		public AdHocDataTableTitle(AdHocDataTableTitle adHocTableTitle) :
			base(adHocTableTitle)
		{
		}

		/// <summary>
		/// Compares part by part with the given case and trailing-space options; if either title is
		/// null the result is false, even when both are null.
		/// </summary>
		public static bool Equals(AdHocDataTableTitle t1, AdHocDataTableTitle t2, bool caseSensitive, bool trimTrailingSpaces)
		{
			if ((t1 == null) || (t2 == null)) return false;
			if (t1.Count != t2.Count) return false;
			for (int i = t1.Count - 1; i >= 0; --i)
			{
				if (!t1[i].Equals(t2[i], caseSensitive, trimTrailingSpaces))
					return false;
			}
			return true;
		}
	}

	/// <summary>
	/// A serializable bag of objects keyed by string, used for a table's extended properties.
	/// </summary>
	[System.Serializable()]
	public class AdHocDataTableProperties : System.Collections.Specialized.NameObjectCollectionBase
	{
		public AdHocDataTableProperties() : base() { }

		/// <summary>
		/// Copies the keys and hands over the same value objects, so changing a mutable value
		/// through one bag also shows through the other.
		/// </summary>
		public AdHocDataTableProperties(AdHocDataTableProperties properties)
			: base()
		{
			foreach (string key in properties.Keys)
			{
				this[key] = properties[key];
			}
		}

		public object this[string key]
		{
			get { return BaseGet(key); }
			set { BaseSet(key, value); }
		}

		/// <summary>
		/// Scans the keys with the default string equality, so a key only matches when its case and
		/// spelling are exactly the same.
		/// </summary>
		public bool ContainsKey(string key)
		{
			return this.Keys.Cast<string>().Contains(key);
		}
	}

	/// <summary>
	/// Light table of report data: named columns, rows of values and free-form properties.
	/// </summary>
	[System.Serializable()]
	public class AdHocDataTable : System.ComponentModel.IListSource
	{
		private AdHocDataColumnsCollection columns;
		private AdHocDataRowsCollection rows;

		// The report grids take the table as their DataSource and read each item as a DataRowView.
		bool System.ComponentModel.IListSource.ContainsListCollection { get { return false; } }
		/// <summary>
		/// Each call builds a new DataTable, so edits made through the returned view do not reach
		/// this table's rows.
		/// </summary>
		System.Collections.IList System.ComponentModel.IListSource.GetList() { return GetDataTable().DefaultView; }

		public string Name { get; set; }
		public bool CaseSensitive { get; set; }
		public bool FullyPulled { get; set; }
		public AdHocDataTableProperties ExtendedProperties { get; set; }

		/// <summary>
		/// The setter points the new collection and each of its columns at this table; a null value
		/// throws when the collection is dereferenced.
		/// </summary>
		public AdHocDataColumnsCollection Columns
		{
			get { return columns; }
			set
			{
				columns = value;
				columns.Table = this;
				foreach (AdHocDataColumn column in columns)
					column.Table = this;
			}
		}

		public AdHocDataRowsCollection Rows
		{
			get { return rows; }
			set { rows = value; rows.Table = this; }
		}

		public AdHocDataTable()
		{
			columns = new AdHocDataColumnsCollection(this);
			rows = new AdHocDataRowsCollection(this);
			ExtendedProperties = new AdHocDataTableProperties();
		}

		public AdHocDataTable(string name) : this()
		{
			Name = name;
		}

		/// <summary>
		/// Takes column names and types, each row's item array and the extended properties; keys
		/// are turned into strings with ToString.
		/// </summary>
		public AdHocDataTable(System.Data.DataTable table) : this(table.TableName)
		{
			CaseSensitive = table.CaseSensitive;
			foreach (System.Data.DataColumn column in table.Columns)
				columns.Add(new AdHocDataColumn(column.ColumnName, column.DataType));
			foreach (System.Data.DataRow row in table.Rows)
				rows.Add(new AdHocDataRow(row.ItemArray, null));
			foreach (System.Collections.DictionaryEntry entry in table.ExtendedProperties)
				ExtendedProperties[entry.Key.ToString()] = entry.Value;
		}

		/// <summary>
		/// The new rows get the source rows' item lists and no table; the columns are rebuilt by
		/// CopySchemaFrom.
		/// </summary>
		public AdHocDataTable(AdHocDataTable table) : this(table.Name)
		{
			CopySchemaFrom(table);
			foreach (AdHocDataRow row in table.Rows)
				rows.Add(new AdHocDataRow(row.Items, null));
		}

		/// <summary>
		/// Appends columns rather than replacing them, so it is only run on freshly built tables
		/// that have no columns yet.
		/// </summary>
		private void CopySchemaFrom(AdHocDataTable table)
		{
			CaseSensitive = table.CaseSensitive;
			FullyPulled = table.FullyPulled;
			ExtendedProperties = new AdHocDataTableProperties(table.ExtendedProperties);
			foreach (AdHocDataColumn column in table.Columns)
				columns.Add(new AdHocDataColumn(column.Name, column.DataType) { ExcelFormat = column.ExcelFormat, ExcelDataType = column.ExcelDataType });
		}

		/// <summary>
		/// Same columns and properties, no rows.
		/// </summary>
		public AdHocDataTable Clone()
		{
			var result = new AdHocDataTable(Name);
			result.CopySchemaFrom(this);
			return result;
		}

		/// <summary>
		/// Same columns, properties and a copy of every row.
		/// </summary>
		public AdHocDataTable Copy()
		{
			return new AdHocDataTable(this);
		}

		/// <summary>
		/// A new row of DBNull values for this table; it is not added to Rows.
		/// </summary>
		public AdHocDataRow NewRow()
		{
			return new AdHocDataRow(Enumerable.Repeat((object)System.DBNull.Value, columns.Count), this);
		}

		/// <summary>
		/// Adds a copy of the row; its values are matched to this table's columns by name.
		/// </summary>
		public void ImportRow(AdHocDataRow row)
		{
			rows.Add(new AdHocDataRow(row.Items, row.Table));
		}

		/// <summary>
		/// Keeps only the given columns (matched by name), in their order, with their values.
		/// </summary>
		public void UpdateSchema(AdHocDataColumn[] newColumns)
		{
			// The positions are worked out against the old columns before Columns is replaced. For
			// example, with old columns A, B, C and new columns C, X, the indices are [2, -1], and
			// the row [1, 2, 3] becomes [3, DBNull].
			var indices = newColumns.Select(c => columns.IndexOf(c.Name)).ToArray();
			foreach (AdHocDataRow row in rows)
			{
				var items = row.Items;
				row.Items = indices.Select(i => i < 0 ? System.DBNull.Value : items[i]).ToList();
			}
			Columns = new AdHocDataColumnsCollection(this, newColumns.Select(c => new AdHocDataColumn(c.Name, c.DataType) { ExcelFormat = c.ExcelFormat, ExcelDataType = c.ExcelDataType }));
		}

		public System.Data.DataTable GetDataTable()
		{
			var result = new System.Data.DataTable(Name);
			result.CaseSensitive = CaseSensitive;
			foreach (AdHocDataColumn column in columns)
			{
				string name = column.Name;
				// Repeated names get a number added, so three columns named Id become Id, Id1 and
				// Id2.
				for (int i = 1; result.Columns.Contains(name); i++)
					name = column.Name + i;
				result.Columns.Add(name, column.DataType ?? typeof(object));
			}
			foreach (AdHocDataRow row in rows)
			{
				var values = new object[columns.Count];
				// A short row leaves its last slots unset, and any items past the column count are
				// dropped.
				for (int i = 0; i < values.Length && i < row.Items.Count; i++)
				{
					object value = row.Items[i] ?? System.DBNull.Value;
					// A value of the wrong type is converted to the column type, and a value that
					// cannot be converted becomes DBNull rather than stopping the export.
					if (value != System.DBNull.Value && !result.Columns[i].DataType.IsInstanceOfType(value))
					{
						try { value = System.Convert.ChangeType(value, result.Columns[i].DataType); }
						catch { value = System.DBNull.Value; }
					}
					values[i] = value;
				}
				result.Rows.Add(values);
			}
			foreach (string key in ExtendedProperties.Keys)
				result.ExtendedProperties[key] = ExtendedProperties[key];
			return result;
		}
	}
}
