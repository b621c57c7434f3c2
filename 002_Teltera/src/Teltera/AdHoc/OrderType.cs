/*
 * Sort orders ASC 0, DESC 1 and NONE 2; an unset field reads ASC, not NONE.
 */
namespace Teltera.AdHoc
{
    public enum OrderType
    {
        ASC,
        DESC,
        NONE
    }
}
