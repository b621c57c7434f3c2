/*
 * Keeps rows added to an observable collection conformed to one table. Each constructor subscribes
 * the handler before adding anything, so every add, including those made by the copying
 * constructors, passes through it. On each add, the handler remaps a row that belongs to another
 * table by keeping only the values whose column names also exist in this table. It then rebinds
 * the row to this table, padding short rows with DBNull or throwing for rows wider than the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Convenient class for observing changes in the row collection and issue an
    /// exception when number of items of a row added to the collection exceed the number
    /// of columns in the connected Table.
    /// </summary>
    [Serializable]
    public class AdHocDataRowsCollection : System.Collections.ObjectModel.ObservableCollection<AdHocDataRow>
    {
        public AdHocDataTable Table { get; set; }
        private void AdHocDataRowsCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only additions are checked; replacing, removing, moving or resetting leaves rows as
            // they are.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                var continuous = Teltera.AdHoc.AdHocSettings.Culture;
                foreach (AdHocDataRow row in e.NewItems)
                {
                    if (row.Table != null)
                    {
                        var newItems = new List<object>();
                        // Values are kept in the source table's column order, not this table's;
                        // e.g. source columns A,B,C with this table holding C,A gives items [A
                        // value, C value].
                        foreach (AdHocDataColumn column in row.Table.Columns)
                        {
                            if (Table.Columns.Contains(column.Name))
                            {
                                newItems.Add(row[column]);
                            }
                        }
                        row.Items = newItems;
                    }
                    // The row is rebound even when Table is null, in which case the width check
                    // below is skipped.
                    row.Table = Table;
                    if (Table != null)
                    {
                        if (row.Items.Count > Table.Columns.Count)
                        {
                            throw new Exception("Row to be added contains more items than there are columns in table.");
                        }
                        else if (row.Items.Count < Table.Columns.Count)
                        {
                            // E.g. three columns and one item adds two DBNull values.
                            int number = Table.Columns.Count - row.Items.Count;
                            for (int i = 0; i < number; i++)
                            {
                                row.Items.Add(DBNull.Value);
                            }
                        }
                    }
                }
            }
        }

        public AdHocDataRowsCollection()
        {
            this.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.AdHocDataRowsCollection_CollectionChanged);
        }

        public AdHocDataRowsCollection(AdHocDataRowsCollection rows)
        {
            this.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.AdHocDataRowsCollection_CollectionChanged);
            this.Table = rows.Table;
            foreach (var item in rows.Items)
            {
                this.Add(item);
            }
        }

        public AdHocDataRowsCollection(AdHocDataTable table)
        {
            this.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.AdHocDataRowsCollection_CollectionChanged);
            this.Table = table;
        }

        public AdHocDataRowsCollection(AdHocDataTable table, IEnumerable<AdHocDataRow> collection)
        {
            this.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.AdHocDataRowsCollection_CollectionChanged);
            this.Table = table;
            foreach (var item in collection)
            {
                // Each source row's values are copied into a new row, so the handler never touches
                // the original rows.
                this.Add(new AdHocDataRow(item.Items.ToList(), table));
            }
        }
    }
}
