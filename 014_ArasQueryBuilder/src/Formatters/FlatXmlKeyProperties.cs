namespace Aras.QueryBuilder.Formatters
{
	/// <summary>
	/// <para> Describes which values compose the flat key of a query result item in <see cref="FlatXml"/>.</para>
	/// </summary>
	internal enum FlatXmlKeyProperties
	{
		/// <summary> Item id and query item <c>refid</c> are used to identify unique query items. </summary>
		Id,

		/// <summary>
		/// Item id, query item <c>refid</c> and the last segment of the query execution path
		/// are taken into account to identify unique query items.
		/// </summary>
		IdAndQueryReferenceRefId,

		/// <summary> Item id, query item <c>refid</c> and the full query execution path are used to identify unique query items.
		/// </summary>
		IdAndQueryReferencePath
	}
}
