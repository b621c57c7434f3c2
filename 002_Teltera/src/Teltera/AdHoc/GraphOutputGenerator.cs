/*
 * Turns a report set's graph into a PNG file served through ResponseServer. GenerateOutput first
 * lets the base class process the report set, then calls GenerateImage, which loads the graph data
 * and retries once with Distinct switched off after a database error. Only when data loaded and
 * the graph has at least two fields does it return the bytes of an embedded chart resource.
 * GenerateOutput registers those bytes and returns the file id, or "0" when there is no image.
 */
namespace Teltera.AdHoc
{
	using Teltera.AdHoc;
	using Teltera.AdHoc.Database;
	using Teltera.Controls;
	using System;
	using System.Data;
	using System.IO;
	using System.Reflection;
	using System.Web;

	public class GraphOutputGenerator : ReportOutputGenerator
	{
		/// <summary>
		/// GetFakeChart changes both dimensions to 510 by 310 whenever it returns image bytes.
		/// </summary>
		internal int width = 700;

		internal int height = 400;

		public GraphOutputGenerator()
		{
		}

		public byte[] GenerateImage(ReportSet reportSet)
		{
			DataTable dataTable = new DataTable();
			try
			{
				dataTable = reportSet.Graph.LoadData();
			}
			catch (AdHocDatabaseException)
			{
				if (reportSet.Graph.Distinct)
				{
					reportSet.Graph.Distinct = false;
				}
				// The retry is not wrapped in its own handler, so a second database error reaches
				// the caller.
				dataTable = reportSet.Graph.LoadData();
			}
			if (dataTable == null)
			{
				return null;
			}
			if (reportSet.Graph.Fields.Count >= 2)
			{
				return this.GetFakeChart();
			}
			return null;
		}

		private byte[] GetFakeChart()
		{
			Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources.Chart.png");
			if (manifestResourceStream == null)
			{
				return null;
			}
			byte[] chartBytes = new byte[manifestResourceStream.Length];
			manifestResourceStream.Read(chartBytes, 0, chartBytes.Length);
			this.width = 510;
			this.height = 310;
			return chartBytes;
		}

		public override object GenerateOutput(ReportSet reportSet)
		{
			reportSet = (ReportSet)base.GenerateOutput(reportSet);
			byte[] imageBytes = this.GenerateImage(reportSet);
			if (imageBytes == null)
			{
				// The string "0" tells the caller there is no image instead of a file id.
				return "0";
			}
			FileContentGenerator fileContentGenerator = new FileContentGenerator(Guid.NewGuid().ToString(), imageBytes, string.Concat("chart_", "example.png"), "image/png");
			return ResponseServer.Add(fileContentGenerator);
		}
	}
}
