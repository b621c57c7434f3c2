using Teltera.AdHoc.Database;

namespace Teltera.Fusion
{
    /// <summary>
    /// MySQL driver that a direct fusion connection uses; SQL reaching it loses the connection alias.
    /// </summary>
    public class MySqlFusionDriver : MySqlDriver, IDirectFusionDriver
    {
        private readonly string alias;
        private readonly string separator;

        public MySqlFusionDriver(string alias, string separator, string connectionString)
            : base(connectionString)
        {
            this.alias = alias;
            this.separator = separator;
        }

        public string StripAliases(string s)
        {
            return SqlFusionDriver.StripAlias(s, alias, separator);
        }
    }
}
