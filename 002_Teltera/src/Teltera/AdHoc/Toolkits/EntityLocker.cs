/*
 * Holds a ReaderWriterLockSlim read or write lock for the lifetime of an instance, for use in a
 * using block: the constructor enters the lock and Dispose exits it.
 */
using System.Threading;

namespace Teltera.AdHoc.Toolkits
{
  public class EntityLocker : System.IDisposable
  {
    bool disposed;
    readonly bool writeLock;
    readonly ReaderWriterLockSlim lockerRef;

    void Lock()
    {
      if (writeLock)
      {
        lockerRef.EnterWriteLock();
      }
      else
      {
        lockerRef.EnterReadLock();
      }
    }

    void Unlock()
    {
      if (writeLock)
      {
        lockerRef.ExitWriteLock();
      }
      else
      {
        lockerRef.ExitReadLock();
      }
    }

    public void Dispose()
    {
      // The disposed flag makes repeated Dispose calls exit the lock only once.
      if (!disposed) Unlock();
      disposed = true;
    }

    internal EntityLocker(bool writeOperation, ReaderWriterLockSlim locker)
    {
      writeLock = writeOperation;
      lockerRef = locker;
      Lock();
    }
  }
}
