namespace Teltera.AdHoc
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using Teltera.AdHoc;

	using Teltera.Web.UI.HighCharts;

	/// <summary>
	/// The class is exposed to COM so scripts in the rendering host can call its public methods,
	/// such as Notify, Abort, SetHeight and CreateScreenshot.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
    public class HtmlToPictureRenderer
    {
        /// <summary>
        /// defines a delegate for processing a bitmap
        /// </summary>
        /// <param name="bmp">the bitmap to process</param>
        public delegate void BitmapDelegate(Bitmap bmp);

        /// <summary>
        /// defines a delegate which is called when rendering fails
        /// </summary>
        /// <param name="context">the http context</param>
        /// <param name="message">the error message</param>
        /// <param name="bmp">the bitmap, if any</param>
        public delegate void ErrorHandler(HttpContext context, string message, Bitmap bmp);

        /// <summary>
        /// defines a delegate which is called when rendering is done
        /// </summary>
        /// <param name="context">the http context</param>
        /// <param name="bmp">the rendered bitmap</param>
        /// <param name="report">the report object</param>
        public delegate void HtmlToPictureRendererDelegate(HttpContext context, Bitmap bmp, Report report);

        /// <summary>
        /// Set by RunThread and used by CancelTask, so a cancel only reaches the most recent
        /// snapshot.
        /// </summary>
        private string taskUid;

        private readonly HttpContext context;
        private readonly HtmlToPictureRendererDelegate handler;
        private readonly ErrorHandler errorHandler;

        private Report report;

        /// <summary>
        /// The captured image is kept so later screenshot calls can rescale it without rendering
        /// the page again.
        /// </summary>
        private System.Drawing.Image _resultImage;
        internal int Width { get; set; }
        internal int Height { get; set; }

        /// <summary>
        /// Constructs an instance of HtmlToPictureRenderer class
        /// </summary>
        /// <param name="context">the http context</param>
        /// <param name="handler">the handler delegate, reference to the method which should be called when the thread job is done.</param>
        /// <param name="errorHandler">the error handler delegate, reference to the method which should be called if the thread job fails with an error message.</param>
        public HtmlToPictureRenderer(HttpContext context, HtmlToPictureRendererDelegate handler, ErrorHandler errorHandler)
        {
            this.context = context;
            this.handler = handler;
            this.errorHandler = errorHandler;
        }

        /// <summary>
        /// Method which is called from outside to start the rendering.
        /// </summary>
        /// <param name="report">the report object</param>
        /// <param name="html">the html which should be rendered</param>
        /// <param name="w">the html browser control width</param>
        /// <param name="h">the html browser control height</param>
        public void Render(Report report, string html, Unit w, Unit h)
        {
            this.report = report;
            Width = Convert.ToInt32(w.Value);
            Height = Convert.ToInt32(h.Value);

            RunThread(html);
        }

        /// <summary>
        /// Renders the visualization.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="control">The control.</param>
        /// <param name="w">The width.</param>
        /// <param name="h">The height.</param>
        public string RenderVisualization(Report report, Control control, Unit w, Unit h)
        {
            this.report = report;
            Width = Convert.ToInt32(w.Value);
            // A height of 0 is passed for visualizations.
            Height = 0;

            var sb = new System.Text.StringBuilder();
            using (var stringWriter = new StringWriter(sb))
            {
                using (var htmlTextWriter = new HtmlTextWriter(stringWriter))
                {
                    control.RenderControl(htmlTextWriter);
                }
            }

            var html = sb.ToString();
            html = Teltera.AdHoc.Utility.PrepareEncapsulatedReportHtml(html, true, false);

            RunThread(html);
            return html;
        }

        public string RenderHighChart(Report report, Control chartContainerControl, Unit w, Unit h)
        {
            this.report = report;
            this.Width = Convert.ToInt32(w.Value);
            this.Height = Convert.ToInt32(h.Value);

            var html = "";
            // Each child must be a container div whose first control is the chart, as built by
            // RenderSeparatedPieChart; any other layout fails the casts.
            foreach (var item in chartContainerControl.Controls)
            {
                var htmlContainerControl = (HtmlGenericControl)item;
                var chart = (HighChartBase)htmlContainerControl.Controls[0];
                // Animation is turned off and print mode on so the snapshot shows the final chart.
                chart.IsAnimationEnabled = false;
                chart.IsPrint = true;
                chart.LandscapePrint = report != null && report.ParentReportSet != null && report.ParentReportSet.LandscapePrinting;
                html += chart.RenderContentsToString();
            }

            // The chart fragments are wrapped in one standalone page so all charts are captured in
            // a single image.
            var wholeHtml = HighChartBase.GenerateStandaloneChartHeader(html, report);

            this.RunThread(wholeHtml);
            return wholeHtml;
        }

        public string RenderHighChart(Report report, HighChartBase chartControl, Unit w, Unit h)
        {
            this.report = report;
            Width = Convert.ToInt32(w.Value);
            Height = Convert.ToInt32(h.Value);

            chartControl.IsAnimationEnabled = false;
            chartControl.IsPrint = true;
            chartControl.LandscapePrint = report != null && report.ParentReportSet != null && report.ParentReportSet.LandscapePrinting;
            var html = chartControl.GenerateStandaloneChart(report);

            this.RunThread(html);
            return html;
        }

        /// <summary>
        /// Cancels the task
        /// </summary>
        public void CancelTask()
        {
            HtmlToImageRenderer.TryAbandonTask(this.taskUid);
        }

        private void RunThread(string html)
        {
            // Rendering runs asynchronously; SnapshotMade is called when the snapshot is done or
            // has failed.
            this.taskUid = HtmlToImageRenderer.CreateSnapshot(html, Width, Height, SnapshotMade, HttpContext.Current);
        }

        private void SnapshotMade(System.Drawing.Image image, string innerError)
        {
            // A null image means the render failed; the error handler gets the inner error text
            // when there is one, and no bitmap.
            if (image == null)
            {
                errorHandler(context, "Error occurred while rendering html to image" + (!string.IsNullOrEmpty(innerError) ? ": " + innerError : string.Empty), null);
                return;
            }

            this._resultImage = image;
            // The stored size is replaced with the size actually captured, so later screenshots
            // default to it.
            Width = image.Width;
            Height = image.Height;
            TakeScreenshot(bmp => handler(context, bmp, report), Width, Height);
        }

        /// <summary>
        /// Creates a bitmap of the given size from the captured image and passes it to the callback.
        /// </summary>
        private void TakeScreenshot(BitmapDelegate callback, int width, int height)
        {            
            // The bitmap is the stored image scaled to the given size, so a height larger than the
            // capture stretches the image.
            var bmp = new Bitmap(_resultImage, width, height);
            callback(bmp);
        }

        public void CreateScreenshotAdjustedHeight(int adjustedHeight)
        {
            var height = Height;
            // The height is only raised, never lowered: it changes only when a positive
            // adjustedHeight is taller than the captured image.
            if (adjustedHeight > 0 && _resultImage.Height < adjustedHeight)
            {
                height = adjustedHeight;
            }

            TakeScreenshot(bmp => handler(context, bmp, report), Width, height);
        }

        public void CreateScreenshotAdjustedHeightSvgHtml(string svgHtml, int adjustedHeight)
        {
            var height = Height;
            if (adjustedHeight > 0 && _resultImage.Height < adjustedHeight)
            {
                height = adjustedHeight;
            }

            TakeScreenshot(bmp => handler(context, bmp, report), Width, height);
        }

        public void Notify(String str)
        {
            Teltera.AdHoc.Utility.LogToMem(str);
        }

        public void Abort(String message)
        {
            errorHandler(context, message, null);
        }

        public void SetHeight(int height)
        {
            Height = height;
        }

        public void CreateScreenshot()
        {
            CreateScreenshotAdjustedHeight(0);
        }

        public void CreateScreenshot(string svgHtml)
        {
            CreateScreenshotAdjustedHeightSvgHtml(svgHtml, 0);
        }
    }
}
