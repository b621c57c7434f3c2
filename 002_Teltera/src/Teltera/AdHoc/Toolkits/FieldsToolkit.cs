namespace Teltera.AdHoc.Toolkits
{
    internal static class FieldsToolkit
    {
        /// <summary>
        /// Tries to find alias by short name, if no alias, looks for alias by full name.
        /// </summary>
        /// <param name="shortName">The short field name.</param>
        /// <param name="fullName">The full field(alias) name.</param>
        /// <returns>Alias for the field or null</returns>
        internal static string GetFieldAlias(string shortName, string fullName)
        {
            return ReportingToolkit.GetAlias(AdHocSettings.FieldAliases, shortName, fullName);
        }

        /// <summary>
        /// Tries to find alias by short name, if no alias, looks for alias by full name.
        /// </summary>
        /// <param name="shortName">The short field name.</param>
        /// <param name="fullName">The full field(alias) name.</param>
        /// <param name="defaultValue">String to return in case of no alias found</param>
        /// <returns>Alias for the field or defaultValue</returns>
        internal static string GetFieldAlias(string shortName, string fullName, string defaultValue)
        {
            return ReportingToolkit.GetAlias(AdHocSettings.FieldAliases, shortName, fullName) ?? defaultValue;
        }
    }
}
