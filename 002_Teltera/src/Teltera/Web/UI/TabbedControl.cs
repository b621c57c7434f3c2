/*
 * Composes a TabStrip with a stack of page divs, one per tab, so that only the active page is
 * displayed. CreateChildControls builds the tree and wires the strip to a client function named
 * after this control. AddTab appends a tab and its page, and ts_ActiveTabChanged toggles page
 * visibility on server-side index changes. OnPreRender emits the client function that switches
 * pages in the browser, then adds continue, preview and form design buttons to the pages before
 * the last.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;

using Teltera.AdHoc;
using License = Teltera.AdHoc.License;

namespace Teltera.Web.UI
{
	[ToolboxItem(false)]
	public class TabbedControl : WebControl, INamingContainer
	{
		private TabStrip ts = new TabStrip();
		private HtmlGenericControl multiPage = new HtmlGenericControl("div");
		private PlaceHolder scriptContent = new PlaceHolder();
		private PlaceHolder aboveTabsArea = new PlaceHolder();
		private string javaScriptOnTabChangedFunction;
		private string javaScriptOnBeforeTabChangedFunction;

		/// <summary>
		/// Internal switches that suppress the preview and continue buttons that OnPreRender adds.
		/// </summary>
		internal bool ShowPreviewLinks = true;
		internal bool ShowNextButton = true;

		public TabbedControl()
		{
		}

		public TabStrip TabStrip
		{
			get { return ts; }
		}

		public PlaceHolder AboveTabsArea
		{
			get { return aboveTabsArea; }
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			var wrap = new System.Web.UI.WebControls.Panel();
			Controls.Add(wrap);
			// The page container gets an ID derived from this control's ID. The emitted script
			// looks up its ClientID.
			multiPage.ID = ID + "_MultiPage";
			
			wrap.Controls.Add(scriptContent); 
			wrap.Controls.Add(ts);
			wrap.Controls.Add(aboveTabsArea);
			wrap.Controls.Add(new LiteralControl("<div name='showHideMeInIE6'>"));
			wrap.Controls.Add(multiPage);
			wrap.Controls.Add(new LiteralControl("</div>"));

			ts.ID = ID + "_TS";

			// Non-word characters are removed so the name matches the function that OnPreRender
			// writes. For example, ID "rpt-1" gives "tc_OnTabActivate_rpt1".
			ts.OnTabActivate = "tc_OnTabActivate_" + (ID == null ? "" : Regex.Replace(ID, @"[^\w]", ""));
			ts.ActiveTabChanged += new EventHandler(ts_ActiveTabChanged);
		}

		public SimpleTab AddTab(Control content, string tabName, string tabTitle)
		{
			EnsureChildControls();
			var tab = new SimpleTab(tabName, tabTitle, null);
			ts.Tabs.Add(tab);

			HtmlGenericControl div = new HtmlGenericControl("div");
			div.Controls.Add(content);
			multiPage.Controls.Add(div);
			
			// The new page is visible only if its position equals ActiveTabIndex. With the default
			// index 0, the first added page shows and later ones are hidden.
			if (multiPage.Controls.Count == ts.ActiveTabIndex+1)
			{
				div.Style["display"] = "block";
			}
			else
			{
				div.Style["display"] = "none";
			}

			return tab;
		}

		public void SetActiveTab(string tabName)
		{
			// Compares names case-insensitively via ToLower. A null name or no match leaves the
			// active tab unchanged. Setting ActiveTab raises ActiveTabChanged, which updates page
			// visibility.
			if (tabName != null)
			{
				tabName = tabName.ToLower();

				for (int i = 0; i < ts.Tabs.Count; i++)
				{
					var tab = ts.Tabs[i] as SimpleTab;
					if (tab != null && tab.Name.ToLower() == tabName)
					{
						ts.ActiveTab = tab;
						return;
					}
				}
			}
		}

		private void ts_ActiveTabChanged(object sender, EventArgs e)
		{
			for (int i = 0; i < multiPage.Controls.Count; i++)
			{
				if (i == ts.ActiveTabIndex)
				{
					((HtmlControl)multiPage.Controls[i]).Style["display"] = "block";
				}
				else
				{
					((HtmlControl)multiPage.Controls[i]).Style["display"] = "none";
				}
			}
		}

		public string JavaScriptOnTabChangedFunction
		{
			get { return javaScriptOnTabChangedFunction; }
			set { javaScriptOnTabChangedFunction = value; }
		}

		public string JavaScriptOnBeforeTabChangedFunction
		{
			get { return javaScriptOnBeforeTabChangedFunction; }
			set { javaScriptOnBeforeTabChangedFunction = value; }
		}
		
		protected override void OnPreRender(EventArgs e)// Contains JavaScript code that is invoked when the tab selection is changed.
		{
			base.OnPreRender(e);

			string onChangedJsFunction = javaScriptOnTabChangedFunction;
			string onBeforeChangedJsFunctin = javaScriptOnBeforeTabChangedFunction;

			// Placeholders are {0} page container ClientID, {1} code run after the switch, {2}
			// code run before it, and {3} the sanitized ID used in CreateChildControls. The before
			// and after code run only when runChangeFunctions is null or true. pause true skips
			// the display switch, and the switch also needs a truthy allTabsFilled value. The
			// before code can use continueScript to repeat the activation unpaused.
			scriptContent.Controls.Add(new System.Web.UI.LiteralControl(string.Format(@"
				<script type='text/javascript'>
					function tc_OnTabActivate_{3}(strControlName, strTabName, tabIndex, pause, runChangeFunctions)
					{{
						var continueScript = 
							""tc_OnTabActivate_{3}('"" + strControlName + ""', '"" + strTabName + ""', "" + tabIndex + "", false, false)"";
						if (runChangeFunctions == null || runChangeFunctions == true)
						{{
							{2}
						}}
						if (pause==null || pause == false)
						{{
							var tc_MultiPageID = '{0}';
							var row = document.getElementById(tc_MultiPageID);
							if (row && allTabsFilled)
							{{
								var childCount = row.children.length;
								for(var i = 0; i < childCount; i++)
								{{
									row.children[i].style['display'] = (i == tabIndex) ? 'block' : 'none';
								}}
							}}
						}}
						if (runChangeFunctions == null || runChangeFunctions == true)
						{{
							{1}
						}}
					}}
				</script>", 
				multiPage.ClientID, 
				onChangedJsFunction, 
				onBeforeChangedJsFunctin,
				(ID == null ? "" : Regex.Replace(ID, @"[^\w]", "")))));

			// With neither continue links nor the forms license, no buttons are added.
			if (!AdHocSettings.ShowContinueLinks && !License.Current.FormsAllowed)
			{
				return;
			}

			int previewLinkCount = 0;
			// The last page is skipped, so every page examined has a next tab at i + 1.
			for (int i = 0; i < (multiPage.Controls.Count - 1); i++)
			{
				var tc = multiPage.Controls[i];

				var nextTab = ts.Tabs[i + 1] as SimpleTab;

				HtmlInputButton continueLinkControl = null, topContinueControl = null;
				// Every tab here is cast to SimpleTab. The form design button appears only when
				// forms are licensed, on the page whose tab is named "Fields". Its script
				// round-trips the form_data_hidden_area value through a rich edit popup, stripping
				// editor-added br tags before storing it back.
				if (License.Current.FormsAllowed && ((SimpleTab)ts.Tabs[i]).Name == "Fields")
				{
					topContinueControl = new HtmlInputButton("button");
					topContinueControl.ID = "DesignForm";
					topContinueControl.Value = ManagedResources.Instance["DesignForm"];
					topContinueControl.Attributes["onclick"] = @"javascript:" +
						"\tvar templateData = document.getElementById('form_data_hidden_area').value;" +
						"\ttemplateData = templateData ? window.atobiz(templateData) : '';" +
						"\tRE_PopupRichEdit_ClientData(700, 300, templateData, function(content) {" +	
							"\t\tif (typeof content == 'string')" + 
								"\t\t\tcontent = content.replace(/<br\\s+data\\-mce\\-bogus[^>]*>/ig, '');" +
							"\t\tvar contentEnc = (content != null && content != '') ? window.btoaiz(content) : '';" +
							"\t\tdocument.getElementById('form_data_hidden_area').value = contentEnc;" +
						"\t});";

					topContinueControl.Attributes["style"] = "background-color:LightGray;border:1px solid DarkGray";
					topContinueControl.Attributes["class"] = "iz-button";
				}

				// The continue button is omitted on the second-to-last page as well. With four
				// pages, only pages 0 and 1 get one, each labeled with the next tab's title.
				if (AdHocSettings.ShowContinueLinks && ShowNextButton && i < (multiPage.Controls.Count - 2))
				{
					continueLinkControl = new HtmlInputButton("button");
					continueLinkControl.Value = ManagedResources.Instance["ContinueTo"] + nextTab.Title;
					continueLinkControl.Attributes["id"] = "continueBtn" + (i).ToString();
                    continueLinkControl.Attributes["onclick"] = string.Format("TabStrip_NextTab('{0}');", ts.UniqueID);
					continueLinkControl.Attributes["continueIndex"] = i.ToString();
					continueLinkControl.Attributes["style"] = "background-color:LightGray;border:1px solid DarkGray";
					continueLinkControl.Attributes["class"] = "iz-button";
				}


				HtmlInputButton previewLink = null;
                // Preview buttons jump to the last tab. They are numbered by their own counter,
                // because pages named "Data Sources" get none and their indexes would leave gaps.
                if (AdHocSettings.ShowContinueLinks && ShowPreviewLinks && ((SimpleTab)ts.Tabs[i]).Name != "Data Sources")
                {
					previewLink = new HtmlInputButton("button");
					previewLink.Attributes["previewLinkControl"] = "true";
					previewLink.Attributes["id"] = "PreviewBtn" + previewLinkCount.ToString();
                    previewLink.Attributes["name"] = ClientID + ClientIDSeparator + "Preview";

                    previewLink.Value = ManagedResources.Instance["Preview"];
					previewLink.Attributes["onclick"] = string.Format("TabStrip_ActivateTab('{0}', {1});", ts.UniqueID, ts.Tabs.Count - 1);
					previewLink.Attributes["style"] = "background-color:LightGray;border:1px solid DarkGray";
					previewLink.Attributes["class"] = "iz-button";

					
					previewLinkCount++;
				}

				// Gets an object to which the button can be directly added.
				Control parentObject = tc.Controls[0];
				// Stops at the first child that is not exactly HtmlTable or HtmlTableRow. If that
				// control is an AdHocControl, its parent is used instead, so the buttons land
				// beside it.
				while (parentObject != null)// skips the table and row.
				{
					if (parentObject.GetType()==typeof(HtmlTable))	// Skips over the table control to get to the ROW.
					{
						// Do nothing at this point.
					}
					else if (parentObject.GetType()==typeof(HtmlTableRow))
					{
						// Do nothing at this point.
					}
                    else
                    {
                        break;
                    }
					parentObject = parentObject.Controls[0];
				}
				if (parentObject != null)
				{
					if (parentObject is AdHocControl)
					{
						parentObject = parentObject.Parent;
					}
					if (topContinueControl != null)
					{
						parentObject.Controls.Add(topContinueControl);
						parentObject.Controls.Add(new LiteralControl("&nbsp;"));
					}
					if (continueLinkControl != null)
					{
						parentObject.Controls.Add(continueLinkControl);
						parentObject.Controls.Add(new LiteralControl("&nbsp;"));
					}
					if (previewLink != null)
					{
						parentObject.Controls.Add(previewLink);
					}
					// Buttons are separated by non-breaking spaces. Two line breaks follow them
					// even when no button was created.
					parentObject.Controls.Add(new LiteralControl("<br><br>"));
				}
			}
		}
	}
}
