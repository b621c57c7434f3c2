/*
 * Hosts a caller-written Highcharts script in a HighChartBase control, with no configuration
 * object.
 */
using System;
using Teltera.Web.UI.HighCharts.Options;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Helpers;

namespace Teltera.Web.UI.HighCharts
{
	[Serializable]
	public class CustomChart: HighChartBase
	{
		private string script;

		public string Script
		{
			get
			{
				return this.script;
			}
			set
			{
				this.script = value;
			}
		}

		protected override string ChartContainerIdPrefix
		{
			get
			{
				return nameof(CustomChart);
			}
		}

		public override HighchartsConfig ChartOptions
		{
			get
			{
				// This class has no config object, so any read of ChartOptions throws.
				throw new NotSupportedException();
			}
		}

		protected override string GenerateInitializationScript()
		{
			// Prepends the containerId and container$ variables for Script to use; a null Script
			// adds nothing.
			return $@"
				var containerId = '{ChartContainerId}';
				var container$ = $('#' + containerId);
				{this.Script}";
		}
	}
}
