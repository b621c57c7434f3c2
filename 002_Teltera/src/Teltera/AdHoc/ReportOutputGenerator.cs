/*
 * Base class for export formats. It holds toolbar, viewer and explorer display settings and builds
 * the icon URL and output file name from the subclass's extension. By default GenerateOutput
 * returns a DummyContentGenerator, and subclasses override it.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using Teltera.AdHoc.Toolkits;


namespace Teltera.AdHoc
{
	[Serializable]
    public abstract class ReportOutputGenerator
	{
		public bool Hidden { get; set; }
		public string ImageName { get; set; }
		public bool ShowSeparator { get; set; }
		public bool ShowInToolbar { get; set; }
		public bool ShowInReportViewerExports { get; set; }
		public string ToolTip { get; set; }
		public string Text { get; set; }
		public string ToolbarText { get; set; }
		public bool LeftPart { get; set; }
		public bool ShowInExplorer { get; set; }

		public abstract string FileExtension
		{
			get;
		}

		public string ImageUrl
		{
			get
			{
				if (ImageName == null)
					return null;

				// ImagesPath is used when set; otherwise the resources provider URL plus "image="
				// is used, so an ImageName of "x.png" is appended right after "image=".
				var url = AdHocSettings.ImagesPath;
				if (string.IsNullOrEmpty(url))
					url = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";

				return url + ImageName;
			}
		}

		public virtual string GetOutputFileName(string reportName)
		{
			// A null or empty report name falls back to "Report", giving for example "Report.xml"
			// for the XML exporter.
			string safeName = string.IsNullOrEmpty(reportName) ? "Report" : reportName;
			return string.Format("{0}.{1}", safeName, this.FileExtension);
		}

		public virtual Controls.IContentGenerator GenerateOutput(ReportSet reportSet)
		{
			return new Controls.DummyContentGenerator();
		}

		internal virtual string Delimiter
		{
			// A comma unless a subclass overrides it.
			get { return ","; }
		}

		protected ReportOutputGenerator()
		{
			// Defaults: shown in the toolbar, the explorer and viewer exports, with no separator,
			// no image and empty texts.
			ShowInExplorer = true;
			LeftPart = false;
			ToolbarText = "";
			Text = "";
			ToolTip = "";
			ShowInReportViewerExports = true;
			ShowInToolbar = true;
			ShowSeparator = false;
			Hidden = false;
			ImageName = null;
		}
	}
}
