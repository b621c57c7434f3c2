/*
 * Extends the base node with state that changes while synchronizing: a separate, editable new root
 * set, cached predecessor and successor lists that can be set only once, and a snapshot of
 * successors taken before the data change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships.Synchronization.Entities
{
    class QrgNode : QrgNodeBase
    {
        /// <summary>
        /// Copies the original root ids twice with ToList, so clearing or editing NewRootSetIds
        /// never alters OriginalRootSetIds.
        /// </summary>
        internal QrgNode(QrgNodeBase qrgNodeBase) : base(qrgNodeBase.QualifiedItem, qrgNodeBase.OriginalRootSetIds.ToList(), qrgNodeBase.LockMode)
        {
            this.NewRootSetIds = qrgNodeBase.OriginalRootSetIds.ToList();
        }

        internal ICollection<string> NewRootSetIds { get; private set; }
        internal IEnumerable<QualifiedItem> Predecessors
        { 
            get { return predecessors; }
            set
            {
                // Once a non-null list is cached, a second assignment throws; assigning while the
                // list is still null is allowed.
                if (predecessors != null)
                {
                    throw new System.InvalidOperationException("Setter of Predecessors shouldn't be called if Predecessors are not null.");
                }
                predecessors = value;
            }
        }

        internal IEnumerable<QualifiedItem> Successors 
        {
            get { return successors; }
            set
            {
                if (successors != null)
                {
                    throw new System.InvalidOperationException("Setter of Successors shouldn't be called if Successors are not null.");
                }
                successors = value;
            }
            
        }

        private IEnumerable<QualifiedItem> predecessors = null;
        private IEnumerable<QualifiedItem> successors = null;
        internal IEnumerable<QualifiedItem> OriginalSuccessors { get; set; }
    }
}
