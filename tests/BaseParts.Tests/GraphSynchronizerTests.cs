/*
 * Runs QrgSynchronizer over a small graph held in memory and checks which root memberships it
 * persists when a link is added or removed. The nested Graph answers each loader query from two
 * tables, Links as parent and child pairs and RootSets as the roots each node already has, and
 * records what Persist receives as sorted ADD or DELETE lines. Logger discards everything. Each
 * test queues item A, runs Execute and compares the recorded lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;
using Xunit;

namespace BaseParts.Tests
{
	// 007 QrgSynchronizer with the default locking behaviour, over an in-memory graph R -> A -> B (R is a root).
	public class GraphSynchronizerTests
	{
		private class Graph : IQrgDataLoader
		{
			internal readonly List<Tuple<string, string>> Links = new List<Tuple<string, string>>();
			internal readonly Dictionary<string, List<string>> RootSets = new Dictionary<string, List<string>>();
			internal readonly List<string> Changes = new List<string>();

			private QrgNodeBase Node(string id, QrgLockMode lockMode)
			{
				// Only R is given the type name root, the one string IsRoot accepts; every id
				// asked for needs a RootSets entry, or the dictionary lookup throws
				// KeyNotFoundException.
				return new QrgNodeBase(new QualifiedItem(id, id == "R" ? "root" : "child"), RootSets[id], lockMode);
			}

			public IEnumerable<QrgNodeBase> GetNodes(IEnumerable<QualifiedItem> items, QrgLockMode lockMode)
			{
				return items.Select(i => Node(i.ItemId, lockMode)).ToList();
			}

			public bool IsRoot(string queryItemId)
			{
				return queryItemId == "root";
			}

			public IEnumerable<QrgNodeBase> GetExistingNodes(IEnumerable<ItemInfo> items, QrgLockMode lockMode)
			{
				return items.Select(i => Node(i.ItemId, lockMode)).ToList();
			}

			public IEnumerable<QrgNodeBase> GetCandidateNodes(IEnumerable<ItemInfo> items, QrgLockMode lockMode)
			{
				return items.Select(i => Node(i.ItemId, lockMode)).ToList();
			}

			public IEnumerable<QrgNodeBase> GetSuccessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode)
			{
				// Successors are the second members of links whose first member matches, so R
				// gives A and A gives B; nodes are built afresh on each call from the current
				// Links and RootSets.
				return nodes.SelectMany(n => Links.Where(l => l.Item1 == n.ItemId)).Select(l => Node(l.Item2, lockMode)).ToList();
			}

			public IEnumerable<QrgNodeBase> GetPredecessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode)
			{
				return nodes.SelectMany(n => Links.Where(l => l.Item2 == n.ItemId)).Select(l => Node(l.Item1, lockMode)).ToList();
			}

			public void Persist(IEnumerable<UnidrInfo> unidrInfosToAdd, IEnumerable<UnidrInfo> unidrInfosToDelete)
			{
				Changes.AddRange(unidrInfosToAdd.Select(u => "ADD " + u.QualifiedItem.ItemId + " root=" + u.RootId));
				Changes.AddRange(unidrInfosToDelete.Select(u => "DELETE " + u.QualifiedItem.ItemId + " root=" + u.RootId));
				// Ordinal sorting makes the expected arrays independent of the order in which
				// changes are reported; ADD lines come before DELETE lines because A sorts before
				// D.
				Changes.Sort(StringComparer.Ordinal);
			}
		}

		private class Logger : ILogger
		{
			public void LogWorkingSet(QrgWorkingSet qrgWorkingSet, string comment) { }
			public void LogNodesToProcessQueue(Queue<QrgNode> nodesToProcessQueue, string comment) { }
			public void LogQrgNode(QrgNode qrgNode, string comment) { }
		}

		private static QrgSynchronizer Synchronizer(Graph graph)
		{
			return new QrgSynchronizer(new QrgWorkingSet(), graph, new QrgLockingBehaviorDefault(), new Lazy<ILogger>(() => new Logger()));
		}

		private static Graph NewGraph(bool linked)
		{
			var graph = new Graph();
			graph.RootSets["R"] = new List<string> { "R" };
			// With linked false, A and B start in no root set and R has no link to A.
			graph.RootSets["A"] = linked ? new List<string> { "R" } : new List<string>();
			graph.RootSets["B"] = linked ? new List<string> { "R" } : new List<string>();
			graph.Links.Add(Tuple.Create("A", "B"));
			if (linked)
			{
				graph.Links.Add(Tuple.Create("R", "A"));
			}
			return graph;
		}

		[Fact]
		public void AddedLinkSpreadsTheRootDownTheGraph()
		{
			Graph graph = NewGraph(false);
			// The link is added after the graph is built, so RootSets still show A and B without R
			// while R -> A exists, and R has to be spread to both of them.
			graph.Links.Add(Tuple.Create("R", "A"));

			QrgSynchronizer synchronizer = Synchronizer(graph);
			synchronizer.AddToProcessList(new[] { new ItemInfo { ItemId = "A" } }, false);
			synchronizer.Execute();

			Assert.Equal(new[] { "ADD A root=R", "ADD B root=R" }, graph.Changes);
		}

		[Fact]
		public void RemovedLinkTakesTheRootAway()
		{
			Graph graph = NewGraph(true);

			QrgSynchronizer synchronizer = Synchronizer(graph);
			// A is queued once with true while R -> A still exists and once with false after the
			// link is removed; Execute must then take R away from A and from its successor B.
			synchronizer.AddToProcessList(new[] { new ItemInfo { ItemId = "A" } }, true);
			graph.Links.RemoveAll(l => l.Item1 == "R");
			synchronizer.AddToProcessList(new[] { new ItemInfo { ItemId = "A" } }, false);
			synchronizer.Execute();

			Assert.Equal(new[] { "DELETE A root=R", "DELETE B root=R" }, graph.Changes);
		}
	}
}
