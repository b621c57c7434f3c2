/*
 * Hidden format, named "ExcelDatesFormat" and reporting Visible as false, that creates one
 * ExcelDatesFormatter.
 */
using System;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	[Serializable]
	public class ExcelDatesFormat : BaseFormat
	{
		public override string Name { get { return "ExcelDatesFormat"; } }
		public override bool Visible { get { return false; } }

		public override IFormatter[] CreateFormatters()
		{
			return new IFormatter[] { new ExcelDatesFormatter() };
		}
	}
}
