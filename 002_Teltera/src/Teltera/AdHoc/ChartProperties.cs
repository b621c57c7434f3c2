/*
 * Declares an abstract base for chart settings, which pairs a default value and a label with
 * abstract parsing and rendering, and a closed set of named field tokens that convert implicitly
 * to their name strings.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Mail;
using System.Web.Security;

namespace Teltera.AdHoc
{
    #region ChartProperty
    [Serializable()]
    public abstract class ChartProperty
    {
        public object DefaultValue = null;
        public string Label = null;
        public bool Hidden = false;

        /// <summary>
        /// Implementations turn the string form of a setting back into a typed value; Render builds
        /// the web control that edits it under the given id.
        /// </summary>
        public abstract object GetValue(string strValue);
        public abstract System.Web.UI.Control Render(string id, object value);

        public ChartProperty(object value, string label)
        {
            this.DefaultValue = value;
            this.Label = label;
            this.Hidden = false;
        }
    }
    #endregion

    #region ChartField
    internal class ChartField
    {
        /// <summary>
        /// The constructor is private, so these four static instances are the only ChartField
        /// values there can be.
        /// </summary>
        internal static ChartField Label = new ChartField("Label");
        internal static ChartField Value = new ChartField("Value");
        internal static ChartField Separator = new ChartField("Separator");
        internal static ChartField LineValue = new ChartField("LineValue");

        private readonly String name;

        private ChartField(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Lets a ChartField be passed where a string is expected; a null ChartField throws here
        /// because its name is read.
        /// </summary>
        public static implicit operator string(ChartField value)
        {
            return value.name;
        }

        public override string ToString()
        {
            return name;
        }
    }
    #endregion
}
