/*
 * Contract supplying a separate IFormatter array to be used for totals.
 */
namespace Teltera.AdHoc
{
    public interface ITotalDifferentFormaters
    {
        IFormatter[] CreateFormattersForTotal();
    }
}
