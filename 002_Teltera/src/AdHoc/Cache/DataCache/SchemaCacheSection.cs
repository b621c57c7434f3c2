/*
 * Internal enum naming the sections that cached schema data is split into.
 */
namespace AdHoc.Cache.DataCache {
	#region Internal
	internal enum SchemaCacheSection {
		Version,
		Constraints,
		VisibleTables,
		AllTables,
		SpLists,
		SpMetadata,
		InvalidsData
	}
	#endregion
}
