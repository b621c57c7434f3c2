/*
 * Serializable value type grouping a table's schema and name with its list of ColumnItem entries;
 * Columns stays null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace Teltera.AdHoc.Database {
    [Serializable]
    public struct TableItem {
        public string Schema;
        public string Name;
        public IList<ColumnItem> Columns;
    }
}
