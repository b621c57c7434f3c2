/*
 * Builds the option lists for a pivot editor: the columns that can be picked for the detail
 * report's extra column, and the aggregate functions offered for it. Initialize first resets every
 * public field to empty. It fills them only when the current report set has a detail report with
 * an extra column. GetFields and GetFunctions each return two parallel arrays: display texts at
 * index 0 and values at index 1, so a name and its id share a position.
 */
using Teltera.AdHoc.Database;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc.Webservices
{
    public class PivotData : ResponseObject
    {
        public string CurrentField;
        public string CurrentFunction;
        public string[] FieldNames;
        public string[] FieldIds;
        public string[] FunctionNames;
        public string[] FunctionIds;

        public int PerPageCount;

        /// <summary>
        /// Uses the detail's joined tables when it has any, otherwise the report set's own joined
        /// tables.
        /// </summary>
        private static List<string[]> GetFields(ReportSet rs)
        {
            var detail = rs.ExistingDetailOrNull;
            var listNames = new List<string>();
            var listValues = new List<string>();
            var source = detail != null && detail.JoinedTables.Count != 0 ? detail.JoinedTables : rs.JoinedTables;
            var arr = new string[source.Count];
            var cnt = 0;
            var usedNames = new Dictionary<string, int>();
            foreach (var jt in source)
            {
                var index = 1;
                var tableName = jt.TableName + jt.AliasWithSeparatorOrEmpty;
                // Repeated table names are numbered so each one stays distinct. Three joins of
                // "Orders" yield "Orders", "Orders*2" and "Orders*3", because each pass stores the
                // index it used.
                if (usedNames.ContainsKey(tableName)) index = usedNames[tableName] + 1;
                arr[cnt++] = string.Format("{0}{1}", tableName, index > 1 ? string.Format("*{0}", index) : string.Empty);
                usedNames[tableName] = index;
            }
            var hs = ResponseServer.GetColumnList(arr);
            var isPivot = false;
            // Whether any detail field aggregates or groups decides if binary-group and Text-typed
            // columns are filtered out further down.
            if (detail != null)
            {
                foreach (var field in detail.Fields)
                {
                    if (field.AggregateFunctionKey != StandardAggregateFunctionKey.NONE || field.GroupBy)
                    {
                        isPivot = true;
                        break;
                    }
                }

                // Removes the "..." entry, and every column the detail already uses, from every
                // table's list. A field with an alias table is matched as the column name, an
                // apostrophe, then the alias.
                foreach (var f in detail.Fields)
                {
                    var columnName = f.ColumnName;
                    if (!string.IsNullOrEmpty(f.AliasTable))
                        columnName += "'" + f.AliasTable;

                    foreach (ListItemCollection lic in hs.Values)
                    {
                        var li = lic.FindByValue("...");

                        if (li != null)
                            lic.Remove(li);

                        li = lic.FindByValue(columnName);

                        if (li != null)
                            lic.Remove(li);
                    }
                }
            }

            // The "" group is copied unfiltered. Other groups are rebuilt from their surviving
            // items and dropped entirely if none remain.
            var hs1 = new System.Collections.Hashtable(hs.Count);
            if (hs.ContainsKey("")) hs1.Add("", hs[""]);
            foreach (var k in hs.Keys)
            {
                if (k.ToString() == "") continue;

                var lic = (ListItemCollection)hs[k];
                var nlic = new ListItemCollection();

                foreach (ListItem li in lic)
                {
                    if (isPivot)
                    {
                        var group = li.Attributes["dataTypeGroup"];
                        var type = li.Attributes["dataType"];

                        if (group == "Binary" || type == "Text")
                            continue;
                    }
                    // Apostrophes in values are escaped with a backslash. The apostrophe matches
                    // the column'alias form used above.
                    if (li.Value.Contains("'"))
                    {
                        li.Value = li.Value.Replace("'", "\\'");
                    }

                    nlic.Add(li);
                }

                if (nlic.Count > 0) hs1.Add(k, nlic);
            }

            var sourceMass = new string[hs1.Count];
            var sourceNum = 0;

            foreach (string key in hs1.Keys) { sourceMass[sourceNum] = key; sourceNum++; }

            // Sorting the group keys gives the output a fixed group order regardless of hashtable
            // enumeration order.
            System.Array.Sort(sourceMass);

            // Output layout: a named group gets a header row with an empty value, then its items,
            // then a blank separator row. The "zzz@CalcFilerValues" group gets a "------" header
            // and no separator. The "" group's items appear with neither.
            foreach (var k in sourceMass)
            {
                if (k != "" && k != "zzz@CalcFilerValues")
                {
                    listNames.Add(k);
                    listValues.Add("");
                }
                if (k == "zzz@CalcFilerValues")
                {
                    listNames.Add("------");
                    listValues.Add("");
                }
                foreach (ListItem li in (ListItemCollection)hs1[k])
                {
                    listNames.Add(li.Text);
                    listValues.Add(li.Value);
                }

                if (k != "" && k != "zzz@CalcFilerValues")
                {
                    listNames.Add("");
                    listValues.Add("");
                }
            }

            return new List<string[]> { listNames.ToArray(), listValues.ToArray() };
        }

        /// <summary>
        /// Functions are chosen by the type group and SQL type of the extra column's database
        /// column. When there is no column, the group is null and the type is empty. Only the list
        /// stored under the "" key is used.
        /// </summary>
        private static List<string[]> GetFunctions(ReportSet rs)
        {
            var report = rs.ExistingDetailOrNull;
            var typeGroup = report != null && report.ExtraColumn.DbColumn != null ? Utility.GetSqlTypeGroup(report.ExtraColumn.DbColumn.SqlType).ToString() : default(string);
            var type = report != null && report.ExtraColumn.DbColumn != null ? report.ExtraColumn.DbColumn.SqlType.ToString() : "";
            var goodFuncs0 = (ListItemCollection)ResponseServer.GetFunctionList(typeGroup, type, "...", true, false, true, false, false)[""];
            var funcNames = new List<string>();
            var funcValues = new List<string>();

            foreach (ListItem li in goodFuncs0)
            {
                funcNames.Add(li.Text);
                funcValues.Add(li.Value);
            }

            return new List<string[]> { funcNames.ToArray(), funcValues.ToArray() };
        }

        public void Initialize()
        {
            CurrentField = "";
            CurrentFunction = "";
            FieldNames = new string[0];
            FieldIds = new string[0];
            FunctionNames = new string[0];
            FunctionIds = new string[0];
            PerPageCount = 0;

            var rs = AdHocContext.CurrentReportSet;
            var report = rs != null ? rs.ExistingDetailOrNull : null;
            // The extra column must exist before it is read below. Its DbColumn may still be null,
            // which leaves CurrentField empty.
            if (rs != null && report != null && report.ExtraColumn != null)
            {
                CurrentField = report.ExtraColumn.DbColumn != null ? report.ExtraColumn.DbColumn.FullName : "";
                CurrentFunction = report.ExtraColumn.AggregateFunctionKey;

                var lists1 = GetFields(rs);

                FieldNames = lists1[0];
                FieldIds = lists1[1];

                var lists2 = GetFunctions(rs);

                FunctionNames = lists2[0];
                FunctionIds = lists2[1];

                // Taken from the report set only inside this guard. Otherwise it stays 0.
                PerPageCount = rs.ColumnsInPivotGroup;
            }
        }
    }
}
