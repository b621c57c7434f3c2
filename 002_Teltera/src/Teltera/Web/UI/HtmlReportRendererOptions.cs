/*
 * Serializable set of flags telling an HTML report renderer which output target and features to
 * use, such as print, Word, Excel, scheduler or dashboard rendering.
 */
using System;
using System.Web.UI;
using System.Security.Principal;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
    [Serializable]
    internal class HtmlReportRendererOptions
    {
        /// <summary>
        /// Client sorting is the only option on by default; every other flag starts false.
        /// </summary>
        internal bool AllowClientSorting = true;
        internal bool ForPrint;
        internal bool ForWord;
        internal bool IsExcelRenderrer;
        internal bool IgnoreDhtml;
        internal bool PrintManual;
        internal bool Print;
        internal bool ForHtml2PdfPrint;
        internal bool NewDashboardPrinting;
        internal bool IsScheduler;
        internal bool TargetIsNewDashboard;
        internal bool WithoutThumbnails;
        internal bool IgnoreCache;
        internal bool ForceThumbnail;
        internal bool ShowLogo;
        internal bool WithoutJsAnimation;
    }
}
