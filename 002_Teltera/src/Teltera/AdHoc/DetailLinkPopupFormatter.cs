/*
 * Renders a cell as a link whose click opens the drill-down target in a modal popup through client
 * script instead of navigating. Null, blank and target-less cells pass through, with null becoming
 * DBNull. The output type is string only when link output is requested.
 */
using System;
using System.Data;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    public class DetailLinkPopupFormatter : BaseFormatter
    {
        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            if ((reportOutputOptions & ReportOutputOptions.Links) == 0)
                return null;
            return typeof(string);
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
        {
            var value = table.Rows[rowNumber][columnNumber];

            if (value == null || Convert.IsDBNull(value))
            {
                return DBNull.Value;
            }

            var text = value.ToString();

            if (StringToolkit.IsBlankCellValue(text))
            {
                return value;
            }

            var linkTarget = Utility.GetDrillDownLink(field.ParentReport, field, nameField, originalTable, rowNumber, columnNumber, false);

            if (string.IsNullOrEmpty(linkTarget))
            {
                return value;
            }

            // With default text on, every linked cell shows the field's Description instead of its
            // own value.
            var linkText = StringToolkit.ProcessResponseText(_useDefaultText ? field.Description : text);
            // The href does nothing, and all the work is done by the onclick handler.
            var linkUrl = "javascript:void(0);";
            var linkTargetWindow = "";
            // The popup address is the response server, then the escaped target, then mw=1,
            // paging=0 and reportonly=1, each preceded by the configured separator. Returning
            // false cancels the click's default action.
            var linkOnClick = String.Format("Modal_ShowPopupDiv('{0}{1}{2}mw=1{2}paging=0{2}reportonly=1'); return false;",
                AdHocSettings.ResponseServerWithDelimiter,
                StringToolkit.ProcessResponseHtmlAttribute(linkTarget),
                AdHocSettings.UrlParametersSeparator);

            return AdHocLinkStringTemplate.CreateTemplateString(new AdHocLinkStringTemplateData(linkText, linkUrl, linkTargetWindow, linkOnClick));
        }

        private readonly bool _useDefaultText;

        public DetailLinkPopupFormatter(bool useDefaultText)
        {
            _useDefaultText = useDefaultText;
        }

        public DetailLinkPopupFormatter(string parameterColumnName, bool useDefaultText, string reportName)
        {
            _useDefaultText = useDefaultText;
        }
    }
}
