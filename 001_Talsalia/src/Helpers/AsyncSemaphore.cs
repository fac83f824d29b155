/*
 * Counting semaphore whose waits return Tasks. WaitAsync takes a free slot at once or queues a
 * TaskCompletionSource. Release hands its slot straight to the oldest queued waiter (FIFO) or,
 * with nobody queued, adds it back to the count. One lock on the waiter queue guards both the
 * count and the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talsalia.Helpers
{
    public class AsyncSemaphore
    {
        /// <summary>
        /// One shared, already-completed task is returned for every uncontended wait, so no
        /// allocation is needed.
        /// </summary>
        private static readonly Task s_completed = Task.FromResult(true);
        private int m_currentCount;
        private readonly Queue<TaskCompletionSource<bool>> m_waiters = new Queue<TaskCompletionSource<bool>>();

        public AsyncSemaphore(int initialCount)
        {
            if (initialCount < 0) throw new ArgumentOutOfRangeException("initialCount");
            m_currentCount = initialCount;
        }

        public Task WaitAsync()
        {
            lock (m_waiters)
            {
                if (m_currentCount > 0)
                {
                    --m_currentCount;
                    return s_completed;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();
                    m_waiters.Enqueue(waiter);
                    return waiter.Task;
                }
            }
        }

        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (m_waiters)
            {
                if (m_waiters.Count > 0)
                    toRelease = m_waiters.Dequeue();
                else
                    ++m_currentCount;
            }
            // SetResult is called outside the lock, so continuations that run inline on SetResult
            // don't execute while the lock is held.
            if (toRelease != null)
                toRelease.SetResult(true);
        }
    }
}
