/*
 * Recomputes which root ids reach each node of the graph after a data change and writes the
 * differences. AddToProcessList is called before the change, loading existing nodes with their
 * original successors and queuing them at once, and after the change, which only stores the item
 * infos; Execute then loads candidate nodes for those infos, queues them, and processes the queue
 * until it is empty. Processing a node may queue its successors, so changes spread down the graph.
 * Finally each non-root node's original and new root sets are compared and the differences passed
 * to Persist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.DerivedRelationships.Synchronization.Utils;


namespace Aras.DerivedRelationships.Synchronization
{
    class QrgSynchronizer
    {
        /// <summary>
        /// Deferred until Execute, which loads their candidate nodes in one call.
        /// </summary>
        private List<ItemInfo> afterDataChangeItemInfos = new List<ItemInfo>();

        private readonly IQrgDataLoader qrgDataLoader;
        private readonly IQrgLockingBehavior qrgLockingbehavior;
        /// <summary>
        /// Pending nodes; EnsureExists keeps one entry per qualified item while it waits, but a
        /// dequeued node may be queued again later.
        /// </summary>
        private readonly Queue<QrgNode> nodesToProcessQueue = new Queue<QrgNode>();
        protected readonly QrgWorkingSet qrgWorkingSet;
        private readonly QrgNodeCreator qrgNodeCreator;
        /// <summary>
        /// Lazy defers creating the logger until Execute first logs.
        /// </summary>
        private Lazy<ILogger> lazyLogger;

        internal QrgSynchronizer(QrgWorkingSet qrgWorkingSet, IQrgDataLoader qrgDataLoader, IQrgLockingBehavior qrgLockingBehavior, Lazy<ILogger> lazyLogger)
        {
            this.qrgWorkingSet = qrgWorkingSet;
            this.qrgDataLoader = qrgDataLoader;
            this.qrgLockingbehavior = qrgLockingBehavior;
            this.lazyLogger = lazyLogger;
            this.qrgNodeCreator = new QrgNodeCreator( qrgWorkingSet, qrgDataLoader);
        }

        internal void AddToProcessList(IEnumerable<ItemInfo> itemInfos, bool beforeDataChange)
        {
            if (beforeDataChange)
            {
                IEnumerable<QrgNode> qrgNodes = qrgNodeCreator.GetQrgNodes(itemInfos, true, qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList));
                this.nodesToProcessQueue.EnsureExists(qrgNodes);
                return;
            }

            this.afterDataChangeItemInfos.AddRange(itemInfos);
        }


        internal void Execute()
        {
            // Loads candidate nodes for every deferred item info; with none deferred, only nodes
            // queued before the change are processed.
            IEnumerable<QrgNode> nodes = qrgNodeCreator.GetQrgNodes(this.afterDataChangeItemInfos, false, qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList));
            this.nodesToProcessQueue.EnsureExists(nodes);
            
            this.lazyLogger.Value.LogWorkingSet(qrgWorkingSet, "before call of ProcessNode");
            while (this.nodesToProcessQueue.Count != 0)
            {
                QrgNode qrgNode = this.nodesToProcessQueue.Dequeue();

                this.lazyLogger.Value.LogQrgNode(qrgNode, "before call of ProcessNode");
                this.lazyLogger.Value.LogNodesToProcessQueue(this.nodesToProcessQueue, "before call of ProcessNode");
                this.ProcessNode(qrgNode);
                this.lazyLogger.Value.LogWorkingSet(qrgWorkingSet, "after call of ProcessNode");
            }

            var qrgAllNodes = qrgWorkingSet.GetAllNodes();
            
            List<UnidrInfo> unidrInfosToDelete = new List<UnidrInfo>();
            List<UnidrInfo> unidrInfosToAdd = new List<UnidrInfo>();
            // Roots are skipped; only non-root nodes get their root links persisted. Example:
            // original {A, B} and new {B, C} give a delete of A and an add of C.
            foreach (var qrgNode in qrgAllNodes)
            {
                if (!qrgDataLoader.IsRoot(qrgNode.QualifiedItem.QueryItemId))
                {
                    foreach (string delRootId in qrgNode.OriginalRootSetIds.Except(qrgNode.NewRootSetIds))
                    {
                        unidrInfosToDelete.Add(new UnidrInfo { QualifiedItem = qrgNode.QualifiedItem, RootId = delRootId });
                    }

                    foreach (string addRootId in qrgNode.NewRootSetIds.Except(qrgNode.OriginalRootSetIds))
                    {
                        unidrInfosToAdd.Add(new UnidrInfo { QualifiedItem = qrgNode.QualifiedItem, RootId = addRootId });
                    }
                }
            }
            // Called even when both lists are empty.
            qrgDataLoader.Persist(unidrInfosToAdd, unidrInfosToDelete);
        }

        private void ProcessNode(QrgNode node)
        {
            // Single-node list used to ask for this node's predecessors and successors.
            List<QrgNode> predecessorsAll = new List<QrgNode>() { node };
            // Holds the node's predecessors, whose new root sets are unioned below.
            List<QrgNode> rootsUnion = qrgNodeCreator.GetPredecessors(predecessorsAll,qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.FindRootsUnion)).ToList();

            // Example: predecessors with new sets {R1} and {R1, R2} give {R1, R2}; with no
            // predecessors the union is empty.
            HashSet<string> rootSetIdsUnion = new HashSet<string>();
            foreach (QrgNode predecessor in rootsUnion)
            {
                foreach (string newRootSetId in predecessor.NewRootSetIds)
                {
                    if (!rootSetIdsUnion.Contains(newRootSetId))
                    {
                        rootSetIdsUnion.Add(newRootSetId);
                    }
                }
            }

            this.lazyLogger.Value.LogWorkingSet(qrgWorkingSet, "after a.Find a union - RootsUnion - of new_root_sets of the node predecessors.");

            // If the node's root set will change, every current successor and every original
            // successor is queued so the change reaches them.
            if (!rootSetIdsUnion.SetEquals(node.NewRootSetIds))
            {
                var successorsNodes = qrgNodeCreator.GetSuccessors(predecessorsAll, qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList));
                this.nodesToProcessQueue.EnsureExists(successorsNodes);

                if (node.OriginalSuccessors != null)
                {
                    var nodesFromOriginalSuccessors = qrgNodeCreator.GetQrgNodes(node.OriginalSuccessors, qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList));
                    this.nodesToProcessQueue.EnsureExists(nodesFromOriginalSuccessors);
                }
            }


            this.lazyLogger.Value.LogWorkingSet(qrgWorkingSet, "after b.If RootsUnion is different from the node new_root_set, put all the node successors and all orig_successors (if any) into nodesToProcessQueue.");
            this.lazyLogger.Value.LogNodesToProcessQueue(this.nodesToProcessQueue, "after b.If RootsUnion is different from the node new_root_set, put all the node successors and all orig_successors (if any) into nodesToProcessQueue.");
            // Roots unchanged but edges may have changed: only successors added or removed by the
            // data change are queued, found by comparing current successors with the snapshot both
            // ways using QualifiedItem equality.
            if (rootSetIdsUnion.SetEquals(node.NewRootSetIds)
                && node.OriginalSuccessors != null)
            {
                List<QrgNode> successors = qrgNodeCreator.GetSuccessors(predecessorsAll, qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList)).ToList();

                foreach (QrgNode successor in successors)
                {
                    if (node.OriginalSuccessors.All(originalSuccessor => originalSuccessor != successor.QualifiedItem))
                    {
                        this.nodesToProcessQueue.EnsureExists(new[] { successor });
                    }
                }

                foreach (QualifiedItem originalSuccessor in node.OriginalSuccessors)
                {
                    if (successors.All(successor => successor.QualifiedItem != originalSuccessor))
                    {
                        // A removed successor is no longer returned by the loader, so it is
                        // resolved from its recorded qualified item instead.
                        var successorsOrig = qrgNodeCreator.GetQrgNodes(new [] { originalSuccessor },  qrgLockingbehavior.GetOperationLockMode(QrgSynchronizationOperation.AddToNodesToProcessList));
                        this.nodesToProcessQueue.EnsureExists(successorsOrig);

                    }
                }
            }

            this.lazyLogger.Value.LogWorkingSet(qrgWorkingSet, "after c.If RootsUnion is the same as the node new_root_set and orig_successors != NULL, put the node successors that are not in orig_successors and orig_successors that are not in successors into nodesToProcessQueue.");
            this.lazyLogger.Value.LogNodesToProcessQueue(this.nodesToProcessQueue, "after c.If RootsUnion is the same as the node new_root_set and orig_successors != NULL, put the node successors that are not in orig_successors and orig_successors that are not in successors into nodesToProcessQueue.");


            // The union becomes the node's new root set only after successors were chosen, since
            // both comparisons above use the old value.
            node.NewRootSetIds.Clear();
            foreach (string rootId in rootSetIdsUnion)
            {
                node.NewRootSetIds.Add(rootId);
            }

            // Clearing the snapshot means a later visit of this node only checks its root set, not
            // edge changes again.
            node.OriginalSuccessors = null;

            return;
        }
    }
}
