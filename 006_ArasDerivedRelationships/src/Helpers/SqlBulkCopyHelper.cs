/*
 * Collects unidr_Relationship rows in memory through AddRow, then WriteToServer inserts them. Each
 * row gets its own parameterized INSERT and a new id from the call context. After a successful
 * write the list is emptied, so collecting can start over; Dispose also discards any rows not yet
 * written.
 */
using System;
using System.Collections.Generic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.Persistence;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Helpers
{
	/// <summary>
	/// Collects unidr_Relationship rows and writes them in one pass; written rows are cleared, so the
	/// helper can collect and write again.
	/// </summary>
	internal sealed class SqlBulkCopyHelper : IDisposable
	{
		private readonly ICallContextInternal _callContext;
		private readonly List<UnidrRecord> _rows = new List<UnidrRecord>();

		internal SqlBulkCopyHelper(ICallContextInternal callContext)
		{
			_callContext = callContext;
		}

		/// <summary>
		/// The argument order differs from UnidrRecord's constructor: the relationship id comes
		/// first here but last in the record.
		/// </summary>
		internal void AddRow(string drRelationshipId, string departureId, string destinationId)
		{
			_rows.Add(new UnidrRecord(departureId, destinationId, drRelationshipId));
		}

		internal int GetRowsCount()
		{
			return _rows.Count;
		}

		internal void WriteToServer()
		{
			var db = _callContext.DB.InnDatabase;
			// The statement text is built once and reused for every row; only the parameter values
			// change.
			var sql = "INSERT INTO " + db.GetTableName(ItemTypeDbNames.UnidrRelationship)
				+ " (id, " + UnidrRecordProvider.DepartureIdColumn + ", " + UnidrRecordProvider.DestinationIdColumn + ", " + UnidrRecordProvider.RelationshipIdColumn
				+ ") VALUES (@id, @departure, @destination, @relationship)";
			foreach (var row in _rows)
			{
				var parameters = new InnovatorDBCommandParameterCollection();
				parameters.Add("@id", InnovatorDataType.String, _callContext.Guid.NewId());
				parameters.Add("@departure", InnovatorDataType.String, row.DepartureId);
				parameters.Add("@destination", InnovatorDataType.String, row.DestinationId);
				parameters.Add("@relationship", InnovatorDataType.String, row.RelationshipId);
				db.ExecuteSQL(sql, parameters);
			}
			// If an insert throws, this line is not reached and every collected row stays in the
			// list.
			_rows.Clear();
		}

		public void Dispose()
		{
			_rows.Clear();
		}
	}
}
