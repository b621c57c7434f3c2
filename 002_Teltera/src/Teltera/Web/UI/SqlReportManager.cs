/*
 * Stores reports as XML in a database table named by ArchiveTable, which defaults to
 * ArchivedReport, using commands from AdHocContext.Driver. Report names and XML are sent as
 * parameters, while the table name is formatted into the SQL text. Loading by name looks up the id
 * with GetReportID and then reads the Xml column for that id. Saving updates the row with a
 * matching name or inserts a new one. GetReportID, LoadReport by id and SaveReport first call
 * EnsureArchiveTableExists, which creates the table and a unique name index when
 * AllowArchivedReportTableCreation is on.
 */
namespace Teltera.Web.UI
{
	using Teltera.AdHoc;
	using System;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Data;

	[ToolboxItem(false)]
	public class SqlReportManager : Teltera.AdHoc.ReportManager
	{
		private string archiveTable;

		public string ArchiveTable
		{
			get
			{
				return this.archiveTable;
			}
			set
			{
				this.archiveTable = value;
			}
		}

		public SqlReportManager() : base()
		{
			this.archiveTable = "ArchivedReport";
		}

		private static void AddParameter(IDbCommand command, string name, string value)
		{
			IDbDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = name;
			// A null value is stored as an empty string, so the parameter is never DBNull.
			parameter.Value = value ?? string.Empty;
			command.Parameters.Add(parameter);
		}

		public override void DeleteReport(string reportName)
		{
			string sql = string.Format("\r\n\t\t\t\tDELETE FROM {0}\r\n\t\t\t\tWHERE Name=@Name", this.archiveTable);
			// Delete and save trim the name, while GetReportID matches the name exactly as given.
			string name = reportName.Trim();
			IDbCommand dbCommand = AdHocContext.Driver.CreateCommand(sql);
			try
			{
				AddParameter(dbCommand, "@Name", name);
				dbCommand.ExecuteNonQuery();
			}
			finally
			{
				dbCommand.Connection.Close();
			}
		}

		private void EnsureArchiveTableExists()
		{
			// With creation turned off, the table must already exist.
			if (!AdHocSettings.AllowArchivedReportTableCreation)
			{
				return;
			}
			IDbCommand dbCommand = null;
			try
			{
				// The IF NOT EXISTS test makes repeated calls do nothing once the table is there.
				string sql = string.Format("\r\n\t\t\t\t\t\tIF (NOT EXISTS(SELECT table_name FROM information_schema.tables WHERE table_name='{0}'))\r\n\t\t\t\t\t\tBEGIN\r\n\t\t\t\t\t\t\tCREATE TABLE {0} \r\n\t\t\t\t\t\t\t\t(\r\n\t\t\t\t\t\t\t\t\tArchivedReportID int IDENTITY(1,1),\r\n\t\t\t\t\t\t\t\t\tName nvarchar(255),\r\n\t\t\t\t\t\t\t\t\tXml ntext,\r\n\t\t\t\t\t\t\t\t\tCONSTRAINT ID_PK PRIMARY KEY (ArchivedReportID)\r\n\t\t\t\t\t\t\t\t)\r\n\t\t\t\t\t\t\tCREATE UNIQUE INDEX ARCHIVE_NAME_INDEX ON {0} (Name)\r\n\t\t\t\t\t\tEND\r\n\t\t\t\t\t", this.archiveTable);
				dbCommand = AdHocContext.Driver.CreateCommand(sql);
				// The create runs in a transaction that is rolled back, with the exception
				// rethrown, on failure.
				dbCommand.Transaction = dbCommand.Connection.BeginTransaction();
				dbCommand.ExecuteNonQuery();
				dbCommand.Transaction.Commit();
			}
			catch (Exception)
			{
				dbCommand.Transaction.Rollback();
				throw;
			}
			finally
			{
				dbCommand.Connection.Close();
			}
		}

		public override string[] GetArchivedReports()
		{
			StringCollection stringCollection = new StringCollection();
			string sql = string.Format("SELECT Name FROM {0} ORDER BY Name", this.ArchiveTable);
			IDbCommand dbCommand = null;
			try
			{
				dbCommand = AdHocContext.Driver.CreateCommand(sql);
				IDataReader dataReader = dbCommand.ExecuteReader();
				while (dataReader.Read())
				{
					string name = dataReader["Name"].ToString();
					// Empty names are left out of the list.
					if (name == "")
					{
						continue;
					}
					stringCollection.Add(name);
				}
			}
			catch (Exception)
			{
			}
			// Errors while reading are swallowed, so a missing table gives an empty or partial
			// list.
			if (dbCommand.Connection.State == ConnectionState.Open)
			{
				dbCommand.Connection.Close();
			}
			string[] names = new string[stringCollection.Count];
			stringCollection.CopyTo(names, 0);
			return names;
		}

		public int GetReportID(string reportName)
		{
			this.EnsureArchiveTableExists();
			string sql = string.Format("SELECT ArchivedReportID FROM {0} WHERE Name = @Name", this.archiveTable);
			object scalar;
			IDbCommand dbCommand = AdHocContext.Driver.CreateCommand(sql);
			try
			{
				AddParameter(dbCommand, "@Name", reportName);
				scalar = dbCommand.ExecuteScalar();
			}
			finally
			{
				dbCommand.Connection.Close();
			}
			// 0 means no row was found; IDENTITY(1,1) numbers start at 1, so LoadReport(0) finds
			// nothing and returns null.
			if (scalar != null && scalar != DBNull.Value)
			{
				return Convert.ToInt32(scalar);
			}
			return 0;
		}

		public ReportSet LoadReport(int reportId)
		{
			this.EnsureArchiveTableExists();
			string sql = string.Format("SELECT Xml FROM {0} WHERE ArchivedReportID = {1}", this.archiveTable, reportId);
			object scalar = AdHocContext.Driver.GetScalar(sql);
			// GetScalar returning either null or DBNull means no report.
			if (scalar == DBNull.Value || scalar == null)
			{
				return null;
			}
			ReportSet reportSet = new ReportSet();
			reportSet.ReadXml(scalar.ToString());
			return reportSet;
		}

		public override ReportSet LoadReport(string reportName)
		{
			int reportID = this.GetReportID(reportName);
			return this.LoadReport(reportID);
		}

		public override void SaveReport(string reportName, ReportSet reportSet)
		{
			// The base class runs before the table check and the write.
			base.SaveReport(reportName, reportSet);
			this.EnsureArchiveTableExists();
			// The EXISTS test turns a save under an existing name into an overwrite, so each name
			// keeps one row; when the table was created here, the unique index on Name also
			// rejects duplicate names.
			string sql = string.Format("\r\n\t\t\tIF (EXISTS (SELECT Name FROM {0} WHERE Name = @Name))\t\t\t\r\n\t\t\tBEGIN\r\n\t\t\t\tUPDATE {0} SET Xml = @Xml WHERE Name = @Name\r\n\t\t\t\t--SELECT ArchivedReportID FROM {0} WHERE Name = @Name\r\n\t\t\tEND\r\n\t\t\tELSE\r\n\t\t\tBEGIN\r\n\t\t\t\tINSERT INTO {0} (Name, Xml) VALUES (@Name, @Xml) \r\n\t\t\t\t--SELECT @@IDENTITY\r\n\t\t\tEND\r\n\t\t\t", this.archiveTable);
			string name = reportName.Trim();
			string xml = reportSet.WriteXml();
			IDbCommand dbCommand = AdHocContext.Driver.CreateCommand(sql);
			try
			{
				AddParameter(dbCommand, "@Name", name);
				AddParameter(dbCommand, "@Xml", xml);
				dbCommand.ExecuteNonQuery();
			}
			finally
			{
				dbCommand.Connection.Close();
			}
		}
	}
}
