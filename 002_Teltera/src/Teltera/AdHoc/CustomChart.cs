/*
 * Builds a chart control from a user-supplied script instead of generated options: Render copies
 * the report's chart properties, turns animation off for PDF and picture output, and splices the
 * parent report set's data, rendered as JavaScript arrays, into the script wherever a fixed
 * placeholder comment appears. The result is returned as a live control, or passed to the picture
 * renderer when the report is being rendered to an image. A small holder class pairs an effect
 * script with its name.
 */
using System;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Web.UI;
using Teltera.Web.UI.HighCharts;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Options;

namespace Teltera.AdHoc
{
    [Serializable]
    public class HighChartCustomChart : HighChart
    {
        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            return new FunnelChartDataGenerator();
        }

        public override Control Render(Report report, string mwSet)
        {
            var chart = new Teltera.Web.UI.HighCharts.CustomChart();
            chart.RepresentedChartProperties = report.ChartProperties;
            chart.IsAnimationEnabled = !report.IsPdfPrint && !report.IsRenderingToPicture;

            var script = (string)GetChartProperty(report, "CustomScript");
            // A null script skips the splice and is assigned as is; the ordinal search only
            // decides whether to render the arrays, and Replace then fills every occurrence of the
            // placeholder.
            if (script != null && script.IndexOf("/*ReportJsonData*/", StringComparison.Ordinal) >= 0)
            {
                var reportJsonData = FormRenderer.RenderJsArrays(report.ParentReportSet);
                script = script.Replace("/*ReportJsonData*/", reportJsonData);
            }
            
            chart.Script = script;

            if (!report.IsRenderingToPicture)
                return chart;
            else
            {
                return RenderAsPicture(chart, report, mwSet);
            }
        }

        [Obsolete]
        public void SetIsAnimationEnabled(bool enabled)
        {

        }

        public HighChartCustomChart()
        {
            Name = ManagedResources.Instance["Custom"];
            var sizeOptions = new NameValueCollection
                                  {
                                      { ManagedResources.Instance["Width"], "Width" },
                                      { ManagedResources.Instance["Height"], "Height" } };
            // The script defaults to empty, so nothing is spliced until the user enters one.
            Properties.Add("CustomScript", new TextAreaChartProperty("", ManagedResources.Instance["CustomScript"]));
            Properties.Add("Mode", new DropdownChartProperty("Height", ManagedResources.Instance["Mode"], sizeOptions));
        }
    }

    public class HighChartEffectScript
    {
        private string script;
        private string effectName;

        public string Script
        {
            get { return script; }
            set { script = value; }
        }

        public string EffectName
        {
            get { return effectName; }
            set { effectName = value; }
        }

        public HighChartEffectScript(string script, string effectName)
        {
            this.script = script;
            this.effectName = effectName;
        }
    }
}
