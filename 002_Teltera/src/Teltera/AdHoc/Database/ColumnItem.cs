/*
 * Serializable record of one column: its name, its raw database type text and its SqlType.
 */
using System;

namespace Teltera.AdHoc.Database {
    [Serializable]
    public struct ColumnItem {
        public string Name;
        public string dbType;
        public SqlType Type;
    }
}
