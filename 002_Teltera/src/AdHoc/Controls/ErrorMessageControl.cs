/*
 * Renders an error as a web control with two placeholders, one for the short message and one for
 * details, which callers fill through the public properties. Child controls are built when
 * rendering. In interactive mode, when stack traces are shown, the message div becomes a link that
 * hides itself and reveals the hidden details div. That details div has a close link that swaps
 * them back. In static mode no script is emitted: details are always output, and the message only
 * when stack traces are off. The page must supply the hideElement and showElement script
 * functions.
 */
using System;
using System.Web.UI;
using Teltera.AdHoc;
using System.Web.UI.WebControls;

namespace AdHoc.Controls
{
    public class ErrorMessageControl : Control
    {
        private readonly bool showStackTrace;

        private readonly PlaceHolder messagePlaceholder;

        private readonly PlaceHolder detailsPlaceHolder;

        private readonly bool staticDocument;

        /// <summary>
        /// Takes the stack-trace flag from AdHocSettings.ShowStackTrace and uses interactive,
        /// non-static output.
        /// </summary>
        public ErrorMessageControl() : this(AdHocSettings.ShowStackTrace)
        { }

        public ErrorMessageControl(bool showStackTrace) : this(showStackTrace, false)
        { }

        /// <summary>
        /// When staticDocument is true, the id'd wrapper divs and all click handlers are left out.
        /// </summary>
        internal ErrorMessageControl(bool showStacktrace, bool staticDocument)
        {
            this.staticDocument = staticDocument;
            this.showStackTrace = showStacktrace;

            messagePlaceholder = new PlaceHolder();
            detailsPlaceHolder = new PlaceHolder();
        }

        /// <summary>
        /// Gets a value indicating whether details should be displayed initially.
        /// </summary>
        public bool ShowStackTrace
        {
            get
            {
                return showStackTrace;
            }
        }

        /// <summary>
        /// Gets a control used to display details.
        /// </summary>
        public PlaceHolder DetailsPlaceHolder
        {
            get
            {
                return detailsPlaceHolder;
            }
        }

        /// <summary>
        /// Gets a control used to display error message.
        /// </summary>
        public PlaceHolder MessagePlaceholder
        {
            get
            {
                return messagePlaceholder;
            }
        }
        
        protected override void Render(HtmlTextWriter writer)
        {
            // Builds the child tree here if nothing built it earlier, so the placeholders are
            // always part of the output.
            EnsureChildControls();
            base.Render(writer);
        }

        protected override void CreateChildControls()
        {
            // A fresh GUID as ID makes UniqueID, and so both div ids, distinct for each instance,
            // so several error controls on one page toggle independently.
            this.ID = System.Guid.NewGuid().ToString();

            string faultDivId = UniqueID + "-message";
            string detailsDivId = UniqueID + "-details";
            string linkStyle = "style='cursor:pointer;text-decoration: underline;color:blue'";
            string onClick = string.Format("onclick=\"hideElement('{0}');showElement('{1}');\"", faultDivId, detailsDivId);            

            // Without stack traces the message is plain text, with no pointer style and no click
            // handler, so the details can never be opened.
            if (!this.showStackTrace)
            {
                linkStyle = "";
                onClick = "";
            }

            Controls.Add(new LiteralControl("<div>"));
            if (this.staticDocument)
            {
                // In static mode the message is dropped when stack traces are on, leaving only the
                // details.
                if (!ShowStackTrace)
                {
                    Controls.Add(this.messagePlaceholder);
                }

                Controls.Add(this.detailsPlaceHolder);
            }
            else
            {
                Controls.Add(new LiteralControl(string.Format("<div id=\"{0}\" {1} {2}>", faultDivId, onClick, linkStyle)));
                Controls.Add(this.messagePlaceholder);
                Controls.Add(new LiteralControl("</div>"));

                Controls.Add(new LiteralControl(string.Format("<div id=\"{0}\" style='display:none'>", detailsDivId)));
                Controls.Add(this.detailsPlaceHolder);
                Controls.Add(new LiteralControl(string.Format("<br><a href=\"javascript:hideElement('{0}');showElement('{1}');\">{2}</a></div>", detailsDivId, faultDivId, ManagedResources.Instance["Close"])));
            }

            Controls.Add(new LiteralControl("</div>"));
        }
    }
}
