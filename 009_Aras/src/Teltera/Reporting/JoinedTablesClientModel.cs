/*
 * Plain models that describe the tables joined into a report. The outer class collects join
 * descriptions through an internal add method and exposes them only as an enumeration.
 */
using System.Collections.Generic;

namespace Aras.Teltera.Reporting
{
    public class JoinedTablesClientModel
    {
        internal void AddJoinedTable(JoinedTableClientModel joinedTable)
        {
            joinedTables.Add(joinedTable);
        }
        private IList<JoinedTableClientModel> joinedTables = new List<JoinedTableClientModel>();
        public IEnumerable<JoinedTableClientModel> JoinedTables {
            get
            {
                // The list itself is returned, typed as IEnumerable, so callers see later
                // additions.
                return joinedTables;
            }
        }
    }

    public class JoinedTableClientModel
    {
        public string JoinType { get; set;}
        public string LeftConditionColumn { get; set;}
        public string RightConditionColumn { get; set;}
        public string RightConditionTable { get; set;}
        public string RightAlias { get; set;}
    }
}
