/*
 * Synchronization steps whose lock mode an IQrgLockingBehavior chooses.
 */
namespace Aras.DerivedRelationships.Synchronization {
    internal enum QrgSynchronizationOperation {
        AddToNodesToProcessList,
        FindRootsUnion,
        EnsureNodeIsInWorkingSet
    }
}
