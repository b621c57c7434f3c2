/*
 * Web Forms panel that renders its children inside a table as a header, a help block, a content
 * block and a footer; clicking the header toggles the content block in the browser. AddedControl
 * and RemovedControl track at most one CollapsiblePanelHeader, CollapsiblePanelHelp and
 * CollapsiblePanelFooter child. Every other child is rendered in the content block, including the
 * ShowHideCodeUtility added in CreateChildControls. OnInit must run first because it builds the
 * element ids used by RenderHelp, RenderContent and the header click handler. ShowHideCodeUtility
 * writes the toggling script once per request, however many panels the page has.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls.Design;

namespace Teltera.Controls
{
    [ToolboxItem(false)]
    [ToolboxData("<{0}:CollapsiblePanel runat=server>Collapsible Panel</{0}:CollapsiblePanel>")]
    [Designer(typeof(CollapsiblePanelDesigner))]
    public class CollapsiblePanel : Panel
    {
        /// <summary>
        /// Defaults: collapsible, content shown, help hidden, and five-pixel inner and outer
        /// padding.
        /// </summary>
        bool                    collapsible = true;
        bool                    contentVisible = true;
        string                  headerText = "Panel Header";
        string                  footerText = "";
        string                  helpText = "";
        bool                    helpVisible = false;
        Unit                    innerPadding = Unit.Pixel(5);
        Unit                    outerPadding = Unit.Pixel(5);

        /// <summary>
        /// Set by AddedControl when a part of that type is added and cleared by RemovedControl.
        /// While a field is null, the matching text property is rendered instead.
        /// </summary>
        CollapsiblePanelHeader  header;
        CollapsiblePanelHelp    help;
        CollapsiblePanelFooter  footer;

        /// <summary>
        /// Built in OnInit from UniqueID and null until OnInit runs.
        /// </summary>
        string                  contentPartId;
        string                  helpPartId;
        string                  editorPartId;

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(true)]
        public virtual bool Collapsible
        {
            get { return collapsible; }
            set { collapsible = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(true)]
        public virtual bool ContentVisible
        {
            get { return contentVisible; }
            set { contentVisible = value; }
        }
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(false)]
        public virtual bool HelpVisible
        {
            get { return helpVisible; }
            set { helpVisible = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("Panel Header")]
        public virtual string HeaderText
        {
            get { return headerText; }
            set { headerText = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public virtual string FooterText
        {
            get { return footerText; }
            set { footerText = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public virtual string HelpText
        {
            get { return helpText; }
            set { helpText = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        public virtual Unit InnerPadding
        {
            get { return innerPadding; }
            set { innerPadding = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        public virtual Unit OuterPadding
        {
            get { return outerPadding; }
            set { outerPadding = value; }
        }

        protected internal CollapsiblePanelHeader Header
        {
            get { return header; }
        }

        public CollapsiblePanelHelp Help
        {
            get { return help; }
        }

        protected internal CollapsiblePanelFooter Footer
        {
            get { return footer; }
        }

        protected string ContentPartID
        {
            get { return contentPartId; }
        }

        protected string HelpPartID
        {
            get { return helpPartId; }
        }

        protected string EditorPartID
        {
            get { return editorPartId; }
        }

        public System.Web.UI.Control HelpControl;

        /// <summary>
        /// The Height override ignores the value it is given, so this assignment and any later one
        /// leave Height as an empty Unit.
        /// </summary>
        public CollapsiblePanel() { Height = new Unit(""); }

        protected override void OnInit(EventArgs e)
        {
            // For a UniqueID of p1, the content id is p1__Content__Part__, the same text the
            // header's onclick passes to ShowOrHide.
            contentPartId = this.UniqueID + "__Content__Part__";
            helpPartId = this.UniqueID + "__Help__Part__";
            editorPartId = this.UniqueID + "__Editor__Part__";
            // EnsureChildControls runs CreateChildControls now, before base.OnInit, so the script
            // utility is in Controls by the end of Init.
            this.EnsureChildControls();

            base.OnInit(e);
        }

        protected override void AddedControl(Control control, int index)
        {
            // The base call runs first. A second header, help or footer then throws
            // InvalidOperationException with a message from ManagedResources.
            base.AddedControl(control, index);

            if (control is CollapsiblePanelHeader)
            {
                if (header != null)
                    throw new InvalidOperationException(ManagedResources.Instance["OnlyOneCollapsiblePanelHeaderCanBeAddedToTheCollapsiblePanel"]);
                header = control as CollapsiblePanelHeader;
            }

            if (control is CollapsiblePanelHelp)
            {
                if (help != null)
                    throw new InvalidOperationException(ManagedResources.Instance["OnlyOneCollapsiblePanelHelpCanBeAddedToTheCollapsiblePanel"]);
                help = control as CollapsiblePanelHelp;
            }
            else if (control is CollapsiblePanelFooter)
            {
                if (footer != null)
                    throw new InvalidOperationException(ManagedResources.Instance["OnlyOneCollapsiblePanelFooterCanBeAddedToTheCollapsiblePanel"]);
                footer = control as CollapsiblePanelFooter;
            }
        }

        protected override void RemovedControl(Control control)
        {
            // Clearing the matching reference lets a new part of that type be added afterwards and
            // keeps the render methods from using a removed control.
            base.RemovedControl(control);
            if (control != null)
            {
                if (control == header)
                {
                    header = null;
                }
                else if (control == help)
                {
                    help = null;
                }
                else if (control == footer)
                {
                    footer = null;
                }
            }
        }

        protected override void RenderChildren(HtmlTextWriter writer)
        {
            if (HasControls())
            {
                // In design mode the children are rendered one after another, with no table,
                // header or script.
                if (Site != null && Site.DesignMode)
                {
                    foreach (Control child in Controls)
                    {
                        child.RenderControl(writer);
                    }
                }
                else
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Width, "90%");
                    writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
                    writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                    writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
                    // Unit.ToString gives CSS text; for example, the default Unit.Pixel(5) becomes
                    // 5px.
                    writer.AddStyleAttribute("padding", OuterPadding.ToString());
                    writer.RenderBeginTag(HtmlTextWriterTag.Table);

                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);

                    // The sections are written in this order inside the single cell of the outer
                    // table.
                    RenderHeader(writer);
                    RenderHelp(writer);
                    RenderContent(writer);
                    RenderFooter(writer);
                    writer.RenderEndTag();
                    writer.RenderEndTag();

                    writer.RenderEndTag();
                }
            }
        }

        protected virtual void RenderHeader(HtmlTextWriter writer)
        {
            // AddAttribute calls queue attributes for the next RenderBeginTag, so they must come
            // before the tag they belong to.
            writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
            writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");

            // The click handler is attached only when Collapsible is true and not in design mode.
            // It toggles the element whose id is ContentPartID.
            if (collapsible)
            {
                if (Site == null || !Site.DesignMode)
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "window.__Teltera.ShowOrHide('" + ContentPartID + "')");
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            // The narrow first cell holds a literal marker, and the wide second cell holds the
            // header.
            writer.Write("> ");
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            // A header child takes precedence over HeaderText, which is HTML-encoded when used.
            if (header != null)
                header.RenderControl(writer);
            else
                HttpUtility.HtmlEncode(headerText, writer);
            writer.RenderEndTag();

            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        protected virtual void RenderHelp(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, HelpPartID);
            // Help starts hidden through display:none unless HelpVisible is true.
            if (!helpVisible)
            {
                writer.AddStyleAttribute("display", "none");
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // Unlike header and footer text, HelpText is written without encoding, so any markup
            // in it reaches the page as HTML.
            if (help != null)
                help.RenderControl(writer);
            else
                writer.Write(helpText);

            writer.RenderEndTag();
        }

        protected virtual void RenderContent(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ContentPartID);
            // With ContentVisible false the block starts hidden, and clicking the header can show
            // it.
            if (!ContentVisible)
            {
                writer.AddStyleAttribute("display", "none");
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            foreach (Control child in Controls)
            {
                // Parts are skipped because they render in their own sections. ShowHideCodeUtility
                // is rendered here and emits the script.
                if (child != header && child != help && child != footer)
                {
                    child.RenderControl(writer);
                }
            }

            writer.RenderEndTag();
        }

        protected virtual void RenderFooter(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // Footer text is HTML-encoded, and the div is written even when there is no footer
            // child and the text is empty.
            if (footer != null)
                footer.RenderControl(writer);
            else
                HttpUtility.HtmlEncode(footerText, writer);

            writer.RenderEndTag();
        }

        protected override void CreateChildControls()
        {
            // Adds the script utility as a child, so it renders within the content block.
            this.Controls.Add(new ShowHideCodeUtility());
            base.CreateChildControls();
        }

        public override Unit Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                // The setter drops the value it is given and always stores an empty Unit, so the
                // panel never gets a fixed height.
                base.Height = new Unit("");
            }
        }
    }

    [Designer(typeof(CollapsiblePanelPartDesigner))]
    [ToolboxData("<{0}:CollapsiblePanelFooter runat=server>Header</{0}:CollapsiblePanelFooter>")]
    public abstract class CollapsiblePanelPart : Panel
    {
        public override Unit Width
        {
            get
            {
                return base.Width;
            }
            // The Width on every part is forced to 100% in the same way, whatever value is
            // assigned.
            set
            {
                base.Width = new Unit("100%");
            }
        }

        public CollapsiblePanelPart() { Width = new Unit("100%"); }
    }

    /// <summary>
    /// Header, help and footer differ only in type; CollapsiblePanel.AddedControl tells them apart
    /// by type.
    /// </summary>
    [ToolboxItem(false)]
    [ToolboxData("<{0}:CollapsiblePanelFooter runat=server>Footer</{0}:CollapsiblePanelFooter>")]
    public class CollapsiblePanelFooter : CollapsiblePanelPart { }

    [ToolboxItem(false)]
    [ToolboxData("<{0}:CollapsiblePanelHeader runat=server>Header</{0}:CollapsiblePanelHeader>")]
    public class CollapsiblePanelHeader : CollapsiblePanelPart { }

    [ToolboxItem(false)]
    [ToolboxData("<{0}:CollapsiblePanelHelp runat=server><b>Help Area.</b><br>Type some help information here.</{0}:CollapsiblePanelHelp>")]
    public class CollapsiblePanelHelp : CollapsiblePanelPart { }

    /// <summary>
    /// Renders nothing into its writer. Instead it writes the toggle script straight to
    /// HttpContext.Current.Response at most once per request, using the Teltera__ShowHideCodeAdded
    /// value kept through RequestToolkit as the marker.
    /// </summary>
    internal class ShowHideCodeUtility : Control
    {
        /// <summary>
        /// Creates window.__Teltera only if it is absent, then defines ShowOrHide. ShowOrHide looks
        /// up the element by id in document.all, or among all elements from getElementsByTagName,
        /// and switches its display between none and block.
        /// </summary>
        static string jsCode = @"
<script type='text/javascript' language='JavaScript'><!-- 
if (window.__Teltera == null)
  window.__Teltera = new Object();
window.__Teltera.ShowOrHide = function(objName)
{
var dAll, obj;

if (document.all)
    dAll = 'document.all';
else
    dAll = 'document.getElementsByTagName(""*"")';

obj = eval(dAll+'[""'+objName+'""].style');
if (obj.display!='none')
    obj.display = 'none';
else
    obj.display = 'block';
}
//--></SCRIPT>";
    
        protected override void Render(HtmlTextWriter writer)
        {
            if (Site != null && Site.DesignMode) return;
            HttpContext context = HttpContext.Current;
            // The flag reads back false for the first panel of a request, and storing true stops
            // later panels from writing the script again.
            if (!RequestToolkit.PickExistingOrDefault<bool>("Teltera__ShowHideCodeAdded", context))
            {
                HttpContext.Current.Response.Write(jsCode);
                RequestToolkit.Store("Teltera__ShowHideCodeAdded", true, context);
            }
        }

        public ShowHideCodeUtility()
        {
        }
    }
}
