/*
 * Writes a report set's detail report as CSV into a temporary file, streaming rows from a data
 * reader instead of loading them all at once. GenerateOutput writes the encoding preamble and the
 * header, title and description blocks, then checks the filter rule. It then either writes a
 * message or runs ExecuteAndWriteData between the pre- and post-execute event watchers, and
 * finally writes the footer. ExecuteAndWriteData resolves the driver, including Fusion connections
 * and stored procedure wrapping. It formats each row through the report's formatter levels and
 * writes the visible cells, then queries grand totals separately. Master flags on the detail
 * fields are cleared for the export and restored at the end.
 */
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
	[Serializable]
	public class BulkCsvReportOutputGenerator : ReportOutputGenerator
	{
		/// <summary>
		/// The same option set is passed to both InitializeFormatContext calls, so data rows and
		/// the totals row are formatted under the same options.
		/// </summary>
		private readonly ReportOutputOptions _formatOptions = ReportOutputOptions.VisualGroups | ReportOutputOptions.EmbeddedReports | ReportOutputOptions.IgnoreSafetyFormatter;

		/// <summary>
		/// Also used, uppercased, to look up the MIME type of the returned content.
		/// </summary>
		public override string FileExtension => "csv";

		/// <summary>
		/// All text in the file, including delimiters and line breaks, goes through this helper, so
		/// each piece is converted with the same export encoding before it reaches the stream.
		/// </summary>
		private static void WriteEncodedData(BinaryWriter sw, string data, Encoding encoding)
		{
			sw.Write(Utility.ConvertToEncoding(data, encoding));
		}

		public override IContentGenerator GenerateOutput(ReportSet reportSet)
		{
			Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "BulkCsvReportOutputGenerator", "GenerateOutput", LogCommand.AddReportSetData, "reportSet", reportSet);
			// The temporary file is not deleted here; its path is handed to the
			// FileContentGenerator returned at the end.
			string tempFileName = Path.GetTempFileName();
			Encoding exportEncoding = AdHocSettings.ExportEncoding;
			using (FileStream output = new FileStream(tempFileName, FileMode.Create))
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(output, exportEncoding))
				{
					// The encoding's preamble goes first, so any byte order mark comes before all
					// content; an encoding with an empty preamble adds nothing.
					binaryWriter.Write(exportEncoding.GetPreamble());
					// Header, title and description are each followed by a blank line, and empty
					// ones are skipped entirely.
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
					// A null detail is tolerated here and turned into the "Detail report not
					// found" message further down.
					Report existingDetailOrNull = reportSet.ExistingDetailOrNull;
					List<int> masterFieldIndices = new List<int>();
					if (existingDetailOrNull != null)
					{
						// Master flags are cleared for the export and the original indices are
						// kept in masterFieldIndices so they can be restored after writing.
						for (int i = 0; i < existingDetailOrNull.Fields.Count; i++)
						{
							if (existingDetailOrNull.Fields[i].Master)
							{
								masterFieldIndices.Add(i);
							}
							// Every field's flag is cleared, not just those that were set; only
							// the recorded indices are set back to true afterwards.
							existingDetailOrNull.Fields[i].Master = false;
						}
					}
					// filtersSatisfied stays true when FilterValue matches no case here, for example None, so
					// no filter is required.
					bool filtersSatisfied = true;
					FilterCollection filters = reportSet.Filters;
					switch (reportSet.FilterValue)
					{
					// All fails on the first filter whose boolean conversion is false; an empty
					// collection leaves the result true.
					case FilterValue.All:
						foreach (Filter filter in filters)
						{
							if (!(bool)filter)
							{
								filtersSatisfied = false;
								break;
							}
						}
						break;
					case FilterValue.AtLeastOne:
						// AtLeastOne starts false, so an empty filter collection is not satisfied.
						filtersSatisfied = false;
						foreach (Filter filter in filters)
						{
							if ((bool)filter)
							{
								filtersSatisfied = true;
								break;
							}
						}
						break;
					case FilterValue.TheFirst:
						// The count checks come before indexing, so too few filters count as not
						// satisfied rather than throwing.
						filtersSatisfied = (filters.Count > 0 && (bool)filters[0]);
						break;
					case FilterValue.TheFirstTwo:
						filtersSatisfied = (filters.Count > 1 && (bool)filters[0] && (bool)filters[1]);
						break;
					}
					string messageText = "";
					if (!filtersSatisfied)
					{
						messageText = "Please select parameters";
						if (reportSet.FilterValue != FilterValue.None)
						{
							FilterValue filterValue = reportSet.FilterValue;
							messageText = "Please select " + Utility.Humanize(filterValue.ToString()).ToLowerInvariant() + " filter";
						}
						// All and TheFirstTwo refer to more than one filter, so the message gets a
						// plural "s".
						if (reportSet.FilterValue == FilterValue.All || reportSet.FilterValue == FilterValue.TheFirstTwo)
						{
							messageText += "s";
						}
					}
					// A missing or field-less detail replaces any filter message, because there is
					// nothing to run either way.
					if (existingDetailOrNull == null || existingDetailOrNull.Fields.Count == 0)
					{
						messageText = "Detail report not found";
					}
					// When any message is set, only the message is written and no query is
					// executed.
					if (!string.IsNullOrEmpty(messageText))
					{
						WriteEncodedData(binaryWriter, messageText, exportEncoding);
					}
					else
					{
						AdHocSettings.ReportSetEventWatchers.PreExecuteReportSet(existingDetailOrNull.ParentReportSet);
						ExecuteAndWriteData(binaryWriter, existingDetailOrNull, exportEncoding);
						AdHocSettings.ReportSetEventWatchers.PostExecuteReportSet(existingDetailOrNull.ParentReportSet);
					}
					if (!string.IsNullOrEmpty(reportSet.Footer))
					{
						WriteEncodedData(binaryWriter, "\r\n" + reportSet.ProcessedFooter + "\r\n", exportEncoding);
					}
					// Each index is range-checked before the flag is restored, in case the field
					// list got shorter during the export.
					if (masterFieldIndices.Count > 0 && existingDetailOrNull != null)
					{
						for (int j = 0; j < masterFieldIndices.Count; j++)
						{
							if (existingDetailOrNull.Fields.Count > masterFieldIndices[j])
							{
								existingDetailOrNull.Fields[masterFieldIndices[j]].Master = true;
							}
						}
					}
				}
			}
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "BulkCsvReportOutputGenerator", "GenerateOutput");
			// A fresh GUID identifies the content, and the download name is built from
			// ReportNameSafe.
			return new FileContentGenerator(Guid.NewGuid().ToString(), tempFileName, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(FileExtension.ToUpper()));
		}

		/// <summary>
		/// Runs the detail query and writes the header line, one CSV line per record and an
		/// optional totals line. Failures inside the try block are logged and their message is
		/// written into the file.
		/// </summary>
		private void ExecuteAndWriteData(BinaryWriter sw, Report report, Encoding encoding)
		{
			Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "BulkCsvReportOutputGenerator", "ExecuteAndWriteData", LogCommand.AddReportData, "report", report);
			Driver driver = AdHocContext.Driver;
			// The report is passed by ref, so after this call the variable may point to the
			// instance the driver produced.
			IDbCommand dbCommand = driver.GenerateCommand(ref report, false);
			if (report.ExtraColumn != null)
			{
				Report.RemovePivotColumnsFromReport(report);
				report.ClearExtraColumnList();
				Report.AddPivotColumnsToReport(report, driver);
			}
			Driver queryDriver = driver;
			List<DataSourceAssignation> dataSourceAssignations = new List<DataSourceAssignation>();
			string fcacheModeSuffix = "";
			bool singleConnection = false;
			IFusionDriver fusionDriver = driver as IFusionDriver;
			// With Fusion, a non-null connection from ProcessCommand means all sources share one
			// connection; null falls back to the default and marks the multi-connection path.
			// Queries then run on the underlying driver of that direct connection.
			if (fusionDriver != null)
			{
				DataSet ds = new DataSet();
				FusionConnection fusionConnection = fusionDriver.ProcessCommand(dbCommand, "Detail", ref ds, dataSourceAssignations, false, out fcacheModeSuffix);
				if (fusionConnection == null)
				{
					fusionConnection = fusionDriver.DefaultConnection;
				}
				else
				{
					singleConnection = true;
				}
				if (fusionConnection == null)
				{
					throw new Exception("Error: ReportSet is created against several different FusionConnections, and none of them is Default, which is not supported.");
				}
				if (!(fusionConnection is DirectFusionConnection))
				{
					throw new Exception("Error: Bulk csv export is called against odata (or other kind of not-direct) fusion connection, which is not supported.");
				}
				queryDriver = fusionConnection.UnderlyingDriver;
			}
			List<Table> reportStoredProcedures = queryDriver.GetReportStoredProcedures(report);
			// When the driver finds stored procedures for the report, the command is replaced by
			// one that calls them.
			if (reportStoredProcedures.Count > 0)
			{
				bool isSqlServerProcedures = false;
				dbCommand = queryDriver.GetStoredProceduresCommand(report, reportStoredProcedures, dbCommand, DateTime.Now.Ticks.ToString(), true, ref isSqlServerProcedures, out bool _, out bool _);
			}
			FormatContext formatContext = null;
			int recordCount = 0;
			int progressMarker = 0;
			int formatLevelCount = 0;
			try
			{
				using (IDbConnection connection = queryDriver.CreateConnection())
				{
					connection.Open();
					// progressMarker records the progress marker that is written to the error log if an
					// exception occurs.
					progressMarker = -1;
					if (fusionDriver != null)
					{
						if (!singleConnection)
						{
							// In the multi-connection case the command must be prepared against
							// the opened connection before it runs.
							fusionDriver.ProcessMultipleConnectionsCommand(dbCommand, connection, dataSourceAssignations, fcacheModeSuffix);
						}
						foreach (FusionConnection allConnection in fusionDriver.GetAllConnections())
						{
							dbCommand.CommandText = allConnection.StripAliases(dbCommand.CommandText);
						}
					}
					progressMarker = 1;
					dbCommand.Connection = connection;
					progressMarker = 2;
					// A timeout of zero means ADO.NET commands wait without limit, which lets long
					// exports finish.
					dbCommand.CommandTimeout = 0;
					progressMarker = 3;
					// The placeholder token in the command text is turned back into a period just
					// before execution.
					dbCommand.CommandText = dbCommand.CommandText.Replace("_INTERNALDOTCHAR_", ".");
					using (IDataReader dataReader = dbCommand.ExecuteReader())
					{
						// For MySQL with stored procedures, result sets are skipped until one
						// whose only column is named "next_main_result". The reader then advances
						// once more to the main result, or stops when no result sets remain.
						bool skipResultSet = queryDriver is MySqlDriver && reportStoredProcedures.Count > 0;
						while (skipResultSet)
						{
							skipResultSet = dataReader.NextResult();
							if (dataReader.FieldCount == 1 && dataReader.GetName(0) == "next_main_result")
							{
								skipResultSet = false;
								dataReader.NextResult();
							}
						}
						progressMarker = 4;
						// Columns are driven by the reader's field count, while report.Fields is
						// indexed with fieldOffset to stay aligned.
						int fieldCount = dataReader.FieldCount;
						int fieldOffset = 0;
						progressMarker = 5;
						AdHocDataTable adHocDataTable = new AdHocDataTable();
						DataTable dataTable = new DataTable();
						bool headerWritten = false;
						bool preventCSVInjection = AdHocSettings.PreventCSVInjection;
						bool useQuotes = AdHocSettings.UseQuotesInCSV;
						bool writeHeaders = report.ParentReportSet != null && !report.ParentReportSet.RemoveCsvHeaders;
						for (int i = 0; i < fieldCount; i++)
						{
							string clearHeader = GetClearHeader(dataReader.GetName(i), report);
							// fieldOffset holds the extra offset from AdditionalFields, because one field
							// in report.Fields can cover more than one entry.
							Field field = report.Fields[i + fieldOffset];
							// Hidden fields still get table columns, so column indexes keep
							// matching reader ordinals.
							if (field.Visible && writeHeaders)
							{
								string header = clearHeader;
								if (preventCSVInjection)
								{
									header = StringToolkit.PreventCSVInjection(clearHeader);
								}
								WriteEncodedData(sw, useQuotes ? StringToolkit.QuoteCSVString(header) : header, encoding);
								if (i < fieldCount - 1)
								{
									WriteEncodedData(sw, Delimiter, encoding);
								}
								headerWritten = true;
							}
							adHocDataTable.Columns.Add(new AdHocDataColumn(clearHeader, dataReader.GetFieldType(i)));
							dataTable.Columns.Add(clearHeader, dataReader.GetFieldType(i));
							fieldOffset += field.AdditionalFields.Length;
						}
						// Only one row exists in each table; it is overwritten for every record,
						// so memory stays flat however many rows the query returns.
						adHocDataTable.Rows.Add(adHocDataTable.NewRow());
						DataRow dataRow = dataTable.NewRow();
						progressMarker = 6;
						// The line break after the header is written only if at least one header
						// cell was written.
						if (headerWritten)
						{
							WriteEncodedData(sw, "\r\n", encoding);
						}
						AdHocConfig adHocConfig = AdHocSettings.AdHocConfig;
						List<TableProcessingObject> levelProcessors = null;
						AdHocDataTable formattedTable = null;
						while (dataReader.Read())
						{
							// Line breaks go between records, not after the last one, so the
							// totals block writes its own leading break.
							if (recordCount > 0)
							{
								WriteEncodedData(sw, "\r\n", encoding);
							}
							recordCount++;
							progressMarker = 7;
							int columnIndex = 0;
							for (int j = 0; j < fieldCount; j++)
							{
								progressMarker = 8 + j;
								object value = dataReader[j];
								// Both null and DBNull are stored as DBNull.Value.
								bool isNull = value == null || Convert.IsDBNull(value);
								dataRow[columnIndex] = (isNull ? DBNull.Value : value);
								columnIndex++;
							}
							// ProcessDataRow may change the row, so the copy into the formatter's
							// table happens only after it.
							adHocConfig.ProcessDataRow(dataRow, report, isTotals: false);
							for (int k = 0; k < fieldCount; k++)
							{
								adHocDataTable.Rows[0][k] = dataRow[k];
							}
							// The format context is built on the first record. With no records it
							// stays null and formatLevelCount stays zero, and the totals then go
							// through no levels.
							if (formatContext == null)
							{
								formatContext = ReportFormatter.InitializeFormatContext(report, adHocDataTable, totals: false, _formatOptions, summaryLine: false);
								foreach (FieldFormatDescriptor formatDescriptor in formatContext.FieldFormatDescriptors)
								{
									ReplaceAggregateFormatsWithDefaultFormats(formatDescriptor);
									// formatLevelCount is the largest formatter count across all fields, and
									// it sets the number of table processing levels.
									formatLevelCount = ((formatDescriptor.Formatters.Count <= formatLevelCount) ? formatLevelCount : formatDescriptor.Formatters.Count);
									formatDescriptor.RangeValueDescriptor = ReportFormatter.BuildRangeValueDescriptor(formatContext, formatDescriptor, formatDescriptor.Field.ValueRanges);
								}
							}
							// Processors are built once and reused; for later records only their
							// output tables are cleared.
							if (levelProcessors != null)
							{
								for (int l = 0; l < formatLevelCount; l++)
								{
									levelProcessors[l].OutputTable.Rows.Clear();
								}
							}
							else
							{
								levelProcessors = new List<TableProcessingObject>();
								levelProcessors.Add(ReportFormatter.PrepareForTableProcessing(formatContext, adHocDataTable, 0));
								for (int m = 1; m < formatLevelCount; m++)
								{
									// Each level reads the previous level's output, and RowsFrom
									// and RowsTo limit it to the single row. The last level's
									// output is the table that gets written.
									TableProcessingObject item = ReportFormatter.PrepareForTableProcessing(formatContext, levelProcessors[m - 1].OutputTable, m);
									item.RowsFrom = 0;
									item.RowsTo = 1;
									levelProcessors.Add(item);
								}
								formattedTable = levelProcessors[levelProcessors.Count - 1].OutputTable;
							}
							for (int n = 0; n < formatLevelCount; n++)
							{
								ReportFormatter.ProcessTable(levelProcessors[n]);
							}
							// Format descriptors are indexed by the same column position as the
							// formatted row.
							for (int column = 0; column < formattedTable.Rows[0].Items.Count; column++)
							{
								FieldFormatDescriptor fieldFormatDescriptor = (FieldFormatDescriptor)formatContext.FieldFormatDescriptors[column];
								if (fieldFormatDescriptor.UserVisible)
								{
									string cellText = formattedTable.Rows[0][column].ToString();
									string rangeValue = null;
									if (fieldFormatDescriptor.RangeValueDescriptor != null)
									{
										rangeValue = fieldFormatDescriptor.GetRangeValue(0);
									}
									// A non-empty range value, such as a range label built from
									// the field's ValueRanges, replaces the formatted cell text.
									if (!string.IsNullOrEmpty(rangeValue))
									{
										cellText = rangeValue;
									}
									if (preventCSVInjection)
									{
										cellText = StringToolkit.PreventCSVInjection(cellText);
									}
									WriteEncodedData(sw, useQuotes ? StringToolkit.QuoteCSVString(cellText) : cellText, encoding);
									if (column < formattedTable.Rows[0].Items.Count - 1)
									{
										WriteEncodedData(sw, Delimiter, encoding);
									}
								}
							}
							// After a record is written completely, the marker is set to 1000, so
							// an error log shows whether a failure happened inside a row or
							// between rows.
							progressMarker = 1000;
						}
						// The grand totals query runs after the reader has finished, and it uses
						// the original driver rather than queryDriver.
						if (report.AddGrandTotals)
						{
							Report.RemovePivotColumnsFromReport(report);
							report.ClearExtraColumnList();
							// Pivot columns are removed before the totals command is generated
							// from the original driver.
							IDbCommand cmd = driver.GenerateTotalsCommand(ref report);
							DataTable totalsTable = driver.GetDataTable(report, cmd);
							if (totalsTable != null && totalsTable.Rows.Count != 0)
							{
								AdHocSettings.AdHocConfig.ProcessDataRow(totalsTable.Rows[0], report, isTotals: true);
								AdHocDataTable initialOutput = new AdHocDataTable(totalsTable);
								formatContext = ReportFormatter.InitializeFormatContext(report, initialOutput, totals: true, _formatOptions, summaryLine: false);
								AdHocDataTable totalsOutput = initialOutput;
								// The totals row is passed through the same number of levels as
								// the data rows, using BuildOutputForLevel instead of the reused
								// processors.
								for (int levelIndex = 0; levelIndex < formatLevelCount; levelIndex++)
								{
									totalsOutput = ReportFormatter.BuildOutputForLevel(formatContext, totalsOutput, levelIndex);
								}
								WriteEncodedData(sw, "\r\n", encoding);
								AdHocDataRow adHocDataRow = totalsOutput.Rows[0];
								for (int column = 0; column < fieldCount; column++)
								{
									if (((FieldFormatDescriptor)formatContext.FieldFormatDescriptors[column]).UserVisible)
									{
										string totalText = "";
										// Null and DBNull totals become empty cells.
										if (adHocDataRow[column] != null && !Convert.IsDBNull(adHocDataRow[column]))
										{
											totalText = adHocDataRow[column].ToString();
										}
										if (preventCSVInjection)
										{
											totalText = StringToolkit.PreventCSVInjection(totalText);
										}
										WriteEncodedData(sw, useQuotes ? StringToolkit.QuoteCSVString(totalText) : totalText, encoding);
										if (column < fieldCount - 1)
										{
											WriteEncodedData(sw, Delimiter, encoding);
										}
									}
								}
							}
						}
					}
				}
				// Pivot columns are removed again only after a successful run; the catch block
				// does not do this.
				if (report.ExtraColumn != null)
				{
					Report.RemovePivotColumnsFromReport(report);
				}
			}
			catch (Exception ex)
			{
				// recordCount counts records started, so the log shows how far the export got; the
				// error message is also written into the CSV itself.
				Log.WriteError("BulkCsv export failed after line " + progressMarker + ", record " + recordCount, ex);
				WriteEncodedData(sw, ex.Message, encoding);
			}
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "BulkCsvReportOutputGenerator", "ExecuteAndWriteData");
		}

		/// <summary>
		/// Any formatter that is a PercentOfGroupFormatter or GaugeBaseFormatter, including
		/// subclasses, is replaced by one shared SimpleFormatter with pattern "{0}". Other
		/// formatters stay as they are.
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
		/// Maps a reader column name to the first field whose DescriptionID equals it and returns
		/// that field's Description; an unmatched name is returned unchanged.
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
