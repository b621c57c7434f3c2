using System;
using Teltera.Fusion;

namespace Teltera.AdHoc.Database
{
	/// <summary>
	/// Stored procedure metadata: its output columns and its parameters.
	/// </summary>
	[Serializable]
	public class StoredProcedure : IDataSource
	{
		private readonly ColumnCollection columns = new ColumnCollection();
		private readonly ParamCollection parameters = new ParamCollection();

		public string Name { get; set; }
		public string Schema { get; set; }
		public string Package { get; set; }
		public DateTime CreatedDate { get; set; }

		public string FullName => $"[{Schema}].[{Name}]";

		public ColumnCollection Columns
		{
			get
			{
				columns.StoredProcedure = this;
				return columns;
			}
		}

		public ParamCollection Params
		{
			get { return parameters; }
		}

		public StoredProcedure(string name, string schema, string package, DateTime createdDate)
		{
			Name = name;
			Schema = schema;
			Package = package;
			CreatedDate = createdDate;
		}

		/// <summary>
		/// Puts the fusion connection alias in front of the schema ("alias/schema").
		/// </summary>
		public void ApplyFusionAlias(string alias)
		{
			if (!string.IsNullOrEmpty(alias))
				Schema = alias + FusionConnection.AliasSeparator + Schema;
		}
	}
}
