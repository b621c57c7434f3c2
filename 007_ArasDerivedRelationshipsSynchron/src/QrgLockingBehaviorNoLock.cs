/*
 * Returns NoLock for every operation, so reads are made without locking.
 */
namespace Aras.DerivedRelationships.Synchronization
{
    class QrgLockingBehaviorNoLock : IQrgLockingBehavior
    {
        public QrgLockMode GetOperationLockMode(QrgSynchronizationOperation operation)
        {
            return QrgLockMode.NoLock;
        }
    }
}
