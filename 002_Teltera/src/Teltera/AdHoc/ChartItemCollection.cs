/*
 * Wraps ArrayList so that the indexer and Add work with ChartItem; reading back an element of any
 * other type throws on the cast.
 */
namespace Teltera.AdHoc
{
	using System;
	using System.Collections;

	[Serializable]
	public class ChartItemCollection : ArrayList
	{
		public new ChartItem this[int index]
		{
			get
			{
				return ((ChartItem)base[index]);
			}
			set
			{
				base[index] = value;
			}
		}

		public int Add(ChartItem value)
		{
			return base.Add(value);
		}
	}
}
