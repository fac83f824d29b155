/*
 * Records the main thread's managed id once, so code can later ask whether it is running on that
 * thread. Until Initialize is called, the id compared against is 0.
 */
using System;

namespace Talsalia.Helpers
{
    public static class ThreadHelper
    {
        public static int MainThreadId { get; private set; }

        public static void Initialize(int mainThreadId)
        {
            MainThreadId = mainThreadId;
        }

        public static bool IsOnMainThread
        {
            get
            {
                return Environment.CurrentManagedThreadId == MainThreadId;
            }
        }
    }
}
