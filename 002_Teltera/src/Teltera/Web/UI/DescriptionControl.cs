/*
 * Builds the report editor section where the current report set's title, description, header,
 * footer, justifications and CSV-only flag are edited. On postback, CreateChildControls first
 * copies the submitted form fields into the shared AdHocContext.CurrentReportSet and then builds
 * the inputs from those stored values. OnInit forces that build early. OnPreRender later pushes
 * each stored justification into its MultivaluedCheckbox. The license's FormsAllowed flag chooses
 * between one header edit box and two header text areas, and AdHocSettings.ShowJustification
 * decides whether the justification pickers appear.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using Teltera.AdHoc;
using License = Teltera.AdHoc.License;
using Teltera.AdHoc.Toolkits;
using System.Web.UI.WebControls;
using System.Collections.Specialized;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Kept out of the designer toolbox, and INamingContainer gives the generated child controls
    /// their own ID scope.
    /// </summary>
    [ToolboxItem(false)]
    public class DescriptionControl : EditorBaseControl, INamingContainer
    {
        /// <summary>
        /// The justification pickers are kept in fields because CreateChildControls creates them
        /// but OnPreRender sets their displayed values.
        /// </summary>
        private MultivaluedCheckbox headerJ;
        private MultivaluedCheckbox titleJ;
        private MultivaluedCheckbox descriptionJ;
        private MultivaluedCheckbox footerJ;
        private MultivaluedCheckbox headerImageJ;

        /// <summary>
        /// The same flag decides which inputs are rendered and which posted keys are read back, so
        /// the postback branch and the rendering branch stay in step only while both test it.
        /// </summary>
        private static bool UseTextAreaHeader
        {
            get { return License.Current.FormsAllowed; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Building the children here means the posted values are written into the report set
            // during initialization, not whenever the child controls are first needed.
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            ReportSet reportSet = AdHocContext.CurrentReportSet;
            string width = "098";

            if (Utility.BrowserType == BrowserType.Other)
            {
                width = "101";
            }
            // Worked values: for "098" the result is Math.Round(6.3 * 104) = 655 pixels, and for
            // "101" it is Math.Round(6.3 * 107) = 674 pixels.
            int intPixelWidth = (int)Math.Round(6.3 * (int.Parse(width) + 6)); //interface is rendered smaller than is normal, however the table needs to bre displayed with scroll bars
            string currentProject = "miscControls_";
            if (Utility.PageIsPostBack(this.Page))
            {
                //Retrieve updated information and put it back into the session
                string controlID = this.ClientID + "_" + currentProject;
                NameValueCollection postValues = Page.Request.Params;
                reportSet.Title = HtmlToolkit.GetHTMLUnescaped(postValues[controlID + "title"]);
                reportSet.Description = HtmlToolkit.GetHTMLUnescaped(postValues[controlID + "description"]);
                // With text-area headers the header comes from "headerTA" and PageHeader is also
                // read; otherwise only the single "header" field is read and PageHeader is left as
                // it was.
                if (!UseTextAreaHeader)
                {
                    reportSet.Header = HtmlToolkit.GetHTMLUnescaped(postValues[controlID + "header"]);
                }
                else
                {
                    reportSet.Header = HtmlToolkit.GetHTMLUnescaped(postValues[controlID + "headerTA"]);
                    reportSet.PageHeader = HtmlToolkit.GetHTMLUnescaped(postValues[controlID + "pageHeaderTA"]);
                }
                reportSet.Footer = HtmlToolkit.GetHTMLUnescaped(postValues[controlID + "footer"]);
                // Left is passed as the fallback alignment for each picker.
                reportSet.HeaderJustificationInner = AlignToolkit.ObjectToAlign(postValues[currentProject + "headerJCurrentValue"], HorizontalAlign.Left);
                reportSet.TitleJustificationInner = AlignToolkit.ObjectToAlign(postValues[currentProject + "titleJCurrentValue"], HorizontalAlign.Left);
                reportSet.FooterJustificationInner = AlignToolkit.ObjectToAlign(postValues[currentProject + "footerJCurrentValue"], HorizontalAlign.Left);
                reportSet.DescriptionJustificationInner = AlignToolkit.ObjectToAlign(postValues[currentProject + "descriptionJCurrentValue"], HorizontalAlign.Left);
                reportSet.HeaderImageJustificationInner = AlignToolkit.ObjectToAlign(postValues[currentProject + "headerImageJCurrentValue"], HorizontalAlign.Left);
                // A checked HTML checkbox posts "on" by default and an unchecked one posts
                // nothing, so a missing field gives false here.
                reportSet.CsvOnly = postValues[controlID + "csvOnly"] == "on";
            }

            var inline = true;
            // Every picker starts at "L". Its real value comes from the report set in OnPreRender,
            // after any postback values have been stored.
            headerJ = new MultivaluedCheckbox(currentProject + "headerJ", "L", "labelJustification", inline);
            titleJ = new MultivaluedCheckbox(currentProject + "titleJ", "L", "labelJustification", inline);
            descriptionJ = new MultivaluedCheckbox(currentProject + "descriptionJ", "L", "labelJustification", inline);
            footerJ = new MultivaluedCheckbox(currentProject + "footerJ", "L", "labelJustification", inline);
            headerImageJ = new MultivaluedCheckbox(currentProject + "headerImageJ", "L", "labelJustification", inline);
            // Hidden pickers are still constructed, so OnPreRender can assign their values whether
            // or not they are shown.
            if (!AdHocSettings.ShowJustification)
            {
                headerJ.Visible = false;
                titleJ.Visible = false;
                descriptionJ.Visible = false;
                footerJ.Visible = false;
                headerImageJ.Visible = false;
            }

            //Header Image Justification
            if (AdHocSettings.ShowJustification)
            {
                // The header image picker is added to the page only when justification is enabled,
                // and it has no text input of its own.
                this.Controls.Add(new LiteralControl("<table><tr><td>" + ManagedResources.Instance["ReportHeaderImage"] + " " + ManagedResources.Instance["Justification"] + ":&nbsp;&nbsp;</td><td>"));
                this.Controls.Add(headerImageJ);
                this.Controls.Add(new LiteralControl("</td></tr></table>"));
                this.Controls.Add(new LiteralControl("<br>"));
            }

            // We want to do a little XSS sanitizing, so we pass an htmlallowed arg in to the
            // edit control creator to specify which html tags we want to allow
            NameValueCollection editAttributes = new NameValueCollection();
            // This one collection is passed to every edit box and text area built below, so all of
            // them get the same html-allowed setting.
            editAttributes.Set("htmlallowed", "true");

            // Each block has the same layout: a div capped at the computed pixel width, a label
            // row, then a row with the input and its justification picker.
            this.Controls.Add(new LiteralControl(string.Format("<div style=\"max-width:{0}px;\"><table width=\"100%\"><tr><td>{1}</td></tr>", intPixelWidth, ManagedResources.Instance["Title"])));
            this.Controls.Add(new LiteralControl("<tr><td>"));
            this.Controls.Add(CreateEdit(currentProject + "title", Unit.Pixel(-1), reportSet.Title, editAttributes));
            this.Controls.Add(new LiteralControl("</td><td>"));
            this.Controls.Add(titleJ);
            this.Controls.Add(new LiteralControl("</td></tr></table></div>"));

            this.Controls.Add(new LiteralControl(string.Format("<div style=\"max-width:{0}px;\"><table width=\"100%\"><tr><td>{1}</td></tr>", intPixelWidth, ManagedResources.Instance["Description"])));
            this.Controls.Add(new LiteralControl("<tr><td>"));
            this.Controls.Add(CreateEdit(currentProject + "description", Unit.Pixel(-1), reportSet.Description, editAttributes));
            this.Controls.Add(new LiteralControl("</td><td>"));
            this.Controls.Add(descriptionJ);
            this.Controls.Add(new LiteralControl("</td></tr></table></div>"));

            if (!UseTextAreaHeader)
            {
                this.Controls.Add(new LiteralControl(string.Format("<div style=\"max-width:{0}px;\"><table width=\"100%\"><tr><td>{1}</td></tr>", intPixelWidth, ManagedResources.Instance["Header"])));
                this.Controls.Add(new LiteralControl("<tr><td>"));
                this.Controls.Add(CreateEdit(currentProject + "header", Unit.Pixel(-1), reportSet.Header, editAttributes));
                this.Controls.Add(new LiteralControl("</td><td>"));
                this.Controls.Add(headerJ);
                this.Controls.Add(new LiteralControl("</td></tr></table></div>"));
            }
            else
            {
                this.Controls.Add(new LiteralControl(string.Format("<div style=\"max-width:{0}px;\"><table width=\"100%\"><tr><td>{1}</td></tr>", intPixelWidth, ManagedResources.Instance["ReportHeader"])));
                this.Controls.Add(new LiteralControl("<tr><td>"));
                // The "headerTA" and "pageHeaderTA" names must match the keys the postback branch
                // reads when UseTextAreaHeader is true.
                this.Controls.Add(CreateTextArea(currentProject + "headerTA", new Unit("-1px"), reportSet.Header, editAttributes, 3, 18));
                this.Controls.Add(new LiteralControl("</td><td>"));
                this.Controls.Add(headerJ);
                this.Controls.Add(new LiteralControl("</td></tr></table></div>"));

                this.Controls.Add(new LiteralControl(string.Format("<div style=\"max-width:{0}px;\"><table width=\"100%\"><tr><td>{1}</td></tr>", intPixelWidth, ManagedResources.Instance["PageHeader"])));
                this.Controls.Add(new LiteralControl("<tr><td>"));
                this.Controls.Add(CreateTextArea(currentProject + "pageHeaderTA", new Unit("-1px"), reportSet.PageHeader, editAttributes, 3, 18));
                this.Controls.Add(new LiteralControl("</td><td><span style='visibility: hidden;'>"));
                // This picker is not stored in a field, so OnPreRender never sets its value, and
                // its posted value is never read.
                this.Controls.Add(new MultivaluedCheckbox(currentProject + "dummyJ", "L", "labelJustification", inline)); // invisible control, to keep it aligned the same way
                this.Controls.Add(new LiteralControl("</span></td></tr></table></div>"));
            }

            this.Controls.Add(new LiteralControl(string.Format("<div style=\"max-width:{0}px;\"><table width=\"100%\"><tr><td>{1}</td></tr>", intPixelWidth, ManagedResources.Instance["Footer"])));
            this.Controls.Add(new LiteralControl("<tr><td>"));
            this.Controls.Add(CreateEdit(currentProject + "footer", Unit.Pixel(-1), reportSet.Footer, editAttributes));
            this.Controls.Add(new LiteralControl("</td><td>"));
            this.Controls.Add(footerJ);
            this.Controls.Add(new LiteralControl("</td></tr></table></div>"));


            this.Controls.Add(new LiteralControl("<br>"));
            this.Controls.Add(new LiteralControl(string.Format("<div style=\"max-width:{0}px;\"><table>", intPixelWidth)));
            this.Controls.Add(new LiteralControl("<tr><td>"));
            // The id attribute given here is the same string as the label's for attribute on the
            // next lines, which links the caption to the checkbox.
            this.Controls.Add(CreateCheckbox(currentProject + "csvOnly", reportSet.CsvOnly,"", ManagedResources.Instance["CsvOnly"], false, string.Format("id = \"{0}\"", currentProject + "csvOnly")));
            this.Controls.Add(new LiteralControl("</td><td>"));
            this.Controls.Add(new LiteralControl(string.Format("<label for=\"{0}\">{1}</label>", currentProject + "csvOnly", ManagedResources.Instance["CsvOnly"])));
            this.Controls.Add(new LiteralControl("</td></tr></table></div>"));
        }

        public ReportClassifiers ReportClassifiers = new ReportClassifiers();

        /// <summary>
        /// Runs after postback processing and event handlers, so each picker shows the report set's
        /// justification as it stands at render time, including changes made after
        /// CreateChildControls.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            ReportSet reportSet = AdHocContext.CurrentReportSet;
            // AlignToString turns the stored HorizontalAlign back into the string form that the
            // postback branch parses with ObjectToAlign.
            headerJ.CurrentValue = AlignToolkit.AlignToString(reportSet.HeaderJustificationInner);
            titleJ.CurrentValue = AlignToolkit.AlignToString(reportSet.TitleJustificationInner);
            footerJ.CurrentValue = AlignToolkit.AlignToString(reportSet.FooterJustificationInner);
            descriptionJ.CurrentValue = AlignToolkit.AlignToString(reportSet.DescriptionJustificationInner);
            headerImageJ.CurrentValue = AlignToolkit.AlignToString(reportSet.HeaderImageJustificationInner);
        }
    }
}
