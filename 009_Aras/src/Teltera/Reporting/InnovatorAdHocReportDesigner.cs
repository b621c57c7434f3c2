/*
 * Extends the ad hoc report designer: after the base child controls are built, it adds a literal
 * whose markup is loaded from ~/Resources/html/ReportDesigner-Body.html into the JoinedTables
 * container.
 */
namespace Aras.Teltera.Reporting
{
    using global::Teltera.Web.UI;
    using global::Teltera.AdHoc;
    using Aras.IOM;
    using Aras.OAuth.Configuration;
    using System.Web.UI.WebControls;

    public class InnovatorAdHocReportDesigner : AdHocReportDesigner
    {
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Literal htmlFirstTab = null;

            try
            {
                htmlFirstTab = new Literal();

                htmlFirstTab.ID = "innItemTypesTab";

                htmlFirstTab.Text = InnovatorUtility.LoadFromFile("~/Resources/html/ReportDesigner-Body.html");

                JoinedTables.Controls.Add(htmlFirstTab);

                // Clearing the reference hands the literal over to the control tree; if loading or
                // adding throws first, the finally block disposes it.
                htmlFirstTab = null;
            }
            finally
            {
                if (htmlFirstTab != null)
                {
                    htmlFirstTab.Dispose();
                }
            }
        }
    }
}
