/*
 * Renders HTML form templates record by record: each FormBlock has head and tail HTML, and it may
 * have a nested Repeater block that renders the inner rows of its group. RenderRecord fills a
 * block's placeholders from one row, then lets the repeater consume following rows until a
 * grouping value tracked in LastValues changes in this block or an outer one. RenderHtmlBlock
 * replaces [Date], [Filters] and [column] placeholders, and it renders each [[name]] subreport
 * with the parent's filters and group values pushed into it. Row position, the filtersPresent flag
 * and the firstReport flag are passed by ref, so they are shared across the whole recursive
 * render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Webservices;

namespace Teltera.AdHoc
{
	internal class FormBlock
	{
		internal string BlockHead = "";
		internal string BlockTail = "";
		/// <summary>
		/// Last seen value of each grouping key, stored under the lowercased column name, database
		/// column name or alias. InitialValue marks a key that has no value yet.
		/// </summary>
		internal Dictionary<string, string> LastValues;
		/// <summary>
		/// Block that renders the rows inside this block's group; when it is null, the block
		/// renders one row as head followed by tail.
		/// </summary>
		internal FormBlock Repeater;
		/// <summary>
		/// Enclosing block; its grouping keys are also checked when deciding where this block's
		/// group ends.
		/// </summary>
		internal FormBlock Outer;

		private const string brOpen = "#%$#";
		private const string brClose = "#$%#";
		private const string InitialValue = "###&#INITIAL#%###";

		/// <summary>
		/// Renders one piece of template HTML against a row. Placeholders that are still unknown
		/// once substitution is done come out as "[name] not found". Subreport output is held
		/// behind GUID placeholders until all bracket processing has finished.
		/// </summary>
		private static string RenderHtmlBlock(
			string html, Dictionary<string, Field> fieldDict, AdHocDataTable table, AdHocDataRow formattedRecord,
			AdHocDataRow sourceRecord, string filtersData, List<Filter> copyFilters,
			bool print, ref bool filtersPresent, ref bool firstReport)
		{
			string res = html;
			string s;

			// Render simple fields
			string dateStr = "[Date]";
			s = res;
			DateTime dt = FormRenderer.DateTimeStamp;
			res = s.Replace(dateStr, dt.ToString("MMMM dd, yyyy"));

			s = res;
			res = s.Replace("[Filters]", filtersData);

			foreach (AdHocDataColumn column in table.Columns)
			{
				// Brackets in the value are masked before substitution, so that data such as "[x]"
				// survives the later passes as literal text.
				string str = FormRenderer.TryGetStringValue(formattedRecord, column.Name).Replace("[", brOpen).Replace("]", brClose);

				res = FormRenderer.SubstituteData(res, column.Name, str);
				// The same value also fills placeholders written with the field's database column
				// name or its alias.
				if (fieldDict.ContainsKey(column.Name))
				{
					Field field = fieldDict[column.Name];
					res = FormRenderer.SubstituteData(res, field.DbColumn.Name, str);
					string fieldAlias = FieldsToolkit.GetFieldAlias(field.DbColumn.Name, field.DbColumn.FullName);
					if (!string.IsNullOrEmpty(fieldAlias))
					{
						res = FormRenderer.SubstituteData(res, fieldAlias, str);
					}
				}
			}

			List<string> filterNames = new List<string>();
			List<object> filterValues = new List<object>();
			List<List<object>> filterLists = new List<List<object>>();
			Dictionary<int, Filter> filters = new Dictionary<int, Filter>();

			// The key i lines up with positions in filterNames, so filters[k] finds the original
			// filter only for entries that came from copyFilters, which are added before any group
			// values.
			int i = 0;
			foreach (Filter filter in copyFilters)
			{
				if ((filter.DbColumn != null) && (filter.DbColumn.Table != null))
				{
					filterNames.Add(filter.DbColumn.Name.ToLower());
					filterValues.Add(filter.Value);
					List<object> tmp = new List<object>();
					for (int k = 0; k < filter.Values.Length; k++)
					{
						tmp.Add(filter.Values.GetValue(k));
					}
					filterLists.Add(tmp);
					filters.Add(i++, filter);
				}
			}

			// Add grouping values
			foreach (AdHocDataColumn column in table.Columns)
			{
				if (fieldDict.ContainsKey(column.Name))
				{
					Field field = fieldDict[column.Name];
					if (field.AggregateFunctionKey == StandardAggregateFunctionKey.GROUP)
					{
						filterNames.Add(field.DbColumn.Name.ToLower());
						// Prefers the raw source row for group values, and falls back to the
						// formatted row when no source table was given.
						string value = FormRenderer.TryGetStringValue(sourceRecord == null ? formattedRecord : sourceRecord, column.Name);
						if (!string.IsNullOrEmpty(value))
						{
							// Commas are turned into "||" before the value is passed to the
							// subreport filter.
							value = value.Replace(",", "||");
						}
						filterValues.Add(value);
						filterLists.Add(null);
					}
				}
			}

			// Render subreports
			Dictionary<string, string> subreports = new Dictionary<string, string>();

			// Each [[name]] is replaced, left to right, by rendered subreport output or by a
			// not-found marker.
			int brPos = FormRenderer.GetNextBracket(res, 0, "[[");
			while (brPos >= 0)
			{
				int brClosePos = FormRenderer.GetNextBracket(res, brPos, "]]");
				string subreportName = res.Substring(brPos + 2, brClosePos - brPos - 2);

				ReportSet currentReport = AdHocContext.CurrentReportSet;

				ReportSet reportSet;
				// These marker characters are turned back into [[ ]] at the very end, so the
				// not-found text gets through the wrong-bracket pass untouched.
				string reportOutput = "#$#$#$" + subreportName + "$#$#$# not found";
                try
                {
                    reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(subreportName);
                }
                catch (Exception)
                {
                    reportSet = null;
                    reportOutput = "#$#$#$" + subreportName + "$#$#$# not found";
                }

				if (reportSet != null)
				{
					// If the parent report stores filter settings for this subreport, they are
					// loaded before the parent's values are applied.
					if (currentReport._subreportsFilters != null)
					{
						foreach (SubreportFiltersCollection subreportFiltersConfig in currentReport._subreportsFilters)
						{
							if (subreportFiltersConfig.SubreportFullName == reportSet.ReportFullName)
							{
								reportSet.Filters.ReadXml(subreportFiltersConfig.Filters.WriteXml());
								break;
							}
						}
					}
					
					reportSet.IsTemplateSubreport = true;
					// Each parent filter or group value is applied to the subreport filter on the
					// same database column name, compared case-insensitively.
					for (int k = 0; k < filterNames.Count; k++)
					{
						bool found = false;
						foreach (Filter filter in reportSet.Filters)
						{
							if (filter.DbColumn.Name.ToLower() == filterNames[k])
							{
								filter.Value = filterValues[k];
								if (filterLists[k] != null)
								{
									filter.Values = Array.CreateInstance(typeof(object), filterLists[k].Count);
									for (int n = 0; n < filterLists[k].Count; n++)
									{
										filter.Values.SetValue(filterLists[k][n], n);
									}
								}
								found = true;
								filtersPresent = true;
								break;
							}
						}

						// With no matching filter, a new filter is added on the first joined-table
						// column that has the same name, if there is one.
						if (!found)
						{
							bool joinedFound = false;
							string dbg_joinedTableColumnName = "";
							foreach (JoinedTable joinedTable in reportSet.JoinedTables)
							{
								foreach (Database.Column joinedDbColumn in joinedTable.DbTable.Columns.AllValues)
								{
									if (joinedDbColumn.Name.ToLower() == filterNames[k])
									{
										joinedFound = true;
										dbg_joinedTableColumnName = joinedDbColumn.FullName;
										break;
									}
								}
								if (joinedFound) break;
							}
							if (joinedFound)
							{
								Filter filter = new Filter(dbg_joinedTableColumnName);
								filter.Value = filterValues[k];

								if (filterLists[k] != null)
								{
									filter.Values = Array.CreateInstance(typeof(object), filterLists[k].Count);
									for (int n = 0; n < filterLists[k].Count; n++)
									{
										filter.Values.SetValue(filterLists[k][n], n);
									}
								}

								// Filter for joined table
								if (filters.ContainsKey(k))
								{
									filter.Operator = filters[k].Operator;
									filter.Not = filters[k].Not;
									filter.OrIsBlank = filters[k].OrIsBlank;
									filter.Parameter = filters[k].Parameter;
									filter.SqlOverride = filters[k].SqlOverride;
									filter.CalcSqlOverride = filters[k].CalcSqlOverride;
									filter.Hidden = filters[k].Hidden;
								}

								reportSet.Filters.Add(filter);
								filtersPresent = true;
							}
						}
					}

					// The subreport becomes the current report set while it is generated, because
					// generation reads it from the context.
					currentReport.CopyVolatileOptionsTo(reportSet);
					AdHocContext.CurrentReportSet = reportSet;

					bool exportExcel = (reportSet.GetVolatileOption(StandardVolatileOption.ExportToExcel).GetBool());
					bool exportWord = (reportSet.GetVolatileOption(StandardVolatileOption.ExportToWord).GetBool());
					HtmlOutputGenerator htmlOutputGenerator =
						new HtmlOutputGenerator(exportExcel ? "xls" : (exportWord ? "doc" : "html"));
					htmlOutputGenerator.RenderingOptions.ForPrint = print;

					// filtersPresent is passed by ref and is never cleared here, so once any
					// subreport has matched a filter, later subreports in the same render are
					// generated as well.
					if (filtersPresent)
					{
						reportSet.SetVolatileOption(StandardVolatileOption.IsSubReport, true);
						reportSet.IsTemplateSubreport = true;
						reportOutput = htmlOutputGenerator.GenerateHtmlReportForCustomRendering(reportSet, firstReport);
						reportSet.RemoveVolatileOption(StandardVolatileOption.IsSubReport);
					}
					else
					{
						reportOutput = "Filters Required for Embedded Subreports";
					}
					// Only the first loaded subreport is generated with firstReport still true.
					firstReport = false;
				}

				// Restores the parent report set, whether the subreport was loaded or not.
				AdHocContext.CurrentReportSet = currentReport;

				// A unique placeholder keeps the subreport HTML out of the bracket escaping and
				// unescaping below. The scan then continues after the placeholder.
				string subreportPlace = string.Format("^^^{0}^^^", Guid.NewGuid());
				subreports.Add(subreportPlace, reportOutput);
				res = res.Substring(0, brPos) + subreportPlace + res.Substring(brClosePos + 2);
				brClosePos = brPos + subreportPlace.Length;
				brPos = FormRenderer.GetNextBracket(res, brClosePos, "[[");
			}

			// Escape wrong brackets
			int brPos2 = FormRenderer.GetNextBracket(res, 0, "[");
			while (brPos2 >= 0)
			{
				int brClosePos = FormRenderer.GetNextBracket(res, brPos2, "]");
				if (brClosePos > 0)
				{
					string dbg_notfound = " not found";
					string dbg_substring = res.Substring(brPos2 + 1, brClosePos - brPos2 - 1);
					// Subtotal placeholders, matched case-insensitively, are masked but get no
					// "not found" text.
					if (dbg_substring.ToLower().EndsWith("@subtotal"))
					{
						dbg_notfound = "";
					}

					string subreportString = string.Format("{0}{1}{2}{3}", brOpen, dbg_substring, brClose, dbg_notfound);
					res = res.Substring(0, brPos2) + subreportString + res.Substring(brClosePos + 1);
					brClosePos = brPos2 + subreportString.Length;
					brPos2 = FormRenderer.GetNextBracket(res, brClosePos, "[");
				}
				else
				{
					brPos2 = -1;
				}
			}

			// Unescaping runs while data brackets are still masked and subreports are still
			// placeholders, so neither of them is changed by it.
			res = FormRenderer.UnescapeFormString(res);
			foreach (KeyValuePair<string, string> subreport in subreports)
			{
				res = res.Replace(subreport.Key, subreport.Value);
			}

			res = res.Replace(brOpen, "[").Replace(brClose, "]");
			res = res.Replace("#$#$#$", "[[").Replace("$#$#$#", "]]");

			return res;
		}

		/// <summary>
		/// Renders the group that starts at rowIndex. rowIndex must be a valid row of
		/// formattedTable, and of sourceTable when that is given, and LastValues must be set. On
		/// return, rowIndex points at the last row of the group, or at Rows.Count when the table
		/// ran out, so that a caller's increment moves to the next group.
		/// </summary>
		internal string RenderRecord(
			Dictionary<string, Field> fieldDict, AdHocDataTable sourceTable, AdHocDataTable formattedTable,
			ref int rowIndex, string filtersData, List<Filter> copyFilters,
			bool print, ref bool filtersPresent, ref bool firstReport)
		{
			AdHocDataRow sourceRecord = sourceTable == null ? null : sourceTable.Rows[rowIndex];
			AdHocDataRow formattedRecord = formattedTable.Rows[rowIndex];

			// Add new values
			foreach (AdHocDataColumn column in formattedTable.Columns)
			{
				string value = FormRenderer.TryGetStringValue(formattedTable.Rows[rowIndex], column.Name);

				string colname = column.Name.ToLower();
				// Keys still holding InitialValue take this row's value, which marks the start of
				// the group.
				if (LastValues.ContainsKey(colname) && (LastValues[colname] == FormBlock.InitialValue))
				{
					LastValues[colname] = value;
				}

				if (fieldDict.ContainsKey(column.Name))
				{
					Field field = fieldDict[column.Name];
					colname = field.DbColumn.Name.ToLower();
					if (LastValues.ContainsKey(colname) && (LastValues[colname] == FormBlock.InitialValue))
					{
						LastValues[colname] = value;
					}
					colname = FieldsToolkit.GetFieldAlias(field.DbColumn.Name, field.DbColumn.FullName);
					if (!string.IsNullOrEmpty(colname))
					{
						colname = colname.ToLower();
						if (LastValues.ContainsKey(colname) && (LastValues[colname] == FormBlock.InitialValue))
						{
							LastValues[colname] = value;
						}
					}
				}
			}

			string res = RenderHtmlBlock(BlockHead, fieldDict, formattedTable, formattedRecord, sourceRecord, filtersData, copyFilters, print, ref filtersPresent, ref firstReport);

			bool skipNextRecords = false;
			// The repeater may move rowIndex forward itself; the increment then moves past the row
			// it last rendered.
			while ((Repeater != null) && !skipNextRecords && (rowIndex < formattedTable.Rows.Count))
			{
				res += Repeater.RenderRecord(fieldDict, sourceTable, formattedTable, ref rowIndex, filtersData, copyFilters, print, ref filtersPresent, ref firstReport);
				rowIndex++;

				if (rowIndex < formattedTable.Rows.Count)
				{
					// Checks the next row against this block's keys and then against each outer
					// block's keys. For example, with regions A, A, B, the third row differs from
					// A, so the group ends after two rows.
					FormBlock block = this;
					bool isFirst = true;
					while (block != null)
					{
						// Compare with last values
						foreach (AdHocDataColumn column in formattedTable.Columns)
						{
							string value = FormRenderer.TryGetStringValue(formattedTable.Rows[rowIndex], column.Name);

							string colname = column.Name.ToLower();
							if (block.LastValues.ContainsKey(colname))
							{
								if (block.LastValues[colname] != value)
								{
									// In this block, a change away from a real value ends the
									// group, while a key still at InitialValue just takes the
									// value. In an outer block, any difference ends the group.
									if (!isFirst || (isFirst && (block.LastValues[colname] != FormBlock.InitialValue)))
									{
										skipNextRecords = true;
									}
									if (isFirst)
									{
										block.LastValues[colname] = value;
									}
								}
							}

							if (fieldDict.ContainsKey(column.Name))
							{
								Field field = fieldDict[column.Name];
								colname = field.DbColumn.Name.ToLower();
								if (block.LastValues.ContainsKey(colname))
								{
									if (block.LastValues[colname] != value)
									{
										if (!isFirst || (isFirst && (block.LastValues[colname] != FormBlock.InitialValue)))
										{
											skipNextRecords = true;
										}
										if (isFirst)
										{
											block.LastValues[colname] = value;
										}
									}
								}
								colname = FieldsToolkit.GetFieldAlias(field.DbColumn.Name, field.DbColumn.FullName);
								if (!string.IsNullOrEmpty(colname))
								{
									colname = colname.ToLower();
									if (block.LastValues.ContainsKey(colname))
									{
										if (block.LastValues[colname] != value)
										{
											if (!isFirst || (isFirst && (block.LastValues[colname] != FormBlock.InitialValue)))
											{
												skipNextRecords = true;
											}
											if (isFirst)
											{
												block.LastValues[colname] = value;
											}
										}
									}
								}
							}
						}

						isFirst = false;
						block = block.Outer;
						// Outer keys still at InitialValue take the previous row's value before
						// they are compared with the next row. Alias keys are overwritten whenever
						// they differ.
						if (block != null)
						{
							foreach (AdHocDataColumn column in formattedTable.Columns)
							{
								string value = FormRenderer.TryGetStringValue(formattedTable.Rows[rowIndex - 1], column.Name);

								string colname = column.Name.ToLower();
								if (block.LastValues.ContainsKey(colname))
								{
									if (block.LastValues[colname] == FormBlock.InitialValue)
									{
										block.LastValues[colname] = value;
									}
								}

								if (fieldDict.ContainsKey(column.Name))
								{
									Field field = fieldDict[column.Name];
									colname = field.DbColumn.Name.ToLower();
									if (block.LastValues.ContainsKey(colname))
									{
										if (block.LastValues[colname] == FormBlock.InitialValue)
										{
											block.LastValues[colname] = value;
										}
									}
									colname = FieldsToolkit.GetFieldAlias(field.DbColumn.Name, field.DbColumn.FullName);
									if (!string.IsNullOrEmpty(colname))
									{
										colname = colname.ToLower();
										if (block.LastValues.ContainsKey(colname))
										{
											if (block.LastValues[colname] != value)
											{
												block.LastValues[colname] = value;
											}
										}
									}
								}
							}

						}
					}
					// Steps back so that rowIndex points at the last row of this group rather than
					// at the first row of the next one.
					if (skipNextRecords)
					{
						rowIndex--;
					}
				}
			}
			// The tail is rendered from the group's first row, which was captured on entry, not
			// from its last row.
			res += RenderHtmlBlock(BlockTail, fieldDict, formattedTable, formattedRecord, sourceRecord, filtersData, copyFilters, print, ref filtersPresent, ref firstReport);
			
			return res;
		}
	}
}
