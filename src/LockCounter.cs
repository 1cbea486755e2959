using System;
using System.Threading;

namespace CysaTor {
    /// <summary>
    /// Evaluates a counter lock whose value fluctuates.
    /// </summary>
    /// <example>
    /// This example demonstrates how to evaluate if updates are locked when a
    /// user session is bound.
    /// <code language="CS">
    /// bool UpdateLocked {
    ///     get { return updateLock.IsLocked; }
    /// }
    /// 
    /// // Main constructor
    /// MyDatabaseFormPresenter(LockCounter updateLock) {
    ///     if (updateLock == null) {
    ///         throw new ArgumentNullException("updateLock");
    ///     }
    /// 
    ///     this.updateLock = updateLock;
    /// }
    /// </code>
    /// </example>
    public class LockCounter {
        /// <summary>
        /// The number of outstanding Lock calls; IsLocked is true while it is above zero.
        /// </summary>
        private int lockCount;

        /// <summary>
        /// Gets a value indicating whether the counter lock is active.
        /// </summary>
        public bool IsLocked {
            get { return lockCount > 0; }
        }
        
        /// <summary>
        /// Gets the number of lock requests.
        /// </summary>
        public int LockCount {
            get { return lockCount; }
        }

        /// <summary>
        /// Enables the counter lock.
        /// </summary>
        public void Lock() {
            // Atomic, so concurrent Lock calls are all counted.
            Interlocked.Increment(ref lockCount);
        }

        /// <summary>
        /// Enables the counter lock, evaluates the specified method, then
        /// disables the lock.
        /// </summary>
        /// <param name="method">The method to evaluate.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="method"/> is a null reference.
        /// </exception>
        public void Lock(LockMethodInvoker method) {
            if (method == null) {
                throw new ArgumentNullException("method");
            }
            
            // The lock is taken before the try, so the finally block releases only a lock that was
            // actually taken, even if method throws.
            Lock();
            try {
                method();
            }
            finally {
                Unlock();
            }
        }

        /// <summary>
        /// Disables the counter lock.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the number of lock requests falls to zero; otherwise,
        /// <c>false</c>.
        /// </returns>
        public bool Unlock() {
            // An extra Unlock at zero returns false and leaves the count at zero rather than going
            // negative.
            int current;
            do {
                current = lockCount;
                if (current <= 0) {
                    return false;
                }
            } while (Interlocked.CompareExchange(ref lockCount, current - 1, current) != current);
            // Only the call that brings the count to zero returns true. Lock, Lock, Unlock,
            // Unlock, Unlock returns false, true, false.
            return current == 1;
        }
    }
}
