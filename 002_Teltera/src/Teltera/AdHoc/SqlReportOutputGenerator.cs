/*
 * Exports a report's generated SQL text as a txt file. While reportSet.SQL is read, every joined
 * table's join type is forced to INNER and the SqlOutputGeneration volatile option is set. Both
 * changes are undone in finally blocks, so the report set is restored even when building the SQL
 * throws. Any exception becomes localized error text in the file. The bytes are then archived for
 * the recipients and returned as a file content generator.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Teltera.AdHoc.Database;
using Teltera.Controls;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
	/// <summary>
	/// An empty subclass that keeps the name SqlReportOuputGenerator usable; it behaves exactly
	/// like SqlReportOutputGenerator.
	/// </summary>
	[Serializable]
	[Obsolete]
	public class SqlReportOuputGenerator : SqlReportOutputGenerator
	{
	}

	[Serializable]
    public class SqlReportOutputGenerator : ReportOutputGenerator
	{
		public override string FileExtension
		{
			get { return "txt"; }
		}

		public override IContentGenerator GenerateOutput(ReportSet reportSet)
		{
			byte[] bytes = null;

			try
			{
				// The original join types are saved by index so the finally block can put them
				// back.
				var lastJoins = new JoinType[reportSet.JoinedTables.Count];
				for (int i = 0; i < reportSet.JoinedTables.Count; i++)
				{
					lastJoins[i] = reportSet.JoinedTables[i].JoinType;
					reportSet.JoinedTables[i].JoinType = JoinType.INNER;
				}

				try
				{
					reportSet.SetVolatileOption(StandardVolatileOption.SqlOutputGeneration, true);
					string sql;
					try 
					{
						sql = reportSet.SQL;
					}
					finally
					{
						// The option is removed even if reading the SQL throws.
						reportSet.RemoveVolatileOption(StandardVolatileOption.SqlOutputGeneration);
					}

					// A null or empty SQL string produces the "js_ReportNotFound" resource text
					// instead.
					if (sql == null || sql == "")
						bytes = Encoding.UTF8.GetBytes(ManagedResources.Instance["js_ReportNotFound"]);
					else
						bytes = Encoding.UTF8.GetBytes(AdHocSettings.AdHocConfig.AdjustReportOutput(sql));
				}
				finally
				{
					for (int i = 0; i < reportSet.JoinedTables.Count; i++)
						reportSet.JoinedTables[i].JoinType = lastJoins[i];
				}
			}
			catch (Exception exception)
			{
				// The exception message is appended directly after the localized "report is
				// invalid" text.
				bytes = Encoding.UTF8.GetBytes(ManagedResources.Instance["TheReportYouveDesignedIsInvalidPleaseVerifyThatEverythingIsCorrect"] +
					exception.Message);
			}


			// Recipients are split on commas and semicolons, and the output is archived with the
			// "sql" type.
			AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), "sql", bytes);
			return new FileContentGenerator(Guid.NewGuid().ToString(), bytes, GetOutputFileName(reportSet.ReportNameSafe),
				Utility.GetMIMEType(this.FileExtension.ToUpper()));
		}
	}

}
