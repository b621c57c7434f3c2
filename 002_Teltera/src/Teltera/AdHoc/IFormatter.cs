/*
 * Contract for formatting a cell: GetOutputDataType reports a column's output type under given
 * output options, and Format returns the value for one row and column.
 */
using System;
using System.Data;

namespace Teltera.AdHoc
{
    public interface IFormatter
    {
        Type GetOutputDataType(DataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field);
        object Format(DataTable table, int rowNumber, int columnNumber, Field field, DataTable originalTable, Field nameField);
    }
}
