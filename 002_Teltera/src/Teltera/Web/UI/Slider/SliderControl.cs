/*
 * A server control that draws one or two HTML select lists from a shared item list and turns them
 * into a jQuery UI slider with a startup script that calls selectToUISlider. The constructor picks
 * single or interval mode and sets the default IDs and labels. CreateChildControls then writes all
 * the markup as literal controls, grouping options by each item's "Group" attribute and
 * preselecting the stored values. On postback, Value1 and Value2 read the submitted select values
 * back by the same client IDs used as the selects' names. RegisterClientScripts adds the slider
 * script and the jquery-ui stylesheet.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Teltera.Web.UI.Slider
{
	public class SliderControl : EditorBaseControl
    {
		#region Properties

        private bool hideSelect = false;
        public bool HideSelect
        {
            get
            {
                return hideSelect;
            }
            set
            {
                hideSelect = value;
            }
        }

	    private string value1ID;
	    public string Value1ID
	    {
		    get { return value1ID; }
		    set { value1ID = value; }
	    }
        /// <summary>
        /// Serves as both the name and the id of the first select, so the posted form key matches
        /// what Value1 reads back. For example, ClientID "ctl1" with the default Value1ID "value"
        /// gives "ctl1_value".
        /// </summary>
        private string ClientValue1ID
        {
            get { return string.Format("{0}_{1}", ClientID, Value1ID); }
        }

        private string value2ID;
	    public string Value2ID
	    {
		    get { return value2ID; }
		    set { value2ID = value; }
	    }
        private string ClientValue2ID
        {
            get { return string.Format("{0}_{1}", ClientID, Value2ID); }
        }

        private string value1;
        public string Value1
        {
            get
            {
                // On postback this returns the posted field, and any value set in code is ignored.
                // Rendering compares options against the backing field value1, not against this
                // property.
                return Teltera.AdHoc.Utility.PageIsPostBack(Page) ? Page.Request.Params[ClientValue1ID] : value1;
            }
            set
            {
                value1 = value;
            }
        }

        private string value2;
        public string Value2
        {
            get
            {
                return Teltera.AdHoc.Utility.PageIsPostBack(Page) ? Page.Request.Params[ClientValue2ID] : value2;
            }
            set
            {
                value2 = value;
            }
        }

        private string text1;
        public string Text1
        {
            get
            {
                return text1;
            }
            set
            {
                text1 = value;
            }
        }

        private string text2;
        public string Text2
        {
            get
            {
                return text2;
            }
            set
            {
                text2 = value;
            }
        }

        /// <summary>
        /// Created in the constructor and exposed read-only, so callers fill it in place. Items may
        /// carry a "Group" attribute that controls optgroup nesting.
        /// </summary>
        private ListItemCollection valuesList;
        public ListItemCollection ValuesList
        {
            get
            {
                return valuesList;
            }
        }

        private SliderControlType sliderType;
        public SliderControlType SliderType
        {
            get
            {
                return sliderType;
            }
            set
            {
                sliderType = value;
            }
        }

		#endregion

		#region Methods

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Single mode converts only the first select and calls .next() on the result. Interval
            // mode converts both selects in one jQuery call. The client IDs are inserted into the
            // selectors as they are.
            var startup = "<script type=\"text/javascript\">\n  jq$(function(){"
                        + (sliderType == SliderControlType.Single
                        ? string.Format("    jq$('select#{0}').selectToUISlider().next();\n", ClientValue1ID)
                        : string.Format("    jq$('select#{0}, select#{1}').selectToUISlider();\n", ClientValue1ID, ClientValue2ID))
                        + "  });\n</script>";

            var panel = new Control();
            panel.Controls.Add(new LiteralControl(startup));
            panel.Controls.Add(new LiteralControl(@"<form action=""#"">"));
            panel.Controls.Add(new LiteralControl(@"  <fieldset style=""border: 0pt none;"">"));

            var values1 = new StringBuilder();
            // Tracks the label of the optgroup currently open. A new optgroup starts whenever an
            // item's Group differs from the previous item's, so items of one group must be
            // adjacent. For example, groups A, A, B, A produce three optgroups. The previous group
            // is closed only when its label is non-empty.
            var group = string.Empty;
            foreach (ListItem item in valuesList)
            {
                if (group != item.Attributes["Group"])
                {
                    if (!string.IsNullOrEmpty(group))
                        values1.AppendLine("      </optgroup>");
                    group = item.Attributes["Group"];
                    values1.AppendLine(string.Format("      <optgroup label=\"{0}\">", HttpUtility.HtmlEncode(group)));
                }

                // The raw item value is compared with value1 before encoding, and only the
                // matching option gets SELECTED. If several items share that value, each of them
                // is marked.
                values1.AppendLine(string.Format("      <option value=\"{0}\" {1}>{2}</option>", HttpUtility.HtmlEncode(item.Value), item.Value == value1 ? "SELECTED" : "", HttpUtility.HtmlEncode(item.Text)));
            }
            if (!string.IsNullOrEmpty(group))
                values1.AppendLine("      </optgroup>");

            // With HideSelect on, the label and select get visibility hidden and absolute
            // positioning. They stay in the form but take no layout space.
            panel.Controls.Add(new LiteralControl(string.Format("    <label for=\"{0}\" style='{2}'>{1}</label>",
                ClientValue1ID, text1, HideSelect ? "visibility:hidden;position:absolute;" : "")));
            // The onchange attribute is written only when a handler is set, and the handler text
            // is inserted unchanged.
            panel.Controls.Add(new LiteralControl(string.Format(@"    <select name=""{0}"" id=""{0}"" {1} style='{2}'>", ClientValue1ID 
                , string.IsNullOrEmpty(OnSelect1Change) ? "" :
                                "onchange=\"" + OnSelect1Change + "\""
                , HideSelect ? "visibility:hidden;position:absolute;" : "")));
            panel.Controls.Add(new LiteralControl(values1.ToString()));
            panel.Controls.Add(new LiteralControl(@"    </select>"));

            // The second select exists only in Interval mode. Its options are rebuilt from the
            // same valuesList with the same grouping, but SELECTED is matched against value2.
            if (sliderType == SliderControlType.Interval)
            {
                var values2 = new StringBuilder();
                group = string.Empty;
                foreach (ListItem item in valuesList)
                {
                    if (group != item.Attributes["Group"])
                    {
                        if (!string.IsNullOrEmpty(group))
                            values2.AppendLine("      </optgroup>");
                        group = item.Attributes["Group"];
                        values2.AppendLine(string.Format("      <optgroup label=\"{0}\">", HttpUtility.HtmlEncode(group)));
                    }

                    values2.AppendLine(string.Format("      <option value=\"{0}\" {1}>{2}</option>", HttpUtility.HtmlEncode(item.Value), item.Value == value2 ? "SELECTED" : "", HttpUtility.HtmlEncode(item.Text)));
                }
                if (!string.IsNullOrEmpty(group))
                    values2.AppendLine("      </optgroup>");

                panel.Controls.Add(new LiteralControl(string.Format("    <label for=\"{0}\" style='{2}'>{1}</label>", ClientValue2ID, text2, HideSelect ? "visibility:hidden;position:absolute;" : "")));
                panel.Controls.Add(new LiteralControl(string.Format(@"    <select name=""{0}"" id=""{0}"" {1} style='{2}'>", ClientValue2ID,
                    string.IsNullOrEmpty(OnSelect2Change) ? "" :
                                    "onchange=\"" + OnSelect2Change + "\"", HideSelect ? "visibility:hidden;position:absolute;" : "")));
                panel.Controls.Add(new LiteralControl(values2.ToString()));
                panel.Controls.Add(new LiteralControl(@"    </select>"));
            }

            panel.Controls.Add(new LiteralControl(@"  </fieldset>"));
            panel.Controls.Add(new LiteralControl(@"</form>"));

            // All the markup sits inside one plain Control, so it is added as a single child after
            // whatever the base class created.
            Controls.Add(panel);
        }

        protected override void RegisterClientScripts()
        {
            // The base registrations run first, then the slider script and the jquery-ui
            // stylesheet are added for this page.
            base.RegisterClientScripts();

            Teltera.AdHoc.Utility.RegisterResponseServerScript("jQuery.jQuerySlider");
            Teltera.AdHoc.Utility.RegisterCss(Page, "ModernStyles.jquery-ui", this);
        }

        #region OnSelect1Change Property

        private string onSelect1Change;

        public string OnSelect1Change
        {
            get
            {
                return onSelect1Change;
            }
            set
            {
                onSelect1Change = value;
            }
        }

        #endregion

        #region OnSelect2Change Property

        private string onSelect2Change;

        public string OnSelect2Change
        {
            get
            {
                return onSelect2Change;
            }
            set
            {
                onSelect2Change = value;
            }
        }

        #endregion


        /// <summary>
        /// Defaults depend on the mode. Single mode uses ID suffix "value" with label "value" and
        /// leaves Value2ID empty. Interval mode uses "value1"/"value2" with labels "from"/"to".
        /// Handlers and HideSelect start empty or false either way.
        /// </summary>
        public SliderControl(SliderControlType sliderType)
            : base()
        {
            this.sliderType = sliderType;
            value1 = string.Empty;
            value2 = string.Empty;
            valuesList = new ListItemCollection();
            value1ID = "value";
            value2ID = string.Empty;
            text1 = "value";
            text2 = string.Empty;
            if (sliderType == SliderControlType.Interval)
            {
                value1ID = "value1";
                value2ID = "value2";
                text1 = "from";
                text2 = "to";
            }
            onSelect1Change = string.Empty;
            onSelect2Change = string.Empty;
            hideSelect = false;
        }
        /// <summary>
        /// Without arguments, the control is created in single-slider mode.
        /// </summary>
        public SliderControl()
            : this(SliderControlType.Single)
        {
        }

		#endregion
	}
}
