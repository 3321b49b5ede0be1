/*
 * Turns the non-generic Queue into a producer/consumer queue whose readers wait for items. Every
 * member locks SyncRoot. Enqueue pulses one waiting reader, while Close clears the contents, marks
 * the queue closed and wakes all readers so they leave their wait. The Dequeue overloads throw
 * InvalidOperationException on timeout or closure, whereas TryDequeue returns false with a null
 * value. Open only clears the closed mark, so items dropped by Close stay gone.
 */
using System.Threading;
using System.Collections;

namespace ixrinia.Utilities
{
    public class BlockingQueue : Queue
    {
        /// <summary>
        /// True while readers may wait; each constructor and Open set it, and only Close clears it.
        /// </summary>
        private bool open;

        public BlockingQueue(ICollection col)
            : base(col)
        {
            this.open = true;
        }

        public BlockingQueue(int capacity, float growFactor)
            : base(capacity, growFactor)
        {
            this.open = true;
        }

        public BlockingQueue(int capacity)
            : base(capacity)
        {
            this.open = true;
        }

        public BlockingQueue()
            : base()
        {
            this.open = true;
        }

        ~BlockingQueue()
        {
            this.Close();
        }


        public override void Clear()
        {
            lock (this.SyncRoot)
            {
                base.Clear();
            }
        }

        public void Close()
        {
            lock (this.SyncRoot)
            {
                this.open = false;
                // Clear takes the same lock again, which Monitor allows for the thread that
                // already owns it.
                this.Clear();
                Monitor.PulseAll(this.SyncRoot);
            }
        }

        public override object Dequeue() { return this.Dequeue(-1); }

        /// <summary>
        /// TotalMilliseconds is truncated by the cast, so a 1.9 ms timeout waits 1 ms.
        /// </summary>
        public object Dequeue(System.TimeSpan timeout) { return this.Dequeue((int)timeout.TotalMilliseconds); }

        /// <summary>
        /// A timeout of -1 waits without limit. Each Wait restarts the full timeout, so a reader
        /// that is woken but beaten to the item by another reader waits the whole period again.
        /// </summary>
        public object Dequeue(int timeout)
        {
            object value;
            lock (this.SyncRoot)
            {
                while (this.open == true && this.Count == 0)
                {
                    if (false == Monitor.Wait(this.SyncRoot, timeout))
                        throw new System.InvalidOperationException("Timeout");
                }
                // Reached when Close ran during the wait; Close has already emptied the queue, so
                // there is nothing to return.
                if (this.open == false) throw new System.InvalidOperationException("Queue Closed");
                value = base.Dequeue();
            }
            return value;
        }

        public bool TryDequeue(int timeout, out object value)
        {
            lock (this.SyncRoot)
            {
                while (this.open == true && this.Count == 0)
                {
                    if (false == Monitor.Wait(this.SyncRoot, timeout))
                    {
                        value = null;
                        return false;
                    }
                }
                if (this.open == false)
                {
                    value = null;
                    return false;
                }
                value = base.Dequeue();
                return true;
            }
        }

        public bool TryDequeue(out object value)
        {
            return this.TryDequeue(-1, out value);
        }

        public override void Enqueue(object obj)
        {
            lock (this.SyncRoot)
            {
                base.Enqueue(obj);
                Monitor.Pulse(this.SyncRoot);
            }
        }

        public void Open()
        {
            lock (this.SyncRoot)
            {
                this.open = true;
            }
        }

        public bool Closed { get { return !this.open; } }
    }
}
