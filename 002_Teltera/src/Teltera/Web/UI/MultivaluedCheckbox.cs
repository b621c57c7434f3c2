using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Multivalued checkbox shows a read-only value that the user cycles through on click;
    /// the list of possible values is configurable via <see cref="AcceptableValuesKey"/>.
    /// </summary>
    internal class MultivaluedCheckbox : LiteralControl
    {
        private string acceptableValuesKey;
        private string currentValue;
        private readonly string name;
        private bool withoutArithmetics;
        
        /// <summary>
        /// Key for possible values list.
        /// </summary>
        public string AcceptableValuesKey
        {
            get
            {
                return acceptableValuesKey;
            }
            set
            {
                acceptableValuesKey = value;
            }
        }

        /// <summary>
        /// Current value of the editor's select control.
        /// </summary>
        public string CurrentValue
        {
            get
            {
                return currentValue;
            }
            set
            {
                currentValue = value;
            }
        }

        /// <summary>
        /// Value of text property of this control, used in rendering process.
        /// </summary>
        public override string Text
        {
            get
            {
                // A single space is shown as a non-breaking space so the cell keeps its width;
                // other values, null included, are used as they are.
                string showValue = currentValue == " " ? "&nbsp;" : currentValue;

                // The posted field name is the control's name plus "CurrentValue"; the "WOA"
                // suffix selects the client handler variant used when withoutArithmetics is set.
                return string.Format(@"<DIV class=""MultivaluedCheckbox"" onselect=""return false"" onclick=""javascript:AdHoc.MultivaluedCheckBox.ValueChangedHandler{3}(this);"" possibleValues=""{2}""><input name=""{0}CurrentValue"" value=""{1}"" readonly></DIV>", name, showValue, acceptableValuesKey, withoutArithmetics ? "WOA" : "");
            }
        }

        /// <summary>
        /// Name of the control. This is used to obtain property's value outside this class.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Forwards the Init event to the OnInit method.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // preforms parent method
            base.OnInit(e);

            // register response server
            Utility.RegisterResponseServerScript("MultivaluedCheckbox");
        }

        /// <summary>
        /// Method is used to render the HTML and javascript which will describe this control on the browser DOM.
        /// </summary>
        /// <param name="output">Provides methods to write the rendered text to the current html output stream.</param>
        protected override void Render(HtmlTextWriter output)
        {
            // Writes the base literal text first; Text is overridden, so this output comes from
            // the same getter, and the explicit Write below adds a second copy.
            base.Render(output);

            output.Write(Text);
        }

        public MultivaluedCheckbox(string name, string currentValue, string acceptableValuesKey)
        {
            this.acceptableValuesKey = acceptableValuesKey;
            this.currentValue = currentValue;
            this.name = name;
            withoutArithmetics = false;
        }

        public MultivaluedCheckbox(string name, string currentValue, string acceptableValuesKey, bool woArithmetics)
        {
            this.acceptableValuesKey = acceptableValuesKey;
            this.currentValue = currentValue;
            this.name = name;
            withoutArithmetics = woArithmetics;
        }
    }
}
