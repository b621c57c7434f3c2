/*
 * Converts a data table with a Label column and a value in column 1 into labels plus one or more
 * series of bar values. If a Separator column exists, each distinct separator becomes a named
 * series. Every series is zero-padded to the full label list, and the series are sorted by
 * BarData's own ordering. Otherwise there is one unnamed series with one value per row, in row
 * order. Callers read the result through Labels and BarDataArray after ExctractData runs.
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
				// The first list holds distinct separators, the second distinct labels, and the
				// third one value list per separator, aligned by index with the first list.
				ArrayList arrayLists = new ArrayList();
				ArrayList arrayLists1 = new ArrayList();
				ArrayList arrayLists2 = new ArrayList();
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					string str = Convert.ToString(dataTable.Rows[i]["Separator"]);
					// Linear IndexOf keeps first-seen order but makes the loop quadratic in the
					// number of distinct separators and labels.
					int num = arrayLists.IndexOf(str);
					ArrayList item = null;
					if (num == -1)
					{
						num = arrayLists.Add(str);
						arrayLists2.Add(item = new ArrayList());
					}
					else
					{
						item = (ArrayList)arrayLists2[num];
					}
					object item1 = dataTable.Rows[i]["Label"];
					int num1 = arrayLists1.IndexOf(item1);
					if (num1 == -1)
					{
						num1 = arrayLists1.Add(item1);
					}
					object item2 = dataTable.Rows[i][1];
					// A null database value counts as 0.
					double num2 = (Convert.IsDBNull(item2) ? 0 : Convert.ToDouble(item2));
					// The current series is padded with zeros up to the labels seen so far.
					// Example: rows (A,L1,5), (B,L2,3), (A,L2,7) give A=[5], then B=[0,3], then
					// A=[5,7].
					if (item.Count < arrayLists1.Count)
					{
						int count = arrayLists1.Count - item.Count;
						for (int j = 0; j < count; j++)
						{
							item.Add(0d);
						}
					}
					// A slot is filled only while it still holds 0, so the first non-zero value
					// for a separator and label pair wins and later duplicates are dropped.
					if ((double)item[num1] == 0)
					{
						item[num1] = num2;
					}
				}
				this.labels = arrayLists1;
				this.barDataArray = new BarData[arrayLists.Count];
				for (int k = 0; k < (int)this.barDataArray.Length; k++)
				{
					ArrayList item3 = (ArrayList)arrayLists2[k];
					// Series that stopped before the last new label get trailing zeros, so every
					// array matches the label count.
					if (item3.Count < arrayLists1.Count)
					{
						int count1 = arrayLists1.Count - item3.Count;
						for (int l = 0; l < count1; l++)
						{
							item3.Add(0d);
						}
					}
					this.barDataArray[k] = new BarData((string)arrayLists[k], (double[])item3.ToArray(typeof(double)));
				}
				Array.Sort<BarData>(this.barDataArray);
				return;
			}
			// Labels are appended per row without de-duplication, so repeated labels give repeated
			// bars.
			this.labels = new ArrayList();
			this.barDataArray = new BarData[1];
			double[] length = new double[dataTable.Rows.Count];
			// The array is stored before the loop fills it, so the series sees the values written
			// below.
			this.barDataArray[0] = new BarData("", (double[])length);
			for (int m = 0; m < dataTable.Rows.Count; m++)
			{
				object item4 = dataTable.Rows[m]["Label"];
				this.labels.Add(item4);
				object obj = dataTable.Rows[m][1];
				length[m] = (Convert.IsDBNull(obj) ? 0 : Convert.ToDouble(obj));
			}
		}
	}
}
