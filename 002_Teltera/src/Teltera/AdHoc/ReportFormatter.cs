/*
 * Turns a report's raw result table into formatted output. It gives each displayed field an
 * ordered chain of formatters, then applies all chains one position ("level") at a time.
 * InitializeFormatContext builds a FormatContext and fills its field format descriptors.
 * PerformFormat must then be called on that context: it appends URL formatters, builds color and
 * value-range descriptors from the source data, and runs BuildOutput. Each level produces a new
 * table that becomes the next level's source. PrepareForTableProcessing sets column types and
 * Excel metadata, and ProcessTable formats the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;

using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    /// <summary>
	/// Contains method to format report and build output table
	/// </summary>
	internal class ReportFormatter
	{
		#region Initialize Formatting

		/// <summary>
		/// The returned context already holds the field format descriptors. PerformFormat has to
		/// run on it afterwards to get a formatted table. summaryLine is passed both to the context
		/// and to descriptor building, where it selects total-specific formatters and suppresses
		/// drill-down formatters.
		/// </summary>
		internal static FormatContext InitializeFormatContext(Report report, AdHocDataTable table, bool totals, ReportOutputOptions options,
		                                                      bool summaryLine)
		{
			FormatContext formatContext = new FormatContext(table, report, options, totals, summaryLine);
			InitFieldFormatDescriptors(formatContext, summaryLine);

			return formatContext;
		}

		#endregion

		#region Perform formatting

		internal static AdHocDataTable PerformFormat(FormatContext context, AdHocDataTable table)
		{
			// URL formatters are appended to the end of each qualifying chain, so they run after
			// every formatter already in that field's chain.
			ApplyUrlFormat(context);

			// Color and range descriptors take their min/max from the context's source data, so
			// they see raw values rather than any level's formatted output.
			IntializeBackgroundColorDescriptors(context);

			// When no descriptor has any formatter, zero levels run and the input table itself is
			// returned.
			return BuildOutput(context, table);
		}

		#endregion

		#region Initialize field format descriptors

		/// <summary>
		/// Builds one descriptor per output column. Descriptors follow the order in the source
		/// table's "FormattingIndices" extended property, or plain field order. It also writes to
		/// the Field objects: it may set ParentReport and AdditionalFields.
		/// </summary>
		internal static void InitFieldFormatDescriptors(FormatContext context, bool summaryLine)
		{
			FieldCollection fields = context.Report.Fields;
			List<FieldFormatDescriptor> output = new List<FieldFormatDescriptor>();

			// build indices
			List<int> fieldIndices = null;

			// Example: "2, 0,1" gives [2,0,1], because int.TryParse accepts surrounding spaces.
			// "2,x" fails on "x", which discards the whole list and falls back to field order.
			string indicesString = context.SourceData.ExtendedProperties["FormattingIndices"] as string;

			if (indicesString != null)
			{
				string[] indicesTokens = indicesString.Trim().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

				if (indicesTokens.Length != 0)
				{
					fieldIndices = new List<int>();

					foreach (var token in indicesTokens)
					{
						int index;
						if (!int.TryParse(token, out index))
						{
							fieldIndices = null;
							break;
						}

						fieldIndices.Add(index);
					}
				}
			}

			// The fallback also applies when the property is missing or holds only commas, because
			// no tokens remain after splitting.
			if (fieldIndices == null)
			{
				fieldIndices = new List<int>();

				// if not indices given then just build list of row ordering
				for (int rowIndex = 0; rowIndex < fields.Count; rowIndex++)
				{
					fieldIndices.Add(rowIndex);
				}
			}

			int columnIndex = 0;

			foreach (int fi in fieldIndices)
			{
				Field f = fields[fi];

				if (f.ParentReport == null)
					f.ParentReport = context.Report;

				// Fields whose description starts with "GWS", in any letter case, are skipped
				// completely. They get no descriptor and consume no source column.
				if (f.Description.ToUpper(CultureInfo.InvariantCulture).StartsWith("GWS"))
					continue;

				ArrayList subTotalDependent = new ArrayList();

				// A field without an operator takes the operator fields that follow it as subtotal
				// dependents, unless AdditionalFields was already set.
				if (f.Operator == FieldOperator.None)
				{
					// Example: for fields [A(None), B(Sum), C(Avg), D(None)], A collects [B, C]
					// and the scan stops at D. B and C have operators, so they collect nothing.
					for (int j = fi + 1; j < fields.Count; j++)
					{
						if (fields[j].Operator == FieldOperator.None)
							break;
						else
							subTotalDependent.Add(fields[j]);
					}
				}

				// An existing non-empty AdditionalFields list is kept as is. The collected
				// dependents only fill an empty one.
				if (subTotalDependent.Count > 0 && f.AdditionalFields.Length == 0)
					f.AdditionalFields = (Field[])subTotalDependent.ToArray(typeof(Field));

				// determine the source data column
				AdHocDataColumn sourceDataColumn = null;

				bool f_IsMasterVisible = true;

				bool totalsByRow = context.Totals && f.Master && context.Report.ParentReportSet != null
					&& context.Report.VisualGroupStyle != VisualGroupStyle.VGHierarchy;

				// Only fields without an operator get a column, and not when totals run by row for
				// a master field in a report set without hierarchy grouping; the other fields are
				// built but never added to the output.
				if ((f.Operator != FieldOperator.None) || totalsByRow)
					f_IsMasterVisible = false;


				// Only visible fields take the next source column, and columnIndex advances only
				// when a descriptor is added, so source columns line up positionally with
				// descriptors. Once the columns run out, every remaining field is skipped.
				if (f_IsMasterVisible && context.SourceData.Columns.Count > columnIndex)
					sourceDataColumn = context.SourceData.Columns[columnIndex];
				else if (context.SourceData.Columns.Count <= columnIndex)
					continue;

				// here we get the output format(s) for formatting the data - it may be null
				IFormatter[] formatters = null;
				// format is null when FormatString names no registered format. The chain then
				// holds only aggregate, division, drill-down, image, custom and safety formatters.
				IFormat format = AdHocSettings.Formats.Get(f.FormatString);

				if (format != null)
					formatters = summaryLine && format is ITotalDifferentFormaters ? ((ITotalDifferentFormaters)format).CreateFormattersForTotal() : format.CreateFormatters();

				ReportOutputOptions additionalReportOutputOptions = ReportOutputOptions.None;

				if (formatters != null)
				{
					// A BoxFormatter or HeatMapFormatter anywhere in the format's formatters keeps
					// the SafetyFormatter out of this field's chain, even when ShowHtmlAsCode is
					// set.
					if (System.Linq.Enumerable.Any(formatters, uiFormatter => uiFormatter is BoxFormatter || uiFormatter is HeatMapFormatter))
						additionalReportOutputOptions = ReportOutputOptions.IgnoreSafetyFormatter;
				}

				FormatterCollection fmtCollection = new FormatterCollection();

				// When ShouldBeFormatted is false the chain stays empty. The descriptor is still
				// added, and every level gives it a DoNothingFormatter, so its values pass through
				// unchanged.
				if (f.ShouldBeFormatted)
				{
					// A formatter's position in this list is the level at which it runs. Aggregate
					// function formatters come first, then the format's, then optional time,
					// drill-down, image, custom and safety formatters.
					fmtCollection.AddRange(f.AggregateFunction.Formatters);

					if (formatters != null)
						fmtCollection.AddRange(formatters);

					if (((f.AdditionalFields != null && f.AdditionalFields.Length != 0) ||
						((!string.IsNullOrEmpty(f.FormattedCoefficient) || !string.IsNullOrEmpty(f.SubtotalExpression)) && f.CoeffWithDivision)))
					{
						// Inserting at index 0 makes the division formatter run at level 0, before
						// the aggregate formatters. It uses the first formatter of a registered
						// "DivisionByZero" format, or a new DivisionByZerro when none is
						// registered.
						fmtCollection.Insert(0, AdHocSettings.Formats.Get("DivisionByZero") != null
													? AdHocSettings.Formats.Get("DivisionByZero").CreateFormatters()[0]
													: new DivisionByZerro());
					}

					// A calculated field has no database column, so it has no time type to format.
					if (format is DoNothingFormat && f.DbColumn != null)
						AddCultureFormatIfTime(f, fmtCollection);

					// Drill-down formatters are added only when both a style and a target report
					// are set, and never for a summary line.
					if (!string.IsNullOrEmpty(f.DrillDownStyle) && !string.IsNullOrEmpty(f.TargetReport) && !summaryLine)
					{
						var drillDownFormat = AdHocSettings.DrillDownStyle.Get(f.DrillDownStyle);

						if (drillDownFormat != null)
						{
							var drillDownFormatters = drillDownFormat.CreateFormatters();

							if (drillDownFormatters != null)
							{
								foreach (var drillDownFormatter in drillDownFormatters)
									fmtCollection.Add(drillDownFormatter);
							}
						}
					}

					fmtCollection.Add(new ImageFormatter());

					// uFormatters must be added in the very end
					if (context.Report.ParentReportSet.CustomFormatter != null)
						fmtCollection.Add(context.Report.ParentReportSet.CustomFormatter);

					if (AdHocSettings.ShowHtmlAsCode && ((context.ReportOutputOptions | additionalReportOutputOptions) & ReportOutputOptions.IgnoreSafetyFormatter) == 0)
					{
						fmtCollection.Add(new SafetyFormatter());
					}
				}

				// Adds an ExcelDatesFormatter only for visible date/time database columns in a
				// grid whose report set requests Excel export. It is skipped when
				// ForceDateTimeFormatting is set or a DaysOldFormater is present.
				bool useExcelConvert = f_IsMasterVisible && f.DbColumn != null && f.ParentReport != null && !f.ParentReport.ParentReportSetEmpty 
					&& f.ParentReport.IsGrid && Utility.GetBool(f.ParentReport.ParentReportSet.GetVolatileOption(StandardVolatileOption.ExportToExcel))
					&& (context.ReportOutputOptions & ReportOutputOptions.ForceDateTimeFormatting) == 0
					&& SqlToolkit.IsDateTimeSqlTypeGroup(Utility.GetSqlTypeGroup(f.DbColumn.SqlType))
					&& !fmtCollection.Cast<IFormatter>().Any(x => x is DaysOldFormater);
				if (useExcelConvert)
				{
					int excelConvertIndex = -1;
					Type sourceType = f.DbColumn.Type;
					Type simpleFormatterType = typeof(SimpleFormatter);
					// The scan picks the insertion point. A TimePeriodFormatter puts it right
					// after itself, replacing any earlier choice, and ends the scan. Otherwise the
					// first formatter whose output type differs from the column type wins.
					// Example: [A keeps DateTime, B yields string] inserts at 1, before B.
					for (int i = 0; i < fmtCollection.Count; i++)
					{
						var destinationFormatter = fmtCollection[i];
						if (destinationFormatter is TimePeriodFormatter)
						{
							excelConvertIndex = i + 1;
							break;
						}
						// A formatter of exactly type SimpleFormatter, or any IExcelFormatter, met
						// before a TimePeriodFormatter cancels the Excel conversion for this
						// field.
						useExcelConvert = useExcelConvert && destinationFormatter.GetType() != simpleFormatterType && !(destinationFormatter is IExcelFormatter);
						if (!useExcelConvert)
							break;

						var dataTable = context.SourceData;
						var columnIndex2 = context.SourceData.Columns.IndexOf(sourceDataColumn.Name);
						// PrepareFormatter must run before GetOutputDataType so that the formatter
						// can inspect the column before reporting its output type.
						if (destinationFormatter is BaseFormatter)
							((BaseFormatter)destinationFormatter).PrepareFormatter(dataTable, columnIndex2, context.ReportOutputOptions, f);
						Type destType;
						if (destinationFormatter is IAdHocFormatter)
							destType = ((IAdHocFormatter)destinationFormatter).GetOutputDataType(dataTable, columnIndex2, context.ReportOutputOptions, f);
						else
							destType = destinationFormatter.GetOutputDataType(dataTable.GetDataTable(), columnIndex2, context.ReportOutputOptions, f);
						if (excelConvertIndex < 0 && destType != sourceType)
							excelConvertIndex = i;
					}
					if (useExcelConvert)
					{
						// When no formatter changes the type, the ExcelDatesFormatter goes at the
						// end of the chain.
						if (excelConvertIndex < 0)
							excelConvertIndex = fmtCollection.Count;
						fmtCollection.Insert(excelConvertIndex, new ExcelDatesFormatter());
					}
				}

				FieldFormatDescriptor formatDescriptor = new FieldFormatDescriptor(context, sourceDataColumn, fmtCollection, f);

				// Hidden fields still get a descriptor and a column. They are only flagged with
				// UserVisible false.
				if (!f.Visible)
					formatDescriptor.UserVisible = false;

				if (f_IsMasterVisible)
				{
					output.Add(formatDescriptor);
					columnIndex++;
				}
			}

			// Descriptors are appended to any already in the context.
			context.FieldFormatDescriptors.AddRange(output);
		}

		/// <summary>
		/// Appends a "{0:T}" SimpleFormatter only when the column's SQL type group is Time; other
		/// types leave the chain unchanged. The caller guarantees DbColumn is not null.
		/// </summary>
		private static void AddCultureFormatIfTime(Field field, FormatterCollection formatters)
		{
			var sqlTypeGroup = Utility.GetSqlTypeGroup(field.DbColumn.SqlType);

			if (sqlTypeGroup == SqlTypeGroup.Time)
				formatters.Add(new SimpleFormatter("{0:T}"));
		}

		private static void IntializeBackgroundColorDescriptors(FormatContext formatContext)
		{
			// Descriptors without a source column get no color or range descriptors. The same
			// builder serves both Highlight and TextHighlight.
			foreach (FieldFormatDescriptor fieldFormatDescriptor in formatContext.FieldFormatDescriptors)
			{
				if (fieldFormatDescriptor.SourceDataColumn != null)
				{
					fieldFormatDescriptor.BackgroundColorDescriptor = BuildBackgroundColorDescriptor(formatContext, fieldFormatDescriptor, fieldFormatDescriptor.Field.Highlight);
                    fieldFormatDescriptor.TextColorDescriptor = BuildBackgroundColorDescriptor(formatContext, fieldFormatDescriptor, fieldFormatDescriptor.Field.TextHighlight);
					fieldFormatDescriptor.RangeValueDescriptor = BuildRangeValueDescriptor(formatContext, fieldFormatDescriptor, fieldFormatDescriptor.Field.ValueRanges);
				}
			}
		}

		private static BackgroundColorDescriptor BuildBackgroundColorDescriptor(FormatContext formatContext, FieldFormatDescriptor fieldFormatDescriptor, FieldHighlightInfo hlightInfo)
		{
			FieldHighlightInfo highlightInfo = hlightInfo;
			// A missing highlight, or a description containing "example" in any case, yields no
			// descriptor at all. The same happens when parsing gives no entries.
			if (highlightInfo == null || highlightInfo.HighlightDescription.ToLower().Contains("example")) return null;

			BackgroundColorDescriptionParser.ParsedRangeColorDescriptor[] parsedDescriptors = highlightInfo.ParsedHighlightDescription;
			if (parsedDescriptors.Length == 0) return null;

			BackgroundColorDescriptor.RangeColorDescriptor[] rangeDescriptors =
				new BackgroundColorDescriptor.RangeColorDescriptor[parsedDescriptors.Length];
			// Min and max are found at most once per call, lazily, and shared by every RANGE
			// entry. Non-range entries never trigger the scan.
			bool minMaxCalculated = false;
			double min = 0, max = 0;
			for (int i = 0; i < rangeDescriptors.Length; i++)
			{
				if (parsedDescriptors[i].DescriptorType == RangeDescriptorType.RANGE)
				{
					try
					{
						if (!minMaxCalculated)
						{
							FormatUtility.FindMinMax(formatContext.SourceData,
								formatContext.SourceData.Columns.IndexOf(fieldFormatDescriptor.SourceDataColumn.Name), out min,
								out max);
							minMaxCalculated = true;
						}
						rangeDescriptors[i] = parsedDescriptors[i].ToRangeColorDescriptor(min, max);
					}
					catch
					{
						// Any failure while finding min/max or converting leaves a null entry, so
						// the array keeps one slot per parsed entry.
						rangeDescriptors[i] = null;
					}
				}
				else
					rangeDescriptors[i] = parsedDescriptors[i].ToRangeColorDescriptor();
			}

			return new BackgroundColorDescriptor(rangeDescriptors);
		}

		internal static RangeValueDescriptor BuildRangeValueDescriptor(FormatContext formatContext, FieldFormatDescriptor fieldFormatDescriptor, FieldRangeValueInfo rangeValueInfo)
		{
			FieldRangeValueInfo rangeValueInfo1 = rangeValueInfo;
			// Mirrors the background color builder, with different failure handling for min/max
			// designators.
			if (rangeValueInfo1 == null || rangeValueInfo1.RangeValueDescription.ToLower().Contains("example")) return null;

			var parsedDescriptors = rangeValueInfo1.ParsedDescription;
			if (parsedDescriptors.Length == 0) return null;

			var rangeDescriptors =
				new RangeValueDescriptor.RangeDescriptor[parsedDescriptors.Length];

			bool minMaxCalculated = false;
			double min = 0, max = 0;

			for (int i = 0; i < rangeDescriptors.Length; i++)
			{
				if (parsedDescriptors[i].DescriptorType == RangeValueDecriptionParser.DescriptorType.MinMaxDesignator)
				{
					try
					{
						if (!minMaxCalculated)
						{
							FormatUtility.FindMinMax(formatContext.SourceData,
								formatContext.SourceData.Columns.IndexOf(fieldFormatDescriptor.SourceDataColumn.Name), out min,
								out max);
							minMaxCalculated = true;
						}
						rangeDescriptors[i] = parsedDescriptors[i].ToRangeDescriptor(min, max);
					}
					catch
					{
						// On failure the entry is rebuilt from its word value and value,
						// overwriting the element in the array returned by ParsedDescription. It
						// is then converted without min/max instead of being left null.
						parsedDescriptors[i] = new RangeValueDecriptionParser.ParsedRangeDescriptor(parsedDescriptors[i].GetWordValue(), parsedDescriptors[i].Value);
						rangeDescriptors[i] = parsedDescriptors[i].ToRangeDescriptor();
					}
				}
				else
					rangeDescriptors[i] = parsedDescriptors[i].ToRangeDescriptor();
			}

			return new RangeValueDescriptor(rangeDescriptors);
		}

		#endregion
		
		#region ApplyUrlFormat

		private static void ApplyUrlFormat(FormatContext context)
		{
			foreach (FieldFormatDescriptor formatDescriptor in context.FieldFormatDescriptors)
			{
				// Only fields with a URL not starting with lowercase "example" and no TargetReport
				// get a UrlFormatter. Fields with a target report use drill-down formatters
				// instead.
				if (!string.IsNullOrEmpty(formatDescriptor.Field.Url)
				&& !formatDescriptor.Field.Url.StartsWith("example")
				&& string.IsNullOrEmpty(formatDescriptor.Field.TargetReport))
				{
					string targetUrl = formatDescriptor.Field.Url;
					foreach (Field otherField in context.Report.Fields)
					{
						if (otherField.ColumnName != otherField.Description && otherField.DbColumn != null)
							targetUrl = targetUrl.Replace(string.Format("[{0}]", otherField.DbColumn.Name), string.Format("[{0}]", otherField.Description));
					}
					
					formatDescriptor.Formatters.Add(new UrlFormatter(targetUrl));
				}
			}
		}

		#endregion

		#region Build output

		private static AdHocDataTable BuildOutput(FormatContext formatContext, AdHocDataTable table)
		{
            // first determine the number of formatters per field descriptor
            int maxLevels = 0;
            // The level count is the longest chain. Example: chains of 3 and 1 give three passes,
            // and the shorter chain gets a DoNothingFormatter at levels 1 and 2.
            foreach (FieldFormatDescriptor fieldDescriptor in formatContext.FieldFormatDescriptors)
            {
                maxLevels = fieldDescriptor.Formatters.Count > maxLevels ? fieldDescriptor.Formatters.Count : maxLevels;
            }

            AdHocDataTable workTable = table;

            // now do the formatting on each "level"
            for (int i = 0; i < maxLevels; i++)
            {
                // Each level's output becomes the next level's source, so formatters at level i
                // see the values produced at level i-1.
                AdHocDataTable currentLevelTable = BuildOutputForLevel(formatContext, workTable, i);

                workTable = currentLevelTable;
            }

            // return the top-level table
            return workTable;
		}

        /// <summary>
        /// Builds the per-level state ProcessTable needs. It creates the output column for each
        /// descriptor with the type its formatter reports, decides the formatted row range from the
        /// results interval, and sets per-column formatter, name field, filter flag, GUID, revert
        /// flag and Excel metadata. Lists are indexed by descriptor position.
        /// </summary>
        internal static TableProcessingObject PrepareForTableProcessing(FormatContext formatContext, AdHocDataTable sourceTable, int level)
        {
            TableProcessingObject tpo = new TableProcessingObject();            
            tpo.SourceTable = sourceTable;
            tpo.FormatContext = formatContext;

            tpo.UrlParametersSeparator = AdHocSettings.UrlParametersSeparator;
            // The drill-down placeholder that ProcessTable later replaces with the row's filter
            // parameters. It is run through ProcessResponseHtmlAttribute so it matches the
            // placeholder text as written inside formatted values.
            tpo.ToReplaceByFilter = StringToolkit.ProcessResponseHtmlAttribute(tpo.UrlParametersSeparator + "AutoDrilldownFilters=1");

            ReportSet parentReportSet = null;
            if (!formatContext.Report.ParentReportSetEmpty)
                parentReportSet = formatContext.Report.ParentReportSet;
            tpo.ParentReportSet = parentReportSet;

            tpo.NotNullParentReportSet = parentReportSet ?? formatContext.Report.ParentReportSet;
            
            // populate the simple result table prototype
            var driver1 = AdHocContext.Driver;
            var formats1 = AdHocSettings.Formats;
            tpo.OutputTable = new AdHocDataTable();
            tpo.OutputTable.Name = sourceTable.Name;
            tpo.OutputTable.ExtendedProperties = sourceTable.ExtendedProperties;

            Dictionary<string, string> formatterNamesCache = new Dictionary<string, string>();
            foreach (FieldFormatDescriptor fieldDescriptor in formatContext.FieldFormatDescriptors)
            {
                IFormatter currentLevelFormatter;

                // Chains shorter than this level contribute a pass-through formatter.
                if (fieldDescriptor.Formatters.Count <= level)
                    currentLevelFormatter = new DoNothingFormatter();
                else
                    currentLevelFormatter = fieldDescriptor.Formatters[level];

                bool isCustomFormatter = formatContext.Report != null && tpo.ParentReportSet != null && tpo.ParentReportSet.CustomFormatter == currentLevelFormatter;

                // On a summary line, a COUNT or COUNT_DISTINCT subtotal that differs from the
                // field's aggregate is typed without the field's formatter, unless that formatter
                // is the report set's custom formatter.
                if (formatContext.SummaryLine && (fieldDescriptor.Field.SubtotalFunctionKey == StandardAggregateFunctionKey.COUNT
                    || fieldDescriptor.Field.SubtotalFunctionKey == StandardAggregateFunctionKey.COUNT_DISTINCT)
                    && fieldDescriptor.Field.SubtotalFunctionKey != fieldDescriptor.Field.AggregateFunctionKey && !isCustomFormatter)
                {
                    currentLevelFormatter = new DoNothingFormatter();
                }

                Type destType = null;

                // determine the column type for the destination of this formatter by invoking GetFormattedType
                // only build output table from fields which have corresponding source table column
                if (fieldDescriptor.TargetDataColumn != null)
                {
                    // TargetDataColumn is the previous level's output column, or the source column
                    // at level 0. Its name locates the column in this level's source table.
                    int columnIndex = sourceTable.Columns.IndexOf(fieldDescriptor.TargetDataColumn.Name);

                    if (currentLevelFormatter is BaseFormatter)
                        ((BaseFormatter)currentLevelFormatter).PrepareFormatter(sourceTable, columnIndex,
                            formatContext.ReportOutputOptions, fieldDescriptor.Field);

                    if (currentLevelFormatter is IAdHocFormatter)
                        destType = ((IAdHocFormatter) currentLevelFormatter).GetOutputDataType(sourceTable, columnIndex,
                            formatContext.ReportOutputOptions, fieldDescriptor.Field);
                    else
                        destType = currentLevelFormatter.GetOutputDataType(sourceTable.GetDataTable(), columnIndex,
                            formatContext.ReportOutputOptions, fieldDescriptor.Field);

                }


                if (destType == null)
                {
                    // When the formatter reports no output type, it is replaced by a
                    // DoNothingFormatter for this level and the column keeps its previous type.
                    if (fieldDescriptor.Formatters.Count > level)
                        fieldDescriptor.Formatters[level] = new DoNothingFormatter();

                    destType = fieldDescriptor.TargetDataColumn.DataType;
                }

                // The column always takes the source column's name, so later levels can find it by
                // name. It becomes the descriptor's TargetDataColumn for the next level.
                AdHocDataColumn column = new AdHocDataColumn(fieldDescriptor.SourceDataColumn.Name, destType);
                fieldDescriptor.TargetDataColumn = column;
                tpo.OutputTable.Columns.Add(column);
            }

            tpo.RowsFrom = 0;
            tpo.RowsTo = sourceTable.Rows.Count;

            // if the parent report is the 'CSV' report then ignore report interval
            if (!Utility.GetBool(tpo.NotNullParentReportSet.GetVolatileOption(StandardVolatileOption.CsvExport)) &&
                !formatContext.SummaryLine && formatContext.Report != null && !formatContext.Report.IsChart && 
                !formatContext.Report.IsGauge && !formatContext.Report.IsMap && !formatContext.Report.InvertApplied)
            {
                object intervalValue = tpo.NotNullParentReportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval);
                if (intervalValue is Interval)
                {
                    Interval resultsInterval = (Interval)intervalValue;
                    // Start is 1-based and End inclusive. Example: Start 11, End 20 on 15 rows
                    // gives RowsFrom 10 and RowsTo 15, since End is not below the row count. End 0
                    // keeps the full row count.
                    tpo.RowsFrom = resultsInterval.Start - 1;
                    tpo.RowsTo = (resultsInterval.End > 0 && resultsInterval.End < tpo.RowsTo) ?
                        resultsInterval.End : tpo.RowsTo;

                    // calculate how many rows have been returned from db
                    if (resultsInterval.ProcessedRowsCount <= 0 && tpo.RowsTo - tpo.RowsFrom < (resultsInterval.End - resultsInterval.Start + 1))
                    {
                        resultsInterval.ProcessedRowsCount = resultsInterval.Start + tpo.RowsTo - tpo.RowsFrom - 1;
                        resultsInterval.ProcessedReportName = tpo.FormatContext.Report.Name;
                        tpo.NotNullParentReportSet.SetVolatileOption(StandardVolatileOption.ResultsInterval, resultsInterval);
                    }
                }
            }

            // initialize formatters/url parameter group-ups for every source table
            // column
            tpo.Formatters = new List<IFormatter>();
            tpo.NameFields = new List<Field>();
            tpo.AdditionalFilterIsNeeded = new List<bool>();
            tpo.ValueMustBeReverted = new List<bool>();
            tpo.FieldGuids = new List<string>();
            foreach (FieldFormatDescriptor fieldDescriptor in formatContext.FieldFormatDescriptors)
            {
                // CacheProperties must run before the next loop, which reads
                // CurrentLevelFormatter, FieldAggregateFunctionKey and FormatterFormat from the
                // cache for this level.
                fieldDescriptor.CacheProperties(driver1, level, formats1);
            }

            int fieldIndex = 0;
            foreach (FieldFormatDescriptor fieldDescriptor in formatContext.FieldFormatDescriptors)
            {
                IFormatter currentLevelFormatter = fieldDescriptor.CurrentLevelFormatter;

                bool isCustomFormatter = formatContext.Report != null && tpo.NotNullParentReportSet.CustomFormatter == currentLevelFormatter;

                string[] countAggregations =
                 {
                     StandardAggregateFunctionKey.COUNT,
                     StandardAggregateFunctionKey.COUNT_DISTINCT,
                     StandardAggregateFunctionKey.AVG_DAYS_OLD,
                     StandardAggregateFunctionKey.SUM_DAYS_OLD
                 };
                // The formatter actually applied uses a wider list than the typing loop above:
                // AVG_DAYS_OLD and SUM_DAYS_OLD subtotals are also left unformatted on summary
                // lines.
                if (formatContext.SummaryLine && !isCustomFormatter && fieldDescriptor.Field.AggregateFunctionKey != fieldDescriptor.Field.SubtotalFunctionKey
                    && countAggregations.Contains(fieldDescriptor.Field.SubtotalFunctionKey))
                {
                    currentLevelFormatter = new DoNothingFormatter();
                }

                Field nameField = null;
                // For "Gauges" reports, the last field whose description is "name" (any case) is
                // handed to every formatter. Other report types pass null.
                if (formatContext.Report != null && formatContext.Report.ReportType != null && String.Compare(formatContext.Report.ReportType, "Gauges", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    foreach (Field field in formatContext.Report.Fields)
                    {
                        if (field.Description.ToLower() == "name")
                            nameField = field;
                    }
                }
                
                fieldDescriptor.Field.ParentReport = formatContext.Report;
                
                tpo.Formatters.Add(currentLevelFormatter);                
                tpo.NameFields.Add(nameField);

                // Fields grouped by value, or with the NONE aggregate, contribute their raw value
                // to the drill-down filter of each rendered row.
                bool additionalFilterIsNeeded = (fieldDescriptor.Field != null) && (fieldDescriptor.FieldAggregateFunctionKey != null) &&
                    (StandardAggregateFunctionKey.IsGroup(fieldDescriptor.FieldAggregateFunctionKey) || fieldDescriptor.FieldAggregateFunctionKey == StandardAggregateFunctionKey.NONE);
                tpo.AdditionalFilterIsNeeded.Add(additionalFilterIsNeeded);
                tpo.FieldGuids.Add(fieldDescriptor.Field.GUID);
                // Excel metadata starts as a copy of the source column's. The branches below
                // override it by formatter or format type, and the result is written back to the
                // source column.
                tpo.OutputTable.Columns[fieldIndex].ExcelDataType = sourceTable.Columns[fieldIndex].ExcelDataType;
                tpo.OutputTable.Columns[fieldIndex].ExcelFormat = sourceTable.Columns[fieldIndex].ExcelFormat;

                var format = fieldDescriptor.FormatterFormat;
                bool valueMustBeReverted = false;
                if (tpo.Formatters[fieldIndex] is IExcelFormatter)
                {
                    tpo.OutputTable.Columns[fieldIndex].ExcelDataType = "custom_" + ((IExcelFormatter)tpo.Formatters[fieldIndex]).GetExcelCellClass;
                }
                else if (format != null && format.AllowedTypeGroups != null)
                {
                    string formatFormat = fieldDescriptor.FormatterFormatString;
                    string formatName;
                    if (!formatterNamesCache.TryGetValue(formatFormat, out formatName))
                    {
                        formatName = format.Name;
                        formatterNamesCache.Add(formatFormat, formatName);
                    }
                    var allowedTypeGroups = format.AllowedTypeGroups.Cast<SqlTypeGroup>();
                    // Any numeric type group among the format's allowed groups makes the column
                    // "numeric", which takes precedence over DateTime.
                    if (allowedTypeGroups.Any(SqlToolkit.IsNumericSqlTypeGroup))
                    {
                        tpo.OutputTable.Columns[fieldIndex].ExcelDataType = "numeric";
                    }
                    else if (format.AllowedTypeGroups.Contains(SqlTypeGroup.DateTime))
                    {
                        tpo.OutputTable.Columns[fieldIndex].ExcelDataType = "datetime";
                        if ((formatContext.ReportOutputOptions & ReportOutputOptions.IgnoreDateTimeFormatter) != 0)
                        {
                            // With IgnoreDateTimeFormatter, the formatted value is swapped back
                            // for the source value after formatting, although the column is still
                            // marked "datetime".
                            valueMustBeReverted = true;
                        }
                        if (!string.IsNullOrEmpty(formatFormat))
                        {
                            // Standard .NET date/time specifiers become named Excel format keys.
                            // Example: "{0:d}" becomes "ShortDateFormat".
                            formatFormat = formatFormat
                                .Replace("{0:d}", "ShortDateFormat")
                                .Replace("{0:D}", "LongDateFormat")
                                .Replace("{0:t}", "ShortTimeFormat")
                                .Replace("{0:T}", "LongTimeFormat")
                                .Replace("{0:f}", "FullShortFormat")
                                .Replace("{0:F}", "FullLongFormat")
                                .Replace("{0:g}", "GenShortFormat")
                                .Replace("{0:G}", "GenLongFormat");
                            // Custom patterns still holding braces are reduced to the pattern and
                            // Base64-encoded with an "xlsB64_" prefix. Example: "{0:yyyy-MM}"
                            // encodes "yyyy-MM".
                            tpo.OutputTable.Columns[fieldIndex].ExcelFormat = formatFormat.Contains("{") 
                                ? "xlsB64_" + Convert.ToBase64String(Encoding.UTF8.GetBytes(formatFormat.Replace("{0:", "").Trim(new[] { '{', '}' }))) 
                                : formatFormat;
                        }
                        // The "Short Time" and "Long Time" formats override the datetime mark with
                        // "time". The name comes from the cache built in this call.
                        if (formatName == "Short Time" || formatName == "Long Time")
                        {
                            tpo.OutputTable.Columns[fieldIndex].ExcelDataType = "time";
                        }
                    }
                }
                else if (tpo.Formatters[fieldIndex] is PercentOfGroupFormatter)
                {
                    tpo.OutputTable.Columns[fieldIndex].ExcelDataType = "percent";
                }
                else if (tpo.Formatters[fieldIndex] is MoneyDividedByHundredFormatter || tpo.Formatters[fieldIndex] is DaysOldFormater)
                {
                    tpo.OutputTable.Columns[fieldIndex].ExcelDataType = "numeric";
                }
                else if (tpo.Formatters[fieldIndex] is DoNothingFormatter && tpo.OutputTable.Columns[fieldIndex].DataType == typeof(DateTime))
                {
                    tpo.OutputTable.Columns[fieldIndex].ExcelDataType = "datetime";
                }
                // Excel metadata is indexed by position, so output and source columns are assumed
                // to share order, which holds because both follow the descriptor list.
                tpo.SourceTable.Columns[fieldIndex].ExcelDataType = tpo.OutputTable.Columns[fieldIndex].ExcelDataType;
                tpo.SourceTable.Columns[fieldIndex].ExcelFormat = tpo.OutputTable.Columns[fieldIndex].ExcelFormat;

                tpo.ValueMustBeReverted.Add(valueMustBeReverted);

                fieldIndex++;
            }

            return tpo;
        }

        /// <summary>
        /// Fills values with formatted values for one row and returns the drill-down filter string.
        /// Outside render scope, formatting stops at the first non-master field, so later slots
        /// keep whatever the caller put there.
        /// </summary>
        private static string FormatRowAndGetAdditionalFilter(TableProcessingObject tpo, object[] values, int rowIndex, bool inRenderScope)
        {
            var urlAdditionalFilter = "";
            DataTable formattingDataTable = null;
            DataTable allDataDataTable = null;
            int fieldIndex = 0;
            foreach (FieldFormatDescriptor fieldDescriptor in tpo.FormatContext.FieldFormatDescriptors)
            {
                if (!inRenderScope && !fieldDescriptor.Field.Master)
                    break;
                if (tpo.Formatters[fieldIndex] is IAdHocFormatter)
                    values[fieldIndex] = ((IAdHocFormatter)tpo.Formatters[fieldIndex]).Format(tpo.SourceTable, rowIndex, fieldIndex, fieldDescriptor.Field,
                        tpo.FormatContext.SourceData, tpo.NameFields[fieldIndex]);
                else
                {
                    // DataTable conversions happen lazily and at most once per row, and only when
                    // some formatter lacks the IAdHocFormatter overload.
                    if (formattingDataTable == null)
                        formattingDataTable = tpo.SourceTable.GetDataTable();
                    if (allDataDataTable == null)
                        allDataDataTable = tpo.FormatContext.SourceData.GetDataTable();
                    values[fieldIndex] = tpo.Formatters[fieldIndex].Format(formattingDataTable, rowIndex, fieldIndex, fieldDescriptor.Field,
                        allDataDataTable, tpo.NameFields[fieldIndex]);
                }

                if (inRenderScope && tpo.AdditionalFilterIsNeeded[fieldIndex])
                {
                    // Example: with separator "&" and two filter fields, the result is
                    // "&<guid1>=<value1>&<guid2>=<value2>", URL-encoded. Values come from the
                    // context's original source data, not from the level table.
                    urlAdditionalFilter += string.Format("{0}{1}={2}", tpo.UrlParametersSeparator,
                        HttpUtility.UrlEncode(tpo.FieldGuids[fieldIndex]), HttpUtility.UrlEncode(Utility.GetString(tpo.FormatContext.SourceData.Rows[rowIndex][fieldIndex])));
                }

                // Runs after formatting, so the formatter still executes but its result is
                // discarded for this column.
                if (tpo.ValueMustBeReverted[fieldIndex])
                    values[fieldIndex] = tpo.SourceTable.Rows[rowIndex][fieldIndex];

                fieldIndex++;
            }

            return urlAdditionalFilter;
        }

        internal static AdHocDataTable ProcessTable(TableProcessingObject tpo)
        {
            int rowIndex = 0;

            // Rows before the interval copy raw values into columns matched by name. Only their
            // leading master fields are then formatted, and no drill-down filter is applied.
            for (int i = 0; i < tpo.RowsFrom && i < tpo.RowsTo; i++)
            {
                object[] values = new object[tpo.OutputTable.Columns.Count];
                for (int colCnt = 0; colCnt < tpo.OutputTable.Columns.Count; colCnt++)
                    if (tpo.SourceTable.Columns.Any(c => c.Name == tpo.OutputTable.Columns[colCnt].Name))
                        values[colCnt] = tpo.SourceTable.Rows[i][colCnt];
                FormatRowAndGetAdditionalFilter(tpo, values, rowIndex, false);
                tpo.OutputTable.Rows.Add(new AdHocDataRow(values, null));
                rowIndex++;
            }

            // do the formatting - use our custom table and one which was supplied both to the formatters
            for (int i = tpo.RowsFrom; i < tpo.RowsTo; i++)
            {
                object[] values = new object[tpo.FormatContext.FieldFormatDescriptors.Count];

                // Rows inside the interval are fully formatted. The returned filter replaces the
                // AutoDrilldownFilters placeholder in string values and in image generator links
                // and attributes.
                string urlAdditionalFilter = FormatRowAndGetAdditionalFilter(tpo, values, rowIndex, true);
                if (!string.IsNullOrEmpty(urlAdditionalFilter))
                {
                    urlAdditionalFilter = StringToolkit.ProcessResponseHtmlAttribute(urlAdditionalFilter);
                    for (int valInd = 0; valInd < values.Length; valInd++)
                    {
                        var value = values[valInd];
                        if (value != null)
                        {
                            if (value is string)
                            {
                                values[valInd] = ((string) value).Replace(tpo.ToReplaceByFilter, urlAdditionalFilter);
                            }
                            else if (value is ImageContentGenerator)
                            {
                                var imageGenerator = (ImageContentGenerator) value;
                                if (!string.IsNullOrEmpty(imageGenerator.Href))
                                {
                                    // Image generators hold the placeholder in raw form, so it is
                                    // matched without ProcessResponseHtmlAttribute. The
                                    // replacement is the processed filter string.
                                    imageGenerator.Href = imageGenerator.Href.Replace(tpo.UrlParametersSeparator + "AutoDrilldownFilters=1",
                                        urlAdditionalFilter);
                                }
                                if (!string.IsNullOrEmpty(imageGenerator.Attr))
                                {
                                    imageGenerator.Attr = imageGenerator.Attr.Replace(tpo.UrlParametersSeparator + "AutoDrilldownFilters=1",
                                        urlAdditionalFilter);
                                }
                            }
                        }
                    }
                }
                tpo.OutputTable.Rows.Add(new AdHocDataRow(values, null));
                rowIndex++;
            }

            // add the rest of the rows which were not formatted
            for (int i = tpo.RowsTo; i < tpo.SourceTable.Rows.Count; i++)
            {
                // Rows after the interval get the same treatment as rows before it. Together the
                // three loops copy every source row, in order, into the output table.
                object[] values = new object[tpo.OutputTable.Columns.Count];
                for (int colCnt = 0; colCnt < tpo.OutputTable.Columns.Count; colCnt++)
                    if (tpo.SourceTable.Columns.Any(c => c.Name == tpo.OutputTable.Columns[colCnt].Name))
                        values[colCnt] = tpo.SourceTable.Rows[i][colCnt];

                FormatRowAndGetAdditionalFilter(tpo, values, rowIndex, false);

                tpo.OutputTable.Rows.Add(new AdHocDataRow(values, null));
                rowIndex++;
            }
            return tpo.OutputTable;
        }

        internal static AdHocDataTable BuildOutputForLevel(FormatContext formatContext, AdHocDataTable sourceTable, int level)
        {
            // Each level builds fresh state, so descriptor TargetDataColumn and chain changes made
            // during preparation carry into the next level.
            return ProcessTable(PrepareForTableProcessing(formatContext, sourceTable, level));
        }

        #endregion
    }
}
