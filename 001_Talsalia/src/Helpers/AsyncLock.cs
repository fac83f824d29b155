/*
 * Provides mutual exclusion for async code: LockAsync waits on a one-slot semaphore, and disposing
 * the returned Releaser frees the slot, so callers wrap the critical section in a using block.
 */
using System;
using System.Threading.Tasks;

namespace Talsalia.Helpers
{
    public class AsyncLock
    {
        private readonly AsyncSemaphore m_semaphore;
        private readonly Task<Releaser> m_releaser;

        public AsyncLock()
        {
            m_semaphore = new AsyncSemaphore(1);
            m_releaser = Task.FromResult(new Releaser(this));
        }

        public Task<Releaser> LockAsync()
        {
            var wait = m_semaphore.WaitAsync();
            // If the wait completed at once, the cached completed task is returned so no
            // allocation is needed; otherwise a continuation builds the Releaser once the slot is
            // granted.
            return wait.IsCompleted ?
                    m_releaser :
                    wait.ContinueWith((_, state) => new Releaser((AsyncLock)state),
                        this, System.Threading.CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public struct Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease) { m_toRelease = toRelease; }
            public void Dispose()
            {
                if (m_toRelease != null)
                    m_toRelease.m_semaphore.Release();
            }
        }
    }
}
