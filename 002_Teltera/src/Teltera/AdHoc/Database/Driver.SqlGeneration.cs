/*
 * Assembles the SELECT statement and its parameter list for a report. GenerateSQL either returns
 * the report set's custom SQL with a row limit, or builds SELECT, FROM, WHERE, GROUP BY, HAVING
 * and ORDER BY from a resolved working copy of the report's fields, its combined filters and its
 * joined tables. VirtualDatasourcesInjection turns virtual tables into a WITH block with renamed
 * parameters. GenerateSQL puts that block in front, swaps long table names for short ones in the
 * whole statement and places those parameters ahead of its own. While it runs, GenerateSQL
 * temporarily replaces report.Fields and the values of field-comparison filters, and puts both
 * back before returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI;
using Teltera.AdHoc.Toolkits;

using Teltera.AdHoc.Exceptions;

namespace Teltera.AdHoc.Database
{
    /// <summary>
    /// Represents a .NET database driver (like Oracle.DataAccess.Client.Driver).
    /// </summary>
    public abstract partial class Driver
    {
        /// <summary>
        /// Builds one WITH block for the virtual tables among the joined tables. It returns null,
        /// with both outputs null, when virtual data sources are switched off or no table
        /// qualifies. For each table, the stored command is deserialized, its parameters are
        /// renamed and its text is split at the body marker. The pieces are then joined into one
        /// comma-separated CTE list, each entry wrapped in BEGINVDS/ENDVDS comment markers.
        /// vdsNames maps each table's SQL name to a short name, which GenerateSQL also substitutes
        /// into the main query.
        /// </summary>
        private string VirtualDatasourcesInjection(JoinedTableCollection joinedTables, out Dictionary<string, string> vdsNames, out List<IDataParameter> parameters)
        {
            if (!AdHocSettings.AllowVirtualDataSources)
            {
                vdsNames = null;
                parameters = null;
                return null;
            }

            string cteBlock = "";
            bool firstIteration = true;

            // The outputs exist only past the setting check, so callers must test them for null
            // before use.
            vdsNames = new Dictionary<string, string>();
            parameters = new List<IDataParameter>();

            foreach (JoinedTable joinedTable in joinedTables)
            {
                // Tables that are not virtual, or have no stored query, add nothing; if none
                // qualify, cteBlock stays empty and the method returns null further down.
                if (joinedTable == null || joinedTable.DbTable == null || !joinedTable.DbTable.Virtual || string.IsNullOrEmpty(joinedTable.DbTable.VirtualQuery))
                {
                    continue;
                }
                IDbCommand virtualCommand = SerializationToolkit.DeserializeIDbCommand(joinedTable.DbTable.VirtualQuery, this);

                for (int i = 0; i < virtualCommand.Parameters.Count; i++)
                {
                    IDataParameter sourceParameter = (IDataParameter)((IList)virtualCommand.Parameters)[i];
                    // A dash-free GUID gives each parameter a 32-character name, so parameters
                    // from different virtual queries that share a name such as @id cannot collide
                    // once they sit in one statement.
                    var originalParamName = Guid.NewGuid().ToString().Replace("-", "");
                    var newParam = CreateParameter(originalParamName, sourceParameter.Value, sourceParameter.DbType);

                    var originalName = sourceParameter.ParameterName;
                    var newName = newParam.ParameterName;
                    // The @ or : prefix is stripped from both names so the text substitution works
                    // on bare names, whichever prefix CreateParameter adds for this driver.
                    if (!string.IsNullOrEmpty(originalName) && !string.IsNullOrEmpty(newName))
                    {
                        if (originalName.StartsWith("@") || originalName.StartsWith(":"))
                        {
                            originalName = originalName.Substring(1);
                        }

                        if (newName.StartsWith("@") || newName.StartsWith(":"))
                        {
                            newName = newName.Substring(1);
                        }

                        virtualCommand.CommandText = SubstituteParameterName(virtualCommand.CommandText, originalName, newName);
                    }

                    // Parameters are collected table by table, in the same order as the CTEs that
                    // use them appear in the block.
                    parameters.Add(newParam);
                }

                var vdsName = GetSqlName(joinedTable.DbTable);

                var startCTE = false;
                string preambleSql;
                string bodySql;

                // Without the marker, the whole command is this table's CTE body; with it, the
                // text above the marker is a preamble of extra CTEs that must come before this
                // table's CTE.
                if (!virtualCommand.CommandText.Contains("--%STARTSQLBODY%"))
                {
                    preambleSql = "";
                    bodySql = virtualCommand.CommandText;
                }
                else
                {
                    // Takes everything before the marker, minus the line break ("\r\n" or a bare
                    // "\n") that ends the preamble.
                    preambleSql = virtualCommand.CommandText.Substring(0, virtualCommand.CommandText.IndexOf("--%STARTSQLBODY%", StringComparison.Ordinal)).TrimEnd('\r', '\n');
                    // Skips the 16-character marker and the line break after it, so the body
                    // starts on the next line.
                    bodySql = virtualCommand.CommandText.Substring(virtualCommand.CommandText.IndexOf("--%STARTSQLBODY%", StringComparison.Ordinal) + 16).TrimStart('\r', '\n');
                }

                if (string.IsNullOrEmpty(preambleSql))
                {
                    // The first CTE opens the list: its BEGINVDS marker is written before WITH,
                    // and startCTE stops the marker being written a second time below. Later CTEs
                    // only need a comma after the block built so far.
                    if (firstIteration)
                    {
                        startCTE = true;
                        cteBlock += "--%BEGINVDS%" + vdsName + "%" + Environment.NewLine + "WITH ";
                    }
                    else
                    {
                        cteBlock = AppendCommaToLastUncommentedLine(cteBlock) + Environment.NewLine;
                    }
                }
                else
                {
                    // A later table's preamble would repeat WITH, so its leading WITH is removed
                    // and the block so far gets a comma; the first table's preamble keeps its own
                    // WITH.
                    if (!firstIteration)
                    {
                        if (StartsWithUncommentedWith(preambleSql))
                        {
                            preambleSql = RemoveFirstUncommentedWith(preambleSql);
                        }
                        
                        cteBlock = AppendCommaToLastUncommentedLine(cteBlock) + Environment.NewLine;
                    }
                    // The preamble's CTEs end with a comma so that this table's CTE follows them
                    // in the same list.
                    preambleSql = AppendCommaToLastUncommentedLine(preambleSql) + Environment.NewLine;
                }

                // Example for a first table A with no preamble: the block becomes
                // "--%BEGINVDS%A%", "WITH A AS", "(bodyA)" and "--%ENDVDS%A%" on separate lines. A
                // second table B adds the comma, then its own BEGINVDS marker, "B AS", its body
                // and its ENDVDS marker.
                cteBlock += preambleSql + (!startCTE ? ("--%BEGINVDS%" + vdsName + "%" + Environment.NewLine) : "") + vdsName + " AS" + Environment.NewLine + "(" + bodySql + ")" + Environment.NewLine + "--%ENDVDS%" + vdsName + "%";

                // A table joined more than once gives the same SQL name, so only its first
                // short-name mapping is stored.
                if (!vdsNames.ContainsKey(vdsName))
                {
                    vdsNames.Add(vdsName, StringToSqlName(HashingToolkit.GetShortHash(vdsName)));
                }

                firstIteration = false;
            }

            // cteBlock is empty only when the loop skipped every joined table.
            if (string.IsNullOrEmpty(cteBlock))
            {
                vdsNames = null;
                parameters = null;
                return null;
            }

            // The trailing marker separates the CTE block from the main SELECT that GenerateSQL
            // appends after it. It has the same form this method uses to split virtual queries.
            cteBlock += Environment.NewLine + "--%STARTSQLBODY%" + Environment.NewLine;

            // Long names are swapped for short names inside the block here. GenerateSQL repeats
            // the swap on the finished statement so that the FROM clause refers to the same names.
            foreach (var nameMapping in vdsNames)
            {
                cteBlock = cteBlock.Replace(nameMapping.Key, nameMapping.Value);
            }

            return RemoveDuplicates(cteBlock);
        }

        #region Sql generation
        /// <summary>
        /// Parameters the SQL.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="sql">The SQL.</param>
        protected virtual void GenerateSQL(ref Report report, bool includeParams, ref string sql, out IList param, bool grandTotalCommand, ref Report.TotalsModifier totalsModifier, bool useDistinct, int firstIgnoreMaster)
        {
            // sql receives the finished statement and param its parameters in the order the
            // statement uses them. grandTotalCommand switches grouping to totals mode.
            // totalsModifier collects master columns when its Modify flag is set, and
            // firstIgnoreMaster caps how many are collected.
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "GenerateSQL", LogCommand.AddStringValue, "sql", sql, LogCommand.AddVariableBaseDesc, "includeParams", includeParams, true, LogCommand.AddVariableBaseDesc, "grandTotalCommand", grandTotalCommand, true, LogCommand.AddVariableBaseDesc, "useDistinct", useDistinct, true, LogCommand.AddVariableBaseDesc, "firstIgnoreMaster", firstIgnoreMaster, true, LogCommand.AddReportData, "report", report);

            Dictionary<string, string> vdsNames;
            List<IDataParameter> vdsParameters;

            // Custom SQL is used as it stands for detail reports when the license allows SQL, the
            // parent set has custom SQL and the SqlOutputGeneration option is not set. In that
            // case no fields, filters or joins are applied, and the parameter list is empty.
            if (License.Current.SqlAllowed && report.IsDetail && report._parentReportSet != null && !string.IsNullOrEmpty(report._parentReportSet.CustomSQL) && !Utility.GetBool(report._parentReportSet.GetVolatileOption(StandardVolatileOption.SqlOutputGeneration)))
            {
                sql = report._parentReportSet.CustomSQL;
                param = new ArrayList();
                // The row limit is InnerTopCount when actual subtotals are shown or this is not a
                // grand-total command, otherwise Top; a negative value means no limit. The same
                // rule is applied again further down.
                int customTopN = AdHocSettings.ShowActualSubtotals || !grandTotalCommand ? report.InnerTopCount : report.Top;
                if (customTopN >= 0) { sql = GetTopNSql(sql, customTopN); }
                return;
            }

            ReportSet currentReportset = report._parentReportSet;
            // On dashboards, a report name of the form "part@name" names another report set. When
            // that set loads, its detail report becomes the source of calculated fields below. A
            // load error is logged and the current set is kept.
            if (currentReportset != null && currentReportset.IsDashBoard && !string.IsNullOrEmpty(report.Name))
            {
                var nodeSplit = report.Name.Split(new char[] { '@' });
                if (nodeSplit.Length == 2 && !String.IsNullOrEmpty(nodeSplit[1]))
                {
                    ReportSet childReportSet = null;
                    try
                    {
                        childReportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(nodeSplit[1]);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError(Log.AddStringValue("nodes1", nodeSplit[1]), ex);
                        childReportSet = null;
                    }
                    if (childReportSet != null)
                    {
                        currentReportset = childReportSet;
                    }
                }
            }

            // currentReportFields is the working field list. Calculated fields are replaced by
            // copies of their definitions from the set's detail report, together with any chained
            // fields that follow them; all other fields are taken as they are.
            FieldCollection currentReportFields = new FieldCollection();
            foreach (Field field in report.Fields)
            {
                if (field != null)
                {
                    bool exist = false;
                    if (!string.IsNullOrEmpty(field.CalcFieldId) || !string.IsNullOrEmpty(field.CalcDescription))
                    {
                        if (currentReportset != null)
                        {
                            Report existCalcedReport = currentReportset.ExistingDetailOrNull;
                            if (existCalcedReport != null)
                            {
                                FieldCollection existCalcedFields = existCalcedReport.Fields;

                                for (int j = 0; j < existCalcedFields.Count; j++)
									{
										// A field with a description but no calc ID is matched by
										// description. The matched GUID is written back onto the
										// report's own field, so the ID test just below, and later
										// calls, find it.
										if (string.IsNullOrEmpty(field.CalcFieldId)
											&& !string.IsNullOrEmpty(field.CalcDescription)
											&& field.CalcDescription == existCalcedFields[j].Description)
										{
											field.CalcFieldId = existCalcedFields[j].GUID;
										}

										if (existCalcedFields[j].GUID == field.CalcFieldId)
                                    {
                                        exist = true;
                                        Field calcFieldCopy = new Field();
											// The XML round trip makes a separate Field, so the
											// display settings laid over it below change only this
											// query's field and not the detail report's
											// definition.
											calcFieldCopy.ReadXml(existCalcedFields[j].WriteXml());
                                        calcFieldCopy.Description = field.Description;
                                        calcFieldCopy.ColumnGroup = field.ColumnGroup;
                                        calcFieldCopy.OrderType = field.OrderType;
                                        // A definition that already aggregates inside a
                                        // coefficient expression must not also be a grouping
                                        // column, so its GROUP key is replaced with NONE.
                                        if (!string.IsNullOrEmpty(calcFieldCopy.FormattedCoefficient) && calcFieldCopy.ExpressionHasAggregateFunction &&
                                            calcFieldCopy.AggregateFunctionKey == StandardAggregateFunctionKey.GROUP)
                                        {
                                            calcFieldCopy.AggregateFunctionKey = StandardAggregateFunctionKey.NONE;
                                        }
                                        currentReportFields.Add(calcFieldCopy);
                                        // Fields right after the definition whose Operator is not
                                        // None belong to the same calculation and are copied with
                                        // it. The first field with no operator ends the chain.
                                        for (int k = j + 1; k < existCalcedFields.Count; k++)
                                        {
                                            Field chainedField = new Field();
                                                chainedField.ReadXml(existCalcedFields[k].WriteXml());
                                            if (chainedField.Operator == FieldOperator.None)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                currentReportFields.Add(chainedField);
                                            }
                                        }
                                    }
                                }//for
                            }
                        }
                    }
                    if (!exist)
                    {
                        currentReportFields.Add(field);
                    }
                }
            }

            StringBuilder buffByTable = new StringBuilder(200);

            // In an analysis grid, every field without an aggregate or operator is given one.
            // Master fields group, fields with numeric SQL types are summed, and all other fields
            // are counted.
            if (report.IsValidAnalysisGrid)
            {
                foreach (Field field in currentReportFields)
                {
                    if (field.HasNoneAggregateFunction && field.Operator == FieldOperator.None)
                    {
                        if (field.Master)
                        {
                            field.AggregateFunctionKey = StandardAggregateFunctionKey.GROUP;
                        }
                        else
                        {
                            var sqlTypeGroup = Utility.GetSqlTypeGroup(field.DbColumn.SqlType);
                            field.AggregateFunctionKey = SqlToolkit.IsNumericSqlTypeGroup(sqlTypeGroup) ? StandardAggregateFunctionKey.SUM : StandardAggregateFunctionKey.COUNT;
                        }
                    }
                }
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddFieldCollectionData, "currentReportFields", currentReportFields, true);

            // Keyed by the column's full name; when two fields share a column, the first one is
            // kept. Used for chart-sort lookups and for the GROUP BY and ORDER BY checks.
            Hashtable reportFieldHash = new Hashtable();

            foreach (Field item in currentReportFields)
            {
                if (item != null && item.DbColumn != null && !reportFieldHash.ContainsKey(item.DbColumn.FullName))
                {
                    reportFieldHash.Add(item.DbColumn.FullName, item);
                }
            }

            // Remove columns to be applied as pivots from the report.
            Report.RemovePivotColumnsFromReport(report);

            // Pivot and extra-column state left over from an earlier generation is reset before
            // this one.
            report.ClearExtraColumnList();
            report.PivotLimitExceed = false;

            List<Column> optSortPointed = new List<Column>();
            List<Column> optSortPointedEx = new List<Column>();

            // Chart sort names are split around an optional "*". Names before it go to
            // optSortPointed and sort ahead of the user's sort fields; names after it go to
            // optSortPointedEx and sort behind them. For example, Region,*,Sales gives ORDER BY
            // Region, then the user fields, then Sales.
            if (report.IsChart)
            {
                if (AdHocSettings.ChartSortFields != null && AdHocSettings.ChartSortFields.Length > 0)
                {
                    bool optSortStar = false;

                    var joinedTables = report.GetCombinedJoinedTables();

                    // Check for errors with the join path
                    var joinPathError = ReportingToolkit.GetNoJoinPathException(joinedTables);

                    // If an error occurred during the join path evaluation, throw it
                    if (joinPathError != null)
                    {
                        throw joinPathError;
                    }

                    foreach (var item in AdHocSettings.ChartSortFields)
                    {
                        var foundColumn = false;

                        if (item == "*")
                        {
                            optSortStar = true;
                        }
                        else
                        {
                            // Only columns that exist in a joined table and are also report fields
                            // count; the first joined table that has such a column ends the search
                            // for that name.
                            foreach (JoinedTable joinedTable in joinedTables)
                            {
                                Column dbColumn = joinedTable.DbTable.Columns[item];
                                if (dbColumn != null && reportFieldHash.ContainsKey(dbColumn.FullName))
                                {
                                    foundColumn = true;
                                    if (optSortStar)
                                    {
                                        optSortPointedEx.Add(dbColumn);
                                    }
                                    else
                                    {
                                        optSortPointed.Add(dbColumn);
                                    }
                                }
                                if (foundColumn)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Without "*", every found column belongs behind the user's sort fields, so
                    // the lists are exchanged.
                    if (!optSortStar)
                    {
                        optSortPointedEx = optSortPointed;
                        optSortPointed = new List<Column>();
                    }
                }
            }

            // Use-all-fields mode appends every column of the joined tables to report.Fields as
            // extra fields. The first one whose column name equals GroupByFieldWhenUsedAllFields
            // becomes the master, and clearing the name prevents a second match.
            if (report.UseAllFields)
            {
                var joinedTables = report.GetCombinedJoinedTables();

                // Check for errors with the join path
                var joinPathError = ReportingToolkit.GetNoJoinPathException(joinedTables);

                // If an error occurred during the join path evaluation, throw it
                if (joinPathError != null)
                {
                    throw joinPathError;
                }

                string[] tableNames = new string[joinedTables.Count];

                for (int i = 0; i < joinedTables.Count; i++)
                {
                    tableNames[i] = joinedTables[i].TableName;
                }

                // Include tables only since we want to setup the related (automatic) joins and support virtual data sources.
                Hashtable columnList = ResponseServer.GetColumnList(tableNames, false, true, "", true, false, false);
                string skipDescendingGroupBy = "";

                if (report.GroupByFieldWhenUsedAllFields != null)
                {
                    skipDescendingGroupBy = report.GroupByFieldWhenUsedAllFields.ColumnName;
                }

                foreach (ListItemCollection items in columnList.Values)
                {
                    foreach (ListItem item in items)
                    {
                        Field field = new Field(item.Value);
                        field.Description = item.Text;
                        field.ExtraField = true;
                        if (field.ColumnName == skipDescendingGroupBy)
                        {
                            skipDescendingGroupBy = "";
                            field.Master = true;
                        }
                        report.Fields.Add(field);
                    }
                }
            }

            ReportSet reportSet = report.ParentReportSet;

            // The filter delegate receives the report set's filters when there are any, otherwise
            // the report's own filters.
            if (AdHocSettings.ProcessFiltersDelegate != null)
            {
                if (reportSet.Filters.Count != 0)
                    AdHocSettings.ProcessFiltersDelegate(report, reportSet.Filters);
                else
                    AdHocSettings.ProcessFiltersDelegate(report, report.Filters);
            }

            // A null sql from PrepareSqlCommand is reported below as an invalid license key, after
            // the SELECT keyword is already buffered.
            PrepareSqlCommand(out sql, out param);

            FilterCollection currentReportFilters = report.GetCombinedFilters();
            Log.WriteToLog(LogArea.Database, LogCommand.AddFilterCollectionData, "filters(1)", currentReportFilters, true);

            FieldCollection detailCalculatedFields = null;
            Report detailOrNull = reportSet.ExistingDetailOrNull;
            if (reportSet.ReportSetType == ReportSetType.ReportDesigner && detailOrNull != null)
            {
                detailCalculatedFields = detailOrNull.Fields;
            }
            // Each filter is linked to calculated fields from the working list and, for designer
            // report sets, from the detail report's fields.
            foreach (Filter currentFilter in currentReportFilters)
            {
                currentFilter.UpdateCalcField(new FieldCollection[] { currentReportFields, detailCalculatedFields });
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddFilterCollectionData, "filters(2)", currentReportFilters, true);
            // fieldSaveToSetBack keeps the original text values of field-comparison filters, in
            // filter order. The loop after the HAVING clause puts them back in that same order.
            ArrayList fieldSaveToSetBack = new ArrayList();
            foreach (Filter item in currentReportFilters)
            {
                string filterValue = (item.Value as string);
                // A field-comparison value is text naming another field: an optional calc-field
                // prefix, the field reference, and optionally a quote-separated alias table split
                // off as extraPoint.
                if (item.FieldFilter && !string.IsNullOrEmpty(filterValue) && filterValue != "...")
                {
                    string saveItem = item.Value as string;
                    fieldSaveToSetBack.Add(saveItem);
                    bool calcFieldMode = false;
                    if (saveItem.StartsWith(Filter.CalcFieldPrefix))
                    {
                        saveItem = saveItem.Substring(Filter.CalcFieldPrefix.Length);
                        calcFieldMode = true;
                    }

                    string[] commaSeparated = DatabaseToolkit.SplitTablesFromDesignerParam(saveItem, new char[] { '\'' }, true, 2);
                    string extraPoint = null;
                    if (commaSeparated.Length > 1)
                    {
                        saveItem = commaSeparated[0];
                        extraPoint = commaSeparated[1];
                    }

                    // A GUID match in the working or detail fields turns the value into that
                    // Field. Otherwise, outside calc-field mode, the value is resolved by name,
                    // and Fusion drivers strip aliases from it first.
                    Field field = ReportingToolkit.FindFieldByGuid(saveItem, new FieldCollection[] { currentReportFields, detailCalculatedFields });
                    if (field != null)
                    {
                        item.Value = field;
                    }

                    if (!calcFieldMode && !(item.Value is Field))
                    {
                        Field localField = GetFieldForFieldComparisonFilter(item.Value.ToString());
                        if (localField == null)
                        {
                            if (this is Teltera.Fusion.IDirectFusionDriver)
                            {
                                saveItem = (this as Teltera.Fusion.IDirectFusionDriver).StripAliases(saveItem);
                            }
                            localField = new Field(saveItem);
                        }
                        // add alias info
                        item.Value = localField;
                        (item.Value as Field).AliasTable = extraPoint;
                    }
                }
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddFilterCollectionData, "filters(3)", currentReportFilters, true);

            // In use-all-fields mode, the chosen group-by field sorts first and the sort field
            // second, ahead of any field the user ordered.
            FieldCollection orderByFields = new FieldCollection();
            if (report.UseAllFields)
            {
                if (report.GroupByFieldWhenUsedAllFields != null)
                {
                    orderByFields.Add(report.GroupByFieldWhenUsedAllFields);
                }
                if (report.SortByFieldWhenUsedAllFields != null)
                {
                    orderByFields.Add(report.SortByFieldWhenUsedAllFields);
                }
            }

            currentReportFields.NormalizeFieldDescriptions(report.AddPivotTotals ? new string[] { ManagedResources.Instance["Total"] } : new string[0]);

            // DISTINCT needs both the report option and the caller's useDistinct, and is never
            // used with auto drill-down or analysis grids.
            bool isDistinctFlag = report.Distinct && useDistinct && !reportSet.AutoDrillDown && !report.IsValidAnalysisGrid;

            // If DISTINCT and image/blob/binary field are selected from selected fields all together, then the report generation fails.
            // This is because when generating report it will generate SELECT DISTINCT....image/blob/binary field and SQL will fail.
			// If field list contains a binary field then either drop select distinct or throw an exception with an explanatory message.
			var hasBinaryField = false;
			foreach (var field in currentReportFields)
			{
				if (field.DbColumn != null && field.DbColumn.Type == typeof (byte[]))
				{
					hasBinaryField = true;
				}
			}
			// With ShowDistinct off, DISTINCT is dropped without telling the user; with it on, the
			// user is asked to change the report.
			if (isDistinctFlag && hasBinaryField)
			{
				if (!AdHocSettings.ShowDistinct)
				{
					// resolve distinct issue in code and do not alert user
					isDistinctFlag = false;
				}
				else
				{
					throw new Exception("The Distinct feature from the Data Sources tab can not be used with binary fields like BLOBS, Images or CLOBS. Please remove the binary field or disable Distinct.");
				}
			}

            string distinctStr = isDistinctFlag ? "DISTINCT " : " ";
            buffByTable.AppendFormat("SELECT {0}", distinctStr);
            buffByTable.AppendFormat(Environment.NewLine);

            if (sql == null)
            {
                throw new InvalidLicenseKeyException(ManagedResources.Instance["InvalidLicenseKey"]);
            }

            bool hasNotGroupSelect = true;

            // report.Fields is swapped for the working list only while GenerateFieldSQL writes the
            // SELECT list, and the finally block restores it even if that call throws. The
            // returned flag stays true when no select expression was written.
            FieldCollection prevFields = report.Fields;

				try
				{
					report.Fields = currentReportFields;
					hasNotGroupSelect = GenerateFieldSQL(ref report, buffByTable, hasNotGroupSelect, grandTotalCommand, report.AliasColumns);
				}
				finally
				{
					report.Fields = prevFields;
				}

                bool groupingIsUsed = false;
                // groupBy gets the grouped fields first and then their additional fields, each
                // only once. orderByFields gains each user-sorted field once.
                FieldCollection groupBy = new FieldCollection();

                // Add in the order by fields first, in the order user defined them.
                foreach (Field currentReportField in currentReportFields)
                {
                    if (currentReportField != null)
                    {
                        if (NeedToAddGroupBy(currentReportField, groupBy, grandTotalCommand, ref groupingIsUsed))
                        {
                            groupBy.Add(currentReportField);
                        }
                        if (report.UseOrderBy && currentReportField.OrderType != OrderType.NONE && !orderByFields.Contains(currentReportField))
                        {
                            orderByFields.Add(currentReportField);
                        }
                    }
                }
                foreach (Field currentReportField in currentReportFields)
                {
                    foreach (Field currentAddReportField in currentReportField.AdditionalFields)
                    {
                        if (NeedToAddGroupBy(currentAddReportField, groupBy, grandTotalCommand, ref groupingIsUsed))
                        {
                            groupBy.Add(currentAddReportField);
                        }
                    }
                }

                // Full names of the columns already grouped, used to tell which expression-derived
                // columns are covered.
                Hashtable hashtableByAddedGroupby = new Hashtable();

                foreach (Field groupField in groupBy)
                {
                    if (groupField.ClearDbColumn != null && !hashtableByAddedGroupby.ContainsKey(groupField.ClearDbColumn.FullName))
                    {
                        hashtableByAddedGroupby.Add(groupField.ClearDbColumn.FullName, "");
                    }
                }

                // Columns found inside expressions are grouped only when grouping is in use. Those
                // already grouped through a report field are dropped. The rest become new group
                // fields unless a group field already carries that column name.
                if (report.FieldsFromExpressionsForGrouping != null)
                {
                    if (groupingIsUsed)
                    {
                        foreach (Field field in currentReportFields)
                        {
                            if (field != null && field.ClearDbColumn != null && report.FieldsFromExpressionsForGrouping.ContainsKey(field.ClearDbColumn.FullName) && hashtableByAddedGroupby.Contains(field.ClearDbColumn.FullName))
                            {
                                report.FieldsFromExpressionsForGrouping.Remove(field.ClearDbColumn.FullName);
                            }
                        }
                    }
                    else
                    {
                        report.FieldsFromExpressionsForGrouping.Clear();
                    }
                    foreach (Column field in report.FieldsFromExpressionsForGrouping.Values)
                    {
                        bool addField = true;
                        foreach (Field item in groupBy)
                        {
                            if (item.ColumnName == field.FullName)
                            {
                                addField = false;
                                break;
                            }
                        }
                        if (addField)
                        {
                            groupBy.Add(new Field(field));
                        }
                    }
                }

            // Parameters
            param.Clear();

            // Extra column SQL
            if (report.ExtraColumn != null && !string.IsNullOrEmpty(report.ExtraColumn.ColumnName) &&
                    report.ExtraColumn.ColumnName != "..." && report.ExtraColumnValue.Count > 0)
            {
                // The extra column's values become more select expressions. Their parameters come
                // first in param, followed by WHERE and then HAVING parameters; virtual data
                // source parameters are put in front of all of them at the end.
                IList paramList;
                hasNotGroupSelect = GenerateExtraColumnSQL(ref report, buffByTable, grandTotalCommand, hasNotGroupSelect, out paramList);
                // If nothing has been selected yet, NULL keeps the SELECT list valid, and the
                // WHERE clause below then adds 1=0.
                if (hasNotGroupSelect)
                {
                    buffByTable.Append("NULL");
                }
                if (paramList != null && paramList.Count > 0)
                {
                    ((ArrayList)param).AddRange(paramList);
                }
            }

            var masterCount = 0;

            // Master sort fields are recorded as totals group-by columns, named by their subquery
            // alias or else their safe description. Recording stops once firstIgnoreMaster have
            // been taken: with 2, only the first two masters are recorded; with 0, none are.
            if (totalsModifier.Modify)
            {
                foreach (Field orderField in orderByFields)
                {
                    if (orderField.Master)
                    {
                        if (masterCount>=firstIgnoreMaster) break;
                        masterCount++;
                        var sqlName = !string.IsNullOrEmpty(orderField.AliasInSubquery) ? StringToSqlName(orderField.AliasInSubquery) : orderField.DescriptionAsSqlNameBySafetyDescription;
                        Report.TotalsModifierGroupByColumn totalsModifierColumn = new Report.TotalsModifierGroupByColumn(orderField, sqlName);
                        totalsModifier.TotalsModifierGroupByColumns.Add(totalsModifierColumn);
                    }
                }
            }
            buffByTable.Append(Environment.NewLine);
            buffByTable.Append("FROM ");

            List<Filter> fromClauseFilters = new List<Filter>();

            Filter previousFilter = null;
            {
                int filterCount = currentReportFilters.Count;
                for (int i = 0; i < filterCount; i++)
                {
                    Filter currentItem = currentReportFilters[i];
                    currentItem.AdditionalColumns.Clear();
                    if (currentItem.Operator == OperatorTypes.UsePreviousOR && previousFilter != null)
                    {
                        string column = currentItem.Column;
                        if (!string.IsNullOrEmpty(currentItem.AliasTable))
                        {
                            column += "\u0007" + currentItem.AliasTable;
                        }
                        previousFilter.AdditionalColumns.Add(column);
                    }
                    else
                    {
                        previousFilter = currentItem;
                    }
                }
            }
            // Walks backwards so that removals do not shift indices still to be visited. Folded
            // filters must not also be written on their own.
            for (int i = currentReportFilters.Count - 1; i >= 0; i--)
            {
                if (currentReportFilters[i].Operator == OperatorTypes.UsePreviousOR)
                {
                    currentReportFilters.RemoveAt(i);
                }
            }

            // Saving all filters before joining the table because for 
            // blank filters, we need needs to compare that filter with "='' OR IS NULL"
            // so we have to create a query with left join
            // but we always want the filters to be based on inner joins.  Example: a left join
            // on customers with a filter that states text 'like' 'milwa%'.  We don't want any rows
            // that have null for the text of this column.
            List<Filter> allFilters = (List<Filter>)currentReportFilters.Clone();
            JoinedTableCollection combinedJoinedTables = report.GetCombinedJoinedTables();

            // Check for errors with the join path
            var combinedJoinPathError = ReportingToolkit.GetNoJoinPathException(combinedJoinedTables);

            // If an error occurred during the join path evaluation, throw it
            if (combinedJoinPathError != null)
            {
                throw combinedJoinPathError;
            }

            // The block is built from the same joined tables as the FROM clause, whose long names
            // are swapped for short ones once the statement is complete.
            var vdsSQL = VirtualDatasourcesInjection(combinedJoinedTables, out vdsNames, out vdsParameters);

            Log.WriteToLog(LogArea.Database, LogCommand.AddJoinedTableCollectionData, "joinedtables", combinedJoinedTables, true);

            // Join collation is turned on only for the SQL Server driver.
            combinedJoinedTables.EnableJoinCollation = this is MSSQLDriver;
            
            // The join SQL can move filters into the FROM clause through fromClauseFilters. They
            // are added back as hidden filters and so count as used in the check below.
            buffByTable.Append(combinedJoinedTables.SQL(fromClauseFilters, currentReportFilters, !string.IsNullOrEmpty(reportSet.Filters.FilterLogicValue)));
            foreach (Filter filter in fromClauseFilters)
            {
                currentReportFilters.AddHidden(filter);
            }

            // check for blank filters
            ArrayList usedFilterColumns = new ArrayList();
            foreach (Filter filter in currentReportFilters)
            {
                usedFilterColumns.Add(filter.Column);
            }

            // Only left outer joins that have a right condition table count for the blank-value
            // check below.
            ArrayList leftJoinedTables = new ArrayList();
            foreach (JoinedTable joinedTable in combinedJoinedTables)
            {
                if (joinedTable.JoinType == JoinType.LEFT_OUTER && joinedTable.DbRightConditionTable != null)
                {
                    leftJoinedTables.Add(joinedTable.DbTable.FullName);
                }
            }
            // check for blank filters
            foreach (Filter filter in allFilters)
            {
                // if 'blank' or if the filter has been created already then skip
                // also if the filter is fieldComparison, for example Customer.Lastname = Customer.Firstname we need to skip the blank filter check/insert.
                if (!filter.BlankSelectEquals && !usedFilterColumns.Contains(filter.Column) && !filter.OrIsBlank && (
                        filter.Operator != OperatorTypes.Blank || filter.Not) && leftJoinedTables.Contains(filter.DbColumn.Table.FullName))
                {
                    // create a new filter on this column that excludes blank or null values
                    Filter blankFilter = new Filter();
                    blankFilter.Operator = OperatorTypes.Blank;
                    blankFilter.Not = true;
                    blankFilter.Value = null;
                    blankFilter.Column = filter.Column;
                    blankFilter.AliasTable = filter.AliasTable;
                    blankFilter.Values = filter.Values;
                    blankFilter.CalcFieldId = filter.CalcFieldId;
                    currentReportFilters.Add(blankFilter);
                }
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddFilterCollectionData, "filters", currentReportFilters, true);

            string filterSql = null;
            // WHERE sql
            if (currentReportFilters.Count > 0)
            {
                // The same filters are rendered twice: with true here for WHERE, and with false
                // plus MySQL bracket handling for HAVING. Their parameters are collected only when
                // includeParams is false.
                string logic = currentReportFilters.FilterLogicValue;
                IList filterParam;
                currentReportFilters.GenerateSQL(includeParams, true, logic, false, out filterSql, out filterParam);
                if (!includeParams) ((ArrayList)param).AddRange(filterParam);
            }

            // When nothing was selected, the query is forced to return no rows. With no filters
            // this gives "WHERE 1=0"; with filter text "x = @p" it gives "x = @p AND 1=0".
            if (hasNotGroupSelect)
            {
                filterSql = string.IsNullOrWhiteSpace(filterSql) ? "1=0" : filterSql + " AND 1=0";
            }
            if (!string.IsNullOrWhiteSpace(filterSql))
            {
                buffByTable.Append(Environment.NewLine);
                buffByTable.Append("WHERE ");
                buffByTable.Append(filterSql);
            }

            // GROUP BY Clause
            hasNotGroupSelect = true;


            // hasNotGroupSelect now serves as the first-item flag for GROUP BY.
            // processedGroupFields records the additional fields of group fields already written.
            // On PSQL drivers, as reported by AdHocContext.Driver, a group field recorded this way
            // is not written again; other drivers write every group field.
            Hashtable processedGroupFields = new Hashtable();
            Log.WriteToLog(LogArea.Database, LogCommand.AddFieldCollectionData, "groupBy", groupBy, true);

            foreach (Field groupByItem in groupBy)
            {
                if (!processedGroupFields.ContainsKey(groupByItem) || !AdHocContext.Driver.IsPsqlDriver)
                {
                    foreach (Field additionalGroupByItem in groupByItem.AdditionalFields)
                    {
                        if (!processedGroupFields.Contains(additionalGroupByItem))
                        {
                            processedGroupFields.Add(additionalGroupByItem, 0);
                        }
                    }

                    AppendClauseOrDelimiter(buffByTable, "GROUP BY ", ref hasNotGroupSelect);
                    buffByTable.Append(groupByItem.GetSQL(grandTotalCommand, report.TotalsFunction, false, true));
                }
            }

            // Grouping expressions from the report are appended as raw SQL after the fields.
            foreach (var expressionForGrouping in report.ExpressionsForGrouping)
            {
                AppendClauseOrDelimiter(buffByTable, "GROUP BY ", ref hasNotGroupSelect);
                buffByTable.Append(expressionForGrouping);
            }

            // Chart sort columns from the after-"*" list are grouped by full column name when
            // their report field is grouped but groupBy does not already hold them.
            foreach (Column column in optSortPointedEx)
            {
                bool addField = true;

                foreach (Field item in groupBy)
                {
                    if (item.ColumnName == column.FullName)
                    {
                        addField = false;
                    }
                }
                        
                if (addField && reportFieldHash.ContainsKey(column.FullName))
                {
                    if (((Field)reportFieldHash[column.FullName]).GroupBy || ((Field)reportFieldHash[column.FullName]).AggregateFunction.IsGroup)
                    {
                        AppendClauseOrDelimiter(buffByTable, "GROUP BY ", ref hasNotGroupSelect);
                        buffByTable.AppendLine(column.FullName);
                    }
                }
            }

            // Example: with ExtraColumn X, grouped values V1 and V2, and no earlier group items,
            // this writes "GROUP BY X, V1, V2". X is written once, just before the first grouped
            // value.
            if (report.ExtraColumn != null && report.ExtraColumn.ColumnName != "" && report.ExtraColumnValue.Count > 0)
            {
                bool isFirstGroupField = true;
                foreach (Field extraColumnField in report.ExtraColumnValue)
                {
                    if (extraColumnField.AggregateFunction.IsGroup)
                    {
                        AppendClauseOrDelimiter(buffByTable, "GROUP BY ", ref hasNotGroupSelect);
                        if (isFirstGroupField)
                        {
                            buffByTable.Append(report.ExtraColumn.SqlName);
                            buffByTable.Append(", ");
                            isFirstGroupField = false;
                        }
                        buffByTable.Append(extraColumnField.SqlName);
                    }
                }
            }

            if (currentReportFilters.Count > 0)
            {
                // The flag is set on report.Fields, not on the working list, for each field whose
                // following field carries an operator.
                for (int i = 0; i < report.Fields.Count - 1; i++)
                {
                    if (report.Fields[i + 1].Operator != FieldOperator.None)
                    {
                        report.Fields[i].HasNextOperatedField = true;
                    }
                }
                // HAVING uses the parent report set's filter logic; without a parent set, the
                // logic stays null.
                string logic = null;
                if (report._parentReportSet != null)
                {
                    logic = report._parentReportSet.Filters.FilterLogicValue;
                }

                string essentialFilterSQL;
                IList essentialFilterParam;

                // MySQL needs brackets for checking aggregation aliases in having clause
                var needMySqlBrackets = this is MySqlDriver;

                currentReportFilters.GenerateSQL(includeParams, false, logic, needMySqlBrackets, out essentialFilterSQL, out essentialFilterParam);
                if (!includeParams) ((ArrayList)param).AddRange(essentialFilterParam);

                if (essentialFilterSQL.Trim() != "")
                {
                    buffByTable.Append(Environment.NewLine);
                    buffByTable.Append("HAVING ");
                    buffByTable.Append(essentialFilterSQL);
                }
            }

            // Puts the saved text values back onto field-comparison filters, matched in saved
            // order. The counter stops at the number of values saved.
            int savedValueIndex = 0;
            foreach (Filter filterItem in currentReportFilters)
            {
                string filterValue = filterItem.Value == null ? null : filterItem.Value.ToString();
                if (filterItem.FieldFilter && !string.IsNullOrEmpty(filterValue) &&
                    filterValue != "..." && fieldSaveToSetBack.Count > savedValueIndex)
                {
                    filterItem.Value = fieldSaveToSetBack[savedValueIndex++];
                }
            }

            int topN = AdHocSettings.ShowActualSubtotals || !grandTotalCommand ? report.InnerTopCount : report.Top;
            // ORDER BY is skipped only when there is no row limit and the totals modifier is
            // active.
            if (topN >= 0 || !totalsModifier.Modify)
            {
                Hashtable writtenOrderBy = new Hashtable();
                // Generate the order by clause
                hasNotGroupSelect = true;

                // use option 'orderBy' in dashboard
                foreach (Column dbColumn in optSortPointed)
                {
                    // Before-"*" chart columns sort first, and only when their report field is
                    // neither grouped nor group-aggregated. writtenOrderBy drops any expression
                    // already written.
                    if (reportFieldHash.ContainsKey(dbColumn.FullName) &&
                        !((Field)reportFieldHash[dbColumn.FullName]).AggregateFunction.IsGroup &&
                        !((Field)reportFieldHash[dbColumn.FullName]).GroupBy)
                    {
                        string orderField = ((Field)reportFieldHash[dbColumn.FullName]).GetSQL(grandTotalCommand, report.TotalsFunction, false);
                        if (!writtenOrderBy.ContainsKey(orderField))
                        {
                            writtenOrderBy.Add(orderField, true);
                            AppendClauseOrDelimiter(buffByTable, "ORDER BY ", ref hasNotGroupSelect);
                            buffByTable.AppendLine(orderField);
                        }
                    }
                } // foreach

                Log.WriteToLog(LogArea.Database, LogCommand.AddFieldCollectionData, "orderBy", orderByFields, true);
                foreach (Field orderField in orderByFields)
                {
                    // Each user sort field is written once with its direction; a NONE direction is
                    // written with no keyword.
                    string orderSql = orderField.GetSQL(grandTotalCommand, report.TotalsFunction, false, false, true);
                    if (!writtenOrderBy.ContainsKey(orderSql))
                    {
                        writtenOrderBy.Add(orderSql, true);
                        AppendClauseOrDelimiter(buffByTable, "ORDER BY ", ref hasNotGroupSelect);
                        buffByTable.Append(orderSql);
                        buffByTable.Append(orderField.OrderType == OrderType.ASC ? " ASC" : orderField.OrderType == OrderType.DESC ? " DESC" : "");
                    }
                }

                // order by for the options ('orderby') in the last dasboard
                foreach (Column dbColumn in optSortPointedEx)
                {
                    // An after-"*" chart column is skipped when a user sort field has the same
                    // column name; otherwise it follows the user's sorting under the same grouping
                    // rules.
                    bool found = false;
                    foreach (Field field in orderByFields)
                    {
                        if (field.ColumnName == dbColumn.FullName)
                        {
                            found = true;
                        }
                    }
                    if (!found && reportFieldHash.ContainsKey(dbColumn.FullName) &&
                        !((Field)reportFieldHash[dbColumn.FullName]).AggregateFunction.IsGroup &&
                        !((Field)reportFieldHash[dbColumn.FullName]).GroupBy)
                    {
                        string orderField = ((Field)reportFieldHash[dbColumn.FullName]).GetSQL(grandTotalCommand, report.TotalsFunction, false);
                        if (!writtenOrderBy.ContainsKey(orderField))
                        {
                            writtenOrderBy.Add(orderField, true);
                            AppendClauseOrDelimiter(buffByTable, "ORDER BY ", ref hasNotGroupSelect);
                            buffByTable.AppendLine(orderField);
                        }
                    }
                } // foreach
            }

            sql = buffByTable.ToString();
            // The row limit is applied to the finished statement through the driver's GetTopNSql.
            if (topN >= 0)
            {
                sql = GetTopNSql(sql, topN);
            }

            if (!string.IsNullOrEmpty(vdsSQL))
            {
                // The WITH block goes in front. The name swap runs over the whole statement so
                // that the long names in the FROM clause match the short CTE names.
                sql = vdsSQL + sql;

                if (vdsNames != null)
                {
                    // substitute special meta view table names to their short form
                    foreach (var nameMapping in vdsNames)
                    {
                        sql = sql.Replace(nameMapping.Key, nameMapping.Value);
                    }
                }

                // change order of params
                if (vdsParameters != null)
                {
                    // Inserting at index 0 from the last one back keeps the original order: [p1,
                    // p2] gives [p1, p2, existing...]. This matters because the CTE text, and its
                    // placeholders, comes before the rest of the statement.
                    for (int i = vdsParameters.Count - 1; i >= 0; i--)
                    {
                        param.Insert(0, vdsParameters[i]);
                    }
                }
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "GenerateSQL", LogCommand.AddStringValue, "sql", sql);
        }

		/// <summary>
		/// The first call for a clause writes a newline and the keyword, then clears the flag;
		/// later calls write ", ". Callers set the flag to true before each clause.
		/// </summary>
		private static void AppendClauseOrDelimiter(StringBuilder sb, string clause, ref bool firstExpressionInList)
		{
			if (firstExpressionInList)
			{
				sb.Append(Environment.NewLine);
				sb.Append(clause);
				firstExpressionInList = false;
			}
			else
			{
				sb.Append(", ");
			}
		}

        /// <summary>
        /// Outside grand-total mode, a field is grouped when marked GroupBy or aggregated with
        /// GROUP; in grand-total mode, only GROUP aggregates count. AVG_DAYS_OLD and SUM_DAYS_OLD
        /// fields are never grouped. A field with a coefficient still sets groupingIsUsed but is
        /// not added.
        /// </summary>
        private static bool NeedToAddGroupBy(Field field, FieldCollection groupBy, bool grandTotalCommand, ref bool groupingIsUsed)
		  {
            bool master = (!grandTotalCommand && (field.GroupBy || field.AggregateFunction.IsGroup));
            bool grouping = (grandTotalCommand && field.AggregateFunction.IsGroup);
            bool canGroup = (field.AggregateFunction is StandardAggregateFunction) && ((BaseFunctionKey) (((StandardAggregateFunction) field.AggregateFunction).FunctionKey) == StandardAggregateFunctionKey.AVG_DAYS_OLD ||
                        (BaseFunctionKey)(((StandardAggregateFunction)field.AggregateFunction).FunctionKey) == StandardAggregateFunctionKey.SUM_DAYS_OLD) ? false : true;
            
            if ((master || grouping) && !groupBy.Contains(field) && canGroup)
            {
              groupingIsUsed = true;
            }
			return (master || grouping) && !groupBy.Contains(field) && canGroup && string.IsNullOrEmpty(field.Coefficient);
		}

        /// <summary>
        /// Only fields still on DEFAULT change: they take the report's totals function. If that is
        /// NONE, a numeric or counting field gets SUM, a time field reuses its own aggregate, and
        /// any other field stays NONE. For example, COUNT over a text column totals as a SUM of the
        /// counts.
        /// </summary>
        private static void PrepareSubtotalFunction(Field field, Report report)
        {
            if (field.SubtotalFunctionKey != SpecialFunctionKey.DEFAULT)
            {
                return;
            }

            field.SubtotalFunctionKey = report.TotalsFunctionKey;

            if (field.SubtotalFunctionKey != StandardAggregateFunctionKey.NONE)
            {
                return;
            }

            // detect appropriate subtotal function for the field
            var sqlGroup = field.GetExpectedValueSqlTypeGroup(true, true);
            
            bool isNumeric = SqlToolkit.IsNumericSqlTypeGroup(sqlGroup);
            bool isCount = field.HasAnyOfFunctionKeys(StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT);
            bool isNumericFunction = isNumeric || isCount;
            if (isNumericFunction)
            {
                field.SubtotalFunctionKey = StandardAggregateFunctionKey.SUM;
            }
            else
            {
                if (sqlGroup == SqlTypeGroup.Time)
                {
                    field.SubtotalFunctionKey = field.AggregateFunctionKey;
                }
            }
        }
        #endregion
    }
}
