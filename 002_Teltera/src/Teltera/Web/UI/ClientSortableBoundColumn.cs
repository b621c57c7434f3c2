/*
 * Renders a grid column header as HTML that sorts rows in the browser. For header cells,
 * InitializeCell fills HeaderTemplate with the header text, the sortable row count and an arrow
 * image chosen from DefaultDirection. All other cell types go through BoundColumn unchanged.
 */
namespace Teltera.Web.UI
{
	using Teltera.AdHoc;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	internal class ClientSortableBoundColumn : BoundColumn
	{
		/// <summary>
		/// Placeholders: {0} header text, {1} row count passed to HORR_SortByColumn, {2} arrow
		/// visibility style, {3} arrow image URL, {4} direction name, {5} response server prefix
		/// for the spacer image.
		/// </summary>
		private string HeaderTemplate = "<img style='width:10px;height:1px' src='{5}image=1.gif'></img>&nbsp;<span onclick=\"javascript:HORR_SortByColumn(this, {1});\" style='cursor:pointer' sorted='{4}'>{0}</span>&nbsp;<img src='{3}' width=10 style='{2}'>";

		public SortDirection DefaultDirection;

		public int SortableRowsCount;

		public ClientSortableBoundColumn() : base()
		{
			// Stays -1 unless the caller sets it, and that value reaches the script as it is.
			this.SortableRowsCount = -1;
		}

		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
		{
			if (itemType == ListItemType.Header)
			{
				// Asc and Desc pick their arrow images; any other direction falls back to 1.gif,
				// which the visibility entry also hides.
				string arrowImageUrl = (this.DefaultDirection == SortDirection.Asc ? string.Concat(AdHocSettings.ResponseServerWithDelimiter, "image=grid-asc.gif") : (this.DefaultDirection == SortDirection.Desc ? string.Concat(AdHocSettings.ResponseServerWithDelimiter, "image=grid-desc.gif") : string.Concat(AdHocSettings.ResponseServerWithDelimiter, "image=1.gif")));
				string[] templateArgs = new string[6];
				templateArgs[0] = this.HeaderText;
				templateArgs[1] = this.SortableRowsCount.ToString();
				templateArgs[2] = (this.DefaultDirection == SortDirection.Asc || this.DefaultDirection == SortDirection.Desc ? "visibility:visible" : "visibility:hidden");
				templateArgs[3] = arrowImageUrl;
				templateArgs[4] = this.DefaultDirection.ToString();
				templateArgs[5] = AdHocSettings.ResponseServerWithDelimiter;
				LiteralControl literalControl = new LiteralControl(string.Format(this.HeaderTemplate, templateArgs));
				cell.Controls.Add(literalControl);
				return;
			}
			base.InitializeCell(cell, columnIndex, itemType);
		}
	}
}
