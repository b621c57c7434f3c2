namespace Aras.Publishing
{
    /// <summary>
    /// Describes types of resource files inclusion to files or archives resulting from publishable document conversion.
    /// </summary>
    /// <remarks>
    /// ResourceAllocationType enumeration is persistent,
    /// so it can be exported/imported as value of attribute;
    /// these values can not be changed or removed from enumeration.
    /// New value can be added to end of enumeration with verification of export/import result.
    /// </remarks>
	public enum ResourceAllocationType
	{
        /// <summary>
        /// Resource files inclusions will be replaced with output of internal conversion.
        /// </summary>
		Standalone  = 0,

		/// <summary>
		/// The numeric values are persisted, so existing ones must stay fixed and new members can
		/// only be added at the end.
		/// </summary>
		FromSource  = 1,

        /// <summary>
        /// Admissible value to indicate that document conversion does not support
        /// resource inclusion at all.
        /// </summary>
		Unknown     = 2
	}
}
