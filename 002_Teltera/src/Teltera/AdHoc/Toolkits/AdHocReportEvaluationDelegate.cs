/*
 * Internal delegate that takes AdHocReportStringTemplateData and returns a string.
 */
namespace Teltera.AdHoc.Toolkits {   
    internal delegate string AdHocReportEvaluatorDelegate(AdHocReportStringTemplateData ebeddedSubreportInfo);
}
