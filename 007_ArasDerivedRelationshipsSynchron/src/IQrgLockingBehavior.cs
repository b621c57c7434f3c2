/*
 * Maps each synchronization operation to the lock mode it needs.
 */
namespace Aras.DerivedRelationships.Synchronization {
    internal interface IQrgLockingBehavior {

        QrgLockMode GetOperationLockMode(QrgSynchronizationOperation operation);
    }
}
