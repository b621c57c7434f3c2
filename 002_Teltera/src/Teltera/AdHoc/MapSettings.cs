namespace Teltera.AdHoc
{
	/// <summary>
	/// Map settings of a report part, kept as attributes of the part's XML (Report.WriteXml and
	/// ReadXml). Effects are the drill-down effect names of EffectTypes; "..." means none.
	/// </summary>
	public class MapSettings
	{
		/// <summary>
		/// Drill-down effects offered by the map and gauge editors.
		/// </summary>
		public static readonly string[] EffectTypes = new string[] { "...", "PopUp", "Link", "Hover" };

		public string MapType = "...";
		public string ShadingDdEffect = "...";
		public string ValueDdEffect = "...";
		public string FillFromColor = "...";
		public string FillToColor = "...";
		public string ShadingLabel = "";
		public string IndicatorLabel = "";
		public bool AutoZoom;

		public MapSettings()
		{
		}

		public MapSettings(string mapType)
		{
			MapType = mapType;
		}
	}
}
