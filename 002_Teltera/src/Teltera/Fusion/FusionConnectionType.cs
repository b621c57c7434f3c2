// ReSharper disable once CheckNamespace

namespace Teltera.Fusion
{
    /// <summary>
    /// Values are explicit and skip numbers: no member has the value 2, and Custom is 174.
    /// </summary>
    public enum FusionConnectionType
    {
        MsSql = 1,

        OData = 3,

        Oracle = 4,

        MySql = 5,

        PostgreSql = 6,

        Custom = 174
    }
}
