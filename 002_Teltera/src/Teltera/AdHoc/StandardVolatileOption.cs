/*
 * Represents a fixed set of named rendering and export options as singleton objects that compare
 * by their name string. The private constructor limits instances to the static fields, and
 * ToString returns the name. Unlike the function keys, there is no implicit conversion to string
 * and no lookup from text, so code reaches an option only through its field.
 */
namespace Teltera.AdHoc
{
    internal class StandardVolatileOption
    {
        /// <summary>
        /// Constants are compile-time values, so unlike a static dictionary their position relative
        /// to the fields using them cannot break initialization.
        /// </summary>
        private const string AsEmbeddedSubreportStr = "AsEmbeddedSubreport";
        private const string ChartToPictureStr = "ChartToPicture";
        private const string CsvExportStr = "CsvExport";
        private const string ExportingStr = "Exporting";
        private const string ExportToExcelStr = "ExportToExcel";
        private const string ExportToWordStr = "ExportToWord";
        private const string ForEqualsSelectStr = "ForEqualsSelect";
        private const string ForPivotColumnsListStr = "ForPivotColumnsList";
        private const string IsHtmlRenderStr = "IsHtmlRender";
        private const string IsSubReportStr = "IsSubReport";
        private const string MySignatureBeforeEditStr = "MySignatureBeforeEdit";
        private const string NewDashboardCustomRenderingStr = "NewDashboardCustomRendering";
        private const string NonRenderingQueryStr = "NonRenderingQuery";
        private const string OmitCommonHtmlTagsStr = "OmitCommonHtmlTags";
        private const string OverrideOutputOptionsStr = "OverrideOutputOptions";
        private const string PreventPaginationStr = "PreventPagination";
        /// <summary>
        /// The only name not spelled like its field: PrintTo's ToString returns "print-to", so text
        /// compared against it must use that hyphenated form.
        /// </summary>
        private const string PrintToStr = "print-to";
        private const string ResultsIntervalStr = "ResultsInterval";
        private const string SetTopAfterRenderingStr = "SetTopAfterRendering";
        private const string SkipLoadingFiltersFromQueryStr = "SkipLoadingFiltersFromQuery";
        private const string SqlOutputGenerationStr = "SqlOutputGeneration";
        private const string StoreAsCurrentMasterForNewDashboardStr = "StoreAsCurrentMasterForNewDashboard";
        private const string VisualizationRenderingStr = "VisualizationRendering";

        internal static StandardVolatileOption AsEmbeddedSubreport = new StandardVolatileOption(AsEmbeddedSubreportStr);
        internal static StandardVolatileOption ChartToPicture = new StandardVolatileOption(ChartToPictureStr);
        internal static StandardVolatileOption CsvExport = new StandardVolatileOption(CsvExportStr);
        internal static StandardVolatileOption Exporting = new StandardVolatileOption(ExportingStr);
        internal static StandardVolatileOption ExportToExcel = new StandardVolatileOption(ExportToExcelStr);
        internal static StandardVolatileOption ExportToWord = new StandardVolatileOption(ExportToWordStr);
        internal static StandardVolatileOption ForEqualsSelect = new StandardVolatileOption(ForEqualsSelectStr);
        internal static StandardVolatileOption ForPivotColumnsList = new StandardVolatileOption(ForPivotColumnsListStr);
        internal static StandardVolatileOption IsHtmlRender = new StandardVolatileOption(IsHtmlRenderStr);
        internal static StandardVolatileOption IsSubReport = new StandardVolatileOption(IsSubReportStr);
        internal static StandardVolatileOption MySignatureBeforeEdit = new StandardVolatileOption(MySignatureBeforeEditStr);
        internal static StandardVolatileOption NewDashboardCustomRendering = new StandardVolatileOption(NewDashboardCustomRenderingStr);
        internal static StandardVolatileOption NonRenderingQuery = new StandardVolatileOption(NonRenderingQueryStr);
        internal static StandardVolatileOption OmitCommonHtmlTags = new StandardVolatileOption(OmitCommonHtmlTagsStr);
        internal static StandardVolatileOption OverrideOutputOptions = new StandardVolatileOption(OverrideOutputOptionsStr);
        internal static StandardVolatileOption PreventPagination = new StandardVolatileOption(PreventPaginationStr);
        internal static StandardVolatileOption PrintTo = new StandardVolatileOption(PrintToStr);
        internal static StandardVolatileOption ResultsInterval = new StandardVolatileOption(ResultsIntervalStr);
        internal static StandardVolatileOption SetTopAfterRendering = new StandardVolatileOption(SetTopAfterRenderingStr);
        internal static StandardVolatileOption SkipLoadingFiltersFromQuery = new StandardVolatileOption(SkipLoadingFiltersFromQueryStr);
        internal static StandardVolatileOption SqlOutputGeneration = new StandardVolatileOption(SqlOutputGenerationStr);
        internal static StandardVolatileOption StoreAsCurrentMasterForNewDashboard = new StandardVolatileOption(StoreAsCurrentMasterForNewDashboardStr);
        internal static StandardVolatileOption VisualizationRendering = new StandardVolatileOption(VisualizationRenderingStr);

        /// <summary>
        /// Assigned only by the constructor and never null for the shown instances, which keeps
        /// GetHashCode from throwing.
        /// </summary>
        private string value;
        private StandardVolatileOption(string newValue)
        {
            value = newValue;
        }

        /// <summary>
        /// Returns the name exactly as given, such as "ExportToExcel" for ExportToExcel.
        /// </summary>
        public override string ToString()
        {
            return value;
        }

        /// <summary>
        /// Tests the right operand first. If it is null, the result is true only when the left is
        /// null too. Otherwise Equals compares the two names as strings, so the outcome never
        /// depends on object identity.
        /// </summary>
        public static bool operator ==(StandardVolatileOption x, StandardVolatileOption y)
        {
            return (object)y != null ? y.Equals(x) : (object)x == null;
        }

        /// <summary>
        /// Negates exactly the expression in ==, so the two operators always disagree.
        /// </summary>
        public static bool operator !=(StandardVolatileOption x, StandardVolatileOption y)
        {
            return !((object)y != null ? y.Equals(x) : (object)x == null);
        }

        /// <summary>
        /// Only another StandardVolatileOption can be equal. A plain string with the same name,
        /// such as "CsvExport", yields false, so matching against text goes through ToString().
        /// </summary>
        public override bool Equals(object obj)
        {
            var nullableObj = obj as StandardVolatileOption;
            return nullableObj != null && nullableObj.value == this.value;
        }

        /// <summary>
        /// Hashes the same name string that Equals compares, so equal options share a hash and
        /// behave consistently as dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }
}
