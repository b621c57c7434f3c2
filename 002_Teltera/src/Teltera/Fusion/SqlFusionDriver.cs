using Teltera.AdHoc.Database;

namespace Teltera.Fusion
{
    /// <summary>
    /// SQL Server driver that a direct fusion connection uses; SQL reaching it loses the connection alias.
    /// </summary>
    public class SqlFusionDriver : MSSQLDriver, IDirectFusionDriver
    {
        private readonly string alias;
        private readonly string separator;

        public SqlFusionDriver(string alias, string separator, string connectionString)
            : base(connectionString)
        {
            this.alias = alias;
            this.separator = separator;
        }

        public string StripAliases(string s)
        {
            return SqlFusionDriver.StripAlias(s, alias, separator);
        }

        /// <summary>
        /// Removes "alias" + separator where it starts a name: at the start of the text or after
        /// a character that is not a letter or digit. Case is ignored.
        /// </summary>
        internal static string StripAlias(string s, string alias, string separator)
        {
            if (string.IsNullOrEmpty(alias) || string.IsNullOrEmpty(s))
                return s;
            var toFind = alias + separator;
            var result = new System.Text.StringBuilder();
            int start = 0;
            int i = s.IndexOf(toFind, System.StringComparison.OrdinalIgnoreCase);
            while (i >= 0)
            {
                result.Append(s, start, i - start);
                if (i > 0 && char.IsLetterOrDigit(s[i - 1]))
                    result.Append(s, i, toFind.Length);
                start = i + toFind.Length;
                i = s.IndexOf(toFind, start, System.StringComparison.OrdinalIgnoreCase);
            }
            result.Append(s, start, s.Length - start);
            return result.ToString();
        }
    }
}
