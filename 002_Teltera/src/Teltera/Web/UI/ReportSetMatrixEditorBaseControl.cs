using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Represents a base class for controls that can edit lists of items, that are
    /// arranged as a matrix: row * col, where row = 1..5, col = 1..5.
    /// </summary>
    public abstract class ReportSetMatrixEditorBaseControl : MatrixEditorBaseControl
    {
        #region Protected override methods

        /// <summary>
        /// Raises the Init event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        /// <seealso cref="Control.OnInit"/>
        protected override void OnInit(EventArgs e)
        {
            // call parent method
            base.OnInit(e);

            // update reportset
            if (Utility.PageIsPostBack(Page) && Page.Request.Params[ID + "_ControlVisible"] != null)
            {
                // Runs only when the hidden marker from a previous render is posted back, so a
                // control that was not on the submitted page does not update the report set.
                UpdateReportSet();
            }
        }
        
        /// <summary>
        /// Method is used to ensure that the controlvisle is in the HTML.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
        	// Registered on every render so the next postback shows the control was visible, which
        	// gates UpdateReportSet in OnInit.
        	Utility.RegisterHiddenField(this, ID + "_ControlVisible", "true");
            // update reportset
            UpdateControlState();
            // call parent method
            base.OnPreRender(e);

        }
        #endregion

        #region public abstract function
        /// <summary>
        /// Update the current report set data
        /// </summary>
        public abstract void UpdateReportSet();
        /// <summary>
        /// Update the control status, if need set visible to false
        /// </summary>
        public abstract void UpdateControlState();
        #endregion

    }
}
