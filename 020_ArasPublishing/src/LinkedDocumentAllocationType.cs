namespace Aras.Publishing
{
    /// <summary>
    /// Describes types of linked documents inclusion to output of publishable document conversion.
    /// </summary>
    /// <remarks>
    /// LinkedDocumentAllocationType enumeration is persistent,
    /// so it can be exported/imported as value of attribute;
    /// these values can not be changed or removed from enumeration.
    /// New value can be added to end of enumeration with verification of export/import result.
    /// </remarks>
	public enum LinkedDocumentAllocationType
	{
        /// <summary>
        /// All documents inclusions will be replaced with separate slots.
        /// </summary>
		Separate = 0,

        /// <summary>
        /// Each included document will replace its inclusion reference.
        /// </summary>
		Join = 1,

        /// <summary>
        /// All documents inclusions will be replaced with empty inserts.
        /// </summary>
		Skip = 2,

        /// <summary>
        /// Admissible value to indicate that document conversion does not support
        /// linked documents inclusion.
        /// </summary>
		Unknown = 3
	}
}
