/*
 * Keeps every row's Items list in step with this column list. Adding a column pads each table row
 * that is shorter than the new column count with DBNull.Value. Removing a column deletes that
 * position from each row, and clearing empties every row. Name lookups return the first column
 * whose Name matches exactly. The row-syncing members hide the List<T> ones with "new", so they
 * run only when called through this type, not through a List<AdHocDataColumn> reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Columns of an <see cref="AdHocDataTable"/>. Adding or removing a column adds or removes
    /// the matching value in every row of the table.
    /// </summary>
    [Serializable]
    public class AdHocDataColumnsCollection : List<AdHocDataColumn>
    {
        public AdHocDataTable Table { get; set; }

        public AdHocDataColumnsCollection(AdHocDataTable table)
        {
            Table = table;
        }

        public AdHocDataColumnsCollection(AdHocDataTable table, IEnumerable<AdHocDataColumn> columns)
            : base(columns)
        {
            Table = table;
            // Columns handed in may belong to another table, so each one is pointed at this table.
            foreach (AdHocDataColumn column in this)
                column.Table = table;
        }

        public AdHocDataColumn this[string name]
        {
            get
            {
                int index = IndexOf(name);
                // An unknown name gives null rather than an exception.
                return index < 0 ? null : this[index];
            }
        }

        public new void Add(AdHocDataColumn column)
        {
            column.Table = Table;
            base.Add(column);
            // Only rows shorter than the new count get a DBNull.Value, so a row that already holds
            // a value at that position keeps it.
            if (Table != null && Table.Rows != null)
                foreach (AdHocDataRow row in Table.Rows)
                    if (row.Items.Count < Count)
                        row.Items.Add(DBNull.Value);
        }

        public AdHocDataColumn Add(string name)
        {
            var column = new AdHocDataColumn(name, typeof(string));
            Add(column);
            return column;
        }

        public int IndexOf(string name)
        {
            // Matching is ordinal and case-sensitive, so "Name" and "name" are different columns.
            return FindIndex(c => c.Name == name);
        }

        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        public new void RemoveAt(int index)
        {
            base.RemoveAt(index);
            if (Table != null && Table.Rows != null)
                foreach (AdHocDataRow row in Table.Rows)
                    if (index < row.Items.Count)
                        row.Items.RemoveAt(index);
        }

        public new bool Remove(AdHocDataColumn column)
        {
            int index = base.IndexOf(column);
            if (index < 0)
                return false;
            // This goes through the overriding RemoveAt so the rows lose the value too.
            RemoveAt(index);
            return true;
        }

        public new void Clear()
        {
            base.Clear();
            if (Table != null && Table.Rows != null)
                foreach (AdHocDataRow row in Table.Rows)
                    row.Items.Clear();
        }
    }
}
