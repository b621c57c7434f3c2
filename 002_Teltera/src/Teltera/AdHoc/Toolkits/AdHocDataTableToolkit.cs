/*
 * Builds the title text shown above the grouped tables of an ad hoc report. Each method reads a
 * title collection stored in a table's ExtendedProperties under a fixed key ("Titles",
 * "VisibleTitles", "HiddenTitles" or "SeparatorTitles") and returns empty output when that entry
 * is missing or of another type. The three per-table methods compare each title part, by position,
 * with the same part of the preceding table in the collection. They emit placeholders for the
 * leading run of repeated parts, so a repeated group heading is shown once. Comparison is
 * case-sensitive when the table says so or the driver is OracleDriver, and trims trailing spaces
 * when the driver is MSSQLDriver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc.Toolkits
{
    /// <summary>
    /// The helper class for the AdHocDataTable crossbrowser.
    /// </summary>
    internal static class AdHocDataTableToolkit
    {
        /// <summary>
        /// The method to get the report title for flat table.
        /// </summary>
        /// <param name="table">AdHocDataTable</param>
        /// <param name="showVisualGroupLabels">Whether we should show visual group labels or not.</param>
        /// <returns>The flat report title string.</returns>
        internal static string GetFlatTableTitle(AdHocDataTable table, bool showVisualGroupLabels)
        {
            StringBuilder builder = new StringBuilder();

            // A table without a "Titles" entry gets an empty title.
            AdHocDataTableTitle titles = table.ExtendedProperties["Titles"] as AdHocDataTableTitle;
            if (titles == null)
            {
                return "";
            }

            foreach (AdHocDataTableTitlePart titleItem in titles)
            {
                string columnName = titleItem.ColumnName;
                string value = titleItem.Title;

                // Parts become "Column: value" when labels are on, except the pivot group column,
                // which always shows its value alone.
                if (showVisualGroupLabels && columnName != "-PivotsGroupColumn-")
                {
                    builder.AppendFormat("{0}: {1}, ", columnName, value);
                }
                else
                {
                    builder.AppendFormat("{0}, ", value);
                }
            }

            // Every part appends a trailing ", ", so a length below 2 means the collection had no
            // parts.
            if (builder.Length < 2)
            {
                return "";
            }

            // A single part with an empty value and no label leaves only ", ", which becomes one
            // space rather than an empty title.
            if (builder.Length == 2)
            {
                return " ";
            }

            // Drops the final ", "; for example, parts A=1 and B=2 with labels give "A: 1, B: 2, "
            // and then "A: 1, B: 2".
            return builder.ToString(0, builder.Length - 2);
        }

        /// <summary>
        /// The method to get the title for a table cross browser.
        /// </summary>
        /// <param name="tableFormatResultCollection">The table format result collection.</param>
        /// <param name="formatResult">The formatted result.</param>
        /// <param name="showVisualGroupLabels">Whether we should show visual group labels or not.</param>
        /// <param name="multilevel">Whether we should show the Multilevel title or not.</param>
        /// <returns>The flat parts.</returns>
        internal static AdHocDataTableTitle GetTableTitle(TableFormatResultCollection tableFormatResultCollection, TableFormatResult formatResult, bool showVisualGroupLabels, bool multilevel)
        {
            AdHocDataTableTitle result = new AdHocDataTableTitle();

            // Without a "Titles" entry the result has no parts, and callers get an empty title.
            AdHocDataTableTitle titles = formatResult.FormattedData.ExtendedProperties["Titles"] as AdHocDataTableTitle;
            if (titles == null)
            {
                return result;
            }

            // Holds the column names of parts that also appear in "VisibleTitles". If that entry
            // is missing, the list stays empty, so every part except the pivot group column
            // becomes an empty placeholder.
            List<string> visibleFields = new List<string>();
            AdHocDataTableTitle visibleTableTile = formatResult.FormattedData.ExtendedProperties["VisibleTitles"] as AdHocDataTableTitle;
            if (visibleTableTile != null)
            {
                visibleFields.AddRange(titles.Where(x => visibleTableTile.Count(y => (x.ColumnName == y.ColumnName)) >= 1).Select(x => x.ColumnName));
            }

            int index = tableFormatResultCollection.IndexOf(formatResult);

            AdHocDataTableTitle formatResultBefore = null;
            AdHocDataTableTitle formatResultAfter = null;

            // Neighbouring tables are consulted only in multilevel mode; otherwise both stay null
            // and nothing is suppressed.
            if (multilevel && index > 0)
            {
                formatResultBefore = tableFormatResultCollection[index - 1].FormattedData.ExtendedProperties["Titles"] as AdHocDataTableTitle;
            }

            if (multilevel && index < tableFormatResultCollection.Count - 1)
            {
                formatResultAfter = tableFormatResultCollection[index + 1].FormattedData.ExtendedProperties["Titles"] as AdHocDataTableTitle;
            }

            int titleIndex = 0;
            bool dataExists = false;

            foreach (AdHocDataTableTitlePart part in titles)
            {
                // True only when no following table is examined, meaning the last table or
                // single-level mode.
                bool mergeWithPrevious = formatResultAfter == null;
                if (formatResultBefore != null)
                {
                    // The preceding table's parts are matched by position, not by column name.
                    AdHocDataTableTitlePart part2 = formatResultBefore[titleIndex];

                    if (AdHocDataTableTitlePart.Equals(part, part2, formatResult.FormattedData.CaseSensitive || (AdHocContext.Driver is OracleDriver),
                        AdHocContext.Driver is MSSQLDriver))
                    {
                        // Only the leading run of equal parts is blanked. Once a distinct part is
                        // emitted, later equal parts are kept; for example, previous A,B,C and
                        // current A,X,C give blank, X, C.
                        if (!dataExists)
                        {
                            result.Add(new AdHocDataTableTitlePart(null, null, null, null) { MergeWithPrevious = mergeWithPrevious });
                            titleIndex++;
                            continue;
                        }
                    }
                }

                string columnName = part.ColumnName;
                // Parts whose column is not visible keep their slot as an empty part, so the
                // result always has one entry per title part.
                if (!visibleFields.Contains(columnName) && !columnName.Equals("-PivotsGroupColumn-"))
                {
                    result.Add(new AdHocDataTableTitlePart(null, null, null, null) { MergeWithPrevious = false });
                }
                else
                {
                    // Link and report templates inside the formatted value are replaced by the
                    // link's Name and the report's FirstDdkParameter.
                    string formattedValue = part.FormattedValue;
                    formattedValue = AdHocLinkStringTemplate.ReplaceTemplate(formattedValue, data => data.Name);
                    formattedValue = AdHocReportStringTemplate.ReplaceTemplate(formattedValue, data => data.FirstDdkParameter);
                    string value = part.Title;

                    if (showVisualGroupLabels && columnName != "-PivotsGroupColumn-")
                    {
                        value = string.Format("{0}: {1}", columnName, value);
                    }
                    else
                    {
                        value = string.Format("{0}", value);
                    }

                    result.Add(new AdHocDataTableTitlePart(columnName, part.SourceValue, formattedValue, value) { MergeWithPrevious = false });
                }

                titleIndex++;
                dataExists = true;
            }

            // Safe to index result with i here because the loop above added exactly one entry per
            // title part.
            int maxIndex = titles.Count - 1;

            // With no following table, every part merges with the previous one, overriding the
            // flags set in the loop.
            if (formatResultAfter == null)
            {
                for (int i = maxIndex; i >= 0; i--)
                {
                    result[i].MergeWithPrevious = true;
                }
            }
            else
            {
                // Flags are recomputed only when the next table has the same number of parts and
                // there is more than one; otherwise the loop's values stay.
                if (maxIndex > 0 && formatResultAfter.Count == titles.Count)
                {
                    for (int i = maxIndex; i >= 0; i--)
                    {
                        bool isEqual = false;
                        // The flag for part i becomes true when any earlier part differs from the
                        // next table's part at the same position, using the two-argument Equals.
                        // For current A,B,C and next A,D,E: i=2 gives true (B differs from D), i=1
                        // gives false, and i=0 gives false since it has no earlier parts.
                        for (int j = i - 1; j >= 0; j--)
                        {
                            if (!AdHocDataTableTitlePart.Equals(titles[j], formatResultAfter[j]))
                            {
                                isEqual = true;
                                break;
                            }
                        }

                        result[i].MergeWithPrevious = isEqual;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one string per "HiddenTitles" part, with null for leading parts repeated from
        /// the preceding table. It always compares with the preceding table, without a multilevel
        /// switch.
        /// </summary>
        internal static IList<string> GetTableHiddenTitleParts(TableFormatResultCollection tableFormatResultCollection, TableFormatResult formatResult, bool showVisualGroupLabels)
        {
            List<string> result = new List<string>();

            AdHocDataTableTitle titles = formatResult.FormattedData.ExtendedProperties["HiddenTitles"] as AdHocDataTableTitle;
            if (titles == null)
            {
                return result;
            }

            int index = tableFormatResultCollection.IndexOf(formatResult);

            AdHocDataTableTitle formatResultBefore = null;

            if (index > 0)
            {
                formatResultBefore = tableFormatResultCollection[index - 1].FormattedData.ExtendedProperties["HiddenTitles"] as AdHocDataTableTitle;
            }

            int titleIndex = 0;
            bool dataExists = false;

            // Computed once here rather than per part, with the same driver rules as in
            // GetTableTitle.
            bool caseSensitive = formatResult.FormattedData.CaseSensitive || (AdHocContext.Driver is OracleDriver);
            bool trimTrailingSpacesDuringCompare = AdHocContext.Driver is MSSQLDriver;

            foreach (AdHocDataTableTitlePart part in titles)
            {
                if (formatResultBefore != null)
                {
                    AdHocDataTableTitlePart part2 = formatResultBefore[titleIndex];

                    if (AdHocDataTableTitlePart.Equals(part, part2, caseSensitive, trimTrailingSpacesDuringCompare))
                    {
                        if (!dataExists)
                        {
                            // Null marks a suppressed repeat and keeps positions aligned with the
                            // title parts.
                            result.Add(null);
                            titleIndex++;
                            continue;
                        }
                    }
                }

                string columnName = part.ColumnName;
                string value = part.Title;

                // Unlike the other methods, labels here are applied to every column, including the
                // pivot group column.
                if (showVisualGroupLabels)
                {
                    value = string.Format("{0}: {1}", columnName, value);
                }
                else
                {
                    value = string.Format("{0}", value);
                }

                result.Add(value);

                titleIndex++;
                dataExists = true;
            }

            return result;
        }

        /// <summary>
        /// Same algorithm as GetTableHiddenTitleParts, but it reads "SeparatorTitles" and leaves
        /// the pivot group column unlabelled.
        /// </summary>
        internal static IList<string> GetTableSeparatorTitleParts(TableFormatResultCollection tableFormatResultCollection, TableFormatResult formatResult, bool showVisualGroupLabels)
        {
            List<string> result = new List<string>();

            AdHocDataTableTitle titles = formatResult.FormattedData.ExtendedProperties["SeparatorTitles"] as AdHocDataTableTitle;
            if (titles == null)
            {
                return result;
            }

            int index = tableFormatResultCollection.IndexOf(formatResult);

            AdHocDataTableTitle formatResultBefore = null;

            if (index > 0)
            {
                formatResultBefore = tableFormatResultCollection[index - 1].FormattedData.ExtendedProperties["SeparatorTitles"] as AdHocDataTableTitle;
            }

            int titleIndex = 0;
            bool dataExists = false;

            bool caseSensitive = formatResult.FormattedData.CaseSensitive || (AdHocContext.Driver is OracleDriver);
            bool trimTrailingSpacesDuringCompare = AdHocContext.Driver is MSSQLDriver;

            foreach (AdHocDataTableTitlePart part in titles)
            {
                if (formatResultBefore != null)
                {
                    AdHocDataTableTitlePart part2 = formatResultBefore[titleIndex];

                    if (AdHocDataTableTitlePart.Equals(part, part2, caseSensitive, trimTrailingSpacesDuringCompare))
                    {
                        if (!dataExists)
                        {
                            // Null stands for a leading part repeated from the preceding table's
                            // separator titles.
                            result.Add(null);
                            titleIndex++;
                            continue;
                        }
                    }
                }

                string columnName = part.ColumnName;
                string value = part.Title;

                // The pivot group column never gets a "Column: " prefix, matching the flat and
                // table titles.
                if (showVisualGroupLabels && columnName != "-PivotsGroupColumn-")
                {
                    value = string.Format("{0}: {1}", columnName, value);
                }
                else
                {
                    value = string.Format("{0}", value);
                }

                result.Add(value);

                titleIndex++;
                dataExists = true;
            }

            return result;
        }
    }
}
