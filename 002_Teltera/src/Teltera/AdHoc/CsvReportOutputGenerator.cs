using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.Controls;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
	[Serializable]
	public class CsvReportOutputGenerator : ReportOutputGenerator
	{
		bool isSubReportRendering = false;

		/// <summary>
		/// Gets the file extension used to output this report type.
		/// </summary>
		public override string FileExtension
		{
			get
			{
				return "csv";
			}
		}

		internal string SubReportCsvEvaluator(AdHocReportStringTemplateData info)
		{
			Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "CsvReportOutputGenerator", "SubReportCsvEvaluator", LogCommand.AddVariableBaseDesc, "info.Name", info.Name, true);
			
			// Prepared sub-reports are cached per request under this key, so repeated cells naming
			// the same sub-report reuse one entry.
			var forSub = ReportingToolkit.PrepareSubreport(info.Name, RequestToolkit.PickOrCreate("CsvReportOutputGeneratorSubreportsCache", () => new Hashtable()));

			var curReportSet = AdHocContext.CurrentReportSet;
			forSub.Top = curReportSet.Top;
			forSub.IsSubreport = true;

			FiltersToolkit.PrepareFiltersInEmbeddedSubreport(forSub, curReportSet.Filters, info.DdkParameters, info.Url);

			// A fresh generator flagged as sub-report rendering writes one header line per
			// sub-report, and ConvertDataTableToCsv then receives withColumnNames false for its
			// tables.
			var res = new CsvReportOutputGenerator { isSubReportRendering = true }.GenerateStringOutput(forSub);
			
			// Restore the outer report set, since rendering the sub-report may replace the current
			// report set in the context.
			AdHocContext.CurrentReportSet = curReportSet;
			
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "CsvReportOutputGenerator", "SubReportCsvEvaluator");
			return res;
		}

		//Generate an adhoc datatable into a well formatted csv file
		private string ConvertDataTableToCsv(AdHocDataTable dt, string delimeter, bool withColumnNames, bool invertApplied)
		{
			Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "CsvReportOutputGenerator", "ConvertDataTableToCsv", LogCommand.AddVariableBaseDesc, "delimeter", delimeter, false, LogCommand.AddVariableBaseDesc, "withColumnNames", withColumnNames, false);
			bool useQuotes = AdHocSettings.UseQuotesInCSV;

			StringBuilder stringBuilder = new StringBuilder();
			int columnCount = dt.Columns.Count;			//number of columns

			Dictionary<int, string> columnHeaders = new Dictionary<int, string>();			//column headers
			var results = new string[columnCount][];										//results

			//output results, extract headers, parse arrayed headers
			foreach (AdHocDataRow dr in dt.Rows)				//loop rows
			{
				bool isArrayedRow = false;	//whether or not is header is an array to create a new line
				bool newLineCreated = false;	//whether or not to insert a column delimiter
				StringBuilder paddingForNewLine = new StringBuilder();	//only used if header array is second out of 3+ in header array (and isnt already first)

				for (int i = 0; i < columnCount; i++)	//loop through cols for row
				{
					results[i] = null;

					isArrayedRow = false;		//reset whether is an array to create multiple lines

					string newString = dr[i].ToString();
					string newOriginal = newString;
					newString = AdHocReportStringTemplate.ReplaceTemplate(newString, SubReportCsvEvaluator);

					// An unchanged string means the cell held no template, so it is written as a
					// plain value; otherwise it carries embedded sub-report output.
					if (string.Equals(newString, newOriginal))
					{
						if (columnHeaders.ContainsKey(i))	//if its the column start of the array
						{
							// A sub-report header "A,B,C" with delimiter "," splits into 3 items,
							// so 2 extra delimiters keep later cells under the right columns.
							int itemCount = columnHeaders[i].Split(new string[] { Delimiter }, StringSplitOptions.None).Length;
							for (int x = 1; x < itemCount; x++)		//add dinserts
								stringBuilder.Append(Delimiter);			//insert bogus shift over
						}

						if (newLineCreated)
							stringBuilder.Append(Delimiter);	//insert shift over column delimiter

						if (AdHocSettings.PreventCSVInjection)
							newString = StringToolkit.PreventCSVInjection(newString);

						if (!isArrayedRow || newLineCreated)
							stringBuilder.Append(useQuotes ? StringToolkit.QuoteCSVString(newString) : newString);
						else
							paddingForNewLine.Append(useQuotes ? StringToolkit.QuoteCSVString(newString) : newString);
						newLineCreated = false;
					}
					else
					{
						isArrayedRow = true;
						// Embedded output starts with its header line, which is kept once per
						// column (the first row wins) and stripped from the value.
						if (newString.Contains("\r\n"))		//incase subreport in column with contents spread over 3+ lines
						{
							//extract header
							if (!columnHeaders.ContainsKey(i))
							{
								columnHeaders.Add(i, newString.Substring(0, newString.IndexOf("\r\n")));
							}

							newString = newString.Substring(newString.IndexOf("\r\n") + 2);
						}

						// The first remaining line stays on the current row; later lines are
						// queued in results to become extra rows under this column.
						if (newString.Contains("\r\n"))							//proceed if line break present
						{
							if (newLineCreated)
								stringBuilder.Append(delimeter);	//insert staggering column delimiter

							stringBuilder.Append(newString.Substring(0, newString.IndexOf("\r\n")));	//before linebrk
							newString = newString.Substring(newString.IndexOf("\r\n") + 2);				//we're at the last line
							// Empty lines are dropped here, so blank sub-report rows add no extra
							// output row.
							results[i] = newString.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);	//add the separated line
						}
					}

					// Arrayed cells already carry their own delimiters through newLineCreated, so
					// a separator is only added after plain cells.
					if (i < columnCount - 1 && !isArrayedRow)//must always put a column delimiter down
						stringBuilder.Append(delimeter);

					if (isArrayedRow)
						newLineCreated = true;
				}

				stringBuilder.Append(paddingForNewLine.ToString());

				//now that all columns are done, lets see if we need to make another line
				//are the rows even with all the others, if not we need to pad them with column delimiters at the right position
				//so check every cell in every row to find out
				int checkForRowPaddingNeeds = results.Max(strings => strings == null ? 0 : strings.Length);

				for (int i = 0; i < checkForRowPaddingNeeds; i++)		//loop through each new line created
				{
					stringBuilder.Append("\r\n");
					// Columns without a value on this line get an empty cell ("" when quoting), so
					// every extra line has the same number of fields.
					stringBuilder.Append(string.Join(Delimiter, results.Select(strs => strs != null && strs.Length > i ? strs[i] : useQuotes ? "\"\"" : "")));
				}

				stringBuilder.Append("\r\n");
			}

			StringBuilder headers = new StringBuilder();		//constructed string rows header
			StringBuilder headerLine2 = new StringBuilder();	//header line 2 if applicable 
			StringBuilder headerSection2Headers = new StringBuilder();	//subreport section header for checkbox-only rows above the subreports

			bool hasTwoLineHeader = false;		//bool to detect two-line header (for joined subreports)
			string previousSectionHeader = "";	//to prevent repeating multiple sections of the same header (for joined subreports)

			if (withColumnNames && !invertApplied)
			{
				var preventCsvInjection = AdHocSettings.PreventCSVInjection;

				bool rowChanged = false;

				for (int i = 0; i < columnCount; i++)
				{
					string visibleColumnName = dt.Columns[i].Name;
					string subReportHeaderColumnName = "";      //if using join subreports, this is the name of the subreport group

					// A joined sub-report column is named "visible@section". For example,
					// "Total@Orders" shows "Total" in the main header and "Orders" in the section
					// line above.
					if (dt.Columns[i].Name.Contains("@"))
					{
						//two line header setup
						hasTwoLineHeader = true;
						visibleColumnName = dt.Columns[i].Name.Substring(0, dt.Columns[i].Name.IndexOf("@", StringComparison.Ordinal));
						subReportHeaderColumnName = dt.Columns[i].Name.Substring(dt.Columns[i].Name.IndexOf("@", StringComparison.Ordinal) + 1);

						// Consecutive columns of the same section print the section name only on
						// the first one.
						if (previousSectionHeader == subReportHeaderColumnName && !string.IsNullOrEmpty(previousSectionHeader))	//prevent repitition in headers of joined subreports
							subReportHeaderColumnName = "";
						else
							previousSectionHeader = subReportHeaderColumnName;
					}

					// Until the first "@" column is seen, empty section cells are added so the
					// section line stays aligned with the main header.
					if (!hasTwoLineHeader && i < columnCount - 1)	//to aid in positioning
					{
						//for single line master grid headers, so make row one the subreport summary header line, and  row "two" now the true header
						if (useQuotes)
							headerSection2Headers.Append("\"\"");		//this esures one item here with pluses on either side for column alignment

						headerSection2Headers.Append(Delimiter);   //if join subreport is applied, add the column name to "section 2" headers (to appear above subreport joins)
					}

					//append visible header name
					if (visibleColumnName.StartsWith("BLANK"))	//allow blanking out of column names
						headers.Append(useQuotes ? "\"\"" : "");
					else
					{
						var fixedColumnName = visibleColumnName;
						if (preventCsvInjection)
							fixedColumnName = StringToolkit.PreventCSVInjection(visibleColumnName);

						headers.Append(useQuotes ? StringToolkit.QuoteCSVString(fixedColumnName) : fixedColumnName);
					}

					if (i < columnCount - 1)	//add column delimiter after each header
						headers.Append(delimeter);

					//append subreport summary headers to "section 2" headers line above subreport names (using invisible join keys to recognize subreports)
					if (hasTwoLineHeader)
					{
						var fixedColumnName = subReportHeaderColumnName;
						if (preventCsvInjection)
							fixedColumnName = StringToolkit.PreventCSVInjection(subReportHeaderColumnName);

						headerSection2Headers.Append(useQuotes ? StringToolkit.QuoteCSVString(fixedColumnName) : fixedColumnName);
						if (i < columnCount - 1)	//add column delimiter after each header
							headerSection2Headers.Append(Delimiter);
					}

					//handle multiple columns
					if (columnHeaders.ContainsKey(i))
					{
						// Every embedded header after the first needs one more delimiter, because
						// the previous one ended on its padded last item.
						if (rowChanged)		//for standard sized columns, this result in one less comma than there should be
							headerLine2.Append(Delimiter);	//so check to see if we're transitioning off the new line (just in case)

						rowChanged = true;

						var fixedHeaderName = columnHeaders[i];
						if (preventCsvInjection)
							fixedHeaderName = StringToolkit.PreventCSVInjection(columnHeaders[i]);

						headerLine2.Append(fixedHeaderName);

						if (i < columnCount - 1)
							headerLine2.Append(Delimiter);

						// These extra cells widen the header rows to match the extra delimiters
						// written for this column in each data row.
						int itemCount = columnHeaders[i].Split(new string[] { Delimiter }, StringSplitOptions.None).Length;	//determine counter for multiple-columns headers
						for (int x = 1; x < itemCount; x++)		//add dinserts
						{
							if (i < columnCount - 1)
							{
								if (useQuotes)
								{
									headers.Append("\"\"");		//multi-column subreports need to add cells here to keep inframe on mastergrids (some reason)
									headerSection2Headers.Append("\"\"");
								}
							}

							headers.Append(Delimiter);			//insert bogus shift over
							headerSection2Headers.Append(Delimiter);
							if (i == columnCount - 1)
							{
								if (useQuotes)
								{
									headers.Append("\"\"");
									headerSection2Headers.Append("\"\"");
								}
							}
						}
					}
					else if (i < columnCount - 1)
					{
						if (useQuotes)
							headerLine2.Append("\"\"");
						headerLine2.Append(Delimiter);
					}
					else if (i == columnCount - 1)
					{
						if (useQuotes)
							headerLine2.Append("\"\"");
					}
				}

				//complete new lines
				headers.Append("\r\n");
				headerLine2.Append("\r\n");
				headerSection2Headers.Append("\r\n");
			}

			// The Insert calls at position 0 run in reverse, so the final order is: section line,
			// main header, embedded header line, data.
			if (columnHeaders.Count > 0)	//insert second line of headers at shallowest point
			{
				stringBuilder.Insert(0, headerLine2.ToString());
			}

			stringBuilder.Insert(0, headers.ToString());

			if (hasTwoLineHeader)
				stringBuilder.Insert(0, headerSection2Headers.ToString());	//if using join subreports, this is the "section 2" (above subreports row) column names

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "CsvReportOutputGenerator", "ConvertDataTableToCsv");
			return stringBuilder.ToString();
		}


		/// <summary>
		/// Generates report output.
		/// </summary>
		/// <param name="reportSet">The report set making up the report.</param>
		/// <returns>The generated output.</returns>
		public override IContentGenerator GenerateOutput(ReportSet reportSet)
		{
			Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "CsvReportOutputGenerator", "GenerateOutput", LogCommand.AddReportSetData, "reportSet", reportSet);

			// Signal to any descendants that we're doing a CSV export - this will cause 
			// remove the HTML on a background color change, and not put tabs in it.
			reportSet.SetVolatileOption(StandardVolatileOption.CsvExport, true);
			var encoding = AdHocSettings.ExportEncoding;
			var preamble = encoding.GetPreamble();
			// Don't use the BOM, which is what GetBytes will produce -
			// GetPreamble() and GetByteCount() on the worker tasks don't deal with the BOM.
			var rawBytes = Utility.ConvertToEncoding(AdHocSettings.AdHocConfig.AdjustReportOutput(
				GenerateStringOutput(reportSet)), encoding);
			// The encoding preamble is prepended here because the converted bytes carry none.
			var buffer = preamble.Concat(rawBytes).ToArray();
			// Recipients may be separated by commas or semicolons; each one receives the archived
			// copy of the same bytes.
			AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), FileExtension, buffer);
			reportSet.RemoveVolatileOption(StandardVolatileOption.CsvExport);
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "CsvReportOutputGenerator", "GenerateOutput");

			return new FileContentGenerator(
				Guid.NewGuid().ToString(),
				buffer,
				GetOutputFileName(reportSet.ReportNameSafe),
				Utility.GetMIMEType(FileExtension.ToUpper()));
		}


		internal string GenerateStringOutput(ReportSet reportSet)
		{
			Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "CsvReportOutputGenerator", "GenerateStringOutput", LogCommand.AddReportSetData, "reportSet", reportSet);
			if (Utility.KeyIsExpired())
			{
				// An expired key replaces the whole output with this message.
				return "This features requires the Teltera Reports Enterprise Edition.  Your temporary key has expired.";
			}

			string error = ManagedResources.Instance["TheReportYouveDesignedIsInvalidPleaseVerifyThatEverythingIsCorrect"];

			StringBuilder builder = new StringBuilder();

			if (!string.IsNullOrEmpty(reportSet.ProcessedHeader))
				builder.Append(reportSet.ProcessedHeader + "\r\n\r\n");
			if (!string.IsNullOrEmpty(reportSet.ProcessedTitle))
				builder.Append(reportSet.ProcessedTitle + "\r\n\r\n");
			if (!string.IsNullOrEmpty(reportSet.ProcessedDescription))
				builder.Append(reportSet.ProcessedDescription + "\r\n\r\n");

			bool useQuotes = AdHocSettings.UseQuotesInCSV;

			bool parametersOk = true;
			FilterCollection filters = reportSet.Filters;
			// With All, an empty filter list still passes. With AtLeastOne, it fails. TheFirst and
			// TheFirstTwo need that many filters to be present and set.
			switch (reportSet.FilterValue)
			{
				case FilterValue.All:
					foreach (Filter filter in filters)
						if (!(Boolean)filter)
						{
							parametersOk = false;
							break;
						}
					break;
				case FilterValue.AtLeastOne:
					parametersOk = false;
					foreach (Filter filter in filters)
						if ((Boolean)filter)
						{
							parametersOk = true;
							break;
						}
					break;
				case FilterValue.TheFirst:
					parametersOk = (filters.Count > 0 && (Boolean)filters[0]);
					break;
				case FilterValue.TheFirstTwo:
					parametersOk = (filters.Count > 1 && (Boolean)filters[0] && (Boolean)filters[1]);
					break;
				case FilterValue.None:
					break;
			}

			var existingDetail = reportSet.ExistingDetailOrNull;
			// Comma- and line-delimited group styles keep master fields; any other style with a
			// detail section has them cleared for loading, so detail rows are not grouped.
			bool compressDetail = existingDetail != null && !(
				reportSet.VisualGroupStyle == VisualGroupStyle.CommaDelimited ||
				reportSet.VisualGroupStyle == VisualGroupStyle.CommaDelimitedWithLabels ||
				reportSet.VisualGroupStyle == VisualGroupStyle.LineDelimited ||
				reportSet.VisualGroupStyle == VisualGroupStyle.LineDelimitedWithLabels
				);
			var masterFlags = new List<bool>();
			// Master flags are saved by field index and restored below, so the field count must
			// not change during LoadData.
			if (compressDetail)
			{
				foreach (Field field in existingDetail.Fields)
				{
					masterFlags.Add(field.Master);
					field.Master = false;
				}
			}
			var visualGroupStyle = reportSet.VisualGroupStyle;
			ReportSetResults results = reportSet.LoadData(
				ReportOutputOptions.VisualGroups |
				ReportOutputOptions.EmbeddedReports |
				ReportOutputOptions.IgnoreSafetyFormatter
				);
			// LoadData may change the group style, so the value read before loading is put back.
			reportSet.VisualGroupStyle = visualGroupStyle;
			if (compressDetail)
			{
				for (int i = 0; i < existingDetail.Fields.Count; i++)
					existingDetail.Fields[i].Master = masterFlags[i];
			}

			// Data is still loaded before this check; failed filters only swap the output for a
			// message. "s" is added for the two filter modes that need more than one.
			if (!parametersOk)
			{
				error = "Please select parameters";
				if (reportSet.FilterValue != FilterValue.None)
					error = "Please select " + Utility.Humanize(reportSet.FilterValue.ToString()).ToLowerInvariant() + " filter";
				if (reportSet.FilterValue == FilterValue.All || reportSet.FilterValue == FilterValue.TheFirstTwo)
					error += "s";

				results = null;
			}

			//append data
			if (results == null)
				builder = new StringBuilder(error);
			else
			{
				// Only sections whose names start with Detail or Summary are exported, in the
				// report's own order.
				foreach (string name in reportSet.ReportOrder)
				{
					//does the header qualify as a detail or summary
					if ((name.StartsWith("Detail") || name.StartsWith("Summary")))
					{
						Database.ReportQueryExecuteResult reportResult = results[name];

						//is the detail or summary result table valid
						if (reportResult != null && reportResult.IsOk)
						{
							bool rendered = false;	//default false for this sub report (only used for embeds) for subreport
							foreach (TableFormatResult tableResult in reportResult.FormattedTables)
							{
								tableResult.ApplyValueRangeFormatting(reportResult.Report.AddGrandTotals);

								AdHocDataTable data = tableResult.FormattedData;

								// For an embedded sub-report, column names are written once,
								// before its first table, unless CSV headers are turned off.
								if (!rendered && isSubReportRendering)	//only one copy of header names if embedding subreports; also disclude summaryheader-only csv (not flagship)
								{
									if (!reportSet.RemoveCsvHeaders)
									{
										for (int i = 0; i < data.Columns.Count; i++)
										{
											string columnName = data.Columns[i].Name;
											if (columnName.StartsWith("BLANK"))	//use BLANK to blank out a header
												builder.Append(useQuotes ? "\"\"" : "");
											else
												builder.Append(useQuotes ? StringToolkit.QuoteCSVString(columnName) : columnName);

											if (i < data.Columns.Count - 1)	//no delimiter on the end
												builder.Append(Delimiter);
										}
										builder.Append("\r\n");
									}

									rendered = true;
								}

								if (data.Name != "")
								{
									var notHtmlName = Utility.HtmlToFlatString(data.Name);

									builder.Append(useQuotes ? StringToolkit.QuoteCSVString(notHtmlName) : notHtmlName);
									// The table name fills the first cell, followed by empty cells
									// up to the table's column count.
									for (int i = 0; i < data.Columns.Count - 1; i++)	//no delimiter on the end
										builder.Append(Delimiter);
									builder.Append("\r\n");
								}

								var addedRowsObj = data.ExtendedProperties["AddedRows"];
								// Rows added to stand in for a missing detail are removed from the
								// top before export.
								int addedRows = (addedRowsObj != null && addedRowsObj is int) ? (int)addedRowsObj : 0;
								while (addedRows-- > 0)	//to clean header generated by having no detail
									data.Rows.RemoveAt(0);

								var isInverted = tableResult.FormatContext.Report.InvertApplied;

								// Hidden fields are removed only for normal layouts; field-value,
								// inverted and compressed-detail tables keep every column.
								if (!(reportResult.Report.FieldValue || reportSet.VisualGroupStyle == VisualGroupStyle.FieldValue || isInverted || compressDetail))
								{
									//hide all the fields that are set to be invisible
									int fIndex = 0;
									bool[] invisibles = new bool[data.Columns.Count];
									// Columns map to non-master fields in order, and a field's
									// additional fields are skipped so they do not take a column
									// of their own.
									for (int colIndex = 0; colIndex < invisibles.Length; fIndex++)
									{
										while (fIndex < tableResult.Report.Fields.Count && tableResult.Report.Fields[fIndex].Master)
											fIndex++;

										if (fIndex >= tableResult.Report.Fields.Count)
											break;

										invisibles[colIndex] = !tableResult.Report.Fields[fIndex].Visible;
										fIndex += tableResult.Report.Fields[fIndex].AdditionalFields.Length;
										colIndex++;
									}

									//since removing columns while we are going through them would cause only have them to be removed, we have to handle them now
									for (int colIndex = invisibles.Length - 1; colIndex > -1; colIndex--)
									{
										if (invisibles[colIndex])
											data.Columns.RemoveAt(colIndex);
									}
								}

								if (isInverted)
								{
									ArrayList descriptors = tableResult.FormatContext.FieldFormatDescriptors;
									// In an inverted table each row matches one field descriptor,
									// so rows for fields the user cannot see are removed, working
									// backwards.
									for (int i = descriptors.Count - 1; i >= 0; i--)
									{
										if (!((FieldFormatDescriptor)descriptors[i]).UserVisible)
											data.Rows.RemoveAt(i);
									}
								}

								//real actual line that adds the csv page
								builder.Append(ConvertDataTableToCsv(data, Delimiter, !reportResult.Report.FieldValue && !isSubReportRendering && !reportSet.RemoveCsvHeaders ,isInverted));

								builder.Append("\r\n");
							}
						}
					}
				}
			}

			// An empty body at this point means no header text, no section output and no error
			// text.
			if (builder.Length == 0)
				builder.Append(ManagedResources.Instance["NoResults"]);

			// The presence check uses Footer, but the processed footer is what gets written.
			if (!string.IsNullOrEmpty(reportSet.Footer))
				builder.Append(reportSet.ProcessedFooter + "\r\n");

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "CsvReportOutputGenerator", "GenerateStringOutput");
			return builder.ToString();
		}
	}
}
