using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Manages a thread-safe limited collection of items of the specified type
    /// </summary>
    /// <typeparam name="TItem">type of the items to be stored and managed as a collection of instances</typeparam>
    public class MemoryPool<TItem> where TItem : class, new()
    {
        /// <summary>
        /// Guards m_Items for every rent and return.
        /// </summary>
        private readonly object m_Lock = new object();
        private readonly List<TItem> m_Items = new List<TItem>();

        /// <summary>Gets the maximum instances of items that can be stored.</summary>
        /// <value>instances capacity.</value>
        public virtual int Capacity { get; }

        /// <summary>
        /// Gets the delegate invoked to clean an item upon its return to pool
        /// </summary>
        /// The reset callback.
        private Action<TItem> ResetCallback { get; }
        
        /// <summary>
        /// Gets the number of available items of the pool
        /// </summary>
        /// The items count.
        public int Count => m_Items.Count;

        /// <summary>
        /// Initializes a new instance of the MemoryPool with the specified capacity 
        /// and a delegate to clean instances when they return to pool.
        /// </summary>
        /// <param name="capacity">instances limit to keep in memory</param>
        /// <param name="resetAction">the delegate to cleanup an instance</param>
        public MemoryPool(int capacity = 1000, Action<TItem> resetAction = null)
        {
            // Capacity limits only how many idle items are kept; renting never fails, it creates
            // new items. With capacity zero or less every returned item is dropped.
            Capacity = capacity;
            // A no-op default lets Reset be called unconditionally.
            ResetCallback = resetAction ?? (item => { });
        }
        /// <summary>
        /// Gives a specified number of instances of the type TItem.
        /// </summary>
        /// <param name="itemCount">The number of instances.</param>
        /// <returns>the requested number of instances, taken from the pool first and newly created for the rest</returns>
        public IEnumerable<TItem> Rent(int itemCount)
        {
            lock (m_Lock)
            {
                // Example: 3 idle items and a request for 5 yield the 3 pooled items, then 2 new
                // ones.
                var rentedItemCount = Math.Min(m_Items.Count, itemCount);
                var rentedItems = m_Items.GetRange(0, rentedItemCount);

                //Take out those taken out of pool
                m_Items.RemoveRange(0, rentedItemCount);

                for (var index = 0; index < rentedItemCount; index++)
                    yield return rentedItems[index];

                // The lock is held for the whole enumeration, and pooled items are removed from
                // the list before the first one is yielded.
                for (var index = rentedItemCount; index < itemCount; index++)
                    yield return new TItem();
            }
        }

        /// <summary>
        /// Gives a new or existing item of the specified type
        /// </summary>
        /// <returns>an instance of the type TItem</returns>
        public TItem Rent()
        {
            lock (m_Lock)
            {
                // Items are handed out from the front of the list.
                if (m_Items.Count > 0)
                {
                    var retval = m_Items[0];

                    //Take that out of the pool, once done with, it will be returned through return calls
                    m_Items.RemoveAt(0);

                    return retval;
                }

                return new TItem();
            }
        }

       
        /// <summary>
        /// Returns the specified collection of items to the pool.
        /// </summary>
        /// <param name="items">The items.</param>
        public void Return(IEnumerable<TItem> items)
        {
            lock (m_Lock)
            {
                // Example: capacity 10 with 8 held keeps the first 2 returned items and disposes
                // the rest that are IDisposable.
                var availableSpace = Capacity - m_Items.Count;
                if (availableSpace > 0)
                {
                    var returnVal = items.Take(availableSpace).ToList();
                    // Only the items being kept are reset; items beyond the free space are
                    // disposed without a reset.
                    returnVal.ForEach(Reset);

                    m_Items.AddRange(returnVal.Take(availableSpace));

                    // dispose extraneous items, if any
                    items.Skip(availableSpace).OfType<IDisposable>().ForEach(item => item.Dispose());
                }
                else
                {
                    //dispose all items received
                    items.OfType<IDisposable>().ForEach(item => item.Dispose());
                }
            }
        }

        /// <summary>
        /// Returns the specified item to the pool.
        /// </summary>
        /// <param name="item">instance to return to pool.</param>
        public void Return(TItem item)
        {
            lock (m_Lock)
            {
                // A kept item is reset before it goes back; an item that does not fit is disposed
                // if IDisposable, otherwise just dropped.
                if ((Capacity - m_Items.Count) > 0)
                {
                    Reset(item);
                    m_Items.Add(item);
                }
                else
                {
                    (item as IDisposable)?.Dispose();
                }
            }
        }

        private void Reset(TItem item) => ResetCallback(item);
    }
}
