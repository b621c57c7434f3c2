/*
 * Reads and deletes unidr_Relationship rows through parameterized SQL, splitting the input into
 * batches of at most 200. Each batch gets its own parameter collection, and its conditions are
 * joined with OR into one WHERE clause. Both Fetch overloads gather the rows of all batches into
 * one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.Synchronization;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Persistence
{
	/// <summary>
	/// Reads and deletes unidr_Relationship rows. Values go in as parameters, in batches.
	/// </summary>
	internal class UnidrRecordProvider
	{
		internal const string DepartureIdColumn = "departure_id";
		internal const string DestinationIdColumn = "destination_id";
		internal const string RelationshipIdColumn = "dr_relationship_id";
		private const int BatchSize = 200;

		/// <summary>
		/// The database is resolved lazily, on the first statement or table name lookup.
		/// </summary>
		private readonly Lazy<IInnovatorDatabase> _db;

		internal UnidrRecordProvider(Lazy<IInnovatorDatabase> db)
		{
			_db = db;
		}

		private string TableName
		{
			get { return _db.Value.GetTableName(ItemTypeDbNames.UnidrRelationship); }
		}

		/// <summary>
		/// Rows matching any of the records; a null part of a record matches every value.
		/// The lock mode is not passed on: the store runs each statement under its own lock.
		/// </summary>
		internal IEnumerable<UnidrRecord> Fetch(IEnumerable<UnidrRecord> records, QrgLockMode lockMode)
		{
			var result = new List<UnidrRecord>();
			// Records with all three parts null are dropped; their condition would otherwise be an
			// empty pair of brackets.
			foreach (var batch in Batches(records.Where(r => r.DepartureId != null || r.DestinationId != null || r.RelationshipId != null)))
			{
				var parameters = new InnovatorDBCommandParameterCollection();
				// The conditions are built, and their parameters added, only when string.Join
				// enumerates them, which happens before Select runs. Example: (D1, null, R1) and
				// (null, X2, null) give "(departure_id = @p0 AND dr_relationship_id = @p1) OR
				// (destination_id = @p2)".
				var conditions = batch.Select(r => "(" + string.Join(" AND ", Conditions(r, parameters)) + ")");
				result.AddRange(Select(string.Join(" OR ", conditions), parameters));
			}
			return result;
		}

		/// <summary>
		/// Rows whose departure, destination or relationship id (by kind) is one of the ids.
		/// </summary>
		internal IEnumerable<UnidrRecord> Fetch(IEnumerable<string> ids, FetchCriteriaKind kind, QrgLockMode lockMode)
		{
			// Any kind other than departure or destination ids selects by relationship id.
			var column = kind == FetchCriteriaKind.DepartureIds ? DepartureIdColumn
				: kind == FetchCriteriaKind.DestinationIds ? DestinationIdColumn : RelationshipIdColumn;
			var result = new List<UnidrRecord>();
			// Duplicates are removed first, so each id takes one parameter. An empty id list runs
			// no query and returns an empty list.
			foreach (var batch in Batches(ids.Distinct()))
			{
				var parameters = new InnovatorDBCommandParameterCollection();
				var names = batch.Select(id => AddParameter(parameters, id));
				result.AddRange(Select(column + " IN (" + string.Join(", ", names) + ")", parameters));
			}
			return result;
		}

		internal void Delete(IEnumerable<UnidrRecord> records)
		{
			// Each batch is one DELETE. A null part does not restrict its column, so a record
			// matches rows with any value there.
			foreach (var batch in Batches(records))
			{
				var parameters = new InnovatorDBCommandParameterCollection();
				var conditions = batch.Select(r => "(" + string.Join(" AND ", Conditions(r, parameters)) + ")");
				_db.Value.ExecuteSQL("DELETE FROM " + TableName + " WHERE " + string.Join(" OR ", conditions), parameters);
			}
		}

		private IEnumerable<UnidrRecord> Select(string where, InnovatorDBCommandParameterCollection parameters)
		{
			var rs = _db.Value.ExecuteSelectCommand(
				"SELECT " + DepartureIdColumn + ", " + DestinationIdColumn + ", " + RelationshipIdColumn + " FROM " + TableName + " WHERE " + where,
				parameters);
			// ToList reads every row before returning. Enumerate yields the same data set object
			// moved from row to row, so deferred reads would see only its final position.
			return rs.Enumerate()
				.Select(row => new UnidrRecord(
					Utils.GetStringPropertyFromDb(DepartureIdColumn, row),
					Utils.GetStringPropertyFromDb(DestinationIdColumn, row),
					Utils.GetStringPropertyFromDb(RelationshipIdColumn, row)))
				.ToList();
		}

		private static IEnumerable<string> Conditions(UnidrRecord record, InnovatorDBCommandParameterCollection parameters)
		{
			if (record.DepartureId != null)
				yield return DepartureIdColumn + " = " + AddParameter(parameters, record.DepartureId);
			if (record.DestinationId != null)
				yield return DestinationIdColumn + " = " + AddParameter(parameters, record.DestinationId);
			if (record.RelationshipId != null)
				yield return RelationshipIdColumn + " = " + AddParameter(parameters, record.RelationshipId);
		}

		private static string AddParameter(InnovatorDBCommandParameterCollection parameters, string value)
		{
			// The name comes from the current count: after two parameters the next one is @p2.
			// Names stay unique while this method is the only one adding to the collection.
			var name = "@p" + parameters.Count;
			parameters.Add(name, InnovatorDataType.String, value);
			return name;
		}

		/// <summary>
		/// Example: 450 values give batches of 200, 200 and 50; an empty source gives no batch.
		/// </summary>
		private static IEnumerable<List<T>> Batches<T>(IEnumerable<T> source)
		{
			var batch = new List<T>();
			foreach (var value in source)
			{
				batch.Add(value);
				if (batch.Count == BatchSize)
				{
					yield return batch;
					batch = new List<T>();
				}
			}
			if (batch.Count > 0)
				yield return batch;
		}
	}
}
