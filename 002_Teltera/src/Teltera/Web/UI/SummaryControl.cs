/*
 * Configures the field list as a summary editor. The constructor sets fixed display options and
 * the grand totals label, and OnInit copies four summary options from AdHocSettings. The two
 * overrides carry Title between the control and the Report, one in each direction.
 */
using System;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
	/// <summary>
	/// A summary control.
	/// </summary>
	public class SummaryControl : FieldList
	{
		public SummaryControl()
		{
			ShowExtraColumn = false;
			ShowTitle = true;
			ShowAddAllFields = false;
			ShowVisualGroups = false;
			ShowAddTotalsCheckbox = true;
			TotalsLabel1 = ManagedResources.Instance["AddGrandTotals"];
			TotalsLabel2 = "";
			MustGroupOrFunction = false;
		}

		protected override void UpdateReport(Report report)
		{
			base.UpdateReport(report);
			report.Title = Title;
		}

		protected override void UpdateControlState(Report report)
		{
			base.UpdateControlState(report);
			Title = report.Title;
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			ShowArithmeticOperations = AdHocSettings.ShowArithmeticInSummary;
			ShowInvertCheckbox = AdHocSettings.ShowInvertSummaryCheckbox;
			ShowAddDeltas = AdHocSettings.AllowSummaryDeltas;
			ShowTopResults = AdHocSettings.ShowTopInSummary;
		}
	}
}
