/*
 * Internal pairing of one keyword with an array of report indexes.
 */
namespace Teltera.Web.UI {
    internal struct KeywordToReportsBind {
        internal string Keyword;
        internal int[] ReportIndex;
    }
}
