/*
 * Shared working state that Prepare fills and Print reads: column data keyed by property id,
 * header and data cells, and per-row heights keyed by row index.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Xps.Model.PrePrintModel
{
	internal class PrePrintData
	{
		internal Dictionary<string, PrePrintColumnData> HeadersColumnDictionary { get; } =
			new Dictionary<string, PrePrintColumnData>();

		internal List<PrePrintCell> HeaderCells { get; } = new List<PrePrintCell>();

		internal List<PrePrintCell> DataCells { get; } = new List<PrePrintCell>();

		internal Dictionary<int, double> HeaderRowsHeight { get; } = new Dictionary<int, double>();

		internal Dictionary<int, double> DataRowsHeight { get; } = new Dictionary<int, double>();
	}
}
