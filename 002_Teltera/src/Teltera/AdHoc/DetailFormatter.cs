/*
 * Turns a cell into a hyperlink to the report viewer for the field's drill-down target.
 * PrepareFormatter runs once per instance and records whether the owning grid report is being
 * exported. GetOutputDataType triggers it only when links are requested, and Format then uses that
 * flag to decide how the viewer address is resolved. Cells without a usable value or link target
 * are returned unchanged.
 */
using System;
using System.Data;
using System.Web;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
	public class DetailFormatter : BaseFormatter
	{
		public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if (this._isPrepared)
				return;
            // Exporting means a grid report that sits inside a non-empty report set with the
            // Excel, Word or generic export option set.
            this._isExport = (field.ParentReport != null
                               && !field.ParentReport.ParentReportSetEmpty
                               && field.ParentReport.IsGrid
                               && (Utility.GetBool(field.ParentReport.ParentReportSet.GetVolatileOption(StandardVolatileOption.ExportToExcel))
                                   || Utility.GetBool(field.ParentReport.ParentReportSet.GetVolatileOption(StandardVolatileOption.ExportToWord))
                                   || Utility.GetBool(field.ParentReport.ParentReportSet.GetVolatileOption(StandardVolatileOption.Exporting))));
            this._isPrepared = true;
		}

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if ((reportOutputOptions & ReportOutputOptions.Links) == 0)
				return null;
			// If Format runs before any preparation, _isExport is still false and the viewer
			// address is used as configured.
			if (!this._isPrepared)
				PrepareFormatter(table, columnNumber, reportOutputOptions, field);
			return typeof(string);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			object value = table.Rows[rowNumber][columnNumber];
			// Null becomes DBNull, while blank-looking text and cells with no drill-down target
			// are returned as they are, with no link.
			if (value == null || Convert.IsDBNull(value))
				return DBNull.Value;
			string text = value.ToString();
			if (StringToolkit.IsBlankCellValue(text))
				return value;
			string linkTarget = Utility.GetDrillDownLink(field.ParentReport, field, nameField, originalTable, rowNumber, columnNumber, false);
			if (String.IsNullOrEmpty(linkTarget))
				return value;
			// The text and the target are escaped separately: the text for the body and the target
			// for an HTML attribute.
			string linkText = StringToolkit.ProcessResponseText(text);
			// While exporting, the viewer address goes through RequestToolkit.ResolveRelativeUrl
			// before the escaped target is appended.
			string linkUrl = String.Format("{0}{1}"
                , this._isExport 
                    ? RequestToolkit.ResolveRelativeUrl(AdHocSettings.ReportViewerWithDelimiter) 
                    : AdHocSettings.ReportViewerWithDelimiter
                , StringToolkit.ProcessResponseHtmlAttribute(linkTarget));
		    string linkTargetWindow = _target;
            return AdHocLinkStringTemplate.CreateTemplateString(new AdHocLinkStringTemplateData(linkText, linkUrl, linkTargetWindow, null));
		}

		//---------------------------------------------------------------------------------

		private bool _isPrepared;
        private bool _isExport;

	    private readonly string _target;

		//---------------------------------------------------------------------------------

		public DetailFormatter() : this(false)
		{
		}

		public DetailFormatter(bool openInNewWindow)
		{
			// An empty target keeps the link in the same window, and "_blank" opens a new one.
			_target = "";
			if (openInNewWindow)
                _target = "_blank";
		}
		//---------------------------------------------------------------------------------
	}
}
