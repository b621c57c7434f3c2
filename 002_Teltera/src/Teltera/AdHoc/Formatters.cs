/*
 * Turns cells of an AdHocDataTable column into display values: gauge images with optional
 * drill-down links, resized images, percentages, currency, month and quarter labels, and line-fed
 * text. Each formatter is a BaseFormatter. Its GetOutputDataType reports the output type and its
 * Format converts one cell at a time. Several formatters cache per-column data (a sum, a range or
 * output options) on first preparation and reuse it for every row. The gauge formatters share
 * GaugeBaseFormatter.Format, which takes min and max from the subclass's GetRange, draws through
 * the IGaugeDrawer and wraps the image with link and attribute text in an ImageContentGenerator.
 * GaugeFormatter and GaugeDashboardFormatter compute their range in GetOutputDataType only when
 * graphics output is requested, so that call must come before Format for the range to be set;
 * GaugeVariableFormatter reads its range per row from the two following columns.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Globalization;
using Teltera.AdHoc.Gauge;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Base for gauge cells: subclasses supply only the range through GetRange, while this class
	/// handles preparation, the text fallback, drawing, drill-down links and image attributes.
	/// </summary>
	[Serializable]
	public abstract class GaugeBaseFormatter : BaseFormatter
	{
		#region Public properties
		/// <summary>
		/// Set once by the constructor; Format calls its GetGauge for every row and uses its
		/// runtime type name as the image generator's identifier.
		/// </summary>
		public IGaugeDrawer GaugeDrawer { get; private set; }
		#endregion

		#region Protected methos
		/// <summary>
		/// Returns the gauge bounds for one row; NaN in either bound makes Format return DBNull,
		/// and isPower10 asks Format to round the bounds outward to powers of ten.
		/// </summary>
		protected abstract void GetRange(out double min, out double max, int rowNumber, int columnNumber, AdHocDataTable table, out bool isPower10);
		#endregion

		#region Private fields
		/// <summary>
		/// Makes PrepareFormatter run once per instance, so options passed to later calls are
		/// ignored.
		/// </summary>
		private bool _isPrepared;
		private bool _graphicsAllowed;
		/// <summary>
		/// Sum of the whole column, handed to the drawer with every gauge.
		/// </summary>
		private double _sumValues;
		#endregion

		#region Public methods
		public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if (_isPrepared)
				return;

			_sumValues = GetSumValues(table, columnNumber);

			// The Graphics bit decides between image output and percent-string output for the
			// lifetime of this instance.
			_graphicsAllowed = (reportOutputOptions & ReportOutputOptions.Graphics) != 0;

			_isPrepared = true;
		}

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if (!_isPrepared)
				PrepareFormatter(table, columnNumber, reportOutputOptions, field);

			// Image generator type when graphics are allowed, otherwise string.
			return _graphicsAllowed ? typeof(ImageContentGenerator) : typeof(string);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			// Format may be called without preparation; Default options then decide whether
			// graphics are allowed.
			if (!_isPrepared)
				PrepareFormatter(table, columnNumber, ReportOutputOptions.Default, field);

			bool isPower10;
			double passedMin, passedMax;
			GetRange(out passedMin, out passedMax, rowNumber, columnNumber, table, out isPower10);

			if (double.IsNaN(passedMin) || double.IsNaN(passedMax))
				return DBNull.Value;

			double min = 0, max = 0;

			// The three overrides here set isPower10 to false, so for them min and max pass
			// through unchanged.
			if (!isPower10)
			{
				min = passedMin;
				max = passedMax;
			}
			// if min and max are zero - set to 10
			else if (passedMin.IsAboutZero() && passedMax.IsAboutZero())
			{
				min = 0;
				max = 10;
			}
			else if (passedMin * passedMax > 0)
			{
				// Both bounds share a sign, so only the far bound is rounded and the other stays
				// 0, e.g. 20..350 becomes 0..1000 and -350..-20 becomes -1000..0 (the low bound is
				// first pushed 10% further out, -385, then floored).
				if (passedMin > 0)
					max = GetCeiling(passedMax);
				else
					min = GetFloor(passedMin + passedMin * 0.1);
			}
			else
			{
				// Mixed signs round both bounds outward, e.g. -50..350 becomes -100..1000 because
				// -55 floors to -100.
				max = GetCeiling(passedMax);
				min = GetFloor(passedMin + passedMin * 0.1);
			}

			// The cell is read only after the range, so a NaN range returns DBNull even for a
			// filled cell.
			object value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value))
				return DBNull.Value;

			// A non-convertible cell is drawn at the range minimum.
			if (!(value is IConvertible))
				value = min;

			// Without graphics the raw value is shown as a percent, e.g. 0.256 as "25.6%"; the
			// computed range is not used in this case.
			if (!_graphicsAllowed)
				return String.Format("{0:#.#%}", value);

			// Only the linear styles reject an empty or inverted range; other styles pass it to
			// the drawer as it is.
			if (field.GaugeStyle == "Linear" || field.GaugeStyle == "GaugeDashboardLinear" )
			{
				if (min >= max)
					throw new Exception("Gauge Max must be greater than Min");
			}

			// Copies the report's value format string into the chart properties before they are
			// handed to the drawer.
			field.ParentReport.ChartProperties["GaugeValueFormatString"] = field.ParentReport.GaugeValueFormatString;
			var typedValue = ((IConvertible) value).ToDouble(null);

			string addHtml;
			// The drawer returns extra HTML attribute text through addHtml, which is appended to
			// the image attributes at the end.
			Image img = GaugeDrawer.GetGauge(typedValue, min, max, field.GaugeStyle, _sumValues,
											 field.GaugeValuesInCurrencyFormat, field.GaugeColor, out addHtml,
											 field.ParentReport.ChartProperties);
			
			// Put Name field value in image's name attribute
			if (!addHtml.IsNullOrEmpty() && nameField != null)
			{
				// The name attribute is added only when the drawer produced attribute text and a
				// name field exists; the name value is encoded with DdkValueToWebEncoding first.
				addHtml += String.Format(" name=\"{0}\"",
				                         FiltersToolkit.DdkValueToWebEncoding(table.Rows[rowNumber][nameField.Description].ToString()));
			}

			// Custumize gate mage
			if (AdHocSettings.AdHocConfig != null)
				img = AdHocSettings.AdHocConfig.CustomizeGuage(typedValue, min, max, field.GaugeStyle, img);

			// Calculate href for gauge name field
			var url = string.Empty;
			var attr = string.Empty;

			// Auto drill-down on the current report set suppresses the explicit gauge link below.
			bool autoDrilldown = false;
			if (AdHocContext.CurrentReportSet != null)
				autoDrilldown = AdHocContext.CurrentReportSet.AutoDrillDown;

			// A link is built only when the name field names both a target report and an effect,
			// neither of them equals "...", and auto drill-down is off.
			if (nameField != null
				&& !nameField.GaugeTargetReport.IsNullOrEmpty()
				&& !nameField.GaugeTargetEffect.IsNullOrEmpty()
				&& !autoDrilldown
                && nameField.GaugeTargetReport != "..."
                && nameField.GaugeTargetEffect != "...")
			{
				string link = StringToolkit.ProcessResponseHtmlAttribute(Utility.GetDrillDownLink(field.ParentReport, field, nameField, originalTable, rowNumber, 0, true));
				// An empty link makes the cell fall back to its raw value instead of an image.
				if (String.IsNullOrEmpty(link))
					return value;

				string hrefLink = "";
				string attrLink = "";
				// An effect other than these three leaves both href and extra attributes empty.
				switch (nameField.GaugeTargetEffect)
				{
					// Opens the drill-down report in a new browser window.
					case "Link":
						hrefLink = AdHocSettings.ReportViewerWithDelimiterFull + link;
						attrLink = @"TARGET=""_blank""";
						break;
					// Opens the report in a modal popup, passing mw=1 and reportonly=1 as extra
					// URL parameters.
					case "PopUp":
						hrefLink = @"javascript: Modal_ShowPopupDiv('" + AdHocSettings.ResponseServerWithDelimiter + link + AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator + "reportonly=1')";
						break;
					case "Hover":
						// Desktop browsers get mouseover and mouseout tooltip attributes with the
						// escaped report URL; mobile devices get the same popup href as the PopUp
						// effect.
						if (!Utility.IsMobileDevice)
						{
							string hoverLink = AdHocSettings.ResponseServerWithDelimiter + link + AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator + "reportonly=1";
							attrLink = @"onmouseover=""javascript:DisplayTooltip('" +
									   hoverLink.EscapeString() + @"');"" onmouseout=""DisplayTooltip('');""";
						}
						else
							hrefLink = @"javascript: Modal_ShowPopupDiv('" + AdHocSettings.ResponseServerWithDelimiter + link + AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator + "reportonly=1')";					
						break;
				}

				url = hrefLink;
				attr = attrLink;
			}

			// Alt text is "name:value" when a name field exists, otherwise "column
			// description:value", and is attribute-encoded into both alt and longdesc.
			if (AdHocSettings.UseImageDescriptions)
			{
				var altStr = nameField != null ? table.Rows[rowNumber][nameField.Description].ToString() + ":" + table.Rows[rowNumber][field.Description] : field.Description + ":" + table.Rows[rowNumber][field.Description];
				attr += String.Format(" alt=\"{0}\" longdesc=\"{0}\"", System.Web.HttpUtility.HtmlAttributeEncode(altStr));
			}

			attr += " title=\"\"";

			attr = attr + " " + addHtml;

			// URL and attribute text are also packed between "#$" markers into the generator's
			// last argument; Href and Attr are set separately only when non-empty.
			var ret = new ImageContentGenerator(GaugeDrawer.GetType().Name, img, "gauge", true, "#$"+ url + "#$"+ attr + "#$");
			if (!String.IsNullOrEmpty(url))
				ret.Href = url;
			if (!String.IsNullOrEmpty(attr))
				ret.Attr = attr;

			return ret;
		}

		#endregion

		#region Aux methods
		/// <summary>
		/// Rounds to a power of ten by magnitude: 350 gives 1000, while -350 gives -100 because a
		/// negative value takes the floor of its absolute value; near-zero input gives 0.
		/// </summary>
		public static double GetCeiling(double value)
		{
			if (value.IsAboutZero())
				return 0;
			return value > 0 ? GetCeilingForPositive(value) : -1 * GetFloorForPositive(value * (-1));
		}

		/// <summary>
		/// Mirror of GetCeiling: 350 gives 100, -350 gives -1000, near-zero gives 0.
		/// </summary>
		public static double GetFloor(double value)
		{
			if (value.IsAboutZero())
				return 0;
			return value > 0 ? GetFloorForPositive(value) : -1 * GetCeilingForPositive(value * (-1));
		}

		/// <summary>
		/// Ten raised to the rounded-up base-10 logarithm, e.g. 350 gives 10^3; zero gives 0
		/// because Log10(0) is negative infinity.
		/// </summary>
		public static double GetCeilingForPositive(double value)
		{
			if (value < 0)
				throw new ArgumentException("value < 0");

			return Math.Pow(10, Math.Ceiling(Math.Log10(Math.Abs(value))));
		}

		/// <summary>
		/// Same with the logarithm rounded down, e.g. 350 gives 100 and 0.05 gives 0.01.
		/// </summary>
		public static double GetFloorForPositive(double value)
		{
			if (value < 0)
				throw new ArgumentException("value < 0");

			return Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))));
		}

		/// <summary>
		/// Adds every convertible non-null cell; an exception stops the loop, and the sum reached
		/// so far is returned.
		/// </summary>
		static double GetSumValues(AdHocDataTable table, int columnNumber)
		{
			double res = 0;
			try
			{
				for (int i = 0; i < table.Rows.Count; i++)
				{
					object value = table.Rows[i][columnNumber];
					if (value != null && !Convert.IsDBNull(value))
					{
						if (value is IConvertible)
							res += ((IConvertible)value).ToDouble(null);
					}
				}
			}
			catch
			{ ; }
			return res;
		}

		public GaugeBaseFormatter(IGaugeDrawer drawer)
		{
			GaugeDrawer = drawer;
		}
		#endregion

		#region Obsolete methods
		/// <summary>
		/// Lower-case aliases that delegate to the methods above.
		/// </summary>
		[Obsolete]
		public static double getCeiling(double value)
		{
			return GetCeiling(value);
		}
		[Obsolete]
		public static double getFloor(double value)
		{
			return GetFloor(value);
		}
		[Obsolete]
		public static double getCeilingForPositive(double value)
		{
			return GetCeilingForPositive(value);
		}
		[Obsolete]
		public static double getFloorForPositive(double value)
		{
			return GetFloorForPositive(value);
		}
		#endregion
	}

	/// <summary>
	/// Dashboard gauge with style-specific automatic ranges; explicit GaugeMin and GaugeMax values
	/// on the field take precedence.
	/// </summary>
	[Serializable]
	internal class GaugeDashboardFormatter : GaugeBaseFormatter
	{
		/// <summary>
		/// Range computed by GetOutputDataType and returned unchanged for every row by GetRange.
		/// </summary>
		private double _minValue;
		private double _maxValue;

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			// The range is recomputed on every call with graphics options, not only the first;
			// without graphics the fields keep their earlier values.
			if ((reportOutputOptions & ReportOutputOptions.Graphics) != 0)
			{
				_minValue = double.MaxValue;
				_maxValue = double.MinValue;
				// Smallest nonzero absolute value in the column, used for logarithmic minimums.
				double minPositive = double.MaxValue;
				double absMax = 0;
				int count = table.Rows.Count;

				// if not set in the properties, consider min and max values to be gotten from the data
				if (field.GaugeMax == double.MaxValue || field.GaugeMin == double.MinValue)
					for (int i = 0; i < count; i++)
					{
						// The scan runs only when at least one bound is unset; only null and
						// DBNull cells are skipped, so other values must be IConvertible.
						object val = table.Rows[i][columnNumber];
						if (val != null && !Convert.IsDBNull(val))
						{
							double newVal = ((IConvertible)val).ToDouble(null);
							if (newVal < _minValue)
								_minValue = newVal;
							if (newVal > _maxValue)
								_maxValue = newVal;

							double abs = Math.Abs(newVal);
							if (abs > 0 && minPositive > abs)
								minPositive = abs;
							if (absMax < abs)
								absMax = abs;
						}
					}

				// evaluate max value for cases of unset "Max value"
				if (field.GaugeMax != double.MaxValue)
					_maxValue = field.GaugeMax;
				else if (field.GaugeStyle == "Linear" || field.GaugeStyle == "GaugeDashboardLinear")
				{
					double exp = 1;

					// Linear max scales the value to at most 10, takes the whole part plus one and
					// scales back, e.g. 347 becomes 3.47 with exp 100, then 4 * 100 = 400; -347
					// gives -2 * 100 = -200, and -0.5 gives 0.
					while (Math.Abs(_maxValue) > 10)
					{
						_maxValue /= 10;
						exp *= 10;
					}

					double value = Math.Floor(Math.Abs(_maxValue));
					if (_maxValue < 0)
					{
						value = -value;
						if (value > -1)
							value = 0;
						else
							value += 1;
					}
					else
						value += 1;

					_maxValue = value * exp;
				}
				else if (field.GaugeStyle == "Logarithmic")
				{
					// Logarithmic max is the largest magnitude rounded up to a power of ten, with
					// the sign of the data maximum kept.
					bool isNegative = _maxValue < 0;
					_maxValue = GetCeiling(absMax);
					if (isNegative)
						_maxValue = -_maxValue;
				}
				else
					_maxValue = GetCeiling(_maxValue);

				// evaluate min value for cases of unset "Min value"
				if (field.GaugeMin != double.MinValue)
					_minValue = field.GaugeMin;
				else if (field.GaugeStyle == "Linear" || field.GaugeStyle == "GaugeDashboardLinear")
				{
					double exp = 1;
					// Linear min mirrors the max: 347 becomes 3 - 1 = 2, giving 200; -347 gives -4
					// * 100 = -400; values under 1 give 0.
					while (Math.Abs(_minValue) > 10)
					{
						_minValue /= 10;
						exp *= 10;
					}

					double value = Math.Floor(Math.Abs(_minValue));
					if (_minValue < 0)
					{
						value = -value;
						value -= 1;
					}
					else if (value < 1)
						value = 0;
					else
						value -= 1;

					_minValue = value * exp;
				}
				else if (field.GaugeStyle == "Logarithmic")
				{
					// Logarithmic min is the smallest nonzero magnitude floored to a power of ten;
					// if that floor lies within a fifth of itself of the data, it drops further,
					// e.g. 110 floors to 100, which is within 20, so 55 is floored to 10, while
					// 350 keeps 100.
					bool isNegative = _minValue < 0;
					_minValue = GetFloor(minPositive);
					if (Math.Abs(_minValue - minPositive) < Math.Abs(_minValue / 5))
						_minValue = GetFloor(minPositive / 2);

					if (isNegative)
						_minValue = -_minValue;
				}
				else
					_minValue = GetFloor(_minValue);

				//fix case, when min and max in data is the same
				if (_minValue == _maxValue)
				{
					// Equal bounds are widened by one on each side so that a constant column still
					// gets a nonzero span.
					_minValue -= 1;
					_maxValue += 1;
				}

			}
			// The base call runs the one-time preparation and picks image or string output.
			return base.GetOutputDataType(table, columnNumber, reportOutputOptions, field);
		}

		protected override void GetRange(out double min, out double max, int rowNumber, int columnNumber, AdHocDataTable table, out bool isPower10)
		{
			min = _minValue;
			max = _maxValue;
			// Always false, so the base Format uses this range as it is.
			isPower10 = false;
		}

		public GaugeDashboardFormatter(IGaugeDrawer drawer)
			: base(drawer)
		{ }
	}

	/// <summary>
	/// Gauge whose automatic range is the data rounded out to powers of ten, unless the field sets
	/// GaugeMin or GaugeMax.
	/// </summary>
	[Serializable]
	public class GaugeFormatter : GaugeBaseFormatter
	{
		double _minValue;
		double _maxValue;

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if ((reportOutputOptions & ReportOutputOptions.Graphics) != 0)
			{
				_minValue = double.MaxValue;
				_maxValue = double.MinValue;
				int count = table.Rows.Count;

				// if not set in the properties, consider min and max values to be gotten from the data
				if (field.GaugeMax == double.MaxValue || field.GaugeMin == double.MinValue)
					for (int i = 0; i < count; i++)
					{
						object val = table.Rows[i][columnNumber];
						if (val != null && !Convert.IsDBNull(val))
						{
							double newVal = ((IConvertible)val).ToDouble(null);
							if (newVal < _minValue)
								_minValue = newVal;
							if (newVal > _maxValue)
								_maxValue = newVal;
						}
					}

				// Example: data from 20 to 350 gives min 10 and max 1000 when neither bound is
				// set.
				if (field.GaugeMax != double.MaxValue)
					_maxValue = field.GaugeMax;
				else
					_maxValue = GetCeiling(_maxValue);

				if (field.GaugeMin != double.MinValue)
					_minValue = field.GaugeMin;
				else
					_minValue = GetFloor(_minValue);

				//fix case, when min and max in data is the same
				if (_minValue == _maxValue)
				{
					_minValue -= 1;
					_maxValue += 1;
				}
			}
			return base.GetOutputDataType(table, columnNumber, reportOutputOptions, field);
		}

		protected override void GetRange(out double min, out double max, int rowNumber, int columnNumber, AdHocDataTable table, out bool isPower10)
		{
			min = _minValue;
			max = _maxValue;
			isPower10 = false;
		}
		public GaugeFormatter(IGaugeDrawer drawer) : base(drawer) { }
	}

	/// <summary>
	/// Gauge whose range comes, row by row, from the two columns right after the value column.
	/// </summary>
	[Serializable]
	public class GaugeVariableFormatter : GaugeBaseFormatter
	{
		#region Protected methods
		protected override void GetRange(out double min, out double max, int rowNumber, int columnNumber, AdHocDataTable table, out bool isPower10)
		{
			isPower10 = false;
			// Column columnNumber + 1 holds the minimum and columnNumber + 2 the maximum; Format
			// checks that they exist before the base calls this.
			object objMin = table.Rows[rowNumber][columnNumber + 1];
			object objMax = table.Rows[rowNumber][columnNumber + 2];
			var valueMin = objMin as IConvertible;
			var valueMax = objMax as IConvertible;
			try
			{
				min = valueMin == null ? double.NaN : valueMin.ToDouble(null);
				max = valueMax == null ? double.NaN : valueMax.ToDouble(null);

				if (min != double.NaN && max != double.NaN)
				{
// ReSharper disable CompareOfFloatsByEqualityOperator
					if (min == max)
					{
						// Equal bounds move the minimum 10% further from zero, or to -0.1 at zero,
						// e.g. 50..50 becomes 45..50 and then 45..100 after rounding; 0..0 becomes
						// -0.1..0 and then -1..0.
						if (min == 0)
							min = -0.1;
						else if (min < 0)
							min = min + min * 0.1;
						else
							min = min - min * 0.1;
					}

					if (min == 0 && max == 0)
					{
						min = 0;
						max = 10;
					}
// ReSharper restore CompareOfFloatsByEqualityOperator
					else if (min * max > 0)
					{
						// Same rounding as the isPower10 path of Format: when both bounds share a
						// sign, only the far bound is rounded outward, e.g. -80..-20 becomes
						// GetFloor(-88) = -100 to -20.
						if (min > 0)
							max = GetCeiling(max);
						else
							min = GetFloor(min + min * 0.1);
					}
					else
					{
						// Mixed signs round both bounds, e.g. -20..80 becomes -100..100.
						max = GetCeiling(max);
						min = GetFloor(min + min * 0.1);
					}
				}
				// A range still empty or inverted after rounding becomes NaN so that Format
				// returns DBNull, e.g. -5..-50 gives -10..-50.
				if (min >= max)
				{
					min = Double.NaN;
					max = Double.NaN;
				}
			}
			catch
			{
				// A cell whose conversion throws also yields NaN bounds.
				min = double.NaN;
				max = double.NaN;
			}
			if(min == double.NaN || max == double.NaN)
			{
				min = double.NaN;
				max = double.NaN;
			}
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			// check existance of min and max columns
			if (table.Columns.Count <= columnNumber + 2)
				return DBNull.Value;

			// The original table is passed to the base as null.
			return base.Format(table, rowNumber, columnNumber, field, null, nameField);
		}
		#endregion//Protected methods

		public GaugeVariableFormatter(IGaugeDrawer drawer) : base(drawer) { }
	}

	/// <summary>
	/// Renders byte arrays, Image values and ImageContentGenerator values as images registered with
	/// ResponseServer and returns its template string; other values are returned unchanged.
	/// </summary>
	internal class ImageFormatter : BaseFormatter
	{
		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			return typeof(string);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			object value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value))
				return "";

			Image img = null;
			if (value is byte[])
			{
				byte[] data = (byte[])value;
				try
				{
					// Decoding first skips the first 78 bytes and then retries with the whole
					// array; if both attempts fail, the byte array itself is returned.
					img = Image.FromStream(new MemoryStream(data, 78, data.Length - 78));
				}
				catch (Exception)
				{
					try
					{
						img = Image.FromStream(new MemoryStream(data));
					}
					catch (Exception)
					{
						//just keep going
					}
				}
			}

			if (value is ImageContentGenerator)
				img = (value as ImageContentGenerator).Image;

			if (value is Image)
				img = value as Image;

			if (img != null)
			{
				// Images larger than AdHocSettings.MaxImageSize in either dimension are scaled by
				// one factor to fit, e.g. 1600x900 within 800x600 uses step 2 and becomes 800x450;
				// any failure keeps the original image.
				if (img.Width > AdHocSettings.MaxImageSize.Width || img.Height > AdHocSettings.MaxImageSize.Height)
				{
					try
					{
						Graphics.FromImage(new Bitmap(img.Width, img.Height, PixelFormat.Format32bppRgb)).DrawImage(img, 0, 0);
						float step = Math.Max((float)img.Width / AdHocSettings.MaxImageSize.Width, (float)img.Height / AdHocSettings.MaxImageSize.Height);
						var resized = new Bitmap((int)Math.Round(img.Width / step), (int)Math.Round(img.Height / step));
						using (Graphics canvas = Graphics.FromImage(resized))
						{
							canvas.CompositingQuality = CompositingQuality.HighQuality;
							canvas.InterpolationMode = InterpolationMode.HighQualityBicubic;
							canvas.SmoothingMode = SmoothingMode.HighQuality;
							canvas.DrawImage(img, 0, 0, resized.Width, resized.Height);
						}
						img = resized;
					}
					catch
					{ }
				}
			}

			if (value is ImageContentGenerator)
			{
				var icg = value as ImageContentGenerator;
				// A generator value is registered again with the possibly resized image, keeping
				// its ID, file name, Href and Attr.
				return (ResponseServer.Add(new ImageContentGenerator(icg.ID, img, icg.OutputFileName)
				{
					Href = icg.Href,
					Attr = icg.Attr
				})).CreateTemplateString();
			}

			return img != null ? (ResponseServer.Add(new ImageContentGenerator(img, "column_image"))).CreateTemplateString() : value;
		}
	}

	/// <summary>
	/// Returns cell text, prefixed with a line break when the output is not HTML.
	/// </summary>
	[Serializable]
	internal class LineFeedFormatter : BaseFormatter
	{
		bool _isPrepared;
		/// <summary>
		/// Options captured at the first preparation; Format reads only the Html flag from them.
		/// </summary>
		ReportOutputOptions _options;

		public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if (_isPrepared)
				return;

			_options = reportOutputOptions;
			_isPrepared = true;
		}

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if (!_isPrepared)
				PrepareFormatter(table, columnNumber, reportOutputOptions, field);

			return typeof(string);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			object value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value))
				return DBNull.Value;

			// If Format runs before any preparation, the options are still zero, so the newline is
			// added.
			if ((_options & ReportOutputOptions.Html) == 0)
				return Environment.NewLine + value;
			else
				return string.Format("{0}", value);
		}
	}
    
    /// <summary>
    /// Shows a number stored in hundredths as currency.
    /// </summary>
    [Serializable]
	public class MoneyDividedByHundredFormatter : BaseFormatter
    {
        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            return typeof(string);
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
        {
            object value = table.Rows[rowNumber][columnNumber];
            if (value == null || Convert.IsDBNull(value))
                return DBNull.Value;

            decimal parsed;
            try
            {
                // Unconvertible values are returned as they are; otherwise 12345 becomes 123.45 in
                // CurrentCulture's two-decimal currency format.
                parsed = Convert.ToDecimal(value);
            }
            catch
            {
                return value;
            }
            return string.Format(CurrentCulture, "{0:C2}", parsed / 100m);
        }

		public override string JSFormatter()
		{
            // The JavaScript format pattern is the current culture's two-decimal currency
            // rendering of zero, and the function divides by 100 before formatting.
            return "function(val, d, vis, metric) { return jq$.formatNumber(val/100., {format:'" + string.Format(CurrentCulture, "{0:C2}", 0) + "', locale:'" + CurrentCulture.Name + "'});}";
		}

    }

	/// <summary>
	/// Month numbers 1 to 12 become month names in CurrentCulture; other or unparsable values are
	/// returned as their string, and null or DBNull gives null.
	/// </summary>
	[Serializable]
	internal class MonthNameFormatter : BaseFormatter
	{
		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			return typeof(string);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			object value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value))
				return null;

			try
			{
				int m = int.Parse(value.ToString());
				if (m > 0 && m < 13)
					return m.GetMonthName(CurrentCulture);
			}
			catch { }
			return value.ToString();
		}
	}

	[Serializable]
	public class PercentOfGroupFormatter : BaseFormatter
	{
		private bool _isPrepared;
		/// <summary>
		/// Column total computed once, reused for every row and embedded into the JavaScript
		/// formatter.
		/// </summary>
		internal double Sum { get; set; }
		private readonly bool _useRounding;

		private double CalcSum(AdHocDataTable table, int columnNumber)
		{
			var sum = 0.0;
			var count = table.Rows.Count;
			for (int i = 0; i < count; i++)
			{
				var val = table.Rows[i][columnNumber];
				if (val != null && !Convert.IsDBNull(val))
				{
					sum += ((IConvertible)val).ToDouble(null);
				}
			}
			return sum;
		}

		public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if (_isPrepared)
				return;

			Sum = CalcSum(table, columnNumber);
			_isPrepared = true;
		}

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if (!_isPrepared)
				PrepareFormatter(table, columnNumber, reportOutputOptions, field);

			return typeof(string);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			if (!_isPrepared)
				PrepareFormatter(originalTable ?? table, columnNumber, ReportOutputOptions.Default, field);

			object value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value))
				return DBNull.Value;

			// A zero total gives DBNull instead of dividing.
			if (Sum.IsAboutZero())
				return DBNull.Value;

			var res = ((IConvertible) value).ToDouble(null)/Sum;
			// With rounding, a share of 0.1234 shows as "12.3%"; without it, up to 14 fractional
			// digits are kept below a ratio of 10 (1000%) and 13 from there on.
			if (_useRounding)
				return String.Format("{0:0.0%}", res);

			return String.Format("{0:0." + new String('#', res < 10 ? 14 : 13) + "%}", res);
		}

		public override string JSFormatter()
		{
			// The JavaScript version multiplies by 100 itself and appends the percent sign;
			// Array(n).join('#') yields n - 1 hash characters, so 15 and 14 give 14 and 13 digits.
			// Sum is written in the invariant culture so its decimal point is valid JavaScript.
			return "function(val, d, vis, metric) { " +
				"var sum = " + Sum.ToString(CultureInfo.InvariantCulture) + "; " +
				"var res = (val * 100 / sum); " +
				(_useRounding
					? "res = jq$.formatNumber(res, {format: '0.0', locale: '" +
						CurrentCulture.Name + "'});"
					: "res = jq$.formatNumber(res, {format: '0.' + Array(res < 10 ? 15 : 14).join('#'), locale: '" +
						CurrentCulture.Name + "'});") +
				" return res + '%';}";
		}

		/// <summary>
		/// Constructor for PercentOfGroupFormatter object
		/// </summary>
		/// <param name="useRounding">whether to use rounding when calculating percents</param>
		public PercentOfGroupFormatter(bool useRounding)
		{
			_useRounding = useRounding;
		}
	}

	/// <summary>
	/// Builds a quarter label from a string made of two parts separated by '-'.
	/// </summary>
	[Serializable]
	public class QuarterFormater : BaseFormatter
	{
		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			return typeof(string);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			object value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value))
				return null;

			// The cell is cast to string, so it must hold one; e.g. "A-3" becomes "A-", then the
			// "Quarter" resource text, then "3"; any other part count gives null.
			string[] parts = ((string) value).Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 2)
				return string.Format("{0}-{1}{2}", parts[0], ManagedResources.Instance["Quarter"], parts[1]);

			return null;
		}
	}
}
