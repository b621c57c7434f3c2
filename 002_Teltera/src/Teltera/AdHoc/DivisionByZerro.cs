/*
 * Formatter that replaces cell values judged NaN by DatabaseToolkit.IsNaN with a marker text,
 * passes every other value through unchanged and reports object as its output type.
 */
using System;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    public class DivisionByZerro : BaseFormatter
    {
        /// <summary>
        /// Defaults to "#DIV/0"; the second constructor overrides it with whatever it is given.
        /// </summary>
        private readonly string _replaceText = "#DIV/0";

        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            return typeof(object);
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field,
            AdHocDataTable originalTable, Field nameField)
        {
            object res = table.Rows[rowNumber][columnNumber];
            if (DatabaseToolkit.IsNaN(res)) return _replaceText;
            return res;
        }

        public DivisionByZerro() { }

        public DivisionByZerro(string replaceText)
        {
            _replaceText = replaceText;
        }
    }
}
