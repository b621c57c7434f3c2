using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Teltera.AdHoc;
using System.Web.SessionState;
using System.Web;
using System.Xml.Serialization;

namespace Teltera.AdHoc
{
    #region Enums

    /// <summary>
    /// Enum which defines print mode: html, pdf or pdf and html
    /// </summary>
    public enum PrintMode
    {
        /// <summary>
        /// Print output: PDF, HTML, HTML converted to PDF, or one of these together with HTML.
        /// </summary>
        PDF, Html, Html2Pdf, PdfAndHtml, Html2PdfAndHtml
    }

    #endregion
}
