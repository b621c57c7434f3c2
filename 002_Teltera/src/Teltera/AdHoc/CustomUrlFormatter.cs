/*
 * Turns a cell into a link template. The escaped value is the link text, and the field's
 * Description, used as a format string with that escaped value as {0}, gives the URL; null or
 * DBNull cells give an empty string.
 */
namespace Teltera.AdHoc
{
	using System;
	using Teltera.AdHoc.Database;
	using Teltera.AdHoc.Toolkits;

    public class CustomUrlFormatter : BaseFormatter
	{
		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			return typeof(String);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			object value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value)) return "";

			string rawText = StringToolkit.EscapeString(value.ToString(), false);
			String text = StringToolkit.ProcessResponseText(rawText);
			String url = StringToolkit.ProcessResponseHtmlAttribute(String.Format(field.Description, rawText));
			// The window target comes from a global setting that is read on every call.
			string target = AdHocSettings.OpenCustomUrlInNewWindow ? "_blank" : "_self";

			return AdHocLinkStringTemplate.CreateTemplateString(
				new AdHocLinkStringTemplateData(text, url, target, null));
		}
	}
}
