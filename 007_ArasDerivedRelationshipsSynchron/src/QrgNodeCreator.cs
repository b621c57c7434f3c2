/*
 * Turns loaded node data into QrgNode objects held in a shared working set, so each qualified item
 * maps to one node object that all callers change. Lookups try the working set first and fall back
 * to IQrgDataLoader; every loaded node passes through GetNodeAndEnsureExistsInWorkingSet, which
 * keeps an existing node and may only raise its lock mode. Successor and predecessor lists are
 * fetched once per node and cached on it, and before a data change nodes also record their
 * original successors.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Aras.DerivedRelationships.Synchronization.Entities;


namespace Aras.DerivedRelationships.Synchronization
{
    class QrgNodeCreator
    {
        private readonly IQrgDataLoader qrgDataLoader;
        private readonly QrgWorkingSet qrgWorkingSet;

        internal QrgNodeCreator( QrgWorkingSet qrgWorkingSet, IQrgDataLoader qrgDataLoader)
        {
            this.qrgWorkingSet = qrgWorkingSet;
            this.qrgDataLoader = qrgDataLoader;
        }

        internal IEnumerable<QrgNode> GetQrgNodes(IEnumerable<QualifiedItem> qualifiedItems, QrgLockMode lockMode)
        {

            List<QrgNode> qrgNodes = new List<QrgNode>();
            List<QualifiedItem> notExistingQualifiedItems = new List<QualifiedItem>();
            foreach (QualifiedItem qualifiedItem in qualifiedItems)
            {
                QrgNode qrgNode;
                // A cached node is reused only when it was loaded with exactly the requested lock
                // mode; any other mode sends the item to the loader to be read again with that
                // lock.
                if (qrgWorkingSet.TryGetNode(qualifiedItem, out qrgNode)
                    && qrgNode.LockMode == lockMode)
                {
                    qrgNodes.Add(qrgNode);
                }
                else
                {
                    notExistingQualifiedItems.Add(qualifiedItem);
                }
            }

            // No loader call is made when every item was found. Items the loader does not return
            // are left out, so the result can be shorter than the input, with cached nodes ahead
            // of loaded ones.
            if (notExistingQualifiedItems.Any())
            {
                
                foreach (var qrgNodeBase in qrgDataLoader.GetNodes(notExistingQualifiedItems, lockMode))
                {
                    QrgNode qrgNode = this.GetNodeAndEnsureExistsInWorkingSet(qrgNodeBase, lockMode);
                    qrgNodes.Add(qrgNode);
                }
            }

            return qrgNodes;
        }
        internal IEnumerable<QrgNode> GetQrgNodes(IEnumerable<ItemInfo> itemInfos, bool isBeforeDataChange, QrgLockMode lockMode)
        {
            // Existing nodes are read before the change and candidate nodes after it; ToList runs
            // the query once.
            var nodes = isBeforeDataChange
                ? qrgDataLoader.GetExistingNodes(itemInfos,  lockMode).ToList()
                : qrgDataLoader.GetCandidateNodes(itemInfos,  lockMode).ToList();

            List<QrgNode> qrgNodes = new List< QrgNode> ();

            foreach (QrgNodeBase nodeBase in nodes)
            {
                QrgNode node = this.GetNodeAndEnsureExistsInWorkingSet(nodeBase, lockMode);


                //Note: this IF will be executed only for existing nodes,
                //      before data change only
                //      it will not be executed for candidate nodes and, obviously,
                //      after data change
                if (isBeforeDataChange
                    && node.OriginalSuccessors == null)
                {
                    // Records original successors only once per node; a node that already has a
                    // snapshot keeps it.
                    this.FillOriginalSuccessors(node, lockMode);

                }

                //Copy the root ids from the node to the new_root_set
                if (!isBeforeDataChange 
                    && qrgDataLoader.IsRoot(node.QualifiedItem.QueryItemId))
                {
                    // For a root, the new root set is reset to the ids just loaded, which matters
                    // when the node was already in the working set; a newly created node already
                    // holds these values.
                    node.NewRootSetIds.Clear();
                    foreach (var originalRootSetId in nodeBase.OriginalRootSetIds)
                    {
                        node.NewRootSetIds.Add(originalRootSetId);
                    }
                }
                qrgNodes.Add(node);
            }

            return qrgNodes;
        }

        private void FillOriginalSuccessors(QrgNode node, QrgLockMode lockMode)
        {
            var nodeBaseSuccessors = qrgDataLoader.GetSuccessors(new[] { node.QualifiedItem }, lockMode);

            Collection<QualifiedItem> originalSuccessors = new Collection<QualifiedItem>();

            foreach (var nodeBaseSuccessor in nodeBaseSuccessors)
            {
                // Registers each successor in the working set too, so the recorded qualified items
                // can later be resolved to nodes.
                this.GetNodeAndEnsureExistsInWorkingSet(nodeBaseSuccessor, lockMode);

                originalSuccessors.Add(nodeBaseSuccessor.QualifiedItem);
            }
            node.OriginalSuccessors = originalSuccessors;
        }

        private QrgNode GetNodeAndEnsureExistsInWorkingSet(QrgNodeBase nodeBase, QrgLockMode lockMode)
        {
            QrgNode node;
            if (!qrgWorkingSet.TryGetNode(nodeBase.QualifiedItem, out node))
            {
                node = new QrgNode(nodeBase);

                qrgWorkingSet.Add(node);
            }
            else
            {
                // Only raises the lock mode, by the enum's numeric order; the rest of the existing
                // node, including its root sets, is kept rather than replaced by the fresh load.
                if (node.LockMode < nodeBase.LockMode)
                {
                    node.LockMode = nodeBase.LockMode;
                }

            }
            return node;
        }

        /// <summary>
        /// Concatenates the successors loaded or cached for each given node, so a node reached from
        /// two inputs appears twice.
        /// </summary>
        internal IEnumerable<QrgNode> GetSuccessors(IEnumerable<QrgNode> nodesArg, QrgLockMode lockMode)
        {

            List<QrgNode> nodesAll = new List<QrgNode>();
            
            foreach (QrgNode node in (nodesArg))
            {
                var nodes = new List<QrgNode>();
                if (node.Successors != null)
                {
                    // With a cached list each successor is resolved through GetQrgNodes one at a
                    // time; the list itself is not refreshed, even when an item is reread under
                    // another lock mode.
                    foreach (QualifiedItem qualifiedItem in node.Successors)
                    {
                        var indirectNodes =GetQrgNodes(new List<QualifiedItem>(){qualifiedItem}, lockMode);
                        nodes.AddRange(indirectNodes);
                        
                    }
                    nodesAll.AddRange(nodes);
                }
                else
                {
                    // First visit: loads successors, registers them, then caches their qualified
                    // items; the Successors setter allows this assignment only once.
                    nodes = qrgDataLoader.GetSuccessors(new[] {node.QualifiedItem}, lockMode)
                        .Select(nodeBaseSuccessor => this.GetNodeAndEnsureExistsInWorkingSet(nodeBaseSuccessor, lockMode))
                        .ToList();

                    Collection<QualifiedItem> successors = new Collection<QualifiedItem>();
                    foreach (var mdatQrgProcessNode in nodes)
                    {
                        successors.Add(mdatQrgProcessNode.QualifiedItem);
                    }
                    node.Successors = successors;
                    nodesAll.AddRange(nodes);
                }
            }

            return nodesAll;
        }

        /// <summary>
        /// Mirrors GetSuccessors in the other direction, using the cached Predecessors list or
        /// loading and caching it on first use.
        /// </summary>
        internal IEnumerable<QrgNode> GetPredecessors(IEnumerable<QrgNode> nodesArg, QrgLockMode lockMode)
        {

            List<QrgNode> nodesAll = new List<QrgNode>();

            foreach (QrgNode node in nodesArg)
            {
                var nodes = new List<QrgNode>();
                if (node.Predecessors != null)
                {
                    foreach (QualifiedItem qualifiedItem in node.Predecessors)
                    {
                        var indirectNodes = GetQrgNodes(new List<QualifiedItem>() { qualifiedItem }, lockMode);
                        nodes.AddRange(indirectNodes);

                    }
                    nodesAll.AddRange(nodes);
                }
                else
                {
                    nodes = qrgDataLoader.GetPredecessors(new[] { node.QualifiedItem }, lockMode)
                        .Select(nodeBasePredecessor => this.GetNodeAndEnsureExistsInWorkingSet(nodeBasePredecessor, lockMode))
                        .ToList();

                    Collection<QualifiedItem> Predecessors = new Collection<QualifiedItem>();
                    foreach (var mdatQrgProcessNode in nodes)
                    {
                        Predecessors.Add(mdatQrgProcessNode.QualifiedItem);
                    }
                    node.Predecessors = Predecessors;
                    nodesAll.AddRange(nodes);
                }
            }

            return nodesAll;
        }


    }
}
