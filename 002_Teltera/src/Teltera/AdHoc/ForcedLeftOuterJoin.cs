/*
 * Serializable pair of table names for a left outer join; the single-table constructor leaves
 * RightTable null.
 */
using System;

namespace Teltera.AdHoc
{
    [Serializable]
    internal class ForcedLeftOuterJoin
    {
        internal string LeftTable;
        internal string RightTable;

        internal ForcedLeftOuterJoin(string primaryTable, string foreignTable)
        {
            LeftTable = primaryTable;
            RightTable = foreignTable;
        }

        internal ForcedLeftOuterJoin(string table)
        {
            LeftTable = table;
            RightTable = null;
        }
    }
}
