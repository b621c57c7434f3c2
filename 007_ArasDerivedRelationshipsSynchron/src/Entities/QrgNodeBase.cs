/*
 * Holds a node as loaded: its qualified item, the root ids it had before synchronizing, and the
 * lock mode it was read with.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization.Entities
{
    class QrgNodeBase
    {
        internal QrgNodeBase(QualifiedItem qualifiedItem, IEnumerable<string> originalRootSetIds, QrgLockMode lockMode)
        {
            this.QualifiedItem = qualifiedItem;
            this.OriginalRootSetIds = originalRootSetIds;
            this.LockMode = lockMode;
        }

        internal QualifiedItem QualifiedItem { get; private set; }
        internal IEnumerable<string> OriginalRootSetIds { get; private set; }
        /// <summary>
        /// Settable so a node already in the working set can have its lock mode raised.
        /// </summary>
        internal QrgLockMode LockMode { get; set; }
    }
}
