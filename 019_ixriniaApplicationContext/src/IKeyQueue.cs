/*
 * Queues keys from a key string, exposes or clears them, and sends them later.
 */
using System.Collections.Generic;

namespace ixrinia.ApplicationContext
{
    public interface IKeyQueue
    {
        IEnumerable<KeyPlusModifiers> QueuedKeys { get; }

        void ClearQueuedKeys();

        bool IssueKeys(string keys, int priority, bool wait);

        bool ProcessQueuedKeys();
    }
}
