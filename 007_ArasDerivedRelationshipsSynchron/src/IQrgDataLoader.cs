/*
 * Supplies graph nodes and writes results: lookups by qualified item or item info, successor and
 * predecessor queries, a root check on a query item id, and Persist for root links to add and
 * delete. Each read takes the lock mode to load with.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.Synchronization.Entities;


namespace Aras.DerivedRelationships.Synchronization
{
    interface IQrgDataLoader
    {
        IEnumerable<QrgNodeBase> GetNodes(IEnumerable<QualifiedItem> items, QrgLockMode lockMode);
        bool IsRoot(string queryItemId);
        
        IEnumerable<QrgNodeBase> GetExistingNodes(IEnumerable<ItemInfo> items, QrgLockMode lockMode);
        IEnumerable<QrgNodeBase> GetCandidateNodes(IEnumerable<ItemInfo> items, QrgLockMode lockMode);
        
        IEnumerable<QrgNodeBase> GetSuccessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode);
        IEnumerable<QrgNodeBase> GetPredecessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode);

        void Persist(IEnumerable<UnidrInfo> unidrInfosToAdd, IEnumerable<UnidrInfo> unidrInfosToDelete);
    }
}
