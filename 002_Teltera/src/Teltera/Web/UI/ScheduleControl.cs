/*
 * Builds a small table editor for the current report set's schedule, covering time, repeat type,
 * output format and recipients, and on postback writes the posted values back into that report
 * set. Recipients, repeat type and output format are read from the form before the controls are
 * built, so the select and text area render with the updated values. The schedule time and time
 * zone are copied from the date-time picker at the end, once it sits in the table. Prerender is
 * overridden with an empty body.
 */
namespace Teltera.Web.UI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Teltera.AdHoc;
    using Teltera.AdHoc.Toolkits;
    using ReportSet = Teltera.AdHoc.ReportSet;
    using System.Web.SessionState;

    public class ScheduleControl : EditorBaseControl
    {
        internal bool ForDashboard { get; set; }

        /// <summary>
        /// Export keys offered when ForDashboard is set; a new list is built on every read.
        /// </summary>
        List<string> AllowedDashboardExportTypes { get { return new List<string> { "Link", "Embedded", "HTML", "PDF"}; } }
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            string FieldNamePrefix = "miscControls_";
            ReportSet cs = AdHocContext.CurrentReportSet;
            TimeZoneInfo timeZoneInfo = TimeZoneResolver.GetTimeZoneFromId(cs.SchedulerTimeZoneId);
            DropDownDateTime ddlTime = new DropDownDateTime(cs.Schedule, timeZoneInfo);

            //// update data from UI to object model
            if (AdHoc.Utility.PageIsPostBack(Page))
            {
                // Posted names are ClientID, an underscore, the prefix and the field, e.g. a
                // ClientID of "sched" reads "sched_miscControls_recipients".
                string fieldNamePrefix = ClientID + "_" + FieldNamePrefix;
                NameValueCollection form = Page.Request.Params;

                // Recipients go through the HTML-encoding helper before being stored.
                cs.Recipients = StringToolkit.HttpUtilityHtmlEncode(form[fieldNamePrefix + "recipients"]);
                string repeatType = form[fieldNamePrefix + "repeatType"];
                // A missing or empty repeat type keeps the previous value; Enum.Parse ignores case
                // and throws on a name that is not a RepeatType member.
                if (!String.IsNullOrEmpty(repeatType))
                    cs.RepeatType = (RepeatType)Enum.Parse(typeof(RepeatType), repeatType, true);
                // Unlike repeat type, this is assigned even when the field is absent, in which
                // case SendEmailAs becomes null.
                cs.SendEmailAs = form[fieldNamePrefix + "sendEmailAs"];
                // don't parse schedule time because it will be parsed by DropDownDateTime
            }

            // Row one holds three captions, row two the picker and two selects under them, then a
            // recipients caption and text area each spanning all three columns.
            HtmlTable t = new HtmlTable();
            t.Style["margin-left"] = "0px";
            t.CellSpacing = 0;
            t.CellPadding = 0;
            HtmlTableRow r = new HtmlTableRow();
            t.Rows.Add(r);
            HtmlTableCell c = new HtmlTableCell();
            c.Style["padding-bottom"] = "5px";
            r.Cells.Add(c);
            c.Controls.Add(new LiteralControl(ManagedResources.Instance["Schedule"]));
            c = new HtmlTableCell();
            c.Style["padding-bottom"] = "5px";
            c.Style["padding-left"] = "5px";
            r.Cells.Add(c);
            c.Controls.Add(new LiteralControl(ManagedResources.Instance["RepeatType"]));
            c = new HtmlTableCell();
            c.Style["padding-bottom"] = "5px";
            c.Style["padding-left"] = "5px";
            r.Cells.Add(c);
            c.Controls.Add(new LiteralControl(ManagedResources.Instance["SendEmailAs"]));
            r = new HtmlTableRow();
            t.Rows.Add(r);
            c = new HtmlTableCell();
            r.Cells.Add(c);
            ddlTime.ID = "scheduleTime";
            c.Controls.Add(ddlTime);
            c = new HtmlTableCell();
            r.Cells.Add(c);
            c.Style["padding-left"] = "5px";
            ListItemCollection items1 = new ListItemCollection();
            items1.AddRange(AdHoc.Utility.GetListItems(typeof(RepeatType)));
            c.Controls.Add(CreateSelect(FieldNamePrefix + "repeatType", Unit.Empty, cs.RepeatType.ToString(), "", "", items1));
            c = new HtmlTableCell();
            r.Cells.Add(c);
            c.Style["padding-left"] = "5px";
            c.Align = "right";
            SchedulerOutputCollection outputs;
            // Configured scheduler exports take precedence; the general output types are used only
            // when that collection is null or empty.
            if (AdHocSettings.SchedulerExports != null && AdHocSettings.SchedulerExports.Count > 0)
            {
                outputs = AdHocSettings.SchedulerExports;
            }
            else
            {
                outputs = AdHocSettings.SchedulerOutputTypes;
            }
            ListItemCollection items2 = new ListItemCollection();
            foreach (String key in outputs.AllKeys)
            {
                // For dashboards only the four listed keys pass; null or hidden outputs are also
                // skipped, and an output named XLS(MIME) is shown as Excel(XLS) while its key
                // stays the item value.
                if (ForDashboard && !AllowedDashboardExportTypes.Contains(key))
                    continue;
                ISchedulerOutput output = (ISchedulerOutput)outputs[key];
                if (output == null) continue;
                if (output.Visible == false) continue;
                string name = output.Name;
                if (name == "XLS(MIME)")
                    name = "Excel(XLS)";
                items2.Add(new ListItem(name, key));
            }
            c.Controls.Add(CreateSelect(FieldNamePrefix + "sendEmailAs", 100, cs.SendEmailAs, "", "", items2));
            r = new HtmlTableRow();
            t.Rows.Add(r);
            c = new HtmlTableCell();
            c.ColSpan = 3;
            c.Style["padding-top"] = "10px";
            c.Style["padding-bottom"] = "5px";
            r.Cells.Add(c);
            ddlTime.ShowTime = true;
            c.Controls.Add(new LiteralControl(ManagedResources.Instance["Recipients"]));
            r = new HtmlTableRow();
            t.Rows.Add(r);
            c = new HtmlTableCell();
            c.ColSpan = 3;
            r.Cells.Add(c);
            c.Controls.Add(CreateTextArea(FieldNamePrefix + "recipients", -1, cs.Recipients, "", "box-sizing:border-box; ", 2, 20));
            Controls.Add(new LiteralControl("<br>"));
            Controls.Add(t);

            //// update data from UI to object model
            if (AdHoc.Utility.PageIsPostBack(Page))
            {
                // The picker parses the posted time itself, so its value and time zone are copied
                // back only here, after it has been added to the control tree.
                cs.Schedule = ddlTime.Value;
                cs.SchedulerTimeZoneId = ddlTime.CalendarTimeZoneInfo.Id;
            }
        }

        /// <summary>
        /// The empty body means the base class's prerender step does not run for this control.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
        }
    }
}
