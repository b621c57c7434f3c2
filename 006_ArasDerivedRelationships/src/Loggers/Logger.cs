/*
 * Implements the synchronizer's logging interface twice. Logger turns the working set's nodes, the
 * queued nodes or a single node into one text line. It writes that line to the server logger under
 * the DerivedRelationships category. EmptyLogger accepts the same calls and does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;

namespace Aras.DerivedRelationships.Loggers
{
	/// <summary>
	/// Writes the synchronizer's working set, queue and nodes to the server's debug log.
	/// </summary>
	internal sealed class Logger : Synchronization.ILogger
	{
		private const string Category = "DerivedRelationships";
		private readonly Aras.Server.Core.ILogger _logger;

		internal Logger(Aras.Server.Core.ILogger logger)
		{
			_logger = logger;
		}

		public void LogWorkingSet(QrgWorkingSet qrgWorkingSet, string comment)
		{
			_logger.debuglog(Category, comment + ": " + string.Join("; ", qrgWorkingSet.GetAllNodes().Select(Describe)));
		}

		public void LogNodesToProcessQueue(Queue<QrgNode> nodesToProcessQueue, string comment)
		{
			// Select enumerates the queue in dequeue order without removing any node.
			_logger.debuglog(Category, comment + ": " + string.Join("; ", nodesToProcessQueue.Select(Describe)));
		}

		public void LogQrgNode(QrgNode qrgNode, string comment)
		{
			_logger.debuglog(Category, comment + ": " + Describe(qrgNode));
		}

		/// <summary>
		/// Example: a node with item id A, query item id Q, original roots R1 and R2 and new root
		/// R3 gives "A/Q roots [R1,R2] -&gt; [R3]".
		/// </summary>
		private static string Describe(QrgNode node)
		{
			return node.QualifiedItem.ItemId + "/" + node.QualifiedItem.QueryItemId
				+ " roots [" + string.Join(",", node.OriginalRootSetIds) + "] -> [" + string.Join(",", node.NewRootSetIds) + "]";
		}
	}

	/// <summary>
	/// Used when the server's debug log is off.
	/// </summary>
	internal sealed class EmptyLogger : Synchronization.ILogger
	{
		/// <summary>
		/// Each method ignores its arguments, so callers can log without checking whether logging
		/// is on.
		/// </summary>
		public void LogWorkingSet(QrgWorkingSet qrgWorkingSet, string comment)
		{
		}

		public void LogNodesToProcessQueue(Queue<QrgNode> nodesToProcessQueue, string comment)
		{
		}

		public void LogQrgNode(QrgNode qrgNode, string comment)
		{
		}
	}
}
