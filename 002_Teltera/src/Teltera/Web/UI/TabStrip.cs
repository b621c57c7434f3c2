/*
 * Renders a row of tabs as HTML and tracks which one is active across requests. The active index
 * lives in ViewState. OnPreRender builds the markup from string templates into a LiteralControl
 * child, and Render writes a hidden field ahead of it that holds the active tab's ClientID. On
 * postback, TrySetActiveTabByFormData maps the posted ClientID back to an index; it is reached
 * from OnPreRender and from LoadPostData. Index changes raise ActiveTabChanged through the
 * control's Events list.
 */
using System;
using System.Web;
using System.Web.UI;

using Teltera.AdHoc;

using System.ComponentModel;

namespace Teltera.Web.UI
{
	/// <summary>
	/// A tab strip.
	/// </summary>
	[ToolboxItem(false)]
	public class TabStrip : Control, IPostBackDataHandler
	{
		private TabCollection tabCollection;

		#region EventHandling

		/// <summary>
		/// Static key under which ActiveTabChanged handlers are stored in Events.
		/// </summary>
		private static readonly object ActiveTabChangedEvent = new object();

		[Category("Action"),
		Description("Raised when the active tab is changed.")]
		public event EventHandler ActiveTabChanged
		{
			add { Events.AddHandler(ActiveTabChangedEvent, value); }
			remove { Events.RemoveHandler(ActiveTabChangedEvent, value); }
		}

		#endregion

		public TabStrip()
		{
			tabCollection = new TabCollection(this);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual TabCollection Tabs
		{
			get { return tabCollection; }
		}

		[Browsable(true)]
		[Description("The name of the javascript method that will be called when the tab is activated.")]
		[Category("Behaviour")]
		public virtual string OnTabActivate
		{
			get { return (string)ViewState["OnTabActivateJsHandler"]; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				ViewState["OnTabActivateJsHandler"] = value;
			}
		}

		[Browsable(true)]
		[Description("The index of the active tab.")]
		[Category("Appearance")]
		public virtual int ActiveTabIndex
		{
			// Defaults to 0 when nothing is stored in ViewState.
			get
			{
				object obj = ViewState["ActiveTabIndex"];
				if (obj == null)
					return 0;
				else
					return (int)obj;
			}
			set
			{
				// Negative values throw. Values past the end are stored but make ActiveTab return
				// null. Every assignment raises ActiveTabChanged, even when the index is
				// unchanged.
				if (value < 0)
					throw new ArgumentOutOfRangeException();
				ViewState["ActiveTabIndex"] = value;
				OnActiveTabChanged(EventArgs.Empty);
			}
		}

		[Browsable(false)]
		public virtual Tab ActiveTab
		{
			get
			{
				int i = this.ActiveTabIndex;
				if (i > -1 && i < this.Tabs.Count)
					return this.tabCollection[i];
				else
					return null;
			}
			set
			{
				// Only a tab contained in Tabs is accepted, because IndexOf gives -1 for any
				// other.
				int i = this.Tabs.IndexOf(value);
				if (i < 0)
					throw new ArgumentException(ManagedResources.Instance["TheSpecifiedTabDoesNotBelongsToTheCurrentTabStripInstance"]);
				this.ActiveTabIndex = i;

				OnActiveTabChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the tabs CSS class
		/// </summary>
		private string tabsCss = null;
		public string TabsCss
		{
			// A null field falls back to the global AdHocSettings.TabsCss.
			get { return tabsCss ?? AdHocSettings.TabsCss; }
			set { tabsCss = value; }
		}

		[Browsable(false)]
		public TabCollection Items
		{
			get { return tabCollection; }
		}

		private const string TabStripBeginTemplate = "\n<div class=\"TabStrip\">\n  <table cellpadding=0 cellspacing=0 border=0>\n    <tr id={0} name={0}>";
		private const string TabStripEndTemplate = "\n    </tr>\n  </table>\n</div>";
		/// <summary>
		/// {0} is the client id and {1} the form field name; {2} is the active tab's ClientID,
		/// which the server reads back.
		/// </summary>
		private const string HiddenFieldTemplate = "\n<input id=\"{0}\" name=\"{1}\" type=\"hidden\" value=\"{2}\" autocomplete=\"off\" >";
		private const string TabActivateScriptTemplate = "\n<script type=\"text/javascript\"> jq$(function() {{{0}\n  TabStrip_Activate(\"{1}\", {2})\n}});</script>";
		
		private const string RegisterOnTabActivateMethodTemplate = "\n  TabStrip_RegisterOnTabActivate(\"{0}\", {1})";

		/// <summary>
		/// Placeholders are {0} strip UniqueID, {1} tab ClientID, {2} tab index, {3} icon markup,
		/// {4} encoded title, {5} extra attributes, {6} a boolean for the toggle call, and {7}
		/// script that runs after the toggle.
		/// </summary>
		private const string SimpleTabTemplate = @"
      <td id='{1}'
          onmouseover=""TabStrip_OnMouseOver('{0}', this)""
          onmouseout=""TabStrip_OnMouseOut('{0}', this)""
          onclick=""TabStrip_ToggleTab('{0}', '{1}', {2}, true, {6});{7}""
          {5}
      ><table cellpadding=0 cellspacing=0 class=""InactiveTab""><tr>
         <td class=""LeftPart""><div></div></td>
         <td class=""MiddlePart"" nowrap>{3} {4}</td>
         <td class=""RightPart""><div></div></td>
       </tr></table></td>";

		/// <summary>
		/// Same layout, but the click shows a wait cursor, toggles the tab and then runs {5}, a
		/// postback reference. None of this happens while the tab's table has the DisabledTab
		/// class.
		/// </summary>
		private const string SimpleTabPostbackTemplate = @"
      <td id='{1}'
          onclick=""if(document.getElementById('{1}').firstChild.className!='DisabledTab') {{ TabStrip_WaitCursor(document.body);TabStrip_ToggleTab('{0}', '{1}', {2}, false, false); {5};}}""
      ><table cellpadding=0 cellspacing=0 class=""InactiveTab""><tr>
         <td class=""LeftPart""><div></div></td>
         <td class=""MiddlePart"" nowrap>{3} {4}</td>
         <td class=""RightPart""><div></div></td>
       </tr></table></td>";

		private const string DisabledSimpleTabTemplate = @"
      <td id='{0}'><table cellpadding=0 cellspacing=0 class=""DisabledTab""><tr>
         <td class=""LeftPart""><div></div></td>
         <td class=""MiddlePart"" nowrap>{1} {2}</td>
         <td class=""RightPart""><div></div></td>
       </tr></table></td>";

		private const string TabSeparatorTemplate = @"
      <td><div class=""TabSeparator""></div></td>";

		/// <summary>
		/// Builds the whole strip as one HTML string, with one cell for each SimpleTab or
		/// TabSeparator. Other Tab types produce no cell.
		/// </summary>
		private string CreateTabStripControl(TabCollection tabs)
		{
			HttpServerUtility server = HttpContext.Current.Server;
			System.Text.StringBuilder output = new System.Text.StringBuilder();
			int numberOfTabs = tabs.Count;

			// On a render with no stored state, a numeric lastClickedTab request value restores
			// the index. A non-numeric value such as "abc" becomes -1 and is ignored, as is any
			// negative value.
			if (ViewState["ActiveTabIndex"] == null && !string.IsNullOrEmpty(HttpContext.Current.Request.Params["lastClickedTab"]))
			{
				int lastClickedTab;
				try
				{
					lastClickedTab = Convert.ToInt32(HttpContext.Current.Request.Params["lastClickedTab"]);
				}
				catch
				{
					lastClickedTab = -1;
				}
				if (lastClickedTab >= 0)
				{
					ActiveTabIndex = lastClickedTab;
				}
			}

			output.AppendLine("<input type=\"hidden\" id=\"lastClickedTab\" name=\"lastClickedTab\" value=\"" + ActiveTabIndex.ToString() + "\" />");

			// Starting the tabstrip
			output.AppendFormat(TabStripBeginTemplate, UniqueID + "_Row");
			
			// Creating tabs
			for (int i = 0; i < numberOfTabs; i++)
			{
				Tab tab = tabs[i];
				if (tab is SimpleTab)
				{
					SimpleTab simpleTab = (SimpleTab)tab;
					string iconUrl = simpleTab.IconUrl;
					// Disabled wins over AutoPostBack, and the disabled template has no handlers.
					// Titles are HTML-encoded.
					if (simpleTab.Disabled)
					{
						output.AppendFormat(
							DisabledSimpleTabTemplate,
							tab.ClientID, 
							iconUrl == null ? "" : ("<img src=\"" + iconUrl + "\">"),
							server.HtmlEncode(simpleTab.Title));
					}
					else if (simpleTab.AutoPostBack)
					{
						output.AppendFormat(
							SimpleTabPostbackTemplate,
							UniqueID,
							tab.ClientID, 
							i,
							iconUrl == null ? "" : ("<img src=\"" + iconUrl + "\">"),
							server.HtmlEncode(simpleTab.Title),
							Utility.GetPostBackEventReference(this, ""));
					}
					else
					{
						output.AppendFormat(
							SimpleTabTemplate,
							UniqueID,
							tab.ClientID, 
							i,
							iconUrl == null ? "" : ("<img src=\"" + iconUrl + "\">"),
							server.HtmlEncode(simpleTab.Title),
							"",
							i == numberOfTabs ? "true" : "false",
							simpleTab.AdditionalOnClickScript == null ? "" : simpleTab.AdditionalOnClickScript);
					}
				}
				else if (tab is TabSeparator)
				{
					output.Append(TabSeparatorTemplate);
				}
			}
			
			// Ending the tabstrip
			output.Append(TabStripEndTemplate);

			// TabActivateScript
			
			output.AppendFormat(TabActivateScriptTemplate,
				string.Format(RegisterOnTabActivateMethodTemplate, UniqueID, OnTabActivate),
				UniqueID,
				Tabs.IndexOf(ActiveTab));


			// The returned string ends with script that runs on document ready via jq$. It
			// registers the OnTabActivate handler for this strip and then activates the tab at
			// ActiveTab's position.
			return output.ToString();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The hidden field is named after UniqueID, the key that TrySetActiveTabByFormData
			// reads from the request. With no active tab, nothing is written.
			if (ActiveTab != null)
			{
				writer.Write(string.Format(HiddenFieldTemplate, ClientID, UniqueID, ActiveTab.ClientID));
			}

			base.Render(writer);
		}

		/// <summary>
		/// Reports a change when the posted ClientID is non-empty and differs from the current one,
		/// then selects the first tab with that ClientID. It returns true even when no tab matches,
		/// and the index is then left as it was.
		/// </summary>
		internal bool TrySetActiveTabByFormData()
		{
			string postDataValue = Page.Request.Params[UniqueID];
			string activeClientID = ActiveTab.ClientID;
			bool activeTabHadChanged = postDataValue != null && postDataValue.Length > 0 && activeClientID != postDataValue;
			if (activeTabHadChanged)
			{
				for (int i=0, ln=Tabs.Count; i < ln; i++)
				{
					if (Tabs[i].ClientID == postDataValue)
					{
						ActiveTabIndex = i;
						break;
					}
				}
			}
			return activeTabHadChanged;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			Utility.RegisterResponseServerScript("TabStrip");

			Utility.RegisterStyle(this, "TabsCss", TabsCss);

			// The markup reflects the index at this point. The posted-data check below may still
			// change ActiveTabIndex, which then affects Render's hidden field.
			Controls.Add(new LiteralControl(CreateTabStripControl(tabCollection)));

			if (Utility.PageIsPostBack(Page))
			{
				TrySetActiveTabByFormData();
			}
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
		{
			return TrySetActiveTabByFormData();
		}

		/// <summary>
		/// ASP.NET calls this only after LoadPostData has returned true.
		/// </summary>
		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
			OnActiveTabChanged(EventArgs.Empty);
		}

		protected virtual void OnActiveTabChanged(EventArgs e)
		{
			if (Events != null)
			{
				EventHandler handler = (EventHandler)Events[ActiveTabChangedEvent];
				if (handler != null)
					handler(this, e);
			}
		}
	}
}
