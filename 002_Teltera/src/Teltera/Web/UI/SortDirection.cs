/*
 * Internal sort direction with None first, so an unset field reads None.
 */
namespace Teltera.Web.UI
{
    internal enum SortDirection
    {
        None,
        Asc,
        Desc
    }
}
