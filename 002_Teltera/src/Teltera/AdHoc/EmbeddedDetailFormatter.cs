/*
 * Embeds a field's target report in each cell, either as a chart image or as a report template
 * string that carries the drill-down values. PrepareFormatter runs once per instance: it captures
 * the output options, loads the target report set (or a copy of the current one for "(AUTO)") and
 * records any error text. GetOutputDataType and Format read that prepared state. Format also
 * rewrites the filters of the same loaded report set on every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;
using Teltera.Web.UI;

namespace Teltera.AdHoc
{
	/// <summary>
    /// Drilldown 
	/// </summary>
	[Serializable]
	internal class EmbeddedDetailFormatter : BaseFormatter
	{
		#region Public Methods

		public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			// Later calls with a different field or different options are ignored, because the
			// first successful call fixes all state.
			if (_isPrepared)
				return;
			_options = reportOutputOptions;
			_maxValuesNum = AdHocSettings.DdkValuesMaxAmount;
			_reportName = field.TargetReport;
			if (string.IsNullOrEmpty(_reportName))
			{
				_error = ManagedResources.Instance["TargetReportIsNotSetForTheField"];
			}
			else
			{
				_error = null;
				_reportSet = null;
				try
				{
					// An "(AUTO)" target embeds the current report. A saved report is reloaded by
					// its full name, and an unsaved one ("(SELF)") is copied by writing and
					// reading its XML, so the edits below change the copy rather than the live
					// report set.
					if (_reportName.StartsWith("(AUTO)"))
					{
						var reportSet = AdHocContext.CurrentReportSet;
						String curReportFullName;
						if (!reportSet.TryGetFullName(out curReportFullName))
						{
							curReportFullName = "(SELF)";
						}
						if (curReportFullName != "(SELF)")
						{
							_reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(new ReportInfo(curReportFullName));
						}
						else
						{
							var reportSetString = reportSet.WriteXmlWithoutAnyChanges();
							_reportSet = new ReportSet();
							_reportSet.ReadXml(reportSetString);
						}
                        var curReport = _reportSet != null ? _reportSet.ExistingDetailOrNull : null;
                        if (curReport != null)
                        {
                            // Detail fields lose their aggregates, and fields that themselves
                            // target "(AUTO)" are hidden and lose that target, so the copy's
                            // fields no longer drill down.
                            foreach (var fld in curReport.Fields)
                            {
                                fld.AggregateFunctionKey = StandardAggregateFunctionKey.NONE;
                                if (fld.TargetReport == "(AUTO)")
                                {
                                    fld.Visible = false;
                                    fld.TargetReport = "";
                                }
                            }
                        }
					}
					else
					{
						this._reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(_reportName);
					}
				}
				catch (ElementNotAllowedException ex)
				{
					// Only ElementNotAllowedException becomes an error message. Any other
					// exception leaves the method before _isPrepared is set, so the next call
					// tries again.
					_error = String.Format(ManagedResources.Instance["ReportLoadingError"], ex.Message);
				}
				// Whenever no report set was obtained, including after a caught load error, the
				// not-found message is the one kept.
				if (this._reportSet == null)
				{
					_error = String.Format(ManagedResources.Instance["ReportLoadingErrorReportIsNotFound"], "");
				}
			}
            _isPrepared = true;
		}

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
            if (!_isPrepared)
                this.PrepareFormatter(table, columnNumber, reportOutputOptions, field);
            // With no target report the column is a string, so the error text can be shown; a
            // working "(AUTO)" target is always a string.
            if (string.IsNullOrEmpty(_reportName))
                return typeof(string);
            if (_reportName.StartsWith("(AUTO)") && this._error == null)
                return typeof(string);

		    // Without embedded reports, the column is an image when graphics output is on and is
		    // dropped (null type) otherwise.
		    if ((reportOutputOptions & ReportOutputOptions.EmbeddedReports) == 0)
			{
                if ((reportOutputOptions & ReportOutputOptions.Graphics) != ReportOutputOptions.Graphics)
                    return null;
                return typeof(System.Drawing.Image);
			}
			return typeof(string);
		}

        /// <summary>
        /// Removes every filter on the same column, scanning backwards so RemoveAt skips nothing,
        /// then adds the new one as hidden, so each row's value replaces the previous row's.
        /// </summary>
        private static void OverrideFilter(FilterCollection filters, Filter filter)
        {
            for (int i = filters.Count - 1; i >= 0; i--)
            {
                if (filters[i] != null && filters[i].Column == filter.Column)
                {
                    filters.RemoveAt(i);
                }
            }
            filters.AddHidden(filter);
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
            object value = table.Rows[rowNumber][columnNumber];
            if (value == null || Convert.IsDBNull(value))
                return DBNull.Value;
            if (StringToolkit.IsBlankCellValue(value.ToString()))
                return value;
            // A non-positive DdkValuesMaxAmount turns embedding off, and the value is returned
            // unchanged.
            if (_maxValuesNum <= 0)
                return value;
            var drillDownFieldsList = new List<object>();
	        var reportSet = AdHocContext.CurrentReportSet;
            var curReport = reportSet.ExistingDetailOrNull;
            if (curReport != null)
            {
                var addNum = 0;
                // Each detail field with the same target report and the "ComboKey" style gets the
                // next index, keyed by its description. ToDictionary runs eagerly, so addNum holds
                // the count once it returns, and it throws if two such fields share a description.
                // For example, fields A and B map to 0 and 1, which gives a two-slot list.
                var indexByKeyDict = curReport.Fields
                    .Where(fld => fld.TargetReport == field.TargetReport && fld.DrillDownStyle == "ComboKey")
                    .ToDictionary(f => f.Description, f => addNum++);
                drillDownFieldsList = new List<object>(new object[addNum]);
                // Slots are filled from the original row by column name, and unmatched keys or
                // null and DBNull values leave their slot null.
                foreach (AdHocDataColumn col in originalTable.Columns)
                {
                    int index;
                    if (indexByKeyDict.TryGetValue(col.Name, out index))
                    {
                        var valueInTable = originalTable.Rows[rowNumber][col.Name];
                        if (valueInTable != null && !Convert.IsDBNull(valueInTable))
                        {
                            drillDownFieldsList[index] = valueInTable;
                        }
                    }
                }
            }
		    // This changes the field itself, so the whole column is centered.
		    field.Justification = HorizontalAlign.Center;
			// The error message is shown in place of the cell content.
			if (_error != null)
				return _error;
            object fldValue = originalTable.Rows[rowNumber][columnNumber];
            if ((_options & ReportOutputOptions.EmbeddedReports) == 0)
            {
                if ((_options & ReportOutputOptions.Graphics) != ReportOutputOptions.Graphics)
                    return DBNull.Value;
                // In chart mode the loaded set takes the current row limit. Its first drill-down
                // key is filtered to this cell's value unless that key is empty or ignored, and
                // key i+1 is filtered to combo slot i; slots [A, B] set keys 1 and 2.
                this._reportSet.Top = reportSet.Top;
                FilterCollection filters = this._reportSet.Filters;
                if (!String.IsNullOrEmpty(this._reportSet.DrillDownKeys[0]) && !this._reportSet.IgnoreDdkValue1)
                {
                    Filter valueFilter = new Filter(this._reportSet.DrillDownKeys[0]);
                    valueFilter.Value = fldValue;
                    OverrideFilter(filters, valueFilter);
                }
                for (int i = 0; i < drillDownFieldsList.Count; i++)
                {
                    if (drillDownFieldsList[i] != null)
                    {
                        Filter keyFilter = new Filter(this._reportSet.DrillDownKeys[i + 1]);
                        keyFilter.Value = drillDownFieldsList[i];
                        OverrideFilter(filters, keyFilter);
                    }
                }
                // The first chart report that has fields is rendered. No chart, no data, no chart
                // type or any chart failure gives DBNull.
                Report resReport = this._reportSet.Reports.All.FirstOrDefault(r => (r.IsChart && r.Fields.Count > 0));
                if (resReport == null)
                    return DBNull.Value;
                string chartType = resReport.ChartTypeName;
                TableFormatResultCollection tableFormatResultCollection = resReport.LoadAndFormatData(ReportOutputOptions.Graphics);
                if (tableFormatResultCollection == null || tableFormatResultCollection.Count <= 0 || string.IsNullOrEmpty(chartType))
                    return DBNull.Value;
                ImageContentGenerator gen;
                try
                {
                    gen = Utility.GenerateChart(tableFormatResultCollection[0].FormattedData, chartType, resReport);
                }
                catch (Exception)
                {
                    return DBNull.Value;
                }
                return gen.Image;
            }

            var linkTarget = Utility.GetDrillDownLink(field.ParentReport, field, nameField, originalTable, rowNumber, columnNumber, false);
            if (string.IsNullOrEmpty(linkTarget))
                return value;

            // In link mode the cell value, or "" when the first key is ignored, goes first so that
            // list positions match DrillDownKeys indexes. Null slots become empty strings.
            drillDownFieldsList.Insert(0, this._reportSet.IgnoreDdkValue1 ? "" : fldValue);
			return AdHocReportStringTemplate.CreateTemplateString(new AdHocReportStringTemplateData(_reportName, "\u0007RDDL\u0007" + linkTarget, drillDownFieldsList.Select(ddkObject => ddkObject != null ? ddkObject.ToString() : "").ToList()), true);
		}

		#endregion
		
		#region Private Data Members

	    private bool _isPrepared;
		private ReportOutputOptions _options;
		private int _maxValuesNum;
		private string _reportName;
		private string _error;
		private ReportSet _reportSet;

	    #endregion
	}
}
