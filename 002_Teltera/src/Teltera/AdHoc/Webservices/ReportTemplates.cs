/*
 * Builds a column-substitution template from a saved report set, and later applies a chosen
 * mapping to produce a rewritten set. InitializeFromReportSet gathers the columns a set uses
 * (report fields, extra columns, group-by fields and filters) into three parallel lists.
 * CollectFields fills those lists and AddColumns turns them into FieldTemplate entries, one per
 * distinct column and type group. Each entry's Id is a hash of the column's full name and type
 * group. GenerateReport reloads the set and, through GetSubstitutedColumn, rebuilds the same hash
 * to find each replacement in the caller's assignations. It then rebuilds the join list from the
 * new tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Webservices
{
    /// <exclude/>
    public class FieldTemplate
    {
        /// <summary>
        /// Id is the key GenerateReport expects in its assignations. TypeGroup is 0 for numbers, 1
        /// for dates and times, 2 for text and 3 for any.
        /// </summary>
        public string Id;
        public int TypeGroup;
        public string TypeGroupName;
    }

    /// <exclude/>
    public class ReportTemplate: ResponseObject
    {
        public string ReportSetName;
        public FieldTemplate[] FieldTemplates;

        /// <summary>
        /// Lookups shared by all instances and filled on the first AddColumns call. typeNames gives
        /// the label and typeNums the numeric group. Several SQL groups fold together, e.g. Real
        /// and Money both become Number / 0.
        /// </summary>
        private static Dictionary<SqlTypeGroup, string> typeNames;
        private static Dictionary<SqlTypeGroup, int> typeNums;

        /// <summary>
        /// Expects the three lists in the same order, with index i describing one column. A
        /// descriptions or afKeys list shorter than columns throws ArgumentOutOfRangeException.
        /// </summary>
        private static FieldTemplate[] AddColumns(List<Column> columns, List<string> descriptions, List<string> afKeys)
        {
            if (typeNames == null)
            {
                typeNames = new Dictionary<SqlTypeGroup, string>();
                typeNames.Add(SqlTypeGroup.Numeric, "Number");
                typeNames.Add(SqlTypeGroup.Real, "Number");
                typeNames.Add(SqlTypeGroup.Money, "Number");
                typeNames.Add(SqlTypeGroup.DateTime, "Date");
                typeNames.Add(SqlTypeGroup.Date, "Date");
                typeNames.Add(SqlTypeGroup.Time, "Date");
                typeNames.Add(SqlTypeGroup.String, "Text");
                typeNames.Add(SqlTypeGroup.None, "Any");

                typeNums = new Dictionary<SqlTypeGroup, int>();
                typeNums.Add(SqlTypeGroup.Numeric, 0);
                typeNums.Add(SqlTypeGroup.Real, 0);
                typeNums.Add(SqlTypeGroup.Money, 0);
                typeNums.Add(SqlTypeGroup.DateTime, 1);
                typeNums.Add(SqlTypeGroup.Date, 1);
                typeNums.Add(SqlTypeGroup.Time, 1);
                typeNums.Add(SqlTypeGroup.String, 2);
                typeNums.Add(SqlTypeGroup.None, 3);
            }

            Hashtable usedIds = new Hashtable();
            List<FieldTemplate> templates = new List<FieldTemplate>();
            for (int i = 0; i < columns.Count; i++)
            {
                // Null entries are skipped and produce no template.
                if (columns[i] == null) continue;
                // work out the type group from column and aggregate function
                SqlTypeGroup columnTypeGroup = Utility.GetSqlTypeGroup(columns[i].SqlType);
                // A COUNT or COUNT DISTINCT result is a number whatever the column type, so such a
                // column is templated as Numeric. For example, a text column under COUNT gets
                // TypeGroup 0 and the prefix Number.
                if (!String.IsNullOrEmpty(afKeys[i])
                    && BaseFunctionKey.IsEquals(afKeys[i], StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT))
                {
                    columnTypeGroup = SqlTypeGroup.Numeric;
                }
                // The key joins full name and numeric group value. The same column used plainly
                // and under COUNT therefore yields two different Ids, and GetSubstitutedColumn
                // must build the key the same way.
                string id = HashingToolkit.GetLiteralHash(columns[i].FullName + "###" + ((int) columnTypeGroup).ToString());
                // Repeats across reports and filters collapse to the first occurrence, whose
                // description is kept. Groups absent from typeNames get no template.
                if (!usedIds.ContainsKey(id) && typeNames.ContainsKey(columnTypeGroup))
                {
                    // add distinct, comparable columns only
                    usedIds.Add(id, 0);
                    FieldTemplate template = new FieldTemplate();
                    template.Id = id;
                    template.TypeGroup = typeNums[columnTypeGroup];
                    // Example: a date column whose field is described Order Date yields the name
                    // "Date - Order Date".
                    template.TypeGroupName = typeNames[columnTypeGroup] + " - " + (descriptions[i]);
                    templates.Add(template);
                }
            }
            return templates.ToArray();
        }

        /// <summary>
        /// Appends in a fixed order: fields, extra column, extra column values, the group-by field,
        /// then report filters. All three lists grow in step so AddColumns can pair them by index.
        /// </summary>
        private static void CollectFields(Report report, List<Column> columnsToAdd, List<string> descriptions, List<string> afKeys)
        {
            foreach (Field f in report.Fields)
            {
                columnsToAdd.Add(f.DbColumn);
                descriptions.Add(f.Description);
                afKeys.Add(f.AggregateFunctionKey);
            }
            if (report.ExtraColumn != null)
            {
                columnsToAdd.Add(report.ExtraColumn.DbColumn);
                descriptions.Add(report.ExtraColumn.Description);
                afKeys.Add(report.ExtraColumn.AggregateFunctionKey);
            }
            foreach (Field f in report.ExtraColumnValue)
            {
                columnsToAdd.Add(f.DbColumn);
                descriptions.Add(f.Description);
                afKeys.Add(f.AggregateFunctionKey);
            }
            if (report.GroupByFieldWhenUsedAllFields != null)
            {
                columnsToAdd.Add(report.GroupByFieldWhenUsedAllFields.DbColumn);
                descriptions.Add(report.GroupByFieldWhenUsedAllFields.Description);
                afKeys.Add(report.GroupByFieldWhenUsedAllFields.AggregateFunctionKey);
            }
            // Filters store only a column name, so the column is resolved from the schema. The
            // null aggregate key means a filter column is never switched to Numeric.
            foreach (Filter flt in report.Filters)
            {
                columnsToAdd.Add(AdHocContext.Driver.DatabaseSchema.FindColumn(flt.Column));
                descriptions.Add("Filter");
                afKeys.Add(null);
            }
        }

        /// <summary>
        /// Creates a template of ReportSet for substituting columns of its fields
        /// </summary>
        /// <exclude/>
        public bool InitializeFromReportSet(string rn)
        {
            // The name is recorded before loading, so it is set even when the method returns
            // false.
            ReportSetName = rn;
            ReportSet set = AdHocSettings.AdHocConfig.LoadFilteredReportSet(rn);
            if (set == null) return false;

            List<Column> columnsToAdd = new List<Column>();
            List<string> descriptions = new List<string>();
            List<string> afKeys = new List<string>();

            // Set-level filters are appended after every report's columns, described as Filter
            // with no aggregate.
            foreach (Report report in set.Reports.All)
            {
                CollectFields(report, columnsToAdd, descriptions, afKeys);
            }
            foreach (Filter flt in set.Filters)
            {
                columnsToAdd.Add(AdHocContext.Driver.DatabaseSchema.FindColumn(flt.Column));
                descriptions.Add("Filter");
                afKeys.Add(null);
            }
            bool result = true;
            // On any exception the three lists are logged and false is returned. FieldTemplates
            // then keeps whatever it held before the call.
            try
            {
                FieldTemplates = AddColumns(columnsToAdd, descriptions, afKeys);
            }
            catch (Exception e)
            {
                Log.WriteError(Log.AddColumnListData("columnsToAdd", columnsToAdd, true)
                                + Log.AddStringListBaseDesc("descriptions", descriptions, true, true)
                                + Log.AddStringListBaseDesc("aggregateFunctions", afKeys, true, true)
                            , e);

                result = false;
            }
            return result;
        }

        /// <summary>
        /// Builds the AddColumns key for the old column and aggregate, so assignations must be
        /// keyed by FieldTemplate Ids; a key with no entry throws KeyNotFoundException. countNeeded
        /// passes on the Assignation's ApplyCount so the caller can switch the field to COUNT.
        /// </summary>
        private static Column GetSubstitutedColumn(Column oldColumn, string afKey, Dictionary<string, Assignation> assignations, out bool countNeeded)
        {
            SqlTypeGroup columnTypeGroup = Utility.GetSqlTypeGroup(oldColumn.SqlType);
            if (!String.IsNullOrEmpty(afKey)
                && BaseFunctionKey.IsEquals(afKey, StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT))
            {
                columnTypeGroup = SqlTypeGroup.Numeric;
            }
            string key = HashingToolkit.GetLiteralHash(oldColumn.FullName + "###" + ((int) columnTypeGroup).ToString());
            Assignation assignation = assignations[key];
            countNeeded = assignation.ApplyCount;
            return AdHocContext.Driver.DatabaseSchema.FindColumn(assignation.ColumnName);
        }

        /// <summary>
        /// Generates new ReportSet substituting existing columns to those in the given list.
        /// </summary>
        /// <exclude/>
        internal static ReportSet GenerateReport(string rn, Dictionary<string, Assignation> assignations)
        {
            // The set is loaded fresh and changed in place. Returns null when loading yields no
            // set.
            ReportSet set = AdHocSettings.AdHocConfig.LoadFilteredReportSet(rn);
            if (set == null) return null;

            // for joins support
            Dictionary<string, int> nameToIndexMap = new Dictionary<string, int>();

            bool usedCount;
            // nameToIndexMap serves only as a set of table names, and its values stay 0. Each
            // substituted column adds its table so the join list covers all of them.
            for (int i = 0; i < set.Filters.Count; i++)
            {
                // Filters are keyed like fields, by AddColumns' name-plus-type key.
                Column column = GetSubstitutedColumn(AdHocContext.Driver.DatabaseSchema.FindColumn(set.Filters[i].Column), null, assignations, out usedCount);
                set.Filters[i].Column = column.FullName;
                if (!nameToIndexMap.ContainsKey(column.Table.FullName))
                {
                    nameToIndexMap.Add(column.Table.FullName, 0);
                }
            }

            foreach (Report report in set.Reports.All)
            {
                // Each substitution below also rewrites ColumnName to the new column's full name,
                // keeping the stored name in line with DbColumn.
                if (report.ExtraColumn != null)
                {
                    report.ExtraColumn.DbColumn = GetSubstitutedColumn(report.ExtraColumn.DbColumn, report.ExtraColumn.AggregateFunctionKey, assignations, out usedCount);
                    report.ExtraColumn.ColumnName = report.ExtraColumn.DbColumn.FullName;
                    if (usedCount)
                    {
                        report.ExtraColumn.AggregateFunctionKey = StandardAggregateFunctionKey.COUNT;
                    }

                    if (!nameToIndexMap.ContainsKey(report.ExtraColumn.DbColumn.Table.FullName))
                    {
                        nameToIndexMap.Add(report.ExtraColumn.DbColumn.Table.FullName, 0);
                    }
                }
                if (report.GroupByFieldWhenUsedAllFields != null)
                {
                    report.GroupByFieldWhenUsedAllFields.DbColumn = GetSubstitutedColumn(report.GroupByFieldWhenUsedAllFields.DbColumn, report.GroupByFieldWhenUsedAllFields.AggregateFunctionKey, assignations, out usedCount);
                    report.GroupByFieldWhenUsedAllFields.ColumnName = report.GroupByFieldWhenUsedAllFields.DbColumn.FullName;
                    if (usedCount)
                    {
                        report.GroupByFieldWhenUsedAllFields.AggregateFunctionKey = StandardAggregateFunctionKey.COUNT;
                    }

                    if (!nameToIndexMap.ContainsKey(report.GroupByFieldWhenUsedAllFields.DbColumn.Table.FullName))
                    {
                        nameToIndexMap.Add(report.GroupByFieldWhenUsedAllFields.DbColumn.Table.FullName, 0);
                    }
                }
                for (int i = 0; i < report.ExtraColumnValue.Count; i++)
                {
                    report.ExtraColumnValue[i].DbColumn = GetSubstitutedColumn(report.ExtraColumnValue[i].DbColumn, report.ExtraColumnValue[i].AggregateFunctionKey, assignations, out usedCount);
                    report.ExtraColumnValue[i].ColumnName = report.ExtraColumnValue[i].DbColumn.FullName;
                    if (usedCount)
                    {
                        report.ExtraColumnValue[i].AggregateFunctionKey = StandardAggregateFunctionKey.COUNT;
                    }

                    if (!nameToIndexMap.ContainsKey(report.ExtraColumnValue[i].DbColumn.Table.FullName))
                    {
                        nameToIndexMap.Add(report.ExtraColumnValue[i].DbColumn.Table.FullName, 0);
                    }
                }
                // Tracks whether any field in this report's Fields list was switched to COUNT.
                bool groupingNeeded = false;
                for (int i = 0; i < report.Fields.Count; i++)
                {
                    report.Fields[i].DbColumn = GetSubstitutedColumn(report.Fields[i].DbColumn, report.Fields[i].AggregateFunctionKey, assignations, out usedCount);
                    report.Fields[i].ColumnName = report.Fields[i].DbColumn.FullName;
                    if (usedCount)
                    {
                        report.Fields[i].AggregateFunctionKey = StandardAggregateFunctionKey.COUNT;
                        groupingNeeded = true;
                    }

                    if (!nameToIndexMap.ContainsKey(report.Fields[i].DbColumn.Table.FullName))
                    {
                        nameToIndexMap.Add(report.Fields[i].DbColumn.Table.FullName, 0);
                    }
                }

                // A grid with a counted field must group the other fields. Any field with no
                // aggregate or the none aggregate becomes GROUP. For example, Region (none) and
                // Sales (now COUNT) become GROUP Region and COUNT Sales.
                if (groupingNeeded && report.IsGrid)
                {
                    for (int i = 0; i < report.Fields.Count; i++)
                    {
                        if (String.IsNullOrEmpty(report.Fields[i].AggregateFunctionKey)
                            || report.Fields[i].HasNoneAggregateFunction)
                        {
                            report.Fields[i].AggregateFunctionKey = StandardAggregateFunctionKey.GROUP;
                        }
                    }
                }

                // Report filters pass a null aggregate, matching the null key CollectFields stored
                // for them.
                for (int i = 0; i < report.Filters.Count; i++)
                {
                    Column column = GetSubstitutedColumn(AdHocContext.Driver.DatabaseSchema.FindColumn(report.Filters[i].Column), null, assignations, out usedCount);
                    report.Filters[i].Column = column.FullName;
                    if (!nameToIndexMap.ContainsKey(column.Table.FullName))
                    {
                        nameToIndexMap.Add(column.Table.FullName, 0);
                    }
                }
            }

            // joins support
            List<string> dbTables = new List<string>();
            foreach (string s in nameToIndexMap.Keys)
            {
                dbTables.Add(s);
            }

            // The join list is rebuilt from the substituted tables only, replacing the set's
            // previous joins.
            set.JoinedTables = AdHocContext.Driver.CreateJoinedTablesList(dbTables.ToArray(), set);
            // A report's own joins would still name the old tables.
            foreach (Report report in set.Reports.All)
                if (report.JoinedTables.Count > 0)
                    report.JoinedTables = set.JoinedTables;
            // This method does not save the set; the caller receives the modified set.
            return set;
        }
    }
}
