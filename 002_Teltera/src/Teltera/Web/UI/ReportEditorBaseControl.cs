using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using System.Text;

namespace Teltera.Web.UI
{
	/// <summary>
	/// Ad Hoc report editor base control
	/// </summary>
	public abstract class ReportEditorBaseControl : ReportSetEditorBaseControl
	{
		private string _reportName;

		/// <summary>
		/// Gets or sets report name
		/// </summary>
		public string ReportName
		{
			get { return _reportName; }
			set { _reportName = value; }
		}
		
		/// <summary>
		/// When redefined in derived class, gets javascript function name which will
		/// be called when tables have been initialized or changed. Implementor must call RegisterTableChangedHandler method on controls
		/// involved in the process.
		/// </summary>
		public virtual string TableChangedHandler
		{
			get { return null; }
		}

		/// <summary>
		/// Deprecated.
		/// </summary>
		public virtual string TableInitialized
		{
			get { return TableChangedHandler; }
		}

		/// <summary>
		/// When redefined in derived class, gets javascript function name which will
		/// be called when fields have been initialized or changed. Implementor must call RegisterFieldChangedHandler method on controls
		/// involved in the process.
		/// </summary>
		public virtual string FieldChangedHandler
		{
			get { return null; }
		}

		/// <summary>
		/// Deprecated.
		/// </summary>
		public virtual string FieldInitialized
		{
			get { return FieldChangedHandler; }
		}

		/// <summary>
		/// When overriden in derived class, updates specified report's fields according to current 
		/// control state.
		/// </summary>
		/// <param name="report">Report to update.</param>
		protected virtual void UpdateReport(Report report) { }

		/// <summary>
		/// Updates reports according to current control state.
		/// </summary>
		public override void UpdateReportSet()
		{
			// Throws or returns null through the indexer if ReportName does not match a report in
			// the current set; ReportName must be set first.
			Report report = AdHocContext.CurrentReportSet.Reports[ReportName];

			//	do update
			report.Fields = (FieldCollection)InternalItems;
            
			// The report type comes from the runtime type of this control, so derived controls
			// need an entry in ReportTypeByControl.
			report.ReportType = (string)AdHocSettings.ReportTypeByControl[GetType()];

			UpdateReport(report);
		}
        

		/// <summary>
		/// When overriden in derived class, updates control state accoding to specified report fields.
		/// </summary>
		/// <param name="report">Report to updae from.</param>
		protected virtual void UpdateControlState(Report report) { }

		/// <summary>
		/// Updates control state accoding to specified report fields.
		/// </summary>
		public override void UpdateControlState()
		{
			var report = Teltera.AdHoc.AdHocContext.CurrentReportSet.Reports[this.ReportName];
			// Clears the extra column list before the fields are copied into InternalItems.
			report.ClearExtraColumnList();
			this.InternalItems = report.Fields;

			UpdateControlState(report);
		}

		/// <summary>
		/// Registers necessary onFieldChanged and onTableChanged handlers for content editors.
		/// </summary>
		protected void RegisterContentChangeHandlers()
		{
			// Only the table list matching the ShowDataSourcesAsCheckBoxes mode gets the handler;
			// either list may be absent.
			if (!AdHocSettings.ShowDataSourcesAsCheckBoxes)
			{
				if (AdHocSettings.JoinedTablesList != null)
				{
					AdHocSettings.JoinedTablesList.RegisterOnTableChangedHandler(this);
				}
			}
			else
			{
				if (AdHocSettings.JoinedTablesListSimple != null)
				{
					AdHocSettings.JoinedTablesListSimple.RegisterOnTableChangedHandler(this);
				}
			}

			if (AdHocSettings.FieldList != null)
			{
				AdHocSettings.FieldList.RegisterOnFieldChangedHandler(this);
			}
		}

		/// <summary>
		/// Called when control is ready to create child controls
		/// </summary>
		protected override void CreateContentControls()
		{
			// Handlers are registered before the base class builds its child controls.
			RegisterContentChangeHandlers();

			base.CreateContentControls();
		}

		private void InitJoinedTables()
		{
			// Without a client handler there is nothing to call, so no script is emitted.
			if (TableInitialized == null)
			{
				return;
			}

			StringBuilder sb = new StringBuilder();

			// With no ReportName, the tables of the whole report set are used; otherwise the
			// report's combined joins.
			var joinedTables = 
                this.ReportName == null
				? AdHocContext.CurrentReportSet.JoinedTables
				: AdHocContext.CurrentReportSet[ReportName].GetCombinedJoinedTables();

			var nameCache = new Dictionary<string, int>();

			foreach (JoinedTable jt in joinedTables)
			{
				// A repeated table-and-alias name gets a running suffix, e.g. Orders, Orders,
				// Orders gives Orders, Orders*2, Orders*3.
				int aliasNo = 1;
				string t = (jt.TableName + jt.AliasWithSeparatorOrEmpty);
				if (nameCache.ContainsKey(t))
				{
					aliasNo = nameCache[t] + 1;
				}

				// Each entry ends with an apostrophe as the separator, so the client splits the
				// list on it.
				sb.Append(string.Format("{0}{1}'",
					StringToolkit.EscapeString(t),
					aliasNo > 1 ? string.Format("*{0}", aliasNo) : string.Empty));

				nameCache[t] = aliasNo;
			}

			if (sb.Length != 0)
			{
				// Drops the trailing separator; an empty list stays empty.
				sb.Remove(sb.Length - 1, 1);
			}

			// Default sorting stays on only when the report has no fields yet; the report name
			// falls back to "Detail".
			bool sortFieldDefault = true;
			if (FieldChangedHandler != null)
			{
				FieldCollection fc = null;
				var report = AdHocContext.CurrentReportSet.GetExistingReportOrNull(this.ReportName ?? "Detail");
				if (report != null)
				{
					fc = report.Fields;
				}

				if (fc != null && fc.Count > 0)
				{
					sortFieldDefault = false;
				}
			}

            // The typeof guard skips the call when the client function is not loaded; the table
            // list goes in double quotes because entries contain apostrophes.
            string initTable = string.Format("<script type='text/javascript' language='javascript'> if(typeof({2})!='undefined')\t{2}('{0}', \"{1}\", {3});</script>",
                                             ClientID, sb, 
                                             TableInitialized,
                                             sortFieldDefault ? "true" : "false");

			//	send it to client
			Utility.RegisterStartupScript(this, "InitTables" + ID, initTable);
        }

        private void InitFields()
	    {
	        if (FieldInitialized == null)
	        {
	            return;
	        }

	        FieldCollection fc = null;
	        var report = AdHocContext.CurrentReportSet.GetExistingReportOrNull(ReportName ?? "Detail");
	        if (report != null)
	        {
	            fc = report.Fields;
	        }

	        var initFields = new StringBuilder("<script type='text/javascript' language='javascript'>");
	        initFields.AppendFormat("if(typeof({0})!='undefined') {{ var fields = new Array(); var field;", FieldInitialized);

	        // With no report or no fields, the handler still runs with an empty array.
	        if (fc != null && fc.Count > 0)
	        {
	            for (var i = 0; i < fc.Count; i++)
	            {
	                // Null entries are skipped, but index keeps the position in the collection, so
	                // indexes can have gaps.
	                if (fc[i] != null)
	                {
	                    // operationElem is "~" when the field has no arithmetic operator and "o"
	                    // otherwise; fldId falls back to the GUID when there is no CalcFieldId.
	                    initFields.AppendFormat(@"
							field = {{}};
							field.column = '{0}';
							field.func = '{1}';
							field.description = '{2}';
							field.operationElem = '{3}';
							field.coefficient = '{4}';
							field.index = {5};
							field.datatype = '{6}';
							field.fldId = '{7}';
							fields.push(field);",
	                        string.IsNullOrEmpty(fc[i].ColumnName) ? "" : StringToolkit.EscapeString(fc[i].ColumnName, true),
	                        fc[i].AggregateFunctionKey,
	                        string.IsNullOrEmpty(fc[i].Description) ? "" : StringToolkit.EscapeString(fc[i].Description, true),
	                        fc[i].Operator == FieldOperator.None ? "~" : "o",
	                        string.IsNullOrEmpty(fc[i].Coefficient) ? "" : StringToolkit.EscapeString(fc[i].Coefficient, true),
	                        i,
	                        fc[i].AggregateFunction != null ? fc[i].AggregateFunction.OutputType.ToString() : "",
	                        string.IsNullOrEmpty(fc[i].CalcFieldId) ? fc[i].GUID : fc[i].CalcFieldId);
	                }
	            }
	        }

	        initFields.AppendFormat("{0}('{1}', fields);}}</script>", FieldInitialized, ClientID);

	        Utility.RegisterStartupScript(this, "InitFields" + ID, initFields.ToString());
	    }

        protected override void OnPreRender(EventArgs e)
        {
            // Scripts are registered after the base pre-render, while registration is still
            // allowed.
            base.OnPreRender(e);

            InitJoinedTables();
            InitFields();
        }
	}
}
