/*
 * Reads and writes the stored records that link a departure item to destination items under a
 * derived relationship, and turns them into graph nodes keyed by item id and query item id. The
 * qualifier converts between query item ids, derived relationship ids and item types, and supplies
 * query definitions. The executor runs those definitions to find related items, and the record
 * provider fetches or deletes stored records under a lock mode. Each read method gathers candidate
 * item ids, fetches their records by destination, and groups the records' departure ids per
 * qualified item. Persist deletes records before it checks permissions and bulk-inserts new rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Helpers;
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.Interfaces;

namespace Aras.DerivedRelationships.Persistence
{
	/// <summary>
	/// Holds no mutable state of its own beyond the injected collaborators, so every call is
	/// independent apart from what the database and lock mode carry between calls.
	/// </summary>
	internal class QrgDataLoader : IQrgDataLoader
	{
		private readonly UnidrRecordProvider _unidrRecordProvider;
		/// <summary>
		/// Fetched records are matched back to input items through GetQueryItemId(relationship id).
		/// A lookup only hits when that returns the same query item id that produced the
		/// relationship id.
		/// </summary>
		private readonly QueryBuilderQualifier _qualifier;
		private readonly IQbExecutor _qbExecutor;
		private readonly ICallContextInternal _callContextInternal;
		private readonly IDerivedRelationshipsPermissionsChecker _permissionsChecker;

		internal QrgDataLoader(Lazy<IInnovatorDatabase> db, QueryBuilderQualifier qualifier, IQbExecutor qbExecutor,
			ICallContextInternal callContextInternal, IDerivedRelationshipsPermissionsChecker permissionsChecker)
		{
			// The provider is created here from the lazy handle and owned by this loader, and this
			// constructor does not touch the database.
			_unidrRecordProvider = new UnidrRecordProvider(db);
			_qualifier = qualifier;
			_qbExecutor = qbExecutor;
			_callContextInternal = callContextInternal;
			_permissionsChecker = permissionsChecker;
		}

		/// <summary>
		/// Runs one fetch keyed by destination id and derived relationship id, with no departure,
		/// and groups the returned departure ids per qualified item. Every input item yields
		/// exactly one node, with an empty list when no record matches. Node creation is deferred
		/// until the result is enumerated, so items is enumerated twice.
		/// </summary>
		public IEnumerable<QrgNodeBase> GetNodes(IEnumerable<QualifiedItem> items, QrgLockMode lockMode)
		{
			var unidrRecords = _unidrRecordProvider.Fetch(
				items.Select(i => new UnidrRecord( null, i.ItemId, _qualifier.GetDerivedRelationshipId(i.QueryItemId))),
				lockMode);

			// Example: records (D1, X, R) and (D2, X, R), where R maps back to query item Q, give
			// key (X, Q) with departures [D1, D2].
			var departureIdsByQualifiedItem = unidrRecords.Select(u =>
					new
					{
						QualifiedItem = new QualifiedItem(u.DestinationId, _qualifier.GetQueryItemId(u.RelationshipId)),
						DepartureId = u.DepartureId
					})
				.GroupBy(ug => ug.QualifiedItem)
				.ToDictionary(ug => ug.Key, ug => ug.Select(u => u.DepartureId));

			return
				items.Select(
					i => new QrgNodeBase(i, departureIdsByQualifiedItem.ContainsKey(i) ? departureIdsByQualifiedItem[i] : new string[0], lockMode));
		}

		/// <summary>
		/// Candidates are the input items whose query items have a derived relationship, plus
		/// successors found for the unmapped ones. Unlike GetCandidateNodes, a node is built only
		/// for qualified items that have records. Records fetched by destination id for
		/// relationships outside the candidates still become nodes. Departure nodes are unioned in
		/// last.
		/// </summary>
		public IEnumerable<QrgNodeBase> GetExistingNodes(IEnumerable<ItemInfo> inputItems, QrgLockMode lockMode)
		{
			var inputItemIdsByMappedQueryItemId = GroupItemIdsByQueryItemId(inputItems, true);
			var derivedRelationshipItemIdsByQueryItemId = GroupItemIdsByQueryItemId(inputItems, false);
			var queryItemIdByQueryItemRefId = _qualifier.GetQueryItemIdByQueryItemRefId();

			IEnumerable<LeafItem> anchorItems = new LeafItem[0];
			foreach (var ig in derivedRelationshipItemIdsByQueryItemId)
			{
				var queryDefinition = _qualifier.GetSuccessorsQueryDefinition(ig.Value, ig.Key);
				// A null definition means the qualifier has no successors query for this query
				// item, so the group adds no anchors.
				if(queryDefinition == null){continue;}
				var items = _qbExecutor.Execute(queryDefinition, queryItemIdByQueryItemRefId);
				anchorItems = anchorItems.Concat(items);
			}
			
			var allCandidateItems = inputItemIdsByMappedQueryItemId.Keys
				.SelectMany(qiId => inputItemIdsByMappedQueryItemId[qiId].Select(itemId => new LeafItem(itemId, qiId)))
				.Union(anchorItems);

			IEnumerable<QrgNodeBase> result = new QrgNodeBase[0];
			// Skips the fetch entirely when neither input nor successor queries produced a
			// candidate.
			if (allCandidateItems.Any())
			{
				var existingUnidrRecords = _unidrRecordProvider.Fetch(allCandidateItems.Select(i => i.Id),
						FetchCriteriaKind.DestinationIds,
						lockMode);

				var departureIdsByQualifiedItem = new Dictionary<QualifiedItem, List<string>>();
				foreach (var unidr in existingUnidrRecords)
				{
					var queryItemId = _qualifier.GetQueryItemId(unidr.RelationshipId);
					var qualifiedItem = new QualifiedItem(unidr.DestinationId, queryItemId);
					if (!departureIdsByQualifiedItem.ContainsKey(qualifiedItem))
					{
						departureIdsByQualifiedItem.Add(qualifiedItem, new List<string>());
					}
					departureIdsByQualifiedItem[qualifiedItem].Add(unidr.DepartureId);
				}

				result = departureIdsByQualifiedItem.Select(kv => new QrgNodeBase(kv.Key, kv.Value, lockMode));
			}

			var departureNodes = GetDepartureNodes(inputItems, lockMode);
			result = result.Union(departureNodes);
			return result;
		}

		/// <summary>
		/// Groups items by item type and maps each departure query item of that type to the type's
		/// item ids. Example: A and B of type T, where T has Q1 (departure) and Q2 (not), give {Q1:
		/// [A, B]}. ToDictionary throws if one departure query item id is returned for two item
		/// types.
		/// </summary>
		private Dictionary<string, IEnumerable<string>> GroupDepartureItemIdsByDepartureQueryItemId(
			IEnumerable<ItemInfo> itemsWithPossibleDepartures)
		{
			return itemsWithPossibleDepartures.GroupBy(i => i.ItemTypeId)
				.SelectMany(ig => _qualifier.GetQueryItemIds(ig.Key)
					.Where(qiId => _qualifier.IsDeparture(qiId))
					.Select(qiId => new {qiId, itemIds = ig.Select(x => x.ItemId)}))
				.ToDictionary(obj=> obj.qiId,obj=> obj.itemIds);
		}

		/// <summary>
		/// Each input id under a departure query item becomes a node. The departure query decides
		/// whether the item counts as its own departure, so ids outside its result still get a node
		/// with no departures.
		/// </summary>
		private IEnumerable<QrgNodeBase> GetDepartureNodes(IEnumerable<ItemInfo> itemsWithPossibleDepartures,
			QrgLockMode lockMode)
		{
			var itemIdsGroupedByDepartureQueryItemId = GroupDepartureItemIdsByDepartureQueryItemId(itemsWithPossibleDepartures);
			IEnumerable<QrgNodeBase> result = new QrgNodeBase[0];
			var queryItemIdByQueryItemRefId = _qualifier.GetQueryItemIdByQueryItemRefId();
			foreach (var departuresGroup in itemIdsGroupedByDepartureQueryItemId)
			{
				var departureQueryItemId = departuresGroup.Key;
				var departureItemIdsFromDataset = departuresGroup.Value;
				
				var query = _qualifier.GetDepartureQueryDefinition(departureItemIdsFromDataset,departureQueryItemId);
				var listOfDepartures = _qbExecutor.Execute(query,queryItemIdByQueryItemRefId);
				var departureItemIdsFromQdCondition = new HashSet<string>(listOfDepartures.Select(i => i.Id));
				
				result = result.Union(departureItemIdsFromDataset
					.Select(departureItemId => CreateQrgNodeBaseForDeparture(departureItemId, departureQueryItemId, departureItemIdsFromQdCondition, lockMode)));
			}

			return result;
		}

		/// <summary>
		/// Example: the query returned {A}, so item A gets departures [A] and item B gets an empty
		/// list.
		/// </summary>
		private static QrgNodeBase CreateQrgNodeBaseForDeparture(string departureItemId,
			string departureQueryItemId, HashSet<string> departureItemIdsFromQdCondition, QrgLockMode lockMode)
		{
			var qualifiedItem = new QualifiedItem(departureItemId, departureQueryItemId);
			var departureIds = departureItemIdsFromQdCondition.Contains(departureItemId)
				? new[] {departureItemId}
				: new string[0];
			return new QrgNodeBase(qualifiedItem, departureIds, lockMode);
		}

		/// <summary>
		/// Iterator, so nothing is queried until enumeration starts; null and empty input both
		/// yield nothing. It yields departure nodes first, then every other candidate. A candidate
		/// gets the departure ids from its records, or an empty list, so unlike GetExistingNodes a
		/// record is not required.
		/// </summary>
		public IEnumerable<QrgNodeBase> GetCandidateNodes(IEnumerable<ItemInfo> inputItems, QrgLockMode lockMode)
		{
			if (inputItems != null)
			{
				if (!inputItems.Any()){yield break;}
				var inputItemIdsByMappedQueryItemId = GroupItemIdsByQueryItemId(inputItems, true); 
				var derivedRelationshipItemIdsByQueryItemId = GroupItemIdsByQueryItemId(inputItems, false);
				
				var allCandidateDeparturesMergedArray = GroupDepartureItemIdsByDepartureQueryItemId(inputItems)
					.SelectMany(kv => kv.Value);
				
				// Stops before any query or fetch when the items map to no query item of any kind.
				if (!inputItemIdsByMappedQueryItemId.Any() && !derivedRelationshipItemIdsByQueryItemId.Any()
				                                          && !allCandidateDeparturesMergedArray.Any()){yield break;}
				
				var queryItemIdByQueryItemRefId = _qualifier.GetQueryItemIdByQueryItemRefId();
				IEnumerable<LeafItem> anchorItems = new LeafItem[0];
				foreach (var ig in derivedRelationshipItemIdsByQueryItemId)
				{
					var queryDefinition = _qualifier.GetSuccessorsQueryDefinition(ig.Value, ig.Key);
					if(queryDefinition == null){continue;}
					var items = _qbExecutor.Execute(queryDefinition, queryItemIdByQueryItemRefId);
					anchorItems = anchorItems.Concat(items);
				}
				
				var allCandidateItems = inputItemIdsByMappedQueryItemId.Keys
					.SelectMany(qiId => inputItemIdsByMappedQueryItemId[qiId].Select(itemId => new LeafItem(itemId, qiId)))
					.Union(anchorItems);

				// The fetch covers candidate ids and departure item ids together, deduplicated, in
				// one call.
				var allCandidateIdsMergedArray = allCandidateItems.Select(i => i.Id).Union(allCandidateDeparturesMergedArray).Distinct();
				if (!allCandidateIdsMergedArray.Any()){yield break;}
				
				var existingUnidrRecords = _unidrRecordProvider.Fetch(allCandidateIdsMergedArray,
					FetchCriteriaKind.DestinationIds,
					lockMode);

				// Grouping by destination and relationship collects all departures per pair.
				// ToDictionary throws if two relationship ids of one destination map to the same
				// query item id.
				var departureIdsByQualifiedItem = existingUnidrRecords
					.GroupBy(u => new {u.DestinationId, u.RelationshipId})
					.ToDictionary(u => 
						new QualifiedItem(u.Key.DestinationId, _qualifier.GetQueryItemId(u.Key.RelationshipId)),
						u => u.Select(unidr => unidr.DepartureId).ToArray());

				var departureNodes = GetDepartureNodes(inputItems, lockMode);

				// Remembers emitted departure nodes, so a candidate with the same item and query
				// item is not yielded again and the departure node's version wins.
				var departureQualifiedItems = new HashSet<QualifiedItem>();
				foreach (var departureNode in departureNodes)
				{
					departureQualifiedItems.Add(departureNode.QualifiedItem);
					yield return departureNode;
				}

				foreach (var allCandidateItem in allCandidateItems)
				{
					var qualifiedItem = new QualifiedItem(allCandidateItem.Id, allCandidateItem.QueryItemId);
					if (!departureQualifiedItems.Contains(qualifiedItem))
					{
						var departureIds =
							departureIdsByQualifiedItem.ContainsKey(qualifiedItem)
								? departureIdsByQualifiedItem[qualifiedItem]
								: new string[0];

						yield return new QrgNodeBase(qualifiedItem, departureIds, lockMode);
					}
				}
			}
		}

		/// <summary>
		/// Tags each non-departure query item of an item type as mapped when it has a derived
		/// relationship id. Each item is paired with every query item whose tag equals
		/// useMappedQueryItems. Example: A and B of type T, with Q1 mapped and Q2 not, give {Q1:
		/// [A, B]} for true and {Q2: [A, B]} for false. Item ids are deduplicated per query item.
		/// </summary>
		private Dictionary<string, IEnumerable<string>> GroupItemIdsByQueryItemId(IEnumerable<ItemInfo> items,
			bool useMappedQueryItems)
		{
			var queryItemsByItemTypeId = items
				.Select(i => i.ItemTypeId).Distinct()
				.ToDictionary(itemTypeId => itemTypeId,
					itemTypeId => _qualifier.GetQueryItemIds(itemTypeId)
						.Where(qiId=>!_qualifier.IsDeparture(qiId))
						.Select(qiId => new {qiId, isMapped = _qualifier.GetDerivedRelationshipId(qiId) != null}));

			var groupedItems =
				from i in items
				where queryItemsByItemTypeId.ContainsKey(i.ItemTypeId)
				from qi in queryItemsByItemTypeId[i.ItemTypeId]
				where qi.isMapped == useMappedQueryItems
				select new {qi.qiId, i.ItemId};
			
			return groupedItems.GroupBy(i => i.qiId)
				.Where(ig => ig.Any())
				.ToDictionary(ig => ig.Key,
					ig => ig.Select(i => i.ItemId).Distinct());
		}

		public IEnumerable<QrgNodeBase> GetSuccessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode)
		{
			return GetSuccessorsOrPredecessors(nodes,
				(startItemIds, qiId) => _qualifier.GetSuccessorsQueryDefinition(startItemIds, qiId), false, lockMode);
		}

		/// <summary>
		/// For departure query items the departure query replaces the predecessors query, and the
		/// shared method then treats those leaves as their own departures.
		/// </summary>
		public IEnumerable<QrgNodeBase> GetPredecessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode)
		{
			return GetSuccessorsOrPredecessors(nodes, (startItemIds, qiId) => _qualifier.IsDeparture(qiId) ? 
					_qualifier.GetDepartureQueryDefinition(startItemIds, qiId) : _qualifier.GetPredecessorsQueryDefinition(startItemIds, qiId), true, lockMode);
		}

		/// <summary>
		/// Groups the start nodes by query item and runs one query per group. All leaf ids share a
		/// single fetch, and one node per leaf is returned in query order, as an eager list. Leaves
		/// returned by more than one query produce more than one node.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "An attempt to fix 'Add Departure' failure")]
		private IEnumerable<QrgNodeBase> GetSuccessorsOrPredecessors(IEnumerable<QualifiedItem> nodes,
			Func<IEnumerable<string>, string, QueryDefinition> getQueryDefinition, bool isPredecessors,
			QrgLockMode lockMode)
		{
			var nodesGroupedByQueryItemId =
				nodes.GroupBy(n => n.QueryItemId)
					.ToDictionary(ng => ng.Key, ng => ng.Select(n => n).AsEnumerable());

			IEnumerable<LeafItem> leafItems = new LeafItem[0];
			var queryItemIdByQueryItemRefId = _qualifier.GetQueryItemIdByQueryItemRefId();
			foreach (var nodesGroup in nodesGroupedByQueryItemId)
			{
				var queryItemId = nodesGroup.Key;
				var startItems = nodesGroup.Value.Select(item => item.ItemId);
				var queryDefinition = getQueryDefinition(startItems, queryItemId);
				if(queryDefinition == null){continue;}
				var items = _qbExecutor.Execute(queryDefinition, queryItemIdByQueryItemRefId);
				leafItems = leafItems.Concat(items);
			}

			var list = new List<QrgNodeBase>();
			// Returns without a fetch when no query ran or none returned items.
			if (!leafItems.Any()) { return list; }

			var departureIdsGroupedByQualifiedItem = 
				_unidrRecordProvider.Fetch(leafItems.Select(i => i.Id), FetchCriteriaKind.DestinationIds, lockMode)
					.GroupBy(unidr => new {unidr.DestinationId, unidr.RelationshipId})
					.ToDictionary(ug => new QualifiedItem(ug.Key.DestinationId, _qualifier.GetQueryItemId(ug.Key.RelationshipId)),
						ug => ug.Select(unidr => unidr.DepartureId));

			foreach (var leafItem in leafItems)
			{
				var qualifiedItem = new QualifiedItem(leafItem.Id, leafItem.QueryItemId);
				var departureIds = departureIdsGroupedByQualifiedItem.ContainsKey(qualifiedItem)
						? departureIdsGroupedByQualifiedItem[qualifiedItem]
						: new string[0];
				// In predecessor mode a leaf under a departure query item has its record-derived
				// ids replaced by its own id, as CreateQrgNodeBaseForDeparture does.
				if (isPredecessors && _qualifier.IsDeparture(leafItem.QueryItemId))
				{
					departureIds = new[] { leafItem.Id };
				}
				var node = new QrgNodeBase(qualifiedItem, departureIds, lockMode);
				list.Add(node);
			}

			return list;
		}

		/// <summary>
		/// Deletes run before adds, and a null or empty set is skipped. Records are identified by
		/// root id, item id and derived relationship id.
		/// </summary>
		public void Persist(IEnumerable<UnidrInfo> unidrInfosToAdd, IEnumerable<UnidrInfo> unidrInfosToDelete)
		{
			if (unidrInfosToDelete != null && unidrInfosToDelete.Any())
			{
				var unidrRecordsToDelete = unidrInfosToDelete.Select(unidr => 
					new UnidrRecord(unidr.RootId, unidr.QualifiedItem.ItemId, _qualifier.GetDerivedRelationshipId(unidr.QualifiedItem.QueryItemId)));
				
				_unidrRecordProvider.Delete(unidrRecordsToDelete);
			}
			if (unidrInfosToAdd != null && unidrInfosToAdd.Any())
			{
				// Maps each derived relationship id to the item type of its query item.
				// ToDictionary throws when two distinct query items share one derived relationship
				// id.
				var derivationIdByQueryItemId = unidrInfosToAdd.Select(i => i.QualifiedItem.QueryItemId)
					.Distinct()
					.ToDictionary(qiId => _qualifier.GetDerivedRelationshipId(qiId), qiId => _qualifier.GetItemTypeId(qiId));

				var parametersGroupedByDerivedRelationshipId =
					unidrInfosToAdd
						.Select(unidr => new {DrId = _qualifier.GetDerivedRelationshipId(unidr.QualifiedItem.QueryItemId), unidr.QualifiedItem.ItemId})
						.GroupBy(unidr => unidr.DrId)
						.Select(ig => new {DrId = ig.Key, ItemIds = ig.Select(i => i.ItemId).ToArray()});

				// Permissions are checked once per derived relationship for all its item ids, and
				// every check runs before any row is buffered.
				foreach (var parameters in parametersGroupedByDerivedRelationshipId)
				{
					var itemTypeId = derivationIdByQueryItemId[parameters.DrId];
					_permissionsChecker.CheckPermissions(itemTypeId, parameters.DrId, parameters.ItemIds, Aras.Server.Core.Interfaces.PermissionType.UserPermissions);
				}

				// Rows are buffered and sent to the server in a single WriteToServer call; the
				// using block disposes the helper even if adding a row fails.
				using (var sqlBulkCopyHelper = new SqlBulkCopyHelper(_callContextInternal))
				{
					foreach (var unidr in unidrInfosToAdd)
					{
						sqlBulkCopyHelper.AddRow(_qualifier.GetDerivedRelationshipId(unidr.QualifiedItem.QueryItemId),
							unidr.RootId, unidr.QualifiedItem.ItemId);
					}

					sqlBulkCopyHelper.WriteToServer();
				}
			}
		}
		
		/// <summary>
		/// A query item counts as a root exactly when the qualifier marks it as a departure.
		/// </summary>
		public bool IsRoot(string queryItemId)
		{
			return _qualifier.IsDeparture(queryItemId);
		}
	}
}
