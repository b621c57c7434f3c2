/*
 * Turns a table of labels and values into bar chart series. With a Separator column, each distinct
 * separator becomes one BarData whose values line up with the list of distinct labels, kept in
 * order of first appearance. Without that column, all rows form a single unnamed series. Callers
 * read Labels and BarDataArray after ExctractData has run.
 */
namespace Teltera.AdHoc
{
	using Teltera.AdHoc;
	using System;
	using System.Collections;
	using System.Data;

	public abstract class TrendBarChartDataGeneratorBase : ChartDataGeneratorBase
	{
		private ArrayList labels;

		private BarData[] barDataArray;

		public ArrayList Labels
		{
			get
			{
				return this.labels;
			}
		}

		public BarData[] BarDataArray
		{
			get
			{
				return this.barDataArray;
			}
			set
			{
				this.barDataArray = value;
			}
		}

		protected TrendBarChartDataGeneratorBase() : base()
		{
		}

		public override void ExctractData(AdHocDataTable dataTable, Report report = null)
		{
			if (dataTable.Columns.Contains("Separator"))
			{
				ArrayList separators = new ArrayList();
				ArrayList labelList = new ArrayList();
				ArrayList seriesValues = new ArrayList();
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					string separator = Convert.ToString(dataTable.Rows[i]["Separator"]);
					int seriesIndex = separators.IndexOf(separator);
					ArrayList series = null;
					if (seriesIndex == -1)
					{
						seriesIndex = separators.Add(separator);
						seriesValues.Add(series = new ArrayList());
					}
					else
					{
						series = (ArrayList)seriesValues[seriesIndex];
					}
					object label = dataTable.Rows[i]["Label"];
					int labelIndex = labelList.IndexOf(label);
					if (labelIndex == -1)
					{
						labelIndex = labelList.Add(label);
					}
					// Column 1 holds the value, and DBNull counts as zero.
					object rawValue = dataTable.Rows[i][1];
					double value = (Convert.IsDBNull(rawValue) ? 0 : Convert.ToDouble(rawValue));
					// Pads this series with zeros up to the current label count, so
					// series[labelIndex] exists even for a label first seen in another series.
					if (series.Count < labelList.Count)
					{
						int missingCount = labelList.Count - series.Count;
						for (int j = 0; j < missingCount; j++)
						{
							series.Add(0d);
						}
					}
					// The first nonzero value for a separator and label pair is kept, and later
					// rows only fill a slot still at zero; rows (A,x,5) then (A,x,7) leave 5.
					if ((double)series[labelIndex] == 0)
					{
						series[labelIndex] = value;
					}
				}
				this.labels = labelList;
				this.barDataArray = new BarData[separators.Count];
				for (int k = 0; k < this.barDataArray.Length; k++)
				{
					ArrayList series = (ArrayList)seriesValues[k];
					// Labels added after this series' last row leave it short, so it is padded
					// again before conversion to double[].
					if (series.Count < labelList.Count)
					{
						int missingCount = labelList.Count - series.Count;
						for (int l = 0; l < missingCount; l++)
						{
							series.Add(0d);
						}
					}
					this.barDataArray[k] = new BarData((string)separators[k], (double[])series.ToArray(typeof(double)));
				}
				// Orders the series by BarData's own comparison, so the final order can differ
				// from order of first appearance.
				Array.Sort<BarData>(this.barDataArray);
				return;
			}
			// Here every row adds its label, duplicates included, with its value at the same
			// index.
			this.labels = new ArrayList();
			this.barDataArray = new BarData[1];
			double[] values = new double[dataTable.Rows.Count];
			this.barDataArray[0] = new BarData("", values);
			for (int m = 0; m < dataTable.Rows.Count; m++)
			{
				object label = dataTable.Rows[m]["Label"];
				this.labels.Add(label);
				object rawValue = dataTable.Rows[m][1];
				values[m] = (Convert.IsDBNull(rawValue) ? 0 : Convert.ToDouble(rawValue));
			}
		}
	}
}
