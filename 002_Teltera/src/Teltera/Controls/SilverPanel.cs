/*
 * Renders a collapsible panel as HTML tables with a silver header bar, an arrow image and optional
 * show/hide, edit and help cells, and defines content generators and an HTTP handler that serve
 * cached bytes as file downloads. SilverPanel registers a client toggle function in OnInit and
 * adds a SwapImageCodeUtility child in CreateChildControls. That child writes the script that
 * flips an element's display and swaps the arrow image whose id is the content part's id plus
 * "Img". The header, help and content overrides share one rule: the content starts hidden when
 * ShowContentOnHelpClick is set or ContentVisible is false, and the arrow and link text follow the
 * same test. FileSender.Add caches a generator under a prefixed id for 30 minutes, and
 * ProcessRequest later looks it up by the request's ID parameter and writes its bytes.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Design;
using Teltera.AdHoc;
using System.ComponentModel.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;

namespace Teltera.Controls
{
	/// <summary>
	/// The show/hide and edit link ids are null until OnInit runs, and RenderHeader writes them
	/// into every click handler, so OnInit must run before rendering.
	/// </summary>
	[ToolboxData("<{0}:SilverPanel runat=server>Silver Panel</{0}:SilverPanel>")]
	public class SilverPanel : CollapsiblePanel
	{   
		/// <summary>
		/// These file names are appended to ImagesUrl with no separator, so ImagesUrl must end with
		/// a slash; with the default value the spacer resolves to "/Images/SilverPanel/1.gif".
		/// </summary>
		const string transparentImgSrc = "1.gif";
		const string headerImgSrc = "silver-red-arrow-down.gif";
		const string headerImgUpSrc = "silver-red-arrow-up.gif";
		const string headerBgSrc = "silver-red-arrow-bkgd.gif";
		const string helpIconSrc = null;
		/// <summary>
		/// Colour of every 1-pixel border cell and separator in the header, help, content and
		/// footer tables.
		/// </summary>
		const string borderColor = "gray";

		string imagesUrl = "/Images/SilverPanel/";
		bool barClickable = true;
		/// <summary>
		/// Built from UniqueID in OnInit and passed to the client toggle, which uses it to flip
		/// this link's text.
		/// </summary>
		string showHideLinkId = null;
		bool showHideVisible = false;
		const string showHideLinkColor = "blue";
		string editLinkId = null;
		string editUrl = null;
		const string editLinkColor = "blue";
		/// <summary>
		/// When true, the content starts hidden, the bar cells get no click handler, and a click on
		/// the help cell toggles the content as well as the help part.
		/// </summary>
		public bool ShowContentOnHelpClick = false;
		/// <summary>
		/// When null, the help cell shows an encoded "?" in place of an image.
		/// </summary>
		public string HelpIconUrl = null;

		/// <summary>
		/// Client toggle called by every clickable header part. It calls the shared
		/// ShowOrHideAndSwap written by SwapImageCodeUtility, flips the link text between "show"
		/// and "hide", and stops the click from bubbling; without that, a click on the arrow image
		/// would also fire the enclosing cell's handler and toggle twice.
		/// </summary>
		const string ShowHideScript = @"<script type='text/javascript' language='javascript'>
			function SilverPanel_ShowOrHideAndSwap(e, objName, lnkId)
			{
				window.__Teltera.ShowOrHideAndSwap(objName);
				var lnk = document.getElementById(lnkId);
				if (lnk != null)
					lnk.innerHTML = lnk.innerHTML == 'show' ? 'hide' : 'show';
				if(window.navigator.appName == 'Netscape')
				{
					e.stopPropagation();
					e.preventDefault();
				}
				else
					window.event.cancelBubble = true;
			}
		</script>";


		[
		Bindable(true), 
		Category("Appearance"),
		DefaultValue("Img/"),
		Editor(typeof(System.Web.UI.Design.UrlEditor), typeof(System.Drawing.Design.UITypeEditor))
		] 
		public  string ImagesUrl
		{
			get { return imagesUrl; }
			set { imagesUrl = value; }
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(true)
		] 
		public  bool BarClickable
		{
			get { return barClickable; }
			set { barClickable = value; }
		}
  
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(false)
		] 
		public  bool ShowHideVisible
		{
			get { return showHideVisible; }
			set { showHideVisible = value; }
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(null)
		] 
		public string EditUrl
		{
			get { return editUrl; }
			set { editUrl = value; }
		}

		/// <summary>
		/// The four image URLs are rebuilt on each read, so a change to ImagesUrl changes all of
		/// them.
		/// </summary>
		public  string TransparentImgUrl
		{
			get
			{
				return imagesUrl + transparentImgSrc;
			}
		}

		public  string HeaderImgUrl
		{
			get
			{
				return imagesUrl + headerImgSrc;
			}
		}

		public  string HeaderImgUpUrl
		{
			get
			{
				return imagesUrl + headerImgUpSrc;
			}
		}
		public string HeaderBgUrl
		{
			get
			{
				return imagesUrl + headerBgSrc;
			}
		}

		/// <summary>
		/// Emits a 1x1 image from the transparent file, giving each thin border cell content so
		/// that it stays 1 pixel wide or high.
		/// </summary>
		protected virtual void Render1PxElement(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Src, TransparentImgUrl);
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();
		}

		/// <summary>
		/// Writes a table with one header row and one 1-pixel border row beneath it; colSpan counts
		/// the optional cells so that the border row's single cell can span them.
		/// </summary>
		protected override void RenderHeader(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "32");
			// A bar cell is clickable only when BarClickable and Collapsible are both set and
			// ShowContentOnHelpClick is off, and never in the designer, where Site.DesignMode is
			// true.
			if (BarClickable && !ShowContentOnHelpClick && Collapsible)
			{
                if (this.Site == null || !this.Site.DesignMode)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "SilverPanel_ShowOrHideAndSwap(event, '" + ContentPartID + "', '" + showHideLinkId + "')");
                    writer.AddStyleAttribute("cursor", "hand");
                }
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			// Two hidden images reference both arrow files, so both are requested with the page
			// before the client script swaps between them.
			writer.AddAttribute(HtmlTextWriterAttribute.Src, HeaderImgUrl);
			writer.AddStyleAttribute("display", "none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Src, HeaderImgUpUrl);
			writer.AddStyleAttribute("display", "none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			// The client script finds the arrow to swap by this id, ContentPartID + "Img".
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ContentPartID + "Img");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "32");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "29");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			// The arrow gets a toggle handler even when its cell does not, so the panel can still
			// be opened from the arrow.
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "SilverPanel_ShowOrHideAndSwap(event, '" + ContentPartID + "', '" + showHideLinkId + "')");
			writer.AddStyleAttribute("cursor", "hand");

			// Down arrow when the content starts hidden, up arrow when it starts shown, matching
			// the Url1/Url2 order passed to SwapImageCodeUtility.
			if (ShowContentOnHelpClick || !ContentVisible)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Src,  HeaderImgUrl);
			}
			else
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Src,  HeaderImgUpUrl);
			}
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, ManagedResources.Instance["ShowhideContent"]);
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Valign, "middle");
			writer.AddAttribute(HtmlTextWriterAttribute.Background, HeaderBgUrl);
			if (BarClickable && !ShowContentOnHelpClick && Collapsible)
			{
                if (this.Site == null || !this.Site.DesignMode)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "SilverPanel_ShowOrHideAndSwap(event, '" + ContentPartID + "', '" + showHideLinkId + "')");
                    writer.AddStyleAttribute("cursor", "hand");
                }
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			// A Header control takes precedence over HeaderText, and the text is HTML-encoded.
			if (Header != null)
				Header.RenderControl(writer);
			else
				HttpUtility.HtmlEncode(HeaderText, writer);

			writer.RenderEndTag();

			// Starts at 2 for the arrow and title cells. Example: show/hide link visible, no edit
			// URL and HelpText present gives 2 + 1 + 2 = 5.
			int colSpan = 2;
			if (showHideVisible)
			{
				colSpan ++;

				writer.AddAttribute(HtmlTextWriterAttribute.Width, "35");
				writer.AddAttribute(HtmlTextWriterAttribute.Valign, "middle");
				writer.AddAttribute(HtmlTextWriterAttribute.Background, HeaderBgUrl);
				if (BarClickable && !ShowContentOnHelpClick && Collapsible)
				{
                    if (this.Site == null || !this.Site.DesignMode)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "SilverPanel_ShowOrHideAndSwap(event, '" + ContentPartID + "', '" + showHideLinkId + "')");
                        writer.AddStyleAttribute("cursor", "hand");
                    }
				}
				writer.RenderBeginTag(HtmlTextWriterTag.Td);

				// The href "javascript:" keeps the link from navigating; the toggle runs from
				// onclick.
				string linkOnclick = "javascript: SilverPanel_ShowOrHideAndSwap(event, '" + ContentPartID + "', '" + showHideLinkId + "')";
				// The initial link text follows the content's initial visibility, and the client
				// script flips it after each toggle.
				if (ShowContentOnHelpClick || !ContentVisible)
				{
					RenderLink(writer, showHideLinkId, "show", "javascript:", linkOnclick);
				}
				else
				{
					RenderLink(writer, showHideLinkId, "hide", "javascript:", linkOnclick);
				}
				
				writer.RenderEndTag();
			}
			
			// The edit cell appears only for a non-blank EditUrl; the Trim test also skips
			// whitespace-only values.
			if (editUrl != null && editUrl.Trim()!="")
			{
				colSpan ++;

				writer.AddAttribute(HtmlTextWriterAttribute.Width, "35");
				writer.AddAttribute(HtmlTextWriterAttribute.Valign, "middle");
				writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
				writer.AddAttribute(HtmlTextWriterAttribute.Background, HeaderBgUrl);
				if (BarClickable && !ShowContentOnHelpClick && Collapsible)
				{
                    if (this.Site == null || !this.Site.DesignMode)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "SilverPanel_ShowOrHideAndSwap(event, '" + ContentPartID + "', '" + showHideLinkId + "')");
                        writer.AddStyleAttribute("cursor", "hand");
                    }
				}

				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				// The edit link navigates to editUrl, and its onclick cancels bubbling through
				// window.event so that the click does not also toggle the bar cell.
				RenderLink(writer, editLinkId, "edit", editUrl, "javascript: window.event.cancelBubble=true");
				writer.RenderEndTag();
			}

			// A Help control, a non-blank HelpText or a HelpControl adds two cells: a 1-pixel
			// separator and the help icon.
			if (Help != null ||  HelpText.Trim()!="" || HelpControl != null)
			{
				colSpan += 2;

				writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
				writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				Render1PxElement(writer);
				writer.RenderEndTag();


				writer.AddAttribute(HtmlTextWriterAttribute.Width, "32");
				writer.AddAttribute(HtmlTextWriterAttribute.Valign, "middle");
				writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
				writer.AddAttribute(HtmlTextWriterAttribute.Background, HeaderBgUrl);

				// With ShowContentOnHelpClick, a single click toggles the content, its arrow and
				// its link, and then the help part.
				if (ShowContentOnHelpClick)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "SilverPanel_ShowOrHideAndSwap(event, '" + ContentPartID + "', '" + showHideLinkId + "'); window.__Teltera.ShowOrHide('" + HelpPartID + "');");
				}
				else
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "window.__Teltera.ShowOrHide('" + HelpPartID + "')");
				}
				writer.AddStyleAttribute("cursor", "hand");
				writer.RenderBeginTag(HtmlTextWriterTag.Td);

				if (HelpIconUrl != null)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
					writer.AddAttribute(HtmlTextWriterAttribute.Src, HelpIconUrl);
					writer.AddAttribute(HtmlTextWriterAttribute.Alt, ManagedResources.Instance["ShowhideHelp"]);
					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();
				}
				else
				{
					HttpUtility.HtmlEncode("?", writer);
				}
				writer.RenderEndTag();
			}

			// Closing 1-pixel right border of the header row.
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();

			writer.RenderEndTag();   // tr

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, colSpan.ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderEndTag(); // table
		}

		/// <summary>
		/// Writes the help part as a table whose id is HelpPartID, which the help cell's client
		/// handler toggles. It starts hidden when ShowContentOnHelpClick is set or HelpVisible is
		/// false.
		/// </summary>
		protected override void RenderHelp(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, HelpPartID);
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			if (ShowContentOnHelpClick || !HelpVisible)
			{
				writer.AddStyleAttribute("display", "none");
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();

			writer.AddStyleAttribute("padding", this.InnerPadding.ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			// HelpText is written without encoding, unlike HeaderText and FooterText, so any
			// markup in it is rendered; HelpControl, if present, follows the help content.
			if (Help != null)
				Help.RenderControl(writer);
			else
				writer.Write(HelpText);

			if (HelpControl != null)
				HelpControl.RenderControl(writer);

			writer.RenderEndTag();


			writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();

			writer.RenderEndTag();   //tr

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			// Spans the left border, body and right border cells of the row above.
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "3");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderEndTag();  // table
		}

		/// <summary>
		/// Table with id ContentPartID, the element the client toggle shows or hides. It uses the
		/// same hidden test as the arrow and the link text, so all three agree on the first render.
		/// </summary>
		protected override void RenderContent(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ContentPartID);
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			if (ShowContentOnHelpClick || !ContentVisible)
			{
				writer.AddStyleAttribute("display", "none");
			}
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag(); // td

			writer.AddStyleAttribute("padding", this.InnerPadding.ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			// Every child except Header, Help and Footer goes into the body cell. This includes
			// the SwapImageCodeUtility added in CreateChildControls, whose rendering emits the
			// toggle script.
			foreach(Control control in this.Controls)
			{
				if (control != Header && control != Help && control != Footer)
				{
					control.RenderControl(writer);
				}
			}

			writer.RenderEndTag();


			writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();

			writer.RenderEndTag();	// tr


			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "3");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderEndTag();  // table
		}

		protected override void RenderFooter(HtmlTextWriter writer)
		{
			// Writes no table at all when there is neither a Footer control nor FooterText.
			if (Footer == null && FooterText=="")
				return;

			writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();

			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			if (Footer != null)
				Footer.RenderControl(writer);
			else
				HttpUtility.HtmlEncode(FooterText, writer);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Width, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();

			writer.RenderEndTag();

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "3");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, borderColor);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			Render1PxElement(writer);
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderEndTag(); // table
		}

		/// <summary>
		/// Shared anchor renderer for the show/hide and edit links: blue text with no underline
		/// except while the pointer is over it, plus the given id, href and onclick.
		/// </summary>
		protected void RenderLink(HtmlTextWriter writer, string id, string text, string href, string onclick)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Color, showHideLinkColor);
			writer.AddStyleAttribute(HtmlTextWriterStyle.TextDecoration, "none");
			writer.AddStyleAttribute("cursor", "hand");
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, onclick);
			writer.AddAttribute("onmouseover", "javascript: this.style.textDecoration='underline'");
			writer.AddAttribute("onmouseout", "javascript: this.style.textDecoration='none'");
			writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.Write(text);
			writer.RenderEndTag();
		}

		/// <summary>
		/// Registers the toggle script under a fixed key and derives both link ids from UniqueID,
		/// so that each panel on a page gets distinct ids.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			Utility.RegisterClientScriptBlock(this, "SilverPanelScritp",  ShowHideScript);
			showHideLinkId = this.UniqueID + "__ShowHide__Link__";
			editLinkId = this.UniqueID + "__Edit__Link__";
			base.OnInit(e);
		}

		/// <summary>
		/// Adds the script-writing child before the base class builds its children; passing the up
		/// URL first makes a newly shown element display the up arrow.
		/// </summary>
		protected override void CreateChildControls()
		{
			this.Controls.Add(new SwapImageCodeUtility(HeaderImgUpUrl, HeaderImgUrl));
			base.CreateChildControls();
		}
	}

	/// <summary>
	/// Control that emits the shared client function window.__Teltera.ShowOrHideAndSwap, with the
	/// two arrow URLs substituted in when it is constructed.
	/// </summary>
	internal class SwapImageCodeUtility : Control
	{
		string Code;
		/// <summary>
		/// The function flips the element between display "none" and "block", then sets the image
		/// with id objName + "Img" to Url1 when the element is now shown and to Url2 when it is now
		/// hidden. It creates window.__Teltera only if it does not already exist.
		/// </summary>
		static string jsCode = @"
<script type='text/javascript' language='JavaScript'><!-- 
if (window.__Teltera == null)
  window.__Teltera = new Object();
window.__Teltera.ShowOrHideAndSwap = function(objName)
{
var state;
var obj = document.getElementById(objName);
if (obj.style.display != 'none')
{
    obj.style.display = 'none';
  state = false;
}
else
{
    obj.style.display = 'block';
  state = true;
}

var img = document.getElementById(objName + 'Img');
if (state)
    img.src = 'Url1';
else
    img.src = 'Url2';
}
//--></SCRIPT>";		
		
		public SwapImageCodeUtility(string Url1, string Url2)
		{
			// Plain text replacement of the placeholders "Url1" and "Url2" with the given URLs.
			Code = jsCode.Replace("Url1", Url1).Replace("Url2", Url2);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Writes nothing in the designer.
			if (Site != null && Site.DesignMode)
				return;

			HttpContext ctx = HttpContext.Current;
			// A flag stored under a fixed key gates the output: the first instance to render
			// writes the script straight to the response and sets the flag, and later instances
			// that find it set write nothing.
			if (!Teltera.AdHoc.Toolkits.RequestToolkit.PickExistingOrDefault<bool>("Teltera__SwapImageCodeAdded", ctx))
			{
				HttpContext.Current.Response.Write(Code);
				Teltera.AdHoc.Toolkits.RequestToolkit.Store<bool>("Teltera__SwapImageCodeAdded", true, ctx);
			}
		}
	}
	
	/// <summary>
	/// Serializable holder of either in-memory bytes or an input file name, plus the download name
	/// and MIME type; the type defaults to APPLICATION/OCTET-STREAM.
	/// </summary>
	[Serializable()]
	public class FileContentGenerator : IContentGenerator
	{
		byte[] content;
		string id;
		string outputFileName;
		string inputFileName;
		string type = "APPLICATION/OCTET-STREAM";

		public FileContentGenerator(string id, byte[] content, string outputFileName)
		{
			Initialize(id, content, null, outputFileName, null);
		}
		public FileContentGenerator(string id, byte[] content, string outputFileName, string type)
		{
			Initialize(id, content, null, outputFileName, type);
		}
		public FileContentGenerator(string id, string inputFileName, string outputFileName, string type)
		{
			Initialize(id, null, inputFileName, outputFileName, type);
		}
		/// <summary>
		/// Shared by all constructors, including the image constructors that first run the
		/// parameterless one. A null type keeps the current value, so the default type survives.
		/// </summary>
		internal void Initialize(string id, byte[] content, string inputFileName, string outputFileName, string type)
		{
			this.content = content;
			this.id = id;
			this.outputFileName = outputFileName;
			this.inputFileName = inputFileName;
			if (type != null)
				this.type = type;
		}

		/// <summary>
		/// Leaves every field at its default except type; the derived constructors call Initialize
		/// afterwards.
		/// </summary>
		internal FileContentGenerator()
		{
		}

		#region IContentGenerator Members

		public virtual string ID
		{
			get
			{
				return id;
			}
		}

		public virtual string Type
		{
			get { return type;  }
			set { type = value; }
		}

		/// <summary>
		/// The stored bytes are not returned raw: they pass through GetProcessedFileOutput with
		/// type and outputFileName by reference, so reading Content can change Type and
		/// OutputFileName. Each read repeats the call.
		/// </summary>
		public virtual byte[] Content
		{
			get
			{
				return AdHocSettings.AdHocConfig.GetProcessedFileOutput(content, ref type, inputFileName, ref outputFileName); 
			}
		}

		public virtual string OutputFileName
		{
			get { return outputFileName; }
		}

		public virtual string InputFileName
		{
			get { return inputFileName; }
		}

		#endregion
	}

	[Serializable()]
	public class ImageContentGenerator : FileContentGenerator
	{
		string href;
		string attr;
		int width;
		int height;
		System.Drawing.Image image;

		public string Href
		{
			get { return href;   }
			set { href = value;  }
		}

		public string Attr
		{
			get { return attr;   }
			set { attr = value;  }
		}

		public int Width
		{
			get { return width;  }
			set { width = value; }
		}

		public int Height
		{
			get { return height;  }
			set { height = value; }
		}

		public System.Drawing.Image Image
		{
			get 
			{
                // Decodes Content on first use and caches the result. Constructors that take an
                // Image set the cache directly, so those instances never decode.
                if (image == null && Content != null)
				{
					// The stream stays open: the image reads from it for as long as it lives.
					System.IO.MemoryStream ms = new System.IO.MemoryStream(Content);
					image = System.Drawing.Image.FromStream(ms);
				}
				return image;
			}
		}

		/// <summary>
		/// Keeps names that already end in a known image extension, compared case-insensitively,
		/// and appends ".png" to the rest: "chart" becomes "chart.png", "Chart.JPG" stays as it is,
		/// and null or empty gives an empty string.
		/// </summary>
		static string CorrectFileName(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return string.Empty;

			string fn = fileName.ToLower();
			if (fn.EndsWith(".png") ||
				fn.EndsWith(".jpg") ||
				fn.EndsWith(".jpeg") ||
				fn.EndsWith(".gif") ||
				fn.EndsWith(".bmp") ||
				fn.EndsWith(".tif") ||
				fn.EndsWith(".tiff"))
				return fileName;

			return fileName + ".png";
		}

		/// <summary>
		/// Returns the lowercased text after the last dot when it is 3 or 4 characters long, and
		/// "png" otherwise. For example, "photo.JPEG" gives "jpeg", "data.gz" and "file." give
		/// "png", and "" gives "png" because no dot is found.
		/// </summary>
		internal static string GetImageTypeByExt(string fileName)
		{
			string result = "png";
			int pos = fileName.LastIndexOf(".");
			if (pos >= 0 && pos < fileName.Length - 1)
			{
				string name = fileName.Substring(pos + 1);
				if (name.Length == 3 || name.Length == 4)
					result = name.ToLower();
			}
			return result;
		}

		/// <summary>
		/// A bare imageType gets the "image/" prefix, so "png" becomes "image/png", while
		/// "Image/JPEG" passes through unchanged because the test lowercases it first.
		/// </summary>
		public ImageContentGenerator(string id, byte[] content, string fileName, string imageType)
			: base(id, content, fileName, (imageType.ToLower().StartsWith("image/") ? imageType : "image/" + imageType))
		{
		}

		/// <summary>
		/// Same as the constructor above, but the id is a new GUID string.
		/// </summary>
		public ImageContentGenerator(byte[] content, string fileName, string imageType)
			: base(Guid.NewGuid().ToString(), content, fileName, (imageType.ToLower().StartsWith("image/") ? imageType : "image/" + imageType))
		{
		}

		/// <summary>
		/// Encodes the image as PNG in memory and uses those bytes as the content. The MIME type
		/// comes from the corrected file name's extension, so a null name yields "image/png".
		/// </summary>
		public ImageContentGenerator(string id, System.Drawing.Image image, string fileName)
		{
			this.image = image;
			Width = image.Width;
			Height = image.Height;
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				string fn = CorrectFileName(fileName);
				Initialize(id, ms.ToArray(), null, fn, "image/" + GetImageTypeByExt(fn));
			}
		}

		public ImageContentGenerator(string id, System.Drawing.Image image, string fileName, bool computeHash)
			: this(id, image, fileName, computeHash, "")
		{
		}
		/// <summary>
		/// The hash covers the image plus the ASCII bytes of additionalData and is computed on
		/// every call, but it is appended to the id only when computeHash is true; the content is
		/// the PNG encoding of the image.
		/// </summary>
		public ImageContentGenerator(string id, System.Drawing.Image image, string fileName, bool computeHash, string additionalData)
		{
			this.image = image;
			Width = image.Width;
			Height = image.Height;
			byte[] data = System.Text.Encoding.ASCII.GetBytes(additionalData);
			string hash = Teltera.AdHoc.Toolkits.HashingToolkit.GetImageHash(image, data);

			// By default the generated id is not derived from the content.  So we have to compute a hash
			// from the image content and append it to the id.
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				byte[] content = ms.ToArray();
				if (computeHash)
				{
					ms.Write(data, 0, data.Length);
					id += hash;
				}

				string fn = CorrectFileName(fileName);
				Initialize(id, content, null, fn, "image/" + GetImageTypeByExt(fn));
			}
		}

		/// <summary>
		/// The id is a random GUID, so two calls with the same image get different ids.
		/// </summary>
		public ImageContentGenerator(System.Drawing.Image image, string fileName)
			: this(Guid.NewGuid().ToString(), image, fileName)
		{
		}

		public ImageContentGenerator(System.Drawing.Image image)
			: this(image, null)
		{
		}
	}

	/// <summary>
	/// Placeholder generator with id "NoId", output name "Nofile", null content and the default
	/// octet-stream type.
	/// </summary>
	[Serializable()]
	public class DummyContentGenerator : FileContentGenerator
	{
		public DummyContentGenerator()
			: base("NoId", null, "Nofile")
		{
		}
	}

	/// <summary>
	/// HTTP handler, marked obsolete, that serves the generators cached by Add.
	/// </summary>
	[System.Obsolete]
    public class FileSender : IHttpHandler	
	{
		/// <summary>
		/// The cache key is this prefix plus the generator ID, and Add and ProcessRequest build it
		/// the same way.
		/// </summary>
		const string ItemKeyPfx = "Teltera.Controls.FileSender.Item-";
		public void ProcessRequest (HttpContext context)
		{
			// A missing ID, an unknown ID or an expired entry all end with an empty response,
			// because Response.End runs in every case.
			if (context.Request.Params["ID"] != null)
			{ 
				IContentGenerator generator = 
					ApplicationCache.Get(ItemKeyPfx + context.Request.Params["ID"], context) as IContentGenerator;

				if (generator != null)
				{
					// Content is read first; for FileContentGenerator that read can update Type,
					// and this order lets the Content-Type header use the updated value.
					byte[] content = generator.Content;
					context.Response.ContentType = generator.Type;
					if (generator.OutputFileName != null)
					{
						// An attachment disposition makes the browser offer the bytes as a
						// download named OutputFileName.
						string disp = "Attachment; Filename=\"" + generator.OutputFileName + "\"";
						context.Response.AppendHeader("Content-Disposition", disp); 
					}
					context.Response.BinaryWrite(content);
				}
			}
			context.Response.End();
		}

		/// <summary>
		/// Returns null without caching when there is no current HTTP context. Otherwise it caches
		/// the generator for 30 minutes from now (UTC) at NotRemovable priority and returns its ID,
		/// which is the value ProcessRequest expects in the ID parameter.
		/// </summary>
		public static string Add(IContentGenerator contentGenerator)
		{
			HttpContext ctx = HttpContext.Current;
			if (ctx == null)
				return null;

			ApplicationCache.Put(ItemKeyPfx + contentGenerator.ID, contentGenerator, DateTime.UtcNow.AddMinutes(30),
				ctx, System.Web.Caching.CacheItemPriority.NotRemovable);
			return contentGenerator.ID;
		}

		/// <summary>
		/// The handler keeps no per-request state in fields, so one instance can serve many
		/// requests.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return true;
			}
		}

	}
}
