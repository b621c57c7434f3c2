/*
 * Draws a 3D funnel chart with the Dundas web chart control from labels and values produced by a
 * funnel data generator. The constructor registers the chart's editable properties, and DrawChart
 * reads them back through GetChartProperty. DrawChart uses them to size the chart and build point
 * labels, and, when a target report is chosen, to attach drilldown links or hover handlers to the
 * points. DrawChart also writes a plain-text summary of the points into altText.
 */
namespace Teltera.AdHoc
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using System.Web;
	using System.Web.Caching;
	using Dundas.Charting.WebControl;
    
	[Serializable]
	public class DundasFunnelChart : DundasChart
	{
		/// <summary>
		/// DrawChart casts DataGenerator to FunnelChartDataGenerator, so this override must keep
		/// returning that type.
		/// </summary>
		public override ChartDataGeneratorBase CreateDataGenerator()
		{
			return new FunnelChartDataGenerator();
		}

		protected override void DrawChart(Report report, Dundas.Charting.WebControl.Chart chart, out string altText)
		{
			bool isModeWidth = (GetChartProperty(report, "Mode") as String) == "Width";
			// Outside the Enterprise edition the method returns before adding any chart area or
			// series, so the chart stays empty and altText is blank.
			if (License.Current.Edition != TelteraAdHocEdition.Enterprise)
			{
				altText = "";
				return;
			}
			chart.Palette = ChartColorPalette.Bright;

			//decode labels
			int n = ((FunnelChartDataGenerator)DataGenerator).Labels.Length;
			// Labels are decoded in place in the generator's array. The decoded text is what
			// DataBindXY binds, and it later feeds the point URLs and the alt text.
			for (int i = 0; i < n; i++)
			{
				((FunnelChartDataGenerator)DataGenerator).Labels[i] = HttpUtility.HtmlDecode(
					((FunnelChartDataGenerator)DataGenerator).Labels[i]);
			}

			// Scale is a comma list of percentages. Spaces and a trailing % are stripped and
			// unparsable entries dropped, but only the first number scales both sides. For example
			// "75%, 50" yields 75, so a chart 400 high becomes 300.
			string scale = (string)GetChartProperty(report, "Scale");
			if (!string.IsNullOrEmpty(scale))
			{
				scale = scale.Replace(" ", "");
				String[] strs = scale.Split(new char[] { ',' });
				List<string> strList = new List<string>();
				List<int> values;
				for (int i = 0; i < strs.Length; i++)
				{
					string s = strs[i];
					if (s.EndsWith("%"))
						s = s.Substring(0, s.Length - 1);

					strList.Add(s);
				}
				values = new List<int>();
				for (int i = 0; i < strList.Count; i++)
				{
					int nValue;
					if (int.TryParse(strList[i], out nValue))
						values.Add(nValue);
				}
				if (values.Count > 0)
				{
					chart.Height = (System.Web.UI.WebControls.Unit)
						Math.Round(chart.Height.Value * values[0] / 100.0);
					chart.Width = (System.Web.UI.WebControls.Unit)
						Math.Round(chart.Width.Value * values[0] / 100.0);
				}
			}
			// Both explicit sizes must be present and must box an int; any other type makes the
			// cast throw and counts as -1, which skips the resize. Given 600 by 400 the chart
			// becomes 550 by 320, overriding any Scale result.
			object setWidth = GetChartProperty(report, "SetWidth");
			object setHeight = GetChartProperty(report, "SetHeight");
			if (setWidth != null && setHeight != null)
			{
				int width, height;
				try { width = (int)setWidth; }
				catch { width = -1; }
				try { height = (int)setHeight; }
				catch { height = -1; }
				if (width > 0 && height > 0)
				{
					chart.Width = (System.Web.UI.WebControls.Unit)(width - 50);
					chart.Height = (System.Web.UI.WebControls.Unit)(height - 80);
				}
			}


			ChartArea chartArea = chart.ChartAreas.Add("Default");
			chartArea.Area3DStyle.Enable3D = true;
			chartArea.Area3DStyle.Light = LightStyle.Realistic;
            
			// When set, the Y axis format is reused inside the value label built below.
			if (this.ValueFormat != null)
				chartArea.AxisY.LabelStyle.Format = this.ValueFormat;

			Series series = chart.Series.Add("Default");
			series.ChartArea = "Default";
			series.Points.DataBindXY(((FunnelChartDataGenerator)DataGenerator).Labels,
				((FunnelChartDataGenerator)DataGenerator).Values);
			series.Type = SeriesChartType.Funnel;
			series["FunnelLabelStyle"] = "OutsideInColumn";
			series["FunnelPointGap"] = "5";
            
			// In width mode the Y values set segment width, otherwise segment height; any Mode
			// other than "Width" falls to height.
			series["FunnelStyle"] = isModeWidth ? "YIsWidth" : "YIsHeight";
			series.ShowInLegend = false;

			// These casts assume the properties hold bools, which the constructor's checkbox
			// properties provide.
			bool showValue = (bool)GetChartProperty(report, "ShowValue");
			bool showSliceLabels = (bool)GetChartProperty(report, "ShowSliceLabels");
			bool showPercentage = (bool)GetChartProperty(report, "ShowPercentage");

			// Label keywords are joined with spaces. All three options give "#VALX #VALY1{fmt}
			// (#PERCENT{P1})", while percentage alone gives "#PERCENT{P1}" without parentheses.
			StringBuilder labelsbuilder = new StringBuilder();
			if (showSliceLabels)
				labelsbuilder.Append("#VALX");
			if (showValue)
			{
				if (showSliceLabels)
					labelsbuilder.Append(" ");
				labelsbuilder.Append(string.Format("#VALY1{0}", "{" + chartArea.AxisY.LabelStyle.Format + "}"));
			}
			if (showPercentage)
			{
				labelsbuilder.Append(showSliceLabels || showValue ? " (#PERCENT{P1})" : "#PERCENT{P1}");
			}
			series.Label = labelsbuilder.ToString();
			series.LegendText = "#VALX";

			string targetReportName = (string)GetChartProperty(report, "TargetReport");
			if (!string.IsNullOrEmpty(targetReportName))
			{
				// "(AUTO)" is extended with the current report set's web name, or "(SELF)" when it
				// has none. It then gets a query part. If the first field is grouped, that part
				// binds the field's GUID to the clicked label; otherwise it is an automatic
				// drilldown flag. This requires the report to have at least one field.
				if (targetReportName == "(AUTO)")
				{
                    string reportUrlName;
                    if (AdHocContext.CurrentReportSet.TryGetFullName(out reportUrlName))
                        reportUrlName = Utility.ReportNameToWebName(reportUrlName);
                    else
						reportUrlName = "(SELF)";
					targetReportName = targetReportName + "_" + reportUrlName + AdHocSettings.UrlParametersSeparator;
					Field targetfield = report.Fields[0];
					if (StandardAggregateFunctionKey.IsGroup(targetfield.AggregateFunctionKey))
					{
						targetReportName = targetReportName + HttpUtility.UrlEncode(targetfield.GUID) + "=###LEGENDTEXT###";
					}
					else
					{
						targetReportName += "AutoDrilldownFilters=1";
					}


				}
				else
				{
                    targetReportName = Utility.ReportNameToWebName(targetReportName);
				}

				string effect = (string)GetChartProperty(report, "Effect");

				// When the first field uses a date grouping key, that key is appended to each URL
				// as a ddkaggr parameter; otherwise that slot is empty.
				StandardAggregateFunction functionInfo = report.Fields[0].AggregateFunction as StandardAggregateFunction;
				string dateFormatFunction = string.Empty;
				if (functionInfo != null)
				{
					if (StandardAggregateFunctionKey.IsGroupDate(functionInfo.FunctionKey))
						dateFormatFunction = (string)functionInfo.FunctionKey;
				}

				string url;
				// In every branch ###LEGENDTEXT### passes through the first string.Format
				// untouched, since that call fills {0} to {3}. It is then turned into {0}, so a
				// second Format can insert each point's axis label.
				switch (effect)
				{
					case "Popup":
						url = "javascript:Modal_ShowPopupDiv('{0}" + AdHocSettings.ReportNameParameterName + "{1}" +
							AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator +
							"reportonly=1{2}" + AdHocSettings.UrlParametersSeparator + "paging=0" + AdHocSettings.UrlParametersSeparator +
							"ddkvalue=###LEGENDTEXT###{3}')";
						object[] urlParams = new object[] { AdHocSettings.ResponseServerWithDelimiter, 
							Utility.ReportNameToInternalJavascriptName(targetReportName), 
							Utility.MasterReport + Utility.GetSubMasterReport(report.Name), null };
						if (!string.IsNullOrEmpty(dateFormatFunction))
							urlParams[3] = AdHocSettings.UrlParametersSeparator + "ddkaggr=" + 
								dateFormatFunction;
						else
							urlParams[3] = "";
						url = string.Format(url, urlParams);
						url = url.Replace("###LEGENDTEXT###", "{0}");
						foreach (DataPoint point in series.Points)
						{
							// Popup links run a JavaScript call that opens a popup div, and each
							// axis label is URL-encoded twice before insertion.
							string subUrl = string.Format(url, HttpUtility.UrlEncode(HttpUtility.UrlEncode(point.AxisLabel)));
							point.Href = subUrl;
							point.LabelHref = subUrl;
							point.LegendHref = subUrl;
						}
						break;
					// Link points at the report viewer and puts a TARGET attribute on every map
					// area, so the target report opens in a new window.
					case "Link":
						string attr = "TARGET='_blank'";
						url = "{0}" + AdHocSettings.ReportNameParameterName + "{1}{2}" +
							AdHocSettings.UrlParametersSeparator + "ddkvalue=###LEGENDTEXT###{3}";
						urlParams = new object[] { AdHocSettings.ReportViewerWithDelimiter, 
							Utility.ReportNameToInternalJavascriptName(targetReportName), 
							Utility.MasterReport + Utility.GetSubMasterReport(report.Name), null };
						if (!string.IsNullOrEmpty(dateFormatFunction))
							urlParams[3] = "&ddkaggr=" + 
								dateFormatFunction;
						else
							urlParams[3] = "";
						url = string.Format(url, urlParams);
						url = url.Replace("###LEGENDTEXT###", "{0}");
						foreach (DataPoint point in series.Points)
						{
							string subUrl = string.Format(url, HttpUtility.UrlEncode(point.AxisLabel));
							point.Href = subUrl;
							point.LabelHref = subUrl;
							point.LegendHref = subUrl;
							point.MapAreaAttributes = attr;
							point.LegendMapAreaAttributes = attr;
							point.LabelMapAreaAttributes = attr;
						}
						break;
					case "Hover":
						// Mobile devices get a popup link built like the Popup effect's instead of
						// mouse handlers.
						if (Utility.IsMobileDevice)
						{
							url = string.Format("javascript:Modal_ShowPopupDiv('{0}" + AdHocSettings.ReportNameParameterName + "{1}" +
							AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator +
							"reportonly=1{2}" + AdHocSettings.UrlParametersSeparator + "paging=0" + AdHocSettings.UrlParametersSeparator +
							"ddkvalue=###LEGENDTEXT###{3}')", AdHocSettings.ResponseServerWithDelimiter,
							Utility.ReportNameToInternalJavascriptName(targetReportName),
							Utility.MasterReport + Utility.GetSubMasterReport(report.Name), string.IsNullOrEmpty(dateFormatFunction) ?
								"" : "&ddkaggr=" + dateFormatFunction);
							url = url.Replace("###LEGENDTEXT###", "{0}");
							foreach (DataPoint point in series.Points)
							{
								string subUrl = string.Format(url, HttpUtility.UrlEncode(HttpUtility.UrlEncode(point.AxisLabel)));
								point.Href = subUrl;
								point.LabelHref = subUrl;
								point.LegendHref = subUrl;
							}
						}// hover effect does not work on mobile devices
						else
						{
							url = "{0}" + AdHocSettings.ReportNameParameterName + "{1}" +
							AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator +
							"reportonly=1{2}" + AdHocSettings.UrlParametersSeparator + "paging=0" + AdHocSettings.UrlParametersSeparator +
							"ddkvalue=###LEGENDTEXT###{3}";
							urlParams = new object[] { AdHocSettings.ResponseServerWithDelimiter, 
							Utility.ReportNameToInternalJavascriptName(targetReportName),
							Utility.MasterReport + Utility.GetSubMasterReport(report.Name), null };
							if (!string.IsNullOrEmpty(dateFormatFunction))
								urlParams[3] = "&ddkaggr=" +
									dateFormatFunction;
							else
								urlParams[3] = "";
							url = string.Format(url, urlParams);
							url = url.Replace("###LEGENDTEXT###", "{0}");
							foreach (DataPoint point in series.Points)
							{
								// On other devices no link is set; each point's map areas call
								// DisplayTooltip with the point's URL on mouse over and with an
								// empty string on mouse out.
								string attribute = "onmouseover=\"DisplayTooltip('" + string.Format(url, HttpUtility.UrlEncode(point.AxisLabel)) +
									"');\" onmouseout=\"DisplayTooltip('');\"";
								point.MapAreaAttributes = attribute;
								point.LegendMapAreaAttributes = attribute;
								point.LabelMapAreaAttributes = attribute;
							}
						}
						break;
					default: //disable drilldown
						break;

				}

				// This runs only when a target report is set. Legends take the axis label, and
				// zero-valued points lose their axis label while keeping it as legend text.
				foreach (DataPoint point in series.Points)
				{
					point.LegendText=point.AxisLabel;
					if (point.YValues[0] == 0)
					{
						string axisLabel = point.AxisLabel;
						point.AxisLabel = "";
						point.LegendText = axisLabel;
					}

				}
			}
             
			// The alt text lists every point as label:value joined by ", ", then swaps the last
			// two characters for a period. Points A=10 and B=5 give "Default data:", a line break,
			// "A:10, B:5." and a final line break. With no points the result is "Default data:."
			// followed by a line break.
			altText = "";
			altText += series.Name + " data:\r\n";
			foreach (DataPoint item in series.Points)
			{
				altText += item.AxisLabel + ":" + item.YValues[0].ToString() + ", ";
			}
			altText = altText.Substring(0, altText.Length - 2) + ".";
			altText += "\r\n";
		}

		/// <summary>
		/// Registers the properties DrawChart reads, with these defaults: percentage and value
		/// labels off, slice labels on, Mode "Height", an empty Scale, no target report and the
		/// Popup effect.
		/// </summary>
		public DundasFunnelChart()
			: base()
		{
			Name = ManagedResources.Instance["Funnel"];
			Properties.Add("ShowPercentage", new CheckBoxChartProperty(false, 
				ManagedResources.Instance["ShowPercentage"]));
			Properties.Add("ShowValue", new CheckBoxChartProperty(false,
				ManagedResources.Instance["ShowValueLabels"]));
			Properties.Add("ShowSliceLabels", new CheckBoxChartProperty(true,
				ManagedResources.Instance["ShowSliceLabels"]));
			System.Collections.Specialized.NameValueCollection modes =
				new System.Collections.Specialized.NameValueCollection();
			modes.Add(ManagedResources.Instance["Width"], "Width");
			modes.Add(ManagedResources.Instance["Height"], "Height");
			Properties.Add("Mode", new DropdownChartProperty("Height",
				ManagedResources.Instance["Mode"], modes));
			Properties.Add("Scale", new TextboxChartProperty("",
				ManagedResources.Instance["ScalePercent"]));
			Properties.Add("TargetReport", new TargetReportChartProperty(
				ManagedResources.Instance["TargetReport"],
				"teltera.pages.designer.ChartTargetReport_OnChange(this)"));
			// Effect keys are the codes matched by DrawChart's switch, and the property is marked
			// Hidden.
			System.Collections.Specialized.NameValueCollection effects =
				new System.Collections.Specialized.NameValueCollection();
			effects.Add("Popup", ManagedResources.Instance["Popup"]);
			effects.Add("Hover", ManagedResources.Instance["Hover"]);
			effects.Add("Link", ManagedResources.Instance["Link"]);
			Properties.Add("Effect", new DropdownChartProperty("Popup",
				ManagedResources.Instance["Effect"], effects));
			Properties["Effect"].Hidden = true;
		}
	}
}
