/*
 * Adds nodes to a queue only when no queued node has an equal qualified item, by value equality.
 * Each check scans the whole queue, duplicates within the input are added once, and null arguments
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Synchronization.Entities;

namespace Aras.DerivedRelationships.Synchronization.Utils
{
    static class QueueExtensions
    {
        internal static void EnsureExists(this Queue<QrgNode> queue, IEnumerable<QrgNode> items)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }

            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            foreach (QrgNode item in items)
            {
                if (!queue.Any(itemInQueue => itemInQueue.QualifiedItem == item.QualifiedItem))
                {
                    queue.Enqueue(item);
                }
            }
        }
    }
}
