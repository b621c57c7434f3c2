/*
 * Maps each qualified item to its single QrgNode, keyed by value equality on both ids, so every
 * component shares the same node objects. Add overwrites any node stored under the same key;
 * GetAllNodes returns the dictionary's live values rather than a copy.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.Synchronization.Entities;

namespace Aras.DerivedRelationships.Synchronization
{
    class QrgWorkingSet
    {
        private readonly Dictionary<QualifiedItem, QrgNode> qryNodeByQualifiedItem = new Dictionary<QualifiedItem, QrgNode>();
        internal void Add(QrgNode node)
        {
            qryNodeByQualifiedItem[node.QualifiedItem] = node;
        }

        internal bool Contains(QualifiedItem qualifiedItem)
        {
            return qryNodeByQualifiedItem.ContainsKey(qualifiedItem);
        }

        internal IEnumerable<QrgNode> GetAllNodes()
        {
            return qryNodeByQualifiedItem.Values;
        }

        internal bool TryGetNode(QualifiedItem qualifiedItem, out QrgNode node)
        {
            return qryNodeByQualifiedItem.TryGetValue(qualifiedItem, out node);
        }
    }
}
