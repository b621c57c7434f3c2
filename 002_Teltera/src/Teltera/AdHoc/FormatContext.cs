namespace Teltera.AdHoc
{
    using System;
	using System.Collections;
	using Teltera.AdHoc.Database;

	/// <summary>
	/// Contains source and output tables and a list of field format descriptors
	/// describing how each of the output columns must be aligned to the 
	/// source table columns and processed.<br>
	/// Must be utilized as the sole entry point to the formatter classes.</br>
	/// </summary>
    public class FormatContext
	{
		/// <summary>
		/// Output data table
		/// </summary>
		public AdHocDataTable Output { get; set; }


		/// <summary>
		/// Source data table
		/// </summary>
		public AdHocDataTable SourceData { get; set; }

		/// <summary>
		/// Indicates whether the report has any totals or not.
		/// </summary>
		public bool Totals { get; set; }

	    /// <summary>
	    /// Glabal totals flag. Different from Totals.
	    /// </summary>
        public bool SummaryLine { get; set; }
         
		/// <summary>
		/// Specifies the format of output data table. For example 
		/// result might be used in <b>Links</b> format (as links to the source report 
		/// and detailed data) or in <b>Detailed</b> format.
		/// </summary>
		public ReportOutputOptions ReportOutputOptions { get; set; }


        /// <summary>
        /// A report this output table is being formatted for.
        /// 
        /// Can be null if the <see cref="FormatContext"/> is being used out of DDK Report Engine
        /// context.
        /// </summary>
        public Report Report { get; private set; }


		/// <summary>
		/// Array of field format descriptors that descride an alignment of the
		/// each output data column to a set of formatters.
		/// </summary>
        public ArrayList FieldFormatDescriptors { get; private set; }


        /// <summary>
        /// Report may be null when used outside the report engine; the descriptor list always
        /// starts empty.
        /// </summary>
        public FormatContext(Report report)
        {
            FieldFormatDescriptors = new ArrayList();
            this.Report = report;
        }

        /// <summary>
        /// Tables and options set here can still be changed later through the public setters.
        /// </summary>
        public FormatContext(
            AdHocDataTable sourceData, 
            Report report, 
            ReportOutputOptions reportOutputOptions,
            bool totals,
            bool summaryLine) : this(report)
        {
            SourceData = sourceData;
            ReportOutputOptions = reportOutputOptions;
            Totals = totals;
            SummaryLine = summaryLine;
        }
	}
}
