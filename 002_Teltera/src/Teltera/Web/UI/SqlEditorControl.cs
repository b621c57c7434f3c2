/*
 * Edits the report set's custom SQL in a text area, with one button to preview query results and
 * one to list data source names. The CustomSQL getter resolves its value once, from the posted
 * field named ClientID + "_CustomSQL". When that field is absent, it falls back to the stored
 * report set on a first request and to "" on a postback. OnLoad writes the posted text into
 * AdHocContext.CurrentReportSet on every postback. UpdateReportSet and UpdateControlState copy the
 * value in either direction on demand.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
	public class SqlEditorControl : ReportEditorBaseControl
	{
		/// <summary>
		/// Null means not yet resolved, so the getter reads the request only until a value is
		/// cached or the setter assigns one.
		/// </summary>
		private object _customSql;

		public string CustomSQL
		{
			get
			{
                if (_customSql == null)
				{
					string xmlValue = Page.Request.Params.Get(ClientID + "_CustomSQL");

					if (xmlValue == null)
					{
						// On a postback without the field the value becomes "" rather than the
						// stored SQL, and OnLoad then writes that "" into the report set.
						if (!Utility.PageIsPostBack(Page))
						{
							_customSql = AdHocContext.CurrentReportSet.CustomSQL;
						}
						else
						{
							_customSql = "";
						}
					}
					else
						_customSql = xmlValue;
				}

				return (string)_customSql;
			}
			set
			{
				_customSql = value;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Building children during init makes CreateChildControls read CustomSQL, and so the
			// request parameters, this early in the page life cycle.
			EnsureChildControls();
		}
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			HtmlTable controls = new HtmlTable();
			controls.CellSpacing = 0;
			controls.CellPadding = 0;
			Controls.Add(controls);
			string width = "663";
			// The table is 663 wide by default, or 672 with a 5px top margin when the browser type
			// is Other.
			if (Utility.BrowserType == BrowserType.Other)
			{
				width = "672";
				controls.Style["margin-top"] = "5px";
			}
			controls.Width = width;

			HtmlTableRow row;
			HtmlTableCell cell;

			row = new HtmlTableRow();
			controls.Rows.Add(row);
			row.Cells.Add(cell = new HtmlTableCell());
			cell.Controls.Add(new LiteralControl(ManagedResources.Instance["CustomSQL"] + ":"));

			row = new HtmlTableRow();
			controls.Rows.Add(row);
			row.Cells.Add(cell = new HtmlTableCell());
			cell.Controls.Add(CreateTextArea("CustomSQL", new Unit(-1), CustomSQL, "", "overflow-y: auto;", 20, 20));

			row = new HtmlTableRow();
			controls.Rows.Add(row);
			row.Cells.Add(cell = new HtmlTableCell());

			// If FindForm throws, an empty form name is passed to the client-side RequestData
			// calls below.
			string formName;
			try
			{
				formName = Utility.FindForm(this.Page).ClientID;
			}
			catch (Exception)
			{
				formName = "";
			}

			//run custom datasource sql
			HtmlInputButton button = new HtmlInputButton("button");
			button.Attributes["id"] = "RunCustomDatasourceSql";
			button.Value = ManagedResources.Instance["PreviewQueryResults"];
			// The new window is opened before the request starts, and the runcustomdatasource
			// response is then written into it and its document closed.
			button.Attributes["onclick"] = @"javascript:var newWindow = window.open(); responseServer.RequestData(responseServer.ResponseServerUrl + 'wscmd=runcustomdatasource', function(url, xmlHttpRequest) {" +
				"\tnewWindow.document.write(xmlHttpRequest.responseText);" +
				@"newWindow.document.close();" +
				"},\ttrue, '" + formName + "');";
			button.Attributes["style"] = @"background-color:LightGray;border:1px solid DarkGray; float:left;";
			button.Attributes["class"] = @"iz-button";
			cell.Controls.Add(button);

			//find datasources names
			HtmlInputButton findDatasourcesNamesButton = new HtmlInputButton("button");
			findDatasourcesNamesButton.Attributes["id"] = "FindDatasourcesNames";
			findDatasourcesNamesButton.Value = ManagedResources.Instance["FindDatasourcesNames"];
			// The finddatasourcesnames response text is shown in an OK dialog.
			findDatasourcesNamesButton.Attributes["onclick"] = "javascript:responseServer.RequestData(responseServer.ResponseServerUrl + " +
				"'wscmd=finddatasourcesnames', function(url, xmlHttpRequest) {ReportingServices.showOk(xmlHttpRequest.responseText);" +
				"\t},\ttrue, '" + formName + "');";
			findDatasourcesNamesButton.Attributes["style"] = @"background-color:LightGray;border:1px solid DarkGray; float:left; margin-left: 10px;";
			findDatasourcesNamesButton.Attributes["class"] = @"iz-button";
			cell.Controls.Add(findDatasourcesNamesButton);

			// The rendered text has the ClientID prefix removed from the holder's id, so script
			// can find it as "CustomSqlAreaIdHolder"; it carries ClientID + "_CustomSQL", the same
			// name the getter reads.
			cell.Controls.Add(new LiteralControl(CreateHidableDiv(CreateEdit("CustomSqlAreaIdHolder", new Unit(0, UnitType.Pixel), ClientID + "_CustomSQL", ""), "constant", true, null, null).Text.Replace(ClientID + "_CustomSqlAreaIdHolder", "CustomSqlAreaIdHolder")));
			Controls.Add(new LiteralControl("<br>"));
		}

		public override void UpdateReportSet()
		{
			AdHocContext.CurrentReportSet.CustomSQL = this.CustomSQL;
		}

		public override void UpdateControlState()
		{
			this.CustomSQL = AdHocContext.CurrentReportSet.CustomSQL;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Every postback pushes the posted or fallback text into the current report set.
			if (Utility.PageIsPostBack(Page))
			{
					AdHocContext.CurrentReportSet.CustomSQL = CustomSQL;
			}
		}

		protected override Control CreateRow(Object o, int index)
		{
			return null;
		}

		protected override object CreateItem(int index)
		{
			return null;
		}

		public SqlEditorControl() : base()
		{
			// The item list starts empty; with CreateRow and CreateItem returning null, the base
			// class gets no list rows.
			InternalItems = new ArrayList(0);
		}
	}
}
