/*
 * Server controls that lay out a toolbar as a single HTML table row and relay its items' click and
 * check events. Toolbar owns the row from construction, so items can be inserted through AddItem
 * before CreateChildControls wraps the row in a table; AddItem also subscribes to each button's
 * ButtonClick and each check box's CheckChange and re-raises them from the toolbar's own events.
 * Every item derives from ToolbarItem, which renders only its Content cell with no outer tag, so
 * the row receives bare cells. Each control calls EnsureChildControls in OnInit, and the toolbar
 * appends a full-width spacer cell in PreRender after all items are in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
    [ToolboxItem(false)]
    public class Toolbar : Control
    {
        /// <summary>
        /// Created with the toolbar rather than in CreateChildControls, so AddItem and RemoveItem
        /// can work on it at any stage.
        /// </summary>
        private HtmlGenericControl mainToolbarRow = new HtmlGenericControl("tr");
        private ToolbarItemsCollection items = new ToolbarItemsCollection();

        /// <summary>
        /// Re-attaches the collection to this toolbar on every read, as OnInit also does.
        /// </summary>
        public ToolbarItemsCollection Items
        {
            get
            {
                items.ParentToolbar = this;
                return items;
            }
        }

        public event EventHandler ButtonClick;
        public event EventHandler CheckChange;

        /// <summary>
        /// Removes the first direct child of the row whose ID equals id; if none matches, nothing
        /// changes.
        /// </summary>
        internal void RemoveItem(string id)
        {
            Control controlToRemove = null;

            foreach (Control control in mainToolbarRow.Controls)
            {
                if (control.ID == id)
                {
                    controlToRemove = control;
                    break;
                }
            }

            if (controlToRemove != null)
            {
                mainToolbarRow.Controls.Remove(controlToRemove);
            }
        }

        internal void AddItem(ToolbarItem item)
        {
            AddItem(item, -1);
        }

        /// <summary>
        /// A position of -1 appends; any other value goes to AddAt, which throws
        /// ArgumentOutOfRangeException outside 0..Count. Each call subscribes once more to the
        /// item's event, so an item added twice makes the toolbar raise its event twice per click.
        /// </summary>
        internal void AddItem(ToolbarItem item, int position)
        {
            item.Toolbar = this;

            if (position == -1)
            {
                mainToolbarRow.Controls.Add(item);
            }
            else
            {
                mainToolbarRow.Controls.AddAt(position, item);
            }

            ToolbarButton button = item as ToolbarButton;
            if (button != null)
            {
                button.ButtonClick += new EventHandler(button_ButtonClick);
            }

            ToolbarCheckBox box = item as ToolbarCheckBox;
            if (box != null)
            {
                box.CheckChange += new EventHandler(box_CheckChange);
            }
        }

        /// <summary>
        /// Wraps the already existing row in the toolbar table; the row's ID is built from this
        /// toolbar's ID, and its ClientID is published to script in OnPreRender.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            HtmlGenericControl mainTable = new HtmlGenericControl("table");
            mainTable.Attributes["class"] = "teltera-toolbar";
            mainTable.Attributes["width"] = "100%";
            mainTable.Attributes["cellpadding"] = "2";
            mainTable.Attributes["cellspacing"] = "0";
            mainTable.Attributes["border"] = "0";

            mainTable.Controls.Add(mainToolbarRow);
            mainToolbarRow.ID = "MainToolbarRowID" + ID;

            Controls.Add(mainTable);
        }

        protected override void OnInit(EventArgs e)
        {
            // Builds the table during init so the row and its items are in the control tree before
            // the later page stages run.
            items.ParentToolbar = this;
            EnsureChildControls();

            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Publishes the row's client ID in the global script variable toolbarId under the key
            // ToolbarScript.
            string script = string.Format(@"
				<script type='text/javascript' language='javascript'>
					var toolbarId = '{0}';
				</script>", mainToolbarRow.ClientID);

            Utility.RegisterClientScriptBlock(this, "ToolbarScript", script);

            Utility.RegisterResponseServerScript("Toolbar");
            // The spacer is added last, after all items, and its 100% width takes the spare space
            // so the items stay packed at the start of the row.
            HtmlTableCell spacer = new HtmlTableCell();
            spacer.Width = "100%";
            mainToolbarRow.Controls.Add(spacer);
            // Links the stylesheet at AdHocSettings.ToolbarCssUrl through a CSS @import.
            string toolbarStyle = string.Format(@"<style type='text/css'>@import url({0});</style>", AdHocSettings.ToolbarCssUrl);
            Controls.Add(new LiteralControl(toolbarStyle));

            base.OnPreRender(e);
        }

        /// <summary>
        /// Forwards item events with the item as sender, since both item types raise their events
        /// with themselves as sender, so one toolbar handler can tell which item fired.
        /// </summary>
        private void button_ButtonClick(object sender, EventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick(sender, e);
            }
        }

        private void box_CheckChange(object sender, EventArgs e)
        {
            if (CheckChange != null)
            {
                CheckChange(sender, e);
            }
        }
    }

    [ToolboxItem(false)]
    public class ToolbarButton : ToolbarItem
    {
        /// <summary>
        /// Hover script: on a cell without a contentdisabled attribute it swaps 1px padding for a
        /// 1px border and back, so the outline appears without changing the cell's size.
        /// </summary>
        const string clientScript = @"
			<script type='text/javascript'>
				function TBB_MouseOver(obj)
				{
					if(obj.getAttribute('contentdisabled')==null)
					{
						obj.style['border'] = '1px solid blue';
						obj.style['padding'] = '0px';
					}
				}
				function TBB_MouseOut(obj)
				{
					if(obj.getAttribute('contentdisabled')==null)
					{
						obj.style['border'] = 'none';
						obj.style['padding'] = '1px';
					}
				}
			</script>";

        private HtmlTableCell titleCell = new HtmlTableCell();
        /// <summary>
        /// The anchors are created with the button so Text and AutoPostback can update them before
        /// CreateChildControls runs.
        /// </summary>
        internal HtmlAnchor titleAnchor = new HtmlAnchor();
        private HtmlTableCell imageCell = new HtmlTableCell();
        internal HtmlAnchor imageAnchor = new HtmlAnchor();
        private HtmlImage image;
        private string text;
        private string toolTip;
        private string imageName;
        private string imageUrl;
        private string hRef;
        private string target;
        private bool autoPostback = true;
        private string buttonWidth;

        /// <summary>
        /// Set by RaisePostBackEvent before the click is raised.
        /// </summary>
        internal bool ButtonClicked;

        public event EventHandler ButtonClick;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (titleAnchor != null)
                {
                    titleAnchor.InnerText = text;
                }
            }
        }
        public string ToolTip
        {
            get { return toolTip; }
            set { toolTip = value; }
        }
        public string ImageName
        {
            get { return imageName; }
            set { imageName = value; }
        }
        public string ImageUrl
        {
            get { return imageUrl; }
            set { imageUrl = value; }
        }
        public string HRef
        {
            // Falls back to the onclick attribute set on the button itself when no HRef was given.
            get { return hRef ?? Attributes["onclick"]; }
            set { hRef = value; }
        }
        public string Target
        {
            get { return target; }
            set { target = value; }
        }
        public bool AutoPostback
        {
            get { return autoPostback; }
            set
            {
                // Only turning autopostback off detaches the server click handlers; turning it
                // back on does not reattach them, because they are attached only in
                // CreateChildControls.
                if (autoPostback && !value)
                {
                    imageAnchor.ServerClick -= new EventHandler(button_ServerClick);
                    titleAnchor.ServerClick -= new EventHandler(button_ServerClick);
                }
                autoPostback = value;
            }
        }

        public string ButtonWidth
        {
            get { return buttonWidth; }
            set { buttonWidth = value; }
        }

        /// <summary>
        /// Defaults: no text, autopostback on, no HRef.
        /// </summary>
        public ToolbarButton() : this(null) { }
        public ToolbarButton(string text) : this(text, true) { }
        public ToolbarButton(string text, bool autoPostback) : this(text, autoPostback, null) { }
        public ToolbarButton(string text, bool autoPostback, string hRef)
        {
            this.text = text;
            this.autoPostback = autoPostback;
            this.hRef = hRef;
        }

        /// <summary>
        /// Builds a one-row table inside Content: an image cell that is always present, and a title
        /// cell only when Text is non-empty. The image is created here but added to its anchor in
        /// OnPreRender, and only when an image name or URL is set.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            if (AutoPostback)
            {
                imageAnchor.ServerClick += new EventHandler(button_ServerClick);
                titleAnchor.ServerClick += new EventHandler(button_ServerClick);
            }

            // The starting padding and missing border match the state TBB_MouseOut restores.
            Content.Attributes["class"] = "teltera-toolbar";
            Content.Attributes["onmouseover"] = "TBB_MouseOver(this)";
            Content.Attributes["onmouseout"] = "TBB_MouseOut(this)";
            Content.Style["padding"] = "1px";
            Content.Style["border"] = "none";

            Utility.RegisterClientScriptBlock(this, "ToolbarButtonScript", clientScript);

            HtmlTable table = new HtmlTable();
            if (ButtonWidth != null)
            {
                table.Width = ButtonWidth;
            }
            Content.Controls.Add(table);
            table.CellPadding = 1;
            table.CellSpacing = 0;
            table.Border = 0;
            table.Style["margin-right"] = "4px";
            table.Style["margin-left"] = "4px";

            HtmlTableRow trow = new HtmlTableRow();
            table.Rows.Add(trow);

            trow.Cells.Add(imageCell);
            imageCell.Controls.Add(imageAnchor);
            image = new HtmlImage();
            imageAnchor.Title = ToolTip;
            image.Border = 0;
            image.Width = 16;
            image.Height = 16;

            image.Style.Add("max-width", "none");

            imageAnchor.ID = ID + "_ImageAnchor";

            if (Text != null && Text != "")
            {
                trow.Cells.Add(titleCell);
                titleCell.NoWrap = true;
                titleCell.Controls.Add(titleAnchor);
                titleAnchor.Attributes["class"] = "teltera-toolbar";
                titleAnchor.InnerText = Text;
                titleAnchor.Title = ToolTip;
                titleAnchor.ID = ID + "_TitleAnchor";
            }
        }

        /// <summary>
        /// Renders the usual markup into a buffer and passes it through
        /// HtmlToolkit.FixPathsAfterMvc before writing it to the page.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            var writerString = new StringBuilder();

            using (StringWriter sWriter = new StringWriter(writerString))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(sWriter))
                {
                    base.Render(htmlWriter);
                }
            }

            var currentRender = writerString.ToString();

            writer.Write(HtmlToolkit.FixPathsAfterMvc(currentRender));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // With autopostback, HRef becomes the anchors' onclick script, with a javascript:
            // prefix removed, so javascript:save() becomes save(); without autopostback, HRef and
            // Target make an ordinary link.
            if (AutoPostback)
            {
                string script = HRef;
                if (script != null && script.StartsWith("javascript:"))
                {
                    script = script.Substring(11, script.Length - 11);
                }
                titleAnchor.Attributes["onclick"] = script;
                imageAnchor.Attributes["onclick"] = script;
            }
            else
            {
                titleAnchor.HRef = HRef;
                titleAnchor.Target = target;
                imageAnchor.HRef = HRef;
                imageAnchor.Target = target;
            }
            // Both anchors carry the button's ID for client-side code.
            titleAnchor.Attributes["buttonId"] = ID;
            imageAnchor.Attributes["buttonId"] = ID;

            if (ImageName != null || ImageUrl != null)
            {
                imageAnchor.Controls.Add(image);

                string url = "";
                // ImageUrl wins over ImageName; a name is appended as the image parameter to the
                // resources provider URL.
                if (ImageUrl != null)
                {
                    url = ImageUrl;
                }
                else
                {
                    url = string.Format(@"{0}image={1}", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter, ImageName);
                }

                image.Src = GetImageUrl(url);
                // These disabled markers are set only inside this branch, so they apply only to
                // buttons that have an image.
                if (!Enabled)
                {
                    imageAnchor.Attributes["canactivateonclient"] = "0";
                    titleAnchor.Attributes["canactivateonclient"] = "0";
                }
                if (!Enabled)
                {
                    imageAnchor.Disabled = true;
                    titleAnchor.Disabled = true;

                    // Clearing HRef leaves the disabled anchors without a link target.
                    imageAnchor.HRef = null;
                    titleAnchor.HRef = null;

                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            EnsureChildControls();

            base.OnInit(e);
        }

        private void button_ServerClick(object sender, EventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick(this, e);
            }
        }

        /// <summary>
        /// For a disabled button, inserts -disabled before the last four characters, so save.png
        /// becomes save-disabled.png; the URL must be at least four characters long.
        /// </summary>
        private string GetImageUrl(string sourceUrl)
        {

            if (!Enabled)
            {
                return sourceUrl.Substring(0, sourceUrl.Length - 4) + "-disabled" + sourceUrl.Substring(sourceUrl.Length - 4);
            }
            else
            {
                return sourceUrl;
            }
        }

        /// <summary>
        /// Marks the button as clicked and raises ButtonClick the same way a server click does.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            ButtonClicked = true;
            button_ServerClick(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Check box item with a caption cell; its inner CheckBox is created in CreateChildControls,
    /// and Checked reads from it once it exists.
    /// </summary>
    [ToolboxItem(false)]
    public class ToolbarCheckBox : ToolbarItem
    {
        private HtmlTableCell titleCell = new HtmlTableCell();
        private HtmlTableCell boxCell = new HtmlTableCell();
        private string text;
        private string tooltip;
        private bool autoPostback = true;
        private bool _checked = true;
        private System.Web.UI.WebControls.CheckBox box;

        public event EventHandler CheckChange;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        public string ToolTip
        {
            get { return tooltip; }
            set { tooltip = value; }
        }
        public bool AutoPostback
        {
            get { return autoPostback; }
            set
            {
                autoPostback = value;

            }
        }
        public bool Checked
        {
            // Before the box exists the value lives in _checked; afterwards the box, which
            // receives the posted state, is the source.
            get { return box != null ? box.Checked : _checked; }
            set
            {
                _checked = value;
                if (box != null)
                {
                    box.Checked = value;
                }
            }
        }

        /// <summary>
        /// Checked is set before the box exists, so the value lands in _checked and is copied into
        /// the box in CreateChildControls.
        /// </summary>
        public ToolbarCheckBox(string text, bool _checked, bool autoPostback)
        {
            this.Text = text;
            this.Checked = _checked;
            this.AutoPostback = autoPostback;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Content.Attributes["class"] = "teltera-toolbar";
            Content.Style["padding"] = "1px";
            Content.Style["border"] = "none";

            HtmlTable table = new HtmlTable();
            Content.Controls.Add(table);
            table.CellPadding = 1;
            table.CellSpacing = 0;
            table.Border = 0;

            HtmlTableRow trow = new HtmlTableRow();
            table.Rows.Add(trow);

            trow.Cells.Add(boxCell);
            boxCell.Attributes["class"] = "teltera-toolbar";

            box = new System.Web.UI.WebControls.CheckBox();
            // AutoPostback is read only here; changing it after the children are built affects
            // neither the box nor its handler.
            box.AutoPostBack = AutoPostback;
            if (AutoPostback)
            {
                box.CheckedChanged += new System.EventHandler(box_CheckedChanged);
            }
            box.Checked = _checked;
            boxCell.Controls.Add(box);

            trow.Cells.Add(titleCell);
            titleCell.Attributes["class"] = "teltera-toolbar";
            titleCell.NoWrap = true;
            titleCell.InnerText = Text;
            titleCell.Attributes["title"] = ToolTip;
        }

        protected override void OnInit(EventArgs e)
        {
            EnsureChildControls();

            base.OnInit(e);
        }

        /// <summary>
        /// Re-raised with this item as sender, which the toolbar then passes on.
        /// </summary>
        private void box_CheckedChanged(object sender, EventArgs e)
        {
            if (CheckChange != null)
            {
                CheckChange(this, e);
            }
        }
    }

    /// <summary>
    /// Base of every toolbar entry: the item renders only its Content cell, because the begin and
    /// end tag overrides write nothing, so it fits straight into the toolbar row.
    /// </summary>
    public class ToolbarItem : System.Web.UI.WebControls.WebControl
    {
        protected internal HtmlTableCell Content = new HtmlTableCell();
        private Toolbar toolbar;

        public Toolbar Toolbar
        {
            get { return toolbar; }
            set { toolbar = value; }
        }

        public ToolbarItem() { }

        public override void RenderBeginTag(HtmlTextWriter writer) { }
        public override void RenderEndTag(HtmlTextWriter writer) { }

        /// <summary>
        /// Hides the WebControl ClientID and returns the cell's, the element that actually appears
        /// on the page.
        /// </summary>
        public string ClientID
        {
            get { return Content.ClientID; }
        }

        protected override void CreateChildControls()
        {
            // Content's ID is the item's ID plus _Content, so each cell's ID follows from its
            // item.
            Content.ID = ID + "_Content";
            Controls.Add(Content);
        }

        protected override void OnInit(EventArgs e)
        {
            EnsureChildControls();

            base.OnInit(e);
        }
    }

    /// <summary>
    /// Renders a single cell holding a vertical bar, styled with the separator class.
    /// </summary>
    [ToolboxItem(false)]
    public class ToolbarSeparator : ToolbarItem
    {
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Content.Attributes["class"] = "teltera-separator";
            Content.Controls.Add(new LiteralControl("|"));
        }

        protected override void OnInit(EventArgs e)
        {
            EnsureChildControls();

            base.OnInit(e);
        }
    }
}
