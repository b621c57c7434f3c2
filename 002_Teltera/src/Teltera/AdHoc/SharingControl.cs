/*
 * Builds the HTML sharing grid for the current report set and reads the posted choices back.
 * BuildShareControl copies visibility and rights from AdHocContext.CurrentReportSet through
 * GetVisibilityFromReportSet. It then emits one row per existing ReportVisibility entry, or a
 * single "Everyone" row whose rights come from GetRights, and adds blank rows up to the dropdown
 * limit. Each row pairs a "share_N" and a "rights_N" select, and GetVisibility later reads those
 * same request field names.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc
{
  public class SharingControl
  {
    private bool readOnly;
    private bool viewOnly;
    private bool global;
    private string visibility;

    public bool ReadOnly
    {
      get
      {
        return this.readOnly;
      }
      set
      {
        this.readOnly = value;
      }
    }

    public bool ViewOnly
    {
      get
      {
        return this.viewOnly;
      }
      set
      {
        this.viewOnly = value;
      }
    }

    public bool Global
    {
      get
      {
        return this.global;
      }
      set
      {
        this.global = value;
      }
    }

    public string Visibility
    {
      get
      {
        return this.visibility;
      }
      set
      {
        this.visibility = value;
      }
    }

    public SharingControl()
    {
      this.visibility = "";
    }

    public PlaceHolder BuildShareControl()
    {
      PlaceHolder placeHolder = new PlaceHolder();
      HtmlTable htmlTable = new HtmlTable();
      string tableWidth = "663";
      // Browsers classed as Other get the wider width and a top margin; all others keep the
      // default width.
      if (Utility.BrowserType == BrowserType.Other)
      {
        tableWidth = "672";
        htmlTable.Style["margin-top"] = "5px";
      }
      htmlTable.CellSpacing = 0;
      htmlTable.CellPadding = 0;
      htmlTable.Width = tableWidth;
      HtmlTableRow htmlTableRow = new HtmlTableRow();
      htmlTable.Rows.Add(htmlTableRow);
      HtmlTableCell htmlTableCell;
      htmlTableRow.Cells.Add(htmlTableCell = new HtmlTableCell());
      placeHolder.Controls.Add(htmlTable);
      // This call must come before GetRights below, because GetRights depends on the ReadOnly and
      // ViewOnly values it sets.
      this.GetVisibilityFromReportSet(AdHocContext.CurrentReportSet);
      htmlTableCell.Controls.Add(new LiteralControl("<table><tr><td><b>" + ManagedResources.Instance["ShareWith"] + "</b></td><td><b>" + ManagedResources.Instance["Rights"] + "</b></td></tr>"));
      int controlCount = 0;
      if (AdHocContext.CurrentReportSet.ReportVisibility.Count > 0)
      {
        foreach (string target in AdHocContext.CurrentReportSet.ReportVisibility.Keys)
          htmlTableCell.Controls.Add(this.CreateVisiblityControlItem(controlCount++, target.ToString(), AdHocContext.CurrentReportSet.ReportVisibility[target].ToString()));
      }
      else
        htmlTableCell.Controls.Add(this.CreateVisiblityControlItem(controlCount++, "Everyone", this.GetRights()));
      // Blank rows start after the filled rows and stop at the lower of NumSharedDropdowns and
      // SharedWithValues.Length + 1, the extra slot being "Everyone". For example, with 5
      // dropdowns, 2 shared values and 1 filled row, blank rows 1 and 2 are added. When
      // SharedWithValues is null, no blank rows are added.
      for (int index = controlCount; index < AdHocSettings.NumSharedDropdowns && AdHocSettings.SharedWithValues != null && index < AdHocSettings.SharedWithValues.Length + 1; ++index)
        htmlTableCell.Controls.Add(this.CreateVisiblityControlItem(index, "", ""));
      htmlTableCell.Controls.Add(new LiteralControl("</table>"));
      // The table is built in full even when hidden; Visible only controls whether it renders.
      htmlTable.Visible = AdHocSettings.ShowSharingControl;
      return placeHolder;
    }

    public void GetVisibilityFromReportSet(ReportSet reportSet)
    {
      // A comma in the report set's Visibility leaves this control's Visibility unchanged, and an
      // empty value becomes "Everyone". ReadOnly and ViewOnly are copied in every case.
      if (reportSet.Visibility.IndexOf(",") == -1)
      {
        if (reportSet.Visibility == "")
          this.Visibility = "Everyone";
        else
          this.Visibility = reportSet.Visibility;
      }
      this.ReadOnly = reportSet.ReadOnly;
      this.ViewOnly = reportSet.ViewOnly;
    }

    public Hashtable GetVisibility()
    {
      Hashtable hashtable = new Hashtable();
      // A row is skipped when either of its fields is missing from the request or still holds the
      // "..." placeholder.
      for (int index = 0; index < AdHocSettings.NumSharedDropdowns; ++index)
      {
        object shareValue = HttpContext.Current.Request[string.Format("share_{0}", index)];
        object rightsValue = HttpContext.Current.Request[string.Format("rights_{0}", index)];
        if (shareValue != null && rightsValue != null)
        {
          string key = shareValue.ToString();
          string rights = rightsValue.ToString();
          // A target picked in several rows keeps the highest of its rights, as ReportClassifiers does.
          if (key != "..." && rights != "..." && (!hashtable.ContainsKey(key) || SharingControl.GetRightLevel(rights) >= SharingControl.GetRightLevel((string) hashtable[key])))
            hashtable[key] = rights;
        }
      }
      return hashtable;
    }

    private static int GetRightLevel(string rights)
    {
      // The rank is the position in this list, so "locked" is 0 and "full access" is 3, compared
      // without regard to case. "None" and unknown names rank -1. Because the comparison uses >=,
      // a later row with an equal rank replaces the stored one. For example, "Read Only" (1)
      // followed by "Full Access" (3) for the same target keeps "Full Access".
      return Array.IndexOf(new string[4]{ "locked", "read only", "view only", "full access" }, rights.ToLowerInvariant());
    }

    public string GenerateDropDownItem(string name, string selected)
    {
      // The name serves as both option value and label, and "selected" is added only on an exact,
      // case-sensitive match.
      return string.Format("<option value=\"{0}\" {1}> {0} </option>", name, name == selected ? "selected" : "");
    }

    public string GenerateDropDownControl(int ControlNumber, string type, string selected)
    {
      string[] rightsNames = new string[5]{ "None", "Full Access", "Read Only", "View Only", "Locked" };
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("<NOBR>");
      // With type "share" and number 2, the element is named "share_2", which is the pattern
      // GetVisibility reads back. Any other type than "share" or "rights" yields only the
      // placeholder option.
      stringBuilder.AppendFormat("<select name=\"{0}_{1}\" id=\"{0}_{1}\"  style=\"width:200px;\">", type, ControlNumber);
      stringBuilder.Append("<option value=\"...\" >...</option>");
      if (type == "rights")
      {
        foreach (string name in rightsNames)
          stringBuilder.Append(this.GenerateDropDownItem(name, selected));
      }
      if (type == "share")
      {
        stringBuilder.Append(this.GenerateDropDownItem("Everyone", selected));
        if (AdHocSettings.SharedWithValues != null)
        {
          foreach (string name in AdHocSettings.SharedWithValues)
            stringBuilder.Append(this.GenerateDropDownItem(name, selected));
        }
      }
      stringBuilder.Append("</select>");
      stringBuilder.Append("</NOBR>");
      return stringBuilder.ToString();
    }

    public LiteralControl CreateVisiblityControlItem(int controlNumber, string selectedShare, string selectedRights)
    {
      // Only row 0 falls back to "Everyone" and "None" when empty; other empty rows show the "..."
      // placeholder.
      return new LiteralControl(string.Format("<tr><td>{0}</td><td>{1}</td></tr>", this.GenerateDropDownControl(controlNumber, "share", (selectedShare == "" && controlNumber == 0 ? "Everyone" : selectedShare)), this.GenerateDropDownControl(controlNumber, "rights", (selectedRights == "" && controlNumber == 0 ? "None" : selectedRights))));
    }

    public string GetRights()
    {
      string defaultSharingRights = AdHocSettings.DefaultSharingRights;
      // ReadOnly is tested first, so it wins when both flags are set.
      if (this.ReadOnly)
        defaultSharingRights = "Read Only";
      else if (this.ViewOnly)
        defaultSharingRights = "View Only";
      return defaultSharingRights;
    }
  }
}
