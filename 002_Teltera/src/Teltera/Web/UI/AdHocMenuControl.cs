/*
 * Builds a horizontal navigation menu of reports on every pre-render and writes shared styles and
 * scripts once per request. OnPreRender clears the items, adds an optional design-new-report entry
 * and a non-selectable uncategorized group, then lists each named report from the filtered reports
 * dictionary. Each report goes under the uncategorized group and, when it has a category, under a
 * group for that category. ReportUrlTemplate supplies each report's NavigateUrl. Render adds the
 * style and script block only the first time in a request that a page is present.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    public class AdHocMenuControl : Menu
    {
        private string reportUrlTemplate = null;
        /// <summary>
        /// Format string with a {0} slot for the report's web name. When unset, a javascript URL is
        /// used that calls AdHoc.Utility.NavigateReport with the report viewer address and the
        /// response server address.
        /// </summary>
        public string ReportUrlTemplate
        {
            get
            {
                if (reportUrlTemplate == null)
                {
                    return "javascript:AdHoc.Utility.NavigateReport(\""
                        + AdHocSettings.ReportViewerWithDelimiter
                        + AdHocSettings.ReportNameParameterName + "{0}"
                        + "\", 1, '"
                        + AdHocSettings.ResponseServerWithDelimiter
                        + "');";
                }
                else
                {
                    return reportUrlTemplate;
                }
            }
            set
            {
                reportUrlTemplate = value;
            }
        }


        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            Utility.RegisterResponseServerScript("Utility");

            // Items are rebuilt from scratch on each pre-render, so any items added before this
            // point are discarded.
            Items.Clear();

            MenuItem uncategorizedMenuItem;
            // Both branches add the uncategorized group; the design link is added in front of it
            // only when design links are shown.
            if (AdHocSettings.ShowDesignLinks)
            {
                MenuItem designNewReportMenuItem = new MenuItem(ManagedResources.Instance["DesignANewReport"]);
                designNewReportMenuItem.NavigateUrl = string.Format("{0}clear=1" + AdHocSettings.UrlParametersSeparator + "tab=Data+Sources",
                    AdHocSettings.ReportDesignerUrlWithDelimiter);
                Items.Add(designNewReportMenuItem);

                uncategorizedMenuItem = new MenuItem(AdHocSettings.UnCategorizedReportsMenuItemTitle);
                uncategorizedMenuItem.Selectable = false;
                Items.Add(uncategorizedMenuItem);
            }
            else
            {
                uncategorizedMenuItem = new MenuItem(AdHocSettings.UnCategorizedReportsMenuItemTitle);
                uncategorizedMenuItem.Selectable = false;
                Items.Add(uncategorizedMenuItem);
            }

            ReportInfo[] reportsInfo = null;
            // Any exception while listing reports leaves the menu with a single "Error" item and
            // no report entries, since reportsInfo stays null.
            try
            {
                Dictionary<ReportInfo, ReportSet> reportsDictionary = AdHocSettings.AdHocConfig.FilteredListReportsDictionary();
                reportsInfo = new ReportInfo[reportsDictionary.Count];
                reportsDictionary.Keys.CopyTo(reportsInfo, 0);
            }
            catch (Exception)
            {
                Items.Clear();
                Items.Add(new MenuItem("Error"));
            }
            if (reportsInfo != null)
            {
                // Reports are sorted with ReportInfo's own comparison before menu items are built.
                Array.Sort(reportsInfo);
                if (reportsInfo != null && reportsInfo.Length > 0)
                {
                    var hashtable = new Hashtable();
                    int i = 0;
                    for (int len = reportsInfo.Length; i < len; i++)
                    {
                        ReportInfo info = reportsInfo[i];
                        string reportName = info.Name;
                        // Reports with a null or empty name are skipped.
                        if (reportName != null && reportName != "")
                        {
                            string reportFullName = info.FullName;
                            reportFullName = Utility.ReportNameToWebName(reportFullName);
                            MenuItem subMenuItem = new MenuItem(reportName);
                            // With the default template, a report whose web name is X gets a
                            // NavigateUrl calling NavigateReport with the viewer address, the
                            // report name parameter and X.
                            subMenuItem.NavigateUrl = string.Format(ReportUrlTemplate, reportFullName);
                            uncategorizedMenuItem.ChildItems.Add(subMenuItem);

                            string category = info.Category;
                            if (category != null && category != "")
                            {
                                // The hashtable keeps one group per distinct category name. Groups
                                // are appended to the top level in the order their first report
                                // appears after sorting, and the same MenuItem instance is added
                                // to both the uncategorized group and its category group.
                                MenuItem Category = (MenuItem)hashtable[category];
                                if (Category == null)
                                {
                                    Category = new MenuItem(category);
                                    Category.Selectable = false;
                                    hashtable.Add(category, Category);
                                    Items.Add(Category);
                                }
                                Category.ChildItems.Add(subMenuItem);
                            }
                        }
                    }
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            string itemName = "Teltera.AdHoc.IsStartupScriptsRendered";
            // A request-scoped cache flag records whether styles and scripts were already written,
            // so several menus in one request emit them once.
            object o = AdHocCache.GetValue(Scope.Request, itemName);

            if (o == null || (bool)o == false)
            {
                Utility.RegisterResponseServerScript("Utility");
                Utility.RegisterResponseServerScript("ReportingServices");
                // The flag is set only when a Page is present; without one nothing is written, and
                // a later control may still emit the block.
                if (this.Page != null)
                {
                    writer.Write(Utility.RenderStyles());
                    writer.Write(AdHocContext.ScriptCollector.RenderScripts());
                    AdHocCache.SetValue(Scope.Request, itemName, true);
                }
            }
        }

        /// <summary>
        /// Sets default colors, a bold Verdana font, padding, hover colors and horizontal
        /// orientation.
        /// </summary>
        public AdHocMenuControl()
        {
            BackColor = Color.FromArgb(0, 51, 102);
            ForeColor = Color.White;
            Font.Bold = true;
            Font.Name = "Verdana";
            Font.Size = FontUnit.Parse("0.8em");
            StaticEnableDefaultPopOutImage = false;
            StaticSubMenuIndent = Unit.Parse("5px");
            StaticMenuItemStyle.HorizontalPadding = Unit.Parse("5px");
            StaticMenuItemStyle.VerticalPadding = Unit.Parse("5px");
            DynamicMenuItemStyle.HorizontalPadding = Unit.Parse("5px");
            DynamicMenuItemStyle.VerticalPadding = Unit.Parse("2px");
            DynamicMenuStyle.BackColor = Color.FromArgb(0, 51, 102);
            StaticHoverStyle.BackColor = Color.FromArgb(153, 153, 153);
            DynamicHoverStyle.BackColor = Color.FromArgb(153, 153, 153);
            DynamicHorizontalOffset = 2;
            Orientation = Orientation.Horizontal;
        }
    }
}
