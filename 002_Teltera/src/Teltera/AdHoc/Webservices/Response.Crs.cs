/*
 * Builds the payload that describes a report set's data sources and selected fields to the client.
 * Initialize walks the joined tables and the detail report's fields, turning each into
 * CrsDatasource and CrsField objects. Every field goes through FillCrsFieldMeta, whether it is a
 * raw table column or a saved report field. That method adds the database name, label, hidden
 * flags and the format, subtotal, function and filter-operator choice lists for the field's SQL
 * type. Saved fields first get their settings copied by FillCrsField, so the chosen aggregate can
 * steer which subtotal functions are offered. Choice lists are fetched through
 * RequestToolkit.PickOrCreate under keys built from the list kind and the type, so fields that
 * produce the same key get the list stored under that key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Webservices
{
    /// <summary>
    /// Response object for the report designer. Initialize fills its three public fields, and
    /// CanSaveReport stays true until Initialize replaces it.
    /// </summary>
    public class CrsDatasources : ResponseObject
    {
        public bool CanSaveReport = true;
        /// <summary>
        /// Fields of the detail report in report order, each with its additional fields nested
        /// inside it; empty when the report set has no detail report.
        /// </summary>
        public CrsField[] SelectedFields;
        /// <summary>
        /// One entry per distinct table-and-alias pair among the joined tables, sorted after
        /// building.
        /// </summary>
        public CrsDatasource[] DataSources;

        /// <summary>
        /// Copies a saved field's report settings onto the response field. Text values go through
        /// Utility.GetString. Highlight, gauge-colour and value-range objects are reduced to their
        /// description strings, or to the empty string when the object is null. Coefficient is sent
        /// twice: as a string in Expression and unchanged in Coefficient.
        /// </summary>
        private static void FillCrsField(CrsField crsField, Field field)
        {
            crsField.AggregateFunction = Utility.GetString(field.AggregateFunctionKey);
            crsField.AliasTable = Utility.GetString(field.AliasTable);
            crsField.Bold = field.IsBold;
            crsField.CalcDescription = Utility.GetString(field.CalcDescription);
            crsField.CellHighlight = field.Highlight != null ? Utility.GetString(field.Highlight.HighlightDescription) : string.Empty;
            crsField.ColumnGroup = Utility.GetString(field.ColumnGroup);
            crsField.ColumnName = Utility.GetString(field.ColumnName);
            crsField.ColumnSql = Utility.GetString(field.ColumnSql);
            crsField.Definition = Utility.GetString(field.Definition);
            crsField.Description = Utility.GetString(field.Description);
            crsField.DrillDownStyle = Utility.GetString(field.DrillDownStyle);
            crsField.Expression = Utility.GetString(field.Coefficient);
            crsField.ExpressionType = Utility.GetString(field.ExpressionType);
            crsField.FormatString = Utility.GetString(field.FormatString);
            crsField.STFunction = Utility.GetString(field.SubtotalFunctionKey);
            crsField.GUID = Utility.GetString(field.GUID);
            crsField.GaugeColor = field.GaugeColor != null ? Utility.GetString(field.GaugeColor.HighlightDescription) : string.Empty;
            crsField.GaugeMax = Convert.ToString(field.GaugeMax);
            crsField.GaugeMin = Convert.ToString(field.GaugeMin);
            crsField.GaugeStyle = Utility.GetString(field.GaugeStyle);
            crsField.GaugeTargetEffect = Utility.GetString(field.GaugeTargetEffect);
            crsField.GaugeTargetReport = Utility.GetString(field.GaugeTargetReport);
            crsField.GaugeValuesInCurrencyFormat = field.GaugeValuesInCurrencyFormat;
            crsField.Gradient = field.Gradient;
            crsField.GroupBy = field.GroupBy;
            crsField.GroupByExpression = field.GroupByExpression;
            crsField.Italic = field.IsItalic;
            crsField.LabelJustification = Utility.GetString(field.LabelJustification);
            crsField.VG = field.Master;
            crsField.MultilineHeader = field.IsMultilineHeader;
            crsField.Operator = Utility.GetString(field.Operator);
            crsField.OrderType = Utility.GetString(field.OrderType);
            crsField.PageBreak = field.PageBreak;
            crsField.Separator = field.Separator;
            crsField.ShouldBeFormatted = field.ShouldBeFormatted;
            crsField.SubtotalExpression = Utility.GetString(field.SubtotalExpression);
            crsField.SubtotalTitle = Utility.GetString(field.SubtotalTitle);
            crsField.TargetReport = Utility.GetString(field.TargetReport);
            crsField.TextHighlight = field.TextHighlight != null ? Utility.GetString(field.TextHighlight.HighlightDescription) : string.Empty;
            crsField.Url = Utility.GetString(field.Url);
            crsField.ValueJustification = Utility.GetString(field.Justification);
            crsField.ValueRanges = field.ValueRanges != null ? Utility.GetString(field.ValueRanges.RangeValueDescription) : string.Empty;
            crsField.ValueString = Utility.GetString(field.ValueString);
            crsField.Visible = field.Visible;
            crsField.Width = Utility.GetString(field.Width);
            crsField.WidthSettedManually = field.WidthSettedManually;
            crsField.Coefficient = field.Coefficient;
        }

        /// <summary>
        /// Gets the column label shown in the UI. FieldsToolkit.GetFieldAlias gets the short and
        /// full names, with the short name as fallback. When table names are shown, the table label
        /// is looked up by short name, then by full name, and falls back to the raw name. It is
        /// then combined through ColumnWithTableFormat with the table as {0} and the column as {1}.
        /// A format of "{0}.{1}" would turn table Orders and column Total into "Orders.Total".
        /// </summary>
        private static string GetColumnFriendlyName(Column dbColumn)
        {
            var friendlyName = FieldsToolkit.GetFieldAlias(dbColumn.Name, dbColumn.FullName, dbColumn.Name);
            if (AdHocSettings.ShowTableNames)
            {
                var tableName = AdHocSettings.DataSourceAliases[dbColumn.Table.Name] ?? AdHocSettings.DataSourceAliases[dbColumn.Table.FullName] ?? dbColumn.Table.Name;
                friendlyName = string.Format(AdHocSettings.ColumnWithTableFormat, tableName, friendlyName);
            }
            return friendlyName;
        }

        /// <summary>
        /// Fills the filter operator lists for a field. When the configuration bars the column from
        /// filters, it only sets FilterHidden and leaves both operator arrays unset. It relies on
        /// crsField.DbName having been set by FillCrsFieldMeta, because the
        /// stored-procedure-parameter check and the operator factory both read it.
        /// </summary>
        private static void FillCrsFieldMetaForFiltering(CrsField crsField, Column column)
        {
            if (!AdHocSettings.AdHocConfig.IsFieldAllowedInFilters(column.FullName, column.Name))
            {
                crsField.FilterHidden = true;
                return;
            }

            crsField.AliasInFilter = FiltersToolkit.GetFilterAlias(column.Name, column.FullName);

            var isSp = column.Table.Type == TableType.StoredProcedure;
            var isSpParam = DatabaseToolkit.IsSpParamField(crsField.DbName);

            var key = string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}", '\u0007', "FillCrsFieldMetaForFiltering", "filterOperators", column.SqlType.ToString(), isSp, isSpParam);

            // The returned hashtable maps an operator group name to a ListItemCollection holding
            // that group's operators.
            Hashtable operators = RequestToolkit.PickOrCreate(key, () => AdHocSettings.AdHocConfig.GetOperatorListInternal(column.SqlType, isSp, true, crsField.DbName));

            // Group names are copied out and sorted with the default string comparison, so groups
            // come out in a fixed order whatever the hashtable's enumeration order.
            var operatorKeys = new string[operators.Count];
            var iKey = 0;
            foreach (string o in operators.Keys)
            {
                operatorKeys[iKey] = o;
                iKey++;
            }
            Array.Sort(operatorKeys);

            // Builds two parallel arrays in which each group contributes a header entry, its name
            // paired with the value ###OPTGROUP###, followed by its operators' text and value.
            // Groups A with (x) and B with (y, z) give names [A, x.Text, B, y.Text, z.Text] and
            // values [###OPTGROUP###, x.Value, ###OPTGROUP###, y.Value, z.Value].
            var operatorNames = new List<string>();
            var operatorValues = new List<string>();

            for (iKey = 0; iKey < operatorKeys.Length; iKey++)
            {
                operatorNames.Add(operatorKeys[iKey]);
                operatorValues.Add("###OPTGROUP###");
                ListItemCollection operatorGroupItems = (ListItemCollection)operators[operatorKeys[iKey]];
                foreach (ListItem li in operatorGroupItems)
                {
                    operatorNames.Add(li.Text);
                    operatorValues.Add(li.Value);
                }
            }

            crsField.FilterOperatorNames = operatorNames.ToArray();
            crsField.FilterOperatorValues = operatorValues.ToArray();
        }

        /// <summary>
        /// Fills a field's type-dependent metadata: database name, SQL type, label and hidden
        /// flags. It then builds the choice lists for formats, subtotal functions and functions,
        /// and last the filter operators. It reads crsField.AggregateFunction, so a caller that
        /// copies saved settings must do that first. Each choice list is taken only from the entry
        /// stored under the empty-string key of the returned table; when that key is absent, the
        /// matching pair of arrays is left unset.
        /// </summary>
        private static void FillCrsFieldMeta(CrsField crsField, Column column)
        {
            // Template for the cache keys below: {0} is the list kind and {1} the type part, with
            // BEL characters between the parts.
            var ck = "FillCrsFieldMeta\u0007{0}\u0007{1}";

            crsField.DbName = column.FullName;
            crsField.DataType = column.SqlType;
            crsField.FriendlyName = GetColumnFriendlyName(column);

            // A column listed in HiddenColumnsLower, or whose short name matches FieldsRegex
            // case-insensitively, is hidden from both field selection and filters.
            if (Utility.HashtableContainsColumnKey(AdHocSettings.HiddenColumnsLower, column) ||
                (!string.IsNullOrEmpty(AdHocSettings.FieldsRegex) && System.Text.RegularExpressions.Regex.IsMatch(column.Name, AdHocSettings.FieldsRegex, System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
            {
                crsField.Hidden = true;
                crsField.FilterHidden = true;
            }

            var group = Utility.GetSqlTypeGroup(column.SqlType);
            var sqlTypeGroupName = group.ToString();

            var ckFormats = string.Format(ck, "formats", sqlTypeGroupName);
            var formats = RequestToolkit.PickOrCreate(ckFormats, () => ResponseServer.GetFormatList(sqlTypeGroupName, false));
            if (formats.ContainsKey(string.Empty))
            {
                var collection = (ListItemCollection)formats[string.Empty];
                crsField.FormatNames = new string[collection.Count];
                crsField.FormatValues = new string[collection.Count];
                var i = 0;
                foreach (ListItem li in collection)
                {
                    crsField.FormatNames[i] = li.Text;
                    crsField.FormatValues[i] = li.Value;
                    i++;
                }
            }

            // The subtotal list follows the aggregate's output type when a known aggregate is set
            // and its OutputType maps to a group other than None or Other; otherwise the column's
            // own group is kept. For example, an aggregate with a numeric OutputType applied to a
            // text column makes the subtotal list numeric.
            var typeGroup = sqlTypeGroupName;
            if (crsField.AggregateFunction != null)
            {
                var aggregateFunction = AdHocSettings.AggregateFunctions[crsField.AggregateFunction];
                if (aggregateFunction != null)
                {
                    var sqlTGroup = Utility.GetSqlTypeGroup(aggregateFunction.OutputType);
                    if (sqlTGroup != SqlTypeGroup.None && sqlTGroup != SqlTypeGroup.Other)
                        typeGroup = sqlTGroup.ToString();
                }
            }

            var ckStFunctions = string.Format(ck, "stFunctions", typeGroup);
            var stFunctions = RequestToolkit.PickOrCreate(ckStFunctions, () => ResponseServer.GetFunctionList(typeGroup, "", null, false, true, false, false, false));
            if (stFunctions.ContainsKey(string.Empty))
            {
                ListItemCollection collection = (ListItemCollection)stFunctions[string.Empty];
                crsField.STFunctionNames = new string[collection.Count];
                crsField.STFunctionValues = new string[collection.Count];
                var i = 0;
                foreach (ListItem li in collection)
                {
                    crsField.STFunctionNames[i] = li.Text;
                    crsField.STFunctionValues[i] = li.Value;
                    i++;
                }
            }

            var colSqlType = column.SqlType.ToString();
            // This key adds the exact SQL type to the group, because the function list is built
            // from both.
            var ckFunctions = string.Format(ck, "functions", sqlTypeGroupName + "\u0007" + colSqlType);
            var functions = RequestToolkit.PickOrCreate(ckFunctions, () => ResponseServer.GetFunctionList(sqlTypeGroupName, colSqlType, "...", true, false, false, false, false));
            if (functions.ContainsKey(string.Empty))
            {
                ListItemCollection collection = (ListItemCollection)functions[string.Empty];
                crsField.FunctionNames = new string[collection.Count];
                crsField.FunctionValues = new string[collection.Count];
                var i = 0;
                foreach (ListItem li in collection)
                {
                    crsField.FunctionNames[i] = li.Text;
                    crsField.FunctionValues[i] = li.Value;
                    i++;
                }
            }

            // Runs last, once DbName has been set above.
            FillCrsFieldMetaForFiltering(crsField, column);
        }

        /// <summary>
        /// Builds the entry for one joined table. The label is the alias-mapped table name, with "
        /// - " and the join alias appended when an alias exists, so table Orders joined as o2 shows
        /// as "Orders - o2" when no data source alias applies. Every column becomes a field with
        /// default report settings, and the fields are sorted by label with an ordinal
        /// case-insensitive comparison.
        /// </summary>
        private static CrsDatasource FillCrsDatasource(JoinedTable jt)
        {
            var ds = new CrsDatasource();

            var hiddenColumnsLower = AdHocSettings.HiddenColumnsLower;

            var dbTable = jt.DbTable;
            ds.FriendlyName = AdHocSettings.DataSourceAliases[dbTable.Name] ?? AdHocSettings.DataSourceAliases[dbTable.FullName] ?? dbTable.Name;
            if (!string.IsNullOrEmpty(jt.Alias)) 
                ds.FriendlyName += " - " + jt.Alias;

            ds.DbName = dbTable.FullName;
            ds.IsStoredProc = dbTable.Type == TableType.StoredProcedure;
            ds.JoinAlias = jt.Alias;
            var columns = new List<CrsField>();

            foreach (var column in dbTable.Columns.AllValues)
            {
                var field = new CrsField();

                // Metadata comes first because Description below copies FriendlyName, which
                // FillCrsFieldMeta sets.
                FillCrsFieldMeta(field, column);

                field.AggregateFunction = StandardAggregateFunctionKey.NONE;
                field.AliasTable = jt.Alias;
                field.Description = field.FriendlyName;
                field.ExpressionType = "...";
                field.LabelJustification = HorizontalAlign.Center.ToString();
                field.ShouldBeFormatted = true;
                field.Visible = true;

                columns.Add(field);
            }

            columns.Sort((f1, f2) => string.Compare(f1.FriendlyName, f2.FriendlyName, StringComparison.OrdinalIgnoreCase));
            ds.Columns = columns.ToArray();

            return ds;
        }

        /// <summary>
        /// Fills DataSources and SelectedFields from the report set and recomputes CanSaveReport.
        /// </summary>
        internal void Initialize(ReportSet rs)
        {
            var datasources = new List<CrsDatasource>();
            var addedTables = new Dictionary<string, CrsDatasource>();
            foreach (var jt in rs.JoinedTables)
            {
                // The key concatenates full name and alias. One table joined under two aliases
                // therefore gives two entries, while repeats of the same pair are skipped. For
                // example, dbo.Orders with no alias and with alias o2 gives the keys dbo.Orders
                // and dbo.Orderso2.
                if (!addedTables.ContainsKey(jt.DbTable.FullName + jt.Alias))
                {
                    var ds = FillCrsDatasource(jt);
                    addedTables.Add(jt.DbTable.FullName + jt.Alias, ds);
                    datasources.Add(ds);
                }
            }

            DataSources = datasources.ToArray();
            // Sorted with CrsDatasource's default comparer.
            Array.Sort(DataSources);

            var fields = new List<CrsField>();
            var detail = rs.ExistingDetailOrNull;
            if (detail != null)
            {
                foreach (Field f in detail.Fields)
                {
                    // Stops at the first extra field, so that field and every later one are left
                    // out.
                    if (f.ExtraField)
                        break;
                    var crsField = CreateCrsFieldByField(rs, f);
                    fields.Add(crsField);
                }
            }
            SelectedFields = fields.ToArray();

            CanSaveReport = Utility.CanSaveCurrentReportSet();
        }

        /// <summary>
        /// Builds the response field for a saved field. It applies the settings from FillCrsField,
        /// then the type metadata, then the grand-total flag and the hidden flag for fields with an
        /// operator. Last, it converts the field's additional fields recursively.
        /// </summary>
        private CrsField CreateCrsFieldByField(ReportSet rs, Field field)
        {
            var crsField = new CrsField();
            FillCrsField(crsField, field);
            FillCrsFieldMeta(crsField, field.DbColumn);
            var detail = rs.ExistingDetailOrNull;
            // Total is set to 1 only when the detail report adds grand totals and the field has a
            // subtotal function that can total it.
            if (detail != null && detail.AddGrandTotals)
            {
                var sqlTGroup = Utility.GetSqlTypeGroup(crsField.DataType);
                // The field counts as aggregatable when it has its own aggregate that is neither
                // none nor a grouping key. It also counts when its SQL type group is numeric or
                // Time, whatever the aggregate.
                bool hasAggregateFunction =
                    (!string.IsNullOrEmpty(field.AggregateFunctionKey)
                     && !field.HasNoneAggregateFunction
                     && !StandardAggregateFunctionKey.IsGroup(field.AggregateFunctionKey))
                    || SqlToolkit.IsNumericSqlTypeGroup(sqlTGroup)
                    || sqlTGroup == SqlTypeGroup.Time;
                // A subtotal key that is empty or NONE never totals; DEFAULT totals only an
                // aggregatable field.
                bool hasSubtotalFunction =
                    !String.IsNullOrEmpty(field.SubtotalFunctionKey)
                    && field.SubtotalFunctionKey != StandardAggregateFunctionKey.NONE
                    && (hasAggregateFunction
                        || field.SubtotalFunctionKey != SpecialFunctionKey.DEFAULT);
                bool isTotalFn =
                    field.SubtotalFunctionKey == StandardAggregateFunctionKey.COUNT
                    || field.SubtotalFunctionKey == StandardAggregateFunctionKey.COUNT_DISTINCT;
                // As a result, a text column without an aggregate gets a total only when its
                // subtotal key is COUNT or COUNT_DISTINCT and is neither NONE nor DEFAULT.
                if (hasSubtotalFunction
                    && (hasAggregateFunction || isTotalFn))
                    crsField.Total = 1;
            }

            // Any field with an operator is hidden, whatever the column checks in FillCrsFieldMeta
            // decided.
            if (field.Operator != FieldOperator.None)
                crsField.Hidden = true;

            var additionalFields = field.AdditionalFields;
            if (additionalFields == null || additionalFields.Length == 0)
                return crsField;

            // Additional fields are converted with the same report set, so the same grand-total
            // rules apply to them. A null or empty array leaves crsField.AdditionalFields unset.
            var addLen = additionalFields.Length;
            crsField.AdditionalFields = new CrsField[addLen];
            for (int i = 0; i < addLen; ++i)
                crsField.AdditionalFields[i] = CreateCrsFieldByField(rs, additionalFields[i]);

            return crsField;
        }
    }
}
