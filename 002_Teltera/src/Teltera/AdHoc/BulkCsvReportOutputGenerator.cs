using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;
using Teltera.Fusion;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Streams the detail report of a report set into a temporary CSV file, formatting each row one
	/// at a time instead of loading the whole result into memory.
	/// </summary>
	[Serializable]
	public class BulkCsvReportOutputGenerator : ReportOutputGenerator
	{
		/// <summary>
		/// Formatting options used for both the data rows and the grand totals row.
		/// </summary>
		private readonly ReportOutputOptions _formatOptions = ReportOutputOptions.VisualGroups | ReportOutputOptions.EmbeddedReports | ReportOutputOptions.IgnoreSafetyFormatter;

		public override string FileExtension => "csv";

		/// <summary>
		/// Every text write goes through the export encoding so that the rows match the preamble
		/// written first.
		/// </summary>
		private static void WriteEncodedData(BinaryWriter sw, string data, Encoding encoding)
		{
			sw.Write(Utility.ConvertToEncoding(data, encoding));
		}

		public override IContentGenerator GenerateOutput(ReportSet reportSet)
		{
			Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "BulkCsvReportOutputGenerator", "GenerateOutput", LogCommand.AddReportSetData, "reportSet", reportSet);
			string text = Path.GetTempFileName();
			Encoding exportEncoding = AdHocSettings.ExportEncoding;
			using (FileStream output = new FileStream(text, FileMode.Create))
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(output, exportEncoding))
				{
					// The encoding preamble goes first so that readers detect the export encoding.
					binaryWriter.Write(exportEncoding.GetPreamble());
					if (!string.IsNullOrEmpty(reportSet.ProcessedHeader))
					{
						WriteEncodedData(binaryWriter, reportSet.ProcessedHeader + "\r\n\r\n", exportEncoding);
					}
					if (!string.IsNullOrEmpty(reportSet.ProcessedTitle))
					{
						WriteEncodedData(binaryWriter, reportSet.ProcessedTitle + "\r\n\r\n", exportEncoding);
					}
					if (!string.IsNullOrEmpty(reportSet.ProcessedDescription))
					{
						WriteEncodedData(binaryWriter, reportSet.ProcessedDescription + "\r\n\r\n", exportEncoding);
					}
					Report existingDetailOrNull = reportSet.ExistingDetailOrNull;
					List<int> list = new List<int>();
					if (existingDetailOrNull != null)
					{
						// Master flags are cleared for the export and the original indices are
						// kept in list so they can be restored after writing.
						for (int i = 0; i < existingDetailOrNull.Fields.Count; i++)
						{
							if (existingDetailOrNull.Fields[i].Master)
							{
								list.Add(i);
							}
							existingDetailOrNull.Fields[i].Master = false;
						}
					}
					// flag stays true when FilterValue matches no case here, for example None, so
					// no filter is required.
					bool flag = true;
					FilterCollection filters = reportSet.Filters;
					switch (reportSet.FilterValue)
					{
					case FilterValue.All:
						foreach (Filter item in filters)
						{
							if (!(bool)item)
							{
								flag = false;
								break;
							}
						}
						break;
					case FilterValue.AtLeastOne:
						flag = false;
						foreach (Filter item2 in filters)
						{
							if ((bool)item2)
							{
								flag = true;
								break;
							}
						}
						break;
					case FilterValue.TheFirst:
						// Short-circuit evaluation keeps filters[0] from being read when the
						// collection is empty.
						flag = (filters.Count > 0 && (bool)filters[0]);
						break;
					case FilterValue.TheFirstTwo:
						flag = (filters.Count > 1 && (bool)filters[0] && (bool)filters[1]);
						break;
					}
					string text2 = "";
					if (!flag)
					{
						// Example: TheFirstTwo becomes "Please select " plus the humanized,
						// lower-cased name plus "filters".
						text2 = "Please select parameters";
						if (reportSet.FilterValue != FilterValue.None)
						{
							FilterValue filterValue = reportSet.FilterValue;
							text2 = "Please select " + Utility.Humanize(filterValue.ToString()).ToLowerInvariant() + " filter";
						}
						if (reportSet.FilterValue == FilterValue.All || reportSet.FilterValue == FilterValue.TheFirstTwo)
						{
							text2 += "s";
						}
					}
					// A missing or empty detail report replaces any filter message, because there
					// is nothing to export.
					if (existingDetailOrNull == null || existingDetailOrNull.Fields.Count == 0)
					{
						text2 = "Detail report not found";
					}
					if (!string.IsNullOrEmpty(text2))
					{
						WriteEncodedData(binaryWriter, text2, exportEncoding);
					}
					else
					{
						// ParentReportSet is read directly and could be null; the pre and post
						// watcher calls bracket the query.
						AdHocSettings.ReportSetEventWatchers.PreExecuteReportSet(existingDetailOrNull.ParentReportSet);
						ExecuteAndWriteData(binaryWriter, existingDetailOrNull, exportEncoding);
						AdHocSettings.ReportSetEventWatchers.PostExecuteReportSet(existingDetailOrNull.ParentReportSet);
					}
					// Footer is tested, but ProcessedFooter is what gets written.
					if (!string.IsNullOrEmpty(reportSet.Footer))
					{
						WriteEncodedData(binaryWriter, "\r\n" + reportSet.ProcessedFooter + "\r\n", exportEncoding);
					}
					// Indices beyond the current field count are skipped when the Master flags are
					// restored.
					if (list.Count > 0 && existingDetailOrNull != null)
					{
						for (int j = 0; j < list.Count; j++)
						{
							if (existingDetailOrNull.Fields.Count > list[j])
							{
								existingDetailOrNull.Fields[list[j]].Master = true;
							}
						}
					}
				}
			}
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "BulkCsvReportOutputGenerator", "GenerateOutput");
			return new FileContentGenerator(Guid.NewGuid().ToString(), text, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(FileExtension.ToUpper()));
		}

		/// <summary>
		/// Runs the detail query and writes the header and data rows to sw, followed by an optional
		/// grand totals row. On an exception the message is written into the file and nothing is
		/// rethrown.
		/// </summary>
		private void ExecuteAndWriteData(BinaryWriter sw, Report report, Encoding encoding)
		{
			Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "BulkCsvReportOutputGenerator", "ExecuteAndWriteData", LogCommand.AddReportData, "report", report);
			Driver driver = AdHocContext.Driver;
			// GenerateCommand takes report by ref and may replace it, so the later code works on
			// the returned instance.
			IDbCommand dbCommand = driver.GenerateCommand(ref report, false);
			if (report.ExtraColumn != null)
			{
				Report.RemovePivotColumnsFromReport(report);
				report.ClearExtraColumnList();
				Report.AddPivotColumnsToReport(report, driver);
			}
			Driver driver2 = driver;
			List<DataSourceAssignation> dataSourceAssignations = new List<DataSourceAssignation>();
			string fcacheModeSuffix = "";
			bool flag = false;
			IFusionDriver fusionDriver = driver as IFusionDriver;
			if (fusionDriver != null)
			{
				DataSet ds = new DataSet();
				// A non-null connection means a single connection serves the whole query. A null
				// result falls back to the default connection and the command is routed later
				// through ProcessMultipleConnectionsCommand.
				FusionConnection fusionConnection = fusionDriver.ProcessCommand(dbCommand, "Detail", ref ds, dataSourceAssignations, false, out fcacheModeSuffix);
				if (fusionConnection == null)
				{
					fusionConnection = fusionDriver.DefaultConnection;
				}
				else
				{
					flag = true;
				}
				if (fusionConnection == null)
				{
					throw new Exception("Error: ReportSet is created against several different FusionConnections, and none of them is Default, which is not supported.");
				}
				// Only a direct connection has an underlying driver that can stream through an
				// IDataReader.
				if (!(fusionConnection is DirectFusionConnection))
				{
					throw new Exception("Error: Bulk csv export is called against odata (or other kind of not-direct) fusion connection, which is not supported.");
				}
				driver2 = fusionConnection.UnderlyingDriver;
			}
			List<Table> reportStoredProcedures = driver2.GetReportStoredProcedures(report);
			if (reportStoredProcedures.Count > 0)
			{
				bool isSqlServerProcedures = false;
				dbCommand = driver2.GetStoredProceduresCommand(report, reportStoredProcedures, dbCommand, DateTime.Now.Ticks.ToString(), true, ref isSqlServerProcedures, out bool _, out bool _);
			}
			FormatContext formatContext = null;
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			try
			{
				using (IDbConnection connection = driver2.CreateConnection())
				{
					connection.Open();
					// num2 records the progress marker that is written to the error log if an
					// exception occurs.
					num2 = -1;
					if (fusionDriver != null)
					{
						if (!flag)
						{
							fusionDriver.ProcessMultipleConnectionsCommand(dbCommand, connection, dataSourceAssignations, fcacheModeSuffix);
						}
						foreach (FusionConnection allConnection in fusionDriver.GetAllConnections())
						{
							dbCommand.CommandText = allConnection.StripAliases(dbCommand.CommandText);
						}
					}
					num2 = 1;
					dbCommand.Connection = connection;
					num2 = 2;
					// A timeout of zero means no timeout, since a bulk export can run for a long
					// time.
					dbCommand.CommandTimeout = 0;
					num2 = 3;
					dbCommand.CommandText = dbCommand.CommandText.Replace("_INTERNALDOTCHAR_", ".");
					using (IDataReader dataReader = dbCommand.ExecuteReader())
					{
						// With MySQL stored procedures, preceding result sets are skipped until
						// the reader passes the "next_main_result" marker set.
						bool flag2 = driver2 is MySqlDriver && reportStoredProcedures.Count > 0;
						while (flag2)
						{
							flag2 = dataReader.NextResult();
							if (dataReader.FieldCount == 1 && dataReader.GetName(0) == "next_main_result")
							{
								flag2 = false;
								dataReader.NextResult();
							}
						}
						num2 = 4;
						int fieldCount = dataReader.FieldCount;
						int num4 = 0;
						num2 = 5;
						AdHocDataTable adHocDataTable = new AdHocDataTable();
						DataTable dataTable = new DataTable();
						bool flag3 = false;
						bool preventCSVInjection = AdHocSettings.PreventCSVInjection;
						bool useQuotes = AdHocSettings.UseQuotesInCSV;
						bool flag4 = report.ParentReportSet != null && !report.ParentReportSet.RemoveCsvHeaders;
						for (int i = 0; i < fieldCount; i++)
						{
							string clearHeader = GetClearHeader(dataReader.GetName(i), report);
							// num4 holds the extra offset from AdditionalFields, because one field
							// in report.Fields can cover more than one entry.
							Field field = report.Fields[i + num4];
							if (field.Visible && flag4)
							{
								string text = clearHeader;
								if (preventCSVInjection)
								{
									text = StringToolkit.PreventCSVInjection(clearHeader);
								}
								WriteEncodedData(sw, useQuotes ? StringToolkit.QuoteCSVString(text) : text, encoding);
								// The delimiter is written by column position, so a trailing
								// delimiter appears when the last column is hidden.
								if (i < fieldCount - 1)
								{
									WriteEncodedData(sw, Delimiter, encoding);
								}
								flag3 = true;
							}
							adHocDataTable.Columns.Add(new AdHocDataColumn(clearHeader, dataReader.GetFieldType(i)));
							dataTable.Columns.Add(clearHeader, dataReader.GetFieldType(i));
							num4 += field.AdditionalFields.Length;
						}
						// A single-row table is reused for every record, so only one row is
						// formatted at a time.
						adHocDataTable.Rows.Add(adHocDataTable.NewRow());
						DataRow dataRow = dataTable.NewRow();
						num2 = 6;
						if (flag3)
						{
							WriteEncodedData(sw, "\r\n", encoding);
						}
						AdHocConfig adHocConfig = AdHocSettings.AdHocConfig;
						List<TableProcessingObject> list = null;
						AdHocDataTable adHocDataTable2 = null;
						while (dataReader.Read())
						{
							// Line breaks are written before each row after the first, so the file
							// never ends with an empty line from the data.
							if (num > 0)
							{
								WriteEncodedData(sw, "\r\n", encoding);
							}
							num++;
							num2 = 7;
							int num5 = 0;
							for (int j = 0; j < fieldCount; j++)
							{
								num2 = 8 + j;
								object value = dataReader[j];
								bool flag5 = value == null || Convert.IsDBNull(value);
								dataRow[num5] = (flag5 ? DBNull.Value : value);
								num5++;
							}
							adHocConfig.ProcessDataRow(dataRow, report, isTotals: false);
							for (int k = 0; k < fieldCount; k++)
							{
								adHocDataTable.Rows[0][k] = dataRow[k];
							}
							// The format context is built lazily from the first row, which means
							// an empty result never builds one.
							if (formatContext == null)
							{
								formatContext = ReportFormatter.InitializeFormatContext(report, adHocDataTable, totals: false, _formatOptions, summaryLine: false);
								foreach (FieldFormatDescriptor formatDescriptor in formatContext.FieldFormatDescriptors)
								{
									ReplaceAggregateFormatsWithDefaultFormats(formatDescriptor);
									// num3 is the largest formatter count across all fields, and
									// it sets the number of table processing levels.
									num3 = ((formatDescriptor.Formatters.Count <= num3) ? num3 : formatDescriptor.Formatters.Count);
									formatDescriptor.RangeValueDescriptor = ReportFormatter.BuildRangeValueDescriptor(formatContext, formatDescriptor, formatDescriptor.Field.ValueRanges);
								}
							}
							if (list != null)
							{
								for (int l = 0; l < num3; l++)
								{
									list[l].OutputTable.Rows.Clear();
								}
							}
							else
							{
								list = new List<TableProcessingObject>();
								list.Add(ReportFormatter.PrepareForTableProcessing(formatContext, adHocDataTable, 0));
								// Each level reads the output table of the previous level, so
								// running the levels in order chains the formatters.
								for (int m = 1; m < num3; m++)
								{
									TableProcessingObject item = ReportFormatter.PrepareForTableProcessing(formatContext, list[m - 1].OutputTable, m);
									item.RowsFrom = 0;
									item.RowsTo = 1;
									list.Add(item);
								}
								adHocDataTable2 = list[list.Count - 1].OutputTable;
							}
							for (int n = 0; n < num3; n++)
							{
								ReportFormatter.ProcessTable(list[n]);
							}
							for (int num6 = 0; num6 < adHocDataTable2.Rows[0].Items.Count; num6++)
							{
								FieldFormatDescriptor fieldFormatDescriptor = (FieldFormatDescriptor)formatContext.FieldFormatDescriptors[num6];
								if (fieldFormatDescriptor.UserVisible)
								{
									string text2 = adHocDataTable2.Rows[0][num6].ToString();
									string rangeValue = null;
									if (fieldFormatDescriptor.RangeValueDescriptor != null)
									{
										rangeValue = fieldFormatDescriptor.GetRangeValue(0);
									}
									// A matched value range label takes priority over the
									// formatted value.
									if (!string.IsNullOrEmpty(rangeValue))
									{
										text2 = rangeValue;
									}
									if (preventCSVInjection)
									{
										text2 = StringToolkit.PreventCSVInjection(text2);
									}
									WriteEncodedData(sw, useQuotes ? StringToolkit.QuoteCSVString(text2) : text2, encoding);
									if (num6 < adHocDataTable2.Rows[0].Items.Count - 1)
									{
										WriteEncodedData(sw, Delimiter, encoding);
									}
								}
							}
							num2 = 1000;
						}
						// The grand totals query runs after the reader has finished, and it uses
						// the original driver rather than driver2.
						if (report.AddGrandTotals)
						{
							Report.RemovePivotColumnsFromReport(report);
							report.ClearExtraColumnList();
							IDbCommand cmd = driver.GenerateTotalsCommand(ref report);
							DataTable dataTable2 = driver.GetDataTable(report, cmd);
							if (dataTable2 != null && dataTable2.Rows.Count != 0)
							{
								AdHocSettings.AdHocConfig.ProcessDataRow(dataTable2.Rows[0], report, isTotals: true);
								AdHocDataTable initialOutput = new AdHocDataTable(dataTable2);
								formatContext = ReportFormatter.InitializeFormatContext(report, initialOutput, totals: true, _formatOptions, summaryLine: false);
								AdHocDataTable adHocDataTable3 = initialOutput;
								for (int num7 = 0; num7 < num3; num7++)
								{
									adHocDataTable3 = ReportFormatter.BuildOutputForLevel(formatContext, adHocDataTable3, num7);
								}
								WriteEncodedData(sw, "\r\n", encoding);
								AdHocDataRow adHocDataRow = adHocDataTable3.Rows[0];
								for (int num8 = 0; num8 < fieldCount; num8++)
								{
									if (((FieldFormatDescriptor)formatContext.FieldFormatDescriptors[num8]).UserVisible)
									{
										string text3 = "";
										if (adHocDataRow[num8] != null && !Convert.IsDBNull(adHocDataRow[num8]))
										{
											text3 = adHocDataRow[num8].ToString();
										}
										if (preventCSVInjection)
										{
											text3 = StringToolkit.PreventCSVInjection(text3);
										}
										WriteEncodedData(sw, useQuotes ? StringToolkit.QuoteCSVString(text3) : text3, encoding);
										if (num8 < fieldCount - 1)
										{
											WriteEncodedData(sw, Delimiter, encoding);
										}
									}
								}
							}
						}
					}
				}
				// After a pivot export the pivot columns are removed again, so that the report is
				// left as it was before the export.
				if (report.ExtraColumn != null)
				{
					Report.RemovePivotColumnsFromReport(report);
				}
			}
			catch (Exception ex)
			{
				Log.WriteError("BulkCsv export failed after line " + num2 + ", record " + num, ex);
				WriteEncodedData(sw, ex.Message, encoding);
			}
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "BulkCsvReportOutputGenerator", "ExecuteAndWriteData");
		}

		/// <summary>
		/// Formatters that depend on other rows, such as percent of group and gauges, cannot work
		/// one row at a time, so they are replaced with plain "{0}" output.
		/// </summary>
		private static void ReplaceAggregateFormatsWithDefaultFormats(FieldFormatDescriptor descriptor)
		{
			SimpleFormatter simpleFormatter = new SimpleFormatter("{0}");
			Type[] aggregateFormatters = new Type[2]
			{
				typeof(PercentOfGroupFormatter),
				typeof(GaugeBaseFormatter)
			};
			for (int i = 0; i < descriptor.Formatters.Count; i++)
			{
				if (aggregateFormatters.Any((Type formatterType) => formatterType.IsInstanceOfType(descriptor.Formatters[i])))
				{
					descriptor.Formatters[i] = simpleFormatter;
				}
			}
		}

		/// <summary>
		/// Maps a column name returned by the query to the description of its field, and falls back
		/// to the raw name when no DescriptionID matches.
		/// </summary>
		private string GetClearHeader(string header, Report report)
		{
			Field field = report.Fields.FirstOrDefault((Field candidate) => candidate.DescriptionID == header);
			if (field != null)
			{
				header = field.Description;
			}
			return header;
		}
	}
}
