/*
 * Serializable Fusion column record holding a name, raw DbType text and a SqlType; it mirrors the
 * AdHoc ColumnItem but uses different field names.
 */
using System;
using Teltera.AdHoc.Database;
// ReSharper disable once CheckNamespace

namespace Teltera.Fusion
{
    [Serializable]
    public struct ColumnItem
    {
        public string Name;
        public string DbType;
        public SqlType SqlType;
    }
}
