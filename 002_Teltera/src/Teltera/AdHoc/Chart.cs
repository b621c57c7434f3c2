using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc
{
	/// <summary>
	/// A base class for all charts
	/// </summary>
	[Serializable]
	public abstract class Chart
	{
		/// <summary>
		/// Render chart, returns System.Web.UI.Control
		/// </summary>
		/// <param name="report">Current Report</param>
		public abstract Control Render(Report report, string mwSet);

		/// <summary>
		/// Render chart to passed Graphics
		/// </summary>
		/// <param name="report"></param>
		/// <param name="g"></param>
		public abstract void Render(Report report, Graphics g);

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Chart"/> is hidden.
		/// </summary>
		/// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
		public bool Hidden { get; set; }
		/// <summary>
		/// Gets the items.
		/// </summary>
		/// <value>The items.</value>
		private ChartItemCollection _items = new ChartItemCollection();
		public ChartItemCollection Items
		{
			get
			{
				// An empty collection counts as not yet built, so every read retries the generator
				// until it yields at least one item.
				if (_items.Count == 0)
				{
					// The generator is created lazily and is never serialized, so after
					// deserialization it is rebuilt on first access.
					var g = DataGenerator;
					if (g != null)
						_items = g.CreateChartItems();
				}
				return _items;
			}
		}
		/// <summary>
		/// Gets the data generator.
		/// </summary>
		/// <value>The data generator.</value>
		[NonSerialized]
		private ChartDataGeneratorBase _dataGenerator;
		[NonSerialized]
		internal TableFormatResultCollection TableCollection;
		public ChartDataGeneratorBase DataGenerator
		{
			get
			{
				// CreateDataGenerator runs at most once per instance unless it returns null, in
				// which case it is retried on every access.
				return _dataGenerator ?? (_dataGenerator = CreateDataGenerator());
			}
		}
		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		/// <value>The width.</value>
		public Unit Width { get; set; }
		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		/// <value>The height.</value>
		public Unit Height { get; set; }
		/// <summary>
		/// Gets the properties.
		/// </summary>
		/// <value>The properties.</value>
		public ChartPropertyCollection Properties { get; private set; }
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }
		/// <summary>
		/// Force chart to use specified width and height when they are not equal to 0.
		/// </summary>
		public bool ForceSize { get; set; }
		/// <summary>
		/// Initializes a new instance of the <see cref="Chart"/> class.
		/// </summary>
		protected Chart()
		{
			Properties = new ChartPropertyCollection();
		}
		/// <summary>
		/// Creates the data generator.
		/// </summary>
		/// <returns></returns>
		public virtual ChartDataGeneratorBase CreateDataGenerator()
		{
			return null;
		}
		/// <summary>
		/// Gets the chart property.
		/// </summary>
		/// <param name="report">The report.</param>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public object GetChartProperty(Report report, string name)
		{
			// Report-level values take precedence over the chart's own defaults; an unknown name
			// yields null.
			if (report.ChartProperties.ContainsKey(name))
				return report.ChartProperties[name];
			else if (Properties.Contains(name))
				return Properties[name].DefaultValue;
			return null;
		}

		/// <summary>
		/// Render chart, returns bitmap
		/// </summary>
		/// <param name="report">The report.</param>
		/// <returns></returns>
		public virtual Bitmap Render(Report report)
		{
			OnPreRender(report);
			Bitmap returnBitmap;

			// The scratch surface is twice the configured size, so the renderer can draw beyond
			// Width and Height without being clipped; for 400x300 it is 800x600.
			var correctionBitmap = new Bitmap(Convert.ToInt32(Width.Value) * 2, Convert.ToInt32(Height.Value) * 2);
			using (Graphics g = Graphics.FromImage(correctionBitmap))
			{
				var logo = Teltera.AdHoc.Report.GenerateLogoImage(false, report.ParentReportSet.ReportSetType == ReportSetType.DashboardDesigner);
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				// The subclass draws into the scratch bitmap first; the result is then sized from
				// the graphics clip, which the renderer may have narrowed.
				Render(report, g);
				
				// ZedGraph charts are sized from the visible clip bounds, all other charts from
				// the raw clip bounds.
				if (this is ZedGraphChart)
					returnBitmap = new Bitmap((int)g.VisibleClipBounds.Width, (int)g.VisibleClipBounds.Height, g);
				else
					returnBitmap = new Bitmap((int)g.ClipBounds.Width, (int)g.ClipBounds.Height, g);
				
				using (Graphics rg = Graphics.FromImage(returnBitmap)) {
					// Copies the top-left part of the scratch image into the result at the
					// result's size, cropping away the unused margin.
					rg.DrawImage(correctionBitmap, 0, 0);
				}

				// The logo is drawn onto the returned bitmap after the copy has been made, so it
				// appears over the chart.
				if (logo != null)
				{
					//режем меньшую сторону
					var ratio = (double)returnBitmap.Width / logo.Width;
					// The logo is scaled to fit both dimensions; for a 200x100 target and a
					// 100x100 logo, the width ratio 2 would give height 200, so the height ratio 1
					// is used.
					if (logo.Height * ratio > returnBitmap.Height)
						ratio = (double)returnBitmap.Height / logo.Height;

					//натурные размеры лого
					int desiredHeight = Convert.ToInt32(logo.Height * ratio);
					int desiredWidth = Convert.ToInt32(logo.Width * ratio);

					ImageAttributes imgAttributes = new ImageAttributes();
					ColorMatrix clrMatrix = new ColorMatrix();
					// Matrix33 scales the alpha channel, so the logo is drawn at half opacity.
					clrMatrix.Matrix33 = .5F;
					imgAttributes.SetColorMatrix(clrMatrix);

					//левый верхний угол
					Point[] points =
						 {
							 new Point(0, 0),
							 new Point(desiredWidth, 0),
							 new Point(0, desiredHeight)
						 };

					Rectangle srcRectangle;
					srcRectangle = new Rectangle(0, 0, logo.Width, logo.Height);
					using (Graphics lg = Graphics.FromImage(returnBitmap))
						lg.DrawImage(logo, points, srcRectangle, GraphicsUnit.Pixel, imgAttributes);
				}
			}
			
			return returnBitmap;
		}

		public void Render(Report report, System.IO.Stream stream, ImageFormat format)
		{
			using (var img = Render(report))
				img.Save(stream, format);
		}

		/// <summary>
		/// Sets the data.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="report">The report.</param>
		public virtual void SetData(AdHocDataTable dataTable, Report report = null)
		{
			if (DataGenerator != null)
				DataGenerator.ExctractData(dataTable, report);
		}
		/// <summary>
		/// Called when [pre render].
		/// </summary>
		/// <param name="report">The report.</param>
		protected virtual void OnPreRender(Report report)
		{
		}

		/// <summary>
		/// Modifies chart control properties by custom config.
		/// </summary>
		/// <param name="report">The report object, may be null.</param>
		/// <param name="chart">Control of actual (Doda.Chart or other custom implementation) chart. May not be Doda.Chart.</param>
		protected void OnRender(Report report, Object chart)
		{
			if (AdHocSettings.AdHocConfig != null)
			{
				// Customization hooks always receive a table of properties, empty when no report
				// is given.
				var chartProperties = report != null ? report.ChartProperties : new Hashtable();
				AdHocSettings.AdHocConfig.CustomizeChart(chart);
				AdHocSettings.AdHocConfig.CustomizeChart(chart, chartProperties);

				// The Dundas-specific hook runs only for DundasChart subclasses and only after
				// both general hooks.
				if (this is DundasChart)
					AdHocSettings.AdHocConfig.CustomizeDundasChart(chart, chartProperties, this.GetType());
			}
		    // The delegate runs independently of AdHocConfig, after any config hooks.
		    if (AdHocSettings.CustomizeChartDelegate != null)
		    {
                AdHocSettings.CustomizeChartDelegate(chart);
		    }
		}

		/// <summary>
		/// Modifies chart control properties by custom config. It uses a report based by the first non-empty in the current report set. 
		/// In the most cases it should provide relevant results.
		/// </summary>
		/// <param name="chart"></param>
		[Obsolete("Use OnRender(Report, object)")]
		protected void OnRender(Object chart)
		{
			// Uses the first chart report in the current set that has at least one field; if none
			// matches, null is passed as the report.
			this.OnRender(AdHocContext.CurrentReportSet.Reports.All.FirstOrDefault(r => r.IsChart && r.Fields.Count > 0), chart);
		}
	}
}
