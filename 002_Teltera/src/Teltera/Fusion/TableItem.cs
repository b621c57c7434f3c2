/*
 * Serializable Fusion table record; Columns holds Fusion ColumnItem values, not the AdHoc ones,
 * and stays null until it is set.
 */
using System;
using System.Collections.Generic;
// ReSharper disable once CheckNamespace

namespace Teltera.Fusion
{
    [Serializable]
    public struct TableItem
    {
        public string Schema;
        public string Name;
        public IList<ColumnItem> Columns;
    }
}
