/*
 * Lets async callers wait for a signal that releases one waiter at a time, in the order they began
 * waiting. A Set with no waiter latches a single signal, so several such calls still let only one
 * later WaitAsync through. That WaitAsync clears the latch and returns an already completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ixrinia.Utilities.Tasks
{
    /// <summary>
    /// https://blogs.msdn.microsoft.com/pfxteam/2012/02/11/building-async-coordination-primitives-part-7-asyncautoresetevent/
    /// </summary>
    public class AsyncAutoResetEvent
    {
        private static readonly Task s_completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> m_waits = new Queue<TaskCompletionSource<bool>>();
        private bool m_signaled;

        public Task WaitAsync()
        {
            lock (m_waits)
            {
                if (m_signaled)
                {
                    m_signaled = false;
                    return s_completed;
                }

                var tcs = new TaskCompletionSource<bool>();
                m_waits.Enqueue(tcs);
                return tcs.Task;
            }
        }

        public void Set()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (m_waits)
            {
                if (m_waits.Count > 0)
                    toRelease = m_waits.Dequeue();
                else if (!m_signaled)
                    m_signaled = true;
            }

            // The result is set outside the lock so continuations that run synchronously don't
            // execute while the lock is held.
            toRelease?.SetResult(true);
        }
    }
}
