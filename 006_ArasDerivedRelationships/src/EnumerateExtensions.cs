using System.Collections.Generic;
using Aras.Server.Core;

namespace Aras.DerivedRelationships
{
	/// <summary>
	/// Row and item enumeration for the caches and queries of this assembly.
	/// </summary>
	internal static class EnumerateExtensions
	{
		/// <summary>
		/// Yields the data set once per row, positioned on that row, from the first row on.
		/// </summary>
		internal static IEnumerable<IInnovatorDataSet> Enumerate(this InnovatorDataSet dataSet)
		{
			for (dataSet.MoveFirst(); !dataSet.Eof; dataSet.MoveNext())
			{
				yield return dataSet;
			}
		}

		/// <summary>
		/// The items of an IOM result; none for an error (an empty result included).
		/// </summary>
		internal static IEnumerable<Aras.IOM.Item> Enumerate(this Aras.IOM.Item item)
		{
			if (item.isError())
			{
				yield break;
			}
			int count = item.getItemCount();
			for (int i = 0; i < count; i++)
			{
				yield return item.getItemByIndex(i);
			}
		}
	}
}
