/*
 * Lock modes whose values rise from NoLock through Shared to Exclusive.
 */
namespace Aras.DerivedRelationships.Synchronization {
    internal enum QrgLockMode {
        NoLock = 0,
        Shared = 10,
        Exclusive = 20
    }
}
