/*
 * Holds one row's values by position, in a copied list. Lookups by name or column go through the
 * owning table's column list. A row with no table, or a name the table lacks, throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.AdHoc
{
    /// <summary>
    /// One row of an <see cref="AdHocDataTable"/>: values in column order.
    /// </summary>
    [Serializable]
    public class AdHocDataRow
    {
        public List<object> Items { get; set; }

        public AdHocDataTable Table { get; set; }

        public AdHocDataRow(IEnumerable<object> items, AdHocDataTable table)
        {
            // The items are copied, so later changes to the caller's sequence do not reach the
            // row.
            Items = new List<object>(items);
            Table = table;
        }

        public object this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        public object this[string columnName]
        {
            get { return Items[IndexOf(columnName)]; }
            set { Items[IndexOf(columnName)] = value; }
        }

        public object this[AdHocDataColumn column]
        {
            get { return this[column.Name]; }
            set { this[column.Name] = value; }
        }

        public object[] ItemArray
        {
            // Returns a new array on each read, so writing into it does not change the row.
            get { return Items.ToArray(); }
        }

        private int IndexOf(string columnName)
        {
            // Without a table the index stays -1 and the same ArgumentException is thrown as for
            // an unknown name.
            int index = Table == null ? -1 : Table.Columns.IndexOf(columnName);
            if (index < 0)
                throw new ArgumentException(string.Format("Column '{0}' does not belong to the table.", columnName));
            return index;
        }
    }
}
