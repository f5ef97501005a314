/*
 * Awaiting a wait handle without blocking a thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Common
{
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// Completes with true when the handle is signalled, or with false after the timeout
        /// (infinite by default).
        /// </summary>
        public static Task<bool> WaitOneAsync(this WaitHandle handle, int millisecondsTimeout = Timeout.Infinite)
        {
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            RegisteredWaitHandle registration = null;
            registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) =>
            {
                completion.TrySetResult(!timedOut);
            }, null, millisecondsTimeout, true);
            completion.Task.ContinueWith(_ => registration.Unregister(null), TaskScheduler.Default);
            return completion.Task;
        }
    }
}
