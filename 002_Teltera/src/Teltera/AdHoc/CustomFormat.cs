/*
 * Describes the format type listed as "Custom", which is offered only while the AdHocSettings
 * switch for custom formats is on, and supplies a single CustomFormatter when formatters are
 * requested.
 */
using System;

namespace Teltera.AdHoc
{
    /// <seealso cref="IFormat"/>
	[Serializable()]
	public class CustomFormat : BaseFormat
    {
        #region Public fields

        public override string Name
        {
            get { return "Custom"; }
        }

        public override bool Visible
        {
            get { return AdHocSettings.ShowCustomFormatType; }
        }
        #endregion
        #region Public methods

        public override IFormatter[] CreateFormatters()
        {
            return new IFormatter[] { new CustomFormatter() };
        }
        #endregion
    }
}
