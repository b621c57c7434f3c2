namespace Teltera.AdHoc
{
	using System.Collections.Generic;

	/// <summary>
	/// State of one formatting pass over a table: ReportFormatter.PrepareForTableProcessing fills
	/// it and ProcessTable formats rows RowsFrom..RowsTo of SourceTable into OutputTable. The
	/// per-field lists are indexed by field position.
	/// </summary>
	internal class TableProcessingObject
	{
		public AdHocDataTable SourceTable;
		public AdHocDataTable OutputTable;
		public FormatContext FormatContext;
		public ReportSet ParentReportSet;
		public ReportSet NotNullParentReportSet;
		public string UrlParametersSeparator;
		public string ToReplaceByFilter;
		public int RowsFrom;
		public int RowsTo;
		public List<IFormatter> Formatters;
		public List<Field> NameFields;
		public List<bool> AdditionalFilterIsNeeded;
		public List<bool> ValueMustBeReverted;
		public List<string> FieldGuids;
	}
}
