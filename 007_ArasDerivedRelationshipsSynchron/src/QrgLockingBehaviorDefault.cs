/*
 * Asks for an exclusive lock only for EnsureNodeIsInWorkingSet and a shared lock for every other
 * synchronization operation.
 */
namespace Aras.DerivedRelationships.Synchronization
{
    class QrgLockingBehaviorDefault : IQrgLockingBehavior
    {
        public QrgLockMode GetOperationLockMode(QrgSynchronizationOperation operation)
        {
            switch (operation)
            {
                case QrgSynchronizationOperation.EnsureNodeIsInWorkingSet:
                    return QrgLockMode.Exclusive;
                default:
                    return QrgLockMode.Shared;
            }
        }
    }
}
