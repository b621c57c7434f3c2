/*
 * Bundles a formatted table with the FormatContext that produced it and two flags, and exposes the
 * context's Report, or null when no context is set. ApplyValueRangeFormatting post-processes the
 * formatted table: wherever a field descriptor supplies a range value for a row, that value
 * overwrites the cell.
 */
using System;

namespace Teltera.AdHoc
{
    public class TableFormatResult
    {
        private AdHocDataTable formattedData;
        private FormatContext formatContext;
        private bool fieldValue;
        private bool gridHeader;

        public bool GridHeader
        {
            get { return gridHeader; }
            set { gridHeader = value; }
        }

        public bool FieldValue
        {
            get { return fieldValue; }
            set { fieldValue = value; }
        }

        public FormatContext FormatContext
        {
            get { return formatContext; }
            set { formatContext = value; }
        }

        public Report Report
        {
            get
            {
                if(formatContext != null)
                {
                    return formatContext.Report;
                }

                return null;
            }
        }

        public AdHocDataTable FormattedData
        {
            get { return formattedData; }
            set { formattedData = value; }
        }

        /// <summary>
        /// The column index is found by name in FormatContext.SourceData but applied to
        /// FormattedData, so both tables must share column order. Rows with an empty or null range
        /// value keep their existing content.
        /// </summary>
        internal void ApplyValueRangeFormatting(bool addGrandTotals)
        {
            foreach (FieldFormatDescriptor fieldFormatDescriptor in FormatContext.FieldFormatDescriptors)
            {
                if (fieldFormatDescriptor.RangeValueDescriptor != null)
                {
                    int columnIndex = FormatContext.SourceData.Columns.IndexOf(fieldFormatDescriptor.SourceDataColumn.Name);

                    // With grand totals, the last row is skipped; for example, 5 rows with totals
                    // only touch rows 0 to 3.
                    for (int rowIndex = 0; rowIndex < this.FormattedData.Rows.Count - (addGrandTotals ? 1 : 0); rowIndex++)
                    {
                        string rangeValue = fieldFormatDescriptor.GetRangeValue(rowIndex);
                        if (!String.IsNullOrEmpty(rangeValue))
                        {
                            this.FormattedData.Rows[rowIndex][columnIndex] = rangeValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GridHeader and FieldValue start as false and are only changed through their setters.
        /// </summary>
        public TableFormatResult(AdHocDataTable formattedData, FormatContext formatContext)
        {
            this.formattedData = formattedData;
            this.formatContext = formatContext;
        }
    }
}
