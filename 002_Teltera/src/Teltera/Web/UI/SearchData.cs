/*
 * Wraps one internal array of KeywordToReportsBind entries, with no behaviour.
 */
namespace Teltera.Web.UI
{
    internal class SearchData
    {
        internal KeywordToReportsBind[] Binds;
    }
}
