using System;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Represents a report designer control with help always displayed on the side. 
    /// This class is obsolete. Use <see cref="Teltera.AdHoc.AdHocSettings.ShowSideHelp">AdHocSettings.ShowSideHelp</see> instead.
    /// </summary>
    [Obsolete("Use Teltera.AdHoc.AdHocSettings.ShowSideHelp = True instead")]
    public class ReportDesignerWithHelp : AdHocReportDesigner
    {
        /// <summary>
        /// Gets a value that indicates that help should always be displayed on the side.
        /// </summary>
        protected override bool ShowSideHelp
        {
            // Always true, so side help is shown whatever the global setting is.
            get
            {
                return true;
            }
        }
    }
}
