// ReSharper disable once CheckNamespace
namespace Teltera.AdHoc
{
    /// <summary>
    /// Values are set explicitly from 0 to 5, so they stay fixed even if the members are reordered.
    /// </summary>
    public enum JoinType
    {
        INNER = 0,
        LEFT_OUTER = 1,
        RIGHT_OUTER = 2,
        FULL_OUTER = 3,
        CROSS_JOIN = 4,
        DOMAIN = 5
    }
}
