/*
 * Turns report fields into value formatters for charts. A chart field is matched by name to a
 * report field, whose format string picks a format and its first formatter. The formatter is
 * prepared against a data table when it is a BaseFormatter. Callers get a JavaScript format
 * function or a single formatted value, and FindMinMax gives the numeric range of a column.
 */
using System;
using System.Data;

namespace Teltera.AdHoc
{
    class FormatUtility
    {
        /// <summary>
        /// Both outputs stay NaN when no row holds a non-null IConvertible value. Because NaN is
        /// checked first, the first usable value sets both; for example 3, null, 7, -2 gives min -2
        /// and max 7.
        /// </summary>
        internal static void FindMinMax(AdHocDataTable table, int column, out double min, out double max)
        {
            min = double.NaN;
            max = double.NaN;

            foreach (AdHocDataRow adHocDataRow in table.Rows)
            {
                object obj = adHocDataRow[column];

                if (!Convert.IsDBNull(obj) && obj is IConvertible)
                {
                    double value = 0;

                    // DateTime values are compared by their tick count, so dates come out as tick
                    // numbers.
                    if (obj is DateTime)
                    {
                        value = ((DateTime)obj).Ticks;
                    }
                    else
                    {
                        value = ((IConvertible)obj).ToDouble(null);
                    }

                    if (double.IsNaN(max) || value > max)
                    {
                        max = value;
                    }

                    if (double.IsNaN(min) || value < min)
                    {
                        min = value;
                    }
                }
            }
        }


        /// <summary>
        /// An out-of-range index gives null, so a failed name lookup in GetFieldIndex ends here as
        /// null.
        /// </summary>
        private static Field GetField(Report report, int fieldIndex)
        {
            if (fieldIndex < 0 || fieldIndex >= report.Fields.Count)
            {
                return null;
            }

            return report.Fields[fieldIndex];
        }

        internal static int GetFieldIndex(Report report, ChartField chartField)
        {
            // Matching ignores case: the chart field's ToString text is compared with each field's
            // ClearDescription, both lower-cased with the invariant culture.
            string searchField = chartField.ToString().ToLowerInvariant();

            return report.Fields.FindIndex(field => field.ClearDescription.ToLowerInvariant() == searchField);
        }

        private static IFormat GetFormat(Field field)
        {
            if (field == null)
            {
                return null;
            }

            // When no format is registered for the field's format string, this falls back to the
            // entry looked up with an empty name.
            return AdHocSettings.Formats.Get(field.FormatString) ?? AdHocSettings.Formats.Get("");
        }

        private static IFormatter GetFormatter(Field field)
        {
            if (field == null)
            {
                return null;
            }

            IFormat format = GetFormat(field);
            if (format == null)
            {
                return null;
            }

            // Only the first formatter the format creates is used.
            return format.CreateFormatters()[0];
        }

        private static IFormatter GetPreparedFormatter(Report report, ChartField chartField, AdHocDataTable table, ReportOutputOptions reportOutputOptions)
        {
            int fieldIndex = GetFieldIndex(report, chartField);
            Field field = GetField(report, fieldIndex);
            if (field == null)
            {
                return null;
            }

            IFormatter formatter = GetFormatter(field);
            BaseFormatter baseFormatter = formatter as BaseFormatter;
            // Only BaseFormatter instances are prepared, with the table and the report field
            // index, so the prepared column is that field's position.
            if (baseFormatter != null)
            {
                baseFormatter.PrepareFormatter(table, fieldIndex, reportOutputOptions, field);
            }

            return formatter;
        }

        internal static string GetJsFormatFunction(Report report, ChartField chartField, AdHocDataTable table, 
            ReportOutputOptions reportOutputOptions = ReportOutputOptions.Default)
        {
            // This identity function is returned when no field matches or the formatter has no
            // JavaScript form.
            string result = "function(value){ return value; }";

            IJSFormatter jsFormatter = GetPreparedFormatter(report, chartField, table, reportOutputOptions) as IJSFormatter;
            if (jsFormatter != null)
            {
                result = jsFormatter.JSFormatter();
            }

            return result;
        }

        internal static object FormatValue(object value, Report report, ChartField chartField)
        {
            int fieldIndex = GetFieldIndex(report, chartField);
            if (fieldIndex < 0)
            {
                return value;
            }

            // One column is added per report field, so fieldIndex points to the same column here
            // as in report.Fields. Every column takes the value's type, so value must not be null.
            AdHocDataTable table = new AdHocDataTable();
            for (int i = 0; i < report.Fields.Count; i++)
            {
                table.Columns.Add(new AdHocDataColumn(String.Format("Value_{0}", i), value.GetType()));
            }

            table.Rows.Add(table.NewRow());
            // The chart field was found above, so the index is valid here.
            table.Rows[0][fieldIndex] = value;

            IFormatter formatter = GetPreparedFormatter(report, chartField, table, ReportOutputOptions.Default);
            if (formatter == null)
            {
                return value;
            }

            BaseFormatter baseFormatter = formatter as BaseFormatter;
            if (baseFormatter != null)
            {
                // BaseFormatter formats the AdHocDataTable directly, while other formatters get it
                // converted to a DataTable.
                return baseFormatter.Format(table, 0, fieldIndex, null, table, null);
            }

            DataTable dataTable = table.GetDataTable();
            return formatter.Format(dataTable, 0, fieldIndex, null, dataTable, null);
        }

        /// <summary>
        /// Wraps value in a one-column, one-row table and formats cell (0, 0).
        /// </summary>
        internal static object FormatValue(object value, double sum, IFormatter formatter)
        {
            AdHocDataTable table = new AdHocDataTable();
            table.Columns.Add(new AdHocDataColumn("Value", value.GetType()));
            table.Rows.Add(new AdHocDataRow(new object[] { value }, null));

            PercentOfGroupFormatter percentOfGroupFormatter = formatter as PercentOfGroupFormatter;
            if (percentOfGroupFormatter != null)
            {
                percentOfGroupFormatter.PrepareFormatter(table, 0, ReportOutputOptions.Default, null);
                // Sum is assigned after PrepareFormatter, so the passed sum is the one in force
                // when Format runs.
                percentOfGroupFormatter.Sum = sum;
            }

            DataTable dataTable = table.GetDataTable();
            return formatter.Format(dataTable, 0, 0, null, dataTable, null);
        }
    }
}
