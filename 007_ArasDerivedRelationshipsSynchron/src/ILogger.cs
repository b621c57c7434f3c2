/*
 * Receives snapshots of the working set, the pending node queue or a single node, each tagged with
 * a comment naming the step.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.Synchronization.Entities;


namespace Aras.DerivedRelationships.Synchronization
{
    interface ILogger
    {
        void LogWorkingSet(QrgWorkingSet qrgWorkingSet, string comment);
        void LogNodesToProcessQueue(Queue<QrgNode> nodesToProcessQueue, string comment);

        void LogQrgNode(QrgNode qrgNode, string comment);
    }
}
