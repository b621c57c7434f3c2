namespace Teltera.AdHoc
{
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
	/// Drill-down key columns of a report set, by position. Reading a position past the end gives
	/// ""; writing one grows the list (so writing at Count appends).
	/// </summary>
	public class DrillDownKeys
	{
		private readonly List<string> keys = new List<string>();

		public string this[int index]
		{
			get { return index >= 0 && index < keys.Count ? keys[index] : ""; }
			set
			{
				while (keys.Count <= index)
					keys.Add("");
				keys[index] = value ?? "";
			}
		}

		public int Count
		{
			get { return keys.Count; }
		}

		public bool HasNotEmptyKeys
		{
			get { return keys.Exists(k => !string.IsNullOrEmpty(k)); }
		}

		public bool Contains(string key)
		{
			return keys.Contains(key);
		}

		public void Clear()
		{
			keys.Clear();
		}

		/// <summary>
		/// The keys as a JSON array, the form kept in the report set's DrillDownKeys attribute.
		/// </summary>
		public string SerializeToString()
		{
			return JsonConvert.SerializeObject(keys);
		}

		public void DeserializeFromString(string value)
		{
			keys.Clear();
			var read = JsonConvert.DeserializeObject<List<string>>(value);
			if (read != null)
				foreach (var key in read)
					keys.Add(key ?? "");
		}

		/// <summary>
		/// Renames the keys read from an older archive the way field columns are renamed.
		/// </summary>
		internal void ConvertFusionColumnNames(ReportListAuxData auxData)
		{
			for (int i = 0; i < keys.Count; i++)
				if (!string.IsNullOrEmpty(keys[i]))
					keys[i] = ReportArchiveConverter.ConvertColumnName(ReportArchiveConverter.ConvertFusionColumnName(keys[i], auxData));
		}
	}
}
