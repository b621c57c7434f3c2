/*
 * Passes cell values through unchanged. The one exception: when null-to-empty conversion is off
 * and a string column holds at least one empty string, DBNull cells come out as "(NULL)" so they
 * can be told apart from empty ones. PrepareFormatter scans the column once and caches flags that
 * Format reads later. GetOutputDataType prepares lazily. Format never prepares, so an unprepared
 * instance returns every value as is.
 */
using System;
using System.Data;

namespace Teltera.AdHoc
{
    public class DoNothingFormatter : BaseFormatter
    {
        /// <summary>
        /// Set after the first preparation, so later calls with another table or column reuse the
        /// flags from the first scan.
        /// </summary>
        private bool _isPrepared;
        private bool _hasEmptyValues;
        private bool _convertNullToEmptyString;

        public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            if (_isPrepared)
            {
                return;
            }

            // The setting is read once, at preparation time, and is not re-read by Format.
            _convertNullToEmptyString = AdHocSettings.ConvertNullToEmptyString;
            if (!_convertNullToEmptyString && table.Columns[columnNumber].DataType == typeof(string))
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    object value = table.Rows[i][columnNumber];
                    // Null and DBNull cells are skipped; the scan stops at the first empty string,
                    // since one is enough to set the flag.
                    if (value != null && !Convert.IsDBNull(value) && value.ToString() == "")
                    {
                        _hasEmptyValues = true;
                        break;
                    }
                }
            }
            _isPrepared = true;
        }

        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            if (!_isPrepared)
            {
                PrepareFormatter(table, columnNumber, reportOutputOptions, field);
            }

            return table.Columns[columnNumber].DataType;
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
        {
            object value = table.Rows[rowNumber][columnNumber];
            // All four conditions must hold; for example, a DBNull in an int column is returned as
            // DBNull.
            if (!_convertNullToEmptyString && _hasEmptyValues && Convert.IsDBNull(value) && table.Columns[columnNumber].DataType == typeof(string))
            {
                value = "(NULL)";
            }

            return value;
        }

        public override string JSFormatter()
        {
            // The generated function looks up the metric's column type in VIS_COLUMNS. It formats
            // Double or Decimal values with four decimals, using the server's current culture name
            // as locale, and turns anything else into a string.
            return "function(val, d, vis, metric){ if(typeof VIS_COLUMNS !== 'undefined' && VIS_COLUMNS != null){ "
            + "var type = VIS_COLUMNS.find(function (d) { return d.name == metric; }).type; if(type === 'Double' || type === 'Decimal'){ return jq$.formatNumber(val, {format:'#0.0000', locale:'"
            + CurrentCulture.Name + "'});} } return (val + '');}";
        }
    }

}
