/*
 * Typed list of TableFormatResult items built on CollectionBase, carrying the source table, its
 * formatted copy and the pivot column names alongside the results. The indexer casts each stored
 * item back to TableFormatResult.
 */
using System.Collections;

namespace Teltera.AdHoc
{
    public class TableFormatResultCollection : CollectionBase
    {
        public AdHocDataTable Source { get; set; }
        public AdHocDataTable FormattedSource { get; set; }
        public string[] PivotColumns { get; set; }

        public TableFormatResult this[int index]
        {
            get { return (TableFormatResult)List[index]; }
            set { List[index] = value; }
        }

        public int Add(TableFormatResult value) { return List.Add(value); }
        /// <summary>
        /// Appends every item of the other collection in order; its Source, FormattedSource and
        /// PivotColumns are not copied.
        /// </summary>
        public void Add(TableFormatResultCollection value)
        {
            foreach (TableFormatResult item in value)
            {
                List.Add(item);
            }
        }
        public int IndexOf(TableFormatResult value) { return List.IndexOf(value); }
        public void Insert(int index, TableFormatResult value) { List.Insert(index, value); }
        public void Remove(TableFormatResult value) { List.Remove(value); }
        public bool Contains(TableFormatResult value) { return List.Contains(value); }
    }
}
