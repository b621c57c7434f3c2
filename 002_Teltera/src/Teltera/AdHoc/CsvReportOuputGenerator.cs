/*
 * Empty subclass inheriting all behaviour from CsvReportOutputGenerator.
 */
using System;

namespace Teltera.AdHoc
{
	[Serializable]
	public class CsvReportOuputGenerator : CsvReportOutputGenerator
	{
	}
}
