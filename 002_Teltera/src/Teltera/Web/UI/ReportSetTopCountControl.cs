using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Represents a control, that customizes row count option, used in data
    /// for current report set (and report set renderer instance).
    /// </summary>
    public class ReportSetTopCountControl : AdHocControl
    {
        /// <summary>
        /// How many results user views in a single page
        /// </summary>
        private int rowCount = AdHocSettings.ReportViewerDefaultPreviewResults;

        /// <summary>
        /// Javacript function for registing a 'onchange' event.
        /// </summary>
        private string onChange;

        /// <summary>
        /// Represents the dropdown list that provides the user the option of selection top row count
        /// </summary>
        /// 
        private DropDownList ddlTopCount = new DropDownList();

        /// <summary>
        /// Javacript function for registing a 'onchange' event.
        /// </summary>
        public string OnChange
        {
            get
            {
                return onChange;
            }
            set
            {
                onChange = value;
            }
        }

        /// <summary>
        /// If Turn on the display of all option when rendering the toprow control
        /// </summary>
        private bool showAllOption = true;

        /// <summary>
        /// Specify whether to show the all option on the top row dropdown list
        /// </summary>
        public bool ShowAllOption
        {
            get
            {
                return showAllOption;
            }
            set
            {
                showAllOption = value;
            }

        }

        /// <summary>
        /// How many results user views in a single page
        /// </summary>
        public int RowCount
        {
            get
            {
                return rowCount;
            }
            set
            {
                rowCount = value;
                // Setting the property writes straight through to the current report set, so the
                // displayed selection and the query limit change together.
                AdHocContext.CurrentReportSet.Top = rowCount;
            }
        }

        /// <summary>
        /// Associates the control with a report renderer
        /// </summary>
        /// <param name="renderer">HtmlReportRenderer renderer instance to attach.</param>
        /// <seealso cref="HtmlReportRenderer"/>
        public void AttachToRenderer(HtmlReportRenderer renderer)
        {
            if (renderer.Page == null)
            {
                throw new InvalidOperationException("Can not attach to HtmlReportRenderer which not added to Page");
            }

            // A missing report name is passed to the client handler as a JavaScript null rather
            // than as an empty string.
            string reportName = string.IsNullOrEmpty(Utility.ReportName) ? 
                "null" : 
                string.Format("'rn={0}'", Utility.ReportNameToWebNameWithoutID(Utility.ReportName));
            OnChange = string.Format("javascript:HORR_UpdateVisibleContent2('{0}', this.value, {1})", renderer.ClientID, reportName);
        }

        /// <summary>
        /// Initialize the dorp down list items
        /// </summary>
        private void Initialize()
        {
            ddlTopCount.Attributes["onchange"] = OnChange;
            ddlTopCount.ID = "ddlTopCount";

            ListItem itemSelected;

            // Items are added only once, so calling Initialize again does not repeat the
            // configured values.
            if (ddlTopCount.Items.Count == 0)
            {
                int[] counts = AdHocSettings.ResultsDropdownValues;
                for (int i = 0, j = counts.Length; i < j; i++)
                {
                    string countString = counts[i].ToString();
                    ddlTopCount.Items.Add(new ListItem(countString, countString));
                }

                if (ShowAllOption)
                {
                    ddlTopCount.Items.Add(new ListItem(ManagedResources.Instance["All"], "-1"));
                }
            }

            // int.MaxValue and negative counts all mean "all" and map onto the "-1" item.
            if (rowCount == int.MaxValue || rowCount < 0)
            {
                rowCount = -1;
            }

            itemSelected = ddlTopCount.Items.FindByValue(rowCount.ToString());

            if (itemSelected == null)
            {
                // A value not in the list is inserted before the first larger value, e.g. 30 among
                // 10, 25, 50 goes before 50; "-1" never compares larger, so "All" stays last.
                for (int i = 0; i < ddlTopCount.Items.Count; i++)
                {
                    if (rowCount < Int32.Parse(ddlTopCount.Items[i].Value))
                    {
                        ddlTopCount.Items.Insert(i, itemSelected = (new ListItem(rowCount.ToString(), rowCount.ToString())));
                        break;
                    }
                }
            }

            if (itemSelected == null)
            {
                // When the value is larger than every entry, it is inserted just before the
                // trailing "All" item, or appended if that item is absent.
                if (ShowAllOption)
                {
                    ddlTopCount.Items.Insert(ddlTopCount.Items.Count - 1, itemSelected = (new ListItem(rowCount.ToString(), rowCount.ToString())));
                }
                else
                {
                    ddlTopCount.Items.Add(itemSelected = new ListItem(rowCount.ToString(), rowCount.ToString()));
                }
            }

            itemSelected.Selected = true;
        }

        private void PrepareRowCount()
        {
            // On postback the posted selection overrides the default row count before the list is
            // rebuilt, so the user's choice survives the round trip.
            if (Page != null && Utility.PageIsPostBack(Page) && ddlTopCount != null)
            {
                ddlTopCount.ID = "ddlTopCount";
                string postedValue = Page.Request.Form[ddlTopCount.UniqueID];
                if (!string.IsNullOrEmpty(postedValue))
                {
                    rowCount = Int32.Parse(postedValue);
                }
            }
        }

        #region Protected override methods

        /// <summary>
        /// Creates the child controls used by this control.
        /// </summary>
        protected override void CreateChildControls()
        {
            Controls.Add(ddlTopCount);
            // Must run before Initialize so the posted value decides which item is selected and
            // what Top is set to.
            PrepareRowCount();

            Initialize();
            AdHocContext.CurrentReportSet.Top = rowCount;
        }
        #endregion
    }
}
