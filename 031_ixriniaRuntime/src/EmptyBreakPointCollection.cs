/*
 * Acts as a breakpoint list that is always empty, shared through the single static Instance
 * because the constructor is private. Enumeration, Count, IsReadOnly and ForRunnable behave like
 * an empty read-only list, and change handlers are dropped. Add, Clear, Contains, CopyTo, Remove,
 * IndexOf, Insert, RemoveAt and the explicit IList indexer all throw NotImplementedException, so
 * callers may only read it as empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ixrinia.Runtime
{
    public class EmptyBreakPointCollection : IBreakPointCollection
    {
        /// <summary>
        /// Private, so Instance is the only object of this type.
        /// </summary>
        private EmptyBreakPointCollection() { /* Intentionally Empty */ }
        public IEnumerator<BreakPoint> GetEnumerator()
        {
            // Hands out a new empty enumerator on each call, so foreach finishes at once.
            return Enumerable.Empty<BreakPoint>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Not Implemented
        /// </summary>
        bool ICollection<BreakPoint>.Remove(BreakPoint item)
        {
            throw new System.NotImplementedException();
        }

        public int Count => 0;

        public bool IsReadOnly => true;

        /// <summary>
        /// Any index is out of range in an empty list, so the public getter throws
        /// ArgumentOutOfRangeException, unlike the explicit IList indexer below.
        /// </summary>
        public BreakPoint this[int index] => throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>
        /// Handlers are neither stored nor raised; the contents never change, so no notification is
        /// ever due, and removing a handler that was never stored is harmless.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { /* Intentionally Empty */ }
            remove { /* Intentionally Empty */ }
        }

        public void Add(BreakPoint breakPoint)
        {
            throw new System.NotImplementedException();
        }

        public void Clear()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Throws instead of answering false, so checking membership on this instance raises an
        /// exception.
        /// </summary>
        public bool Contains(BreakPoint item)
        {
            throw new System.NotImplementedException();
        }

        public void CopyTo(BreakPoint[] array, int arrayIndex)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Get the relevant Breakpoints
        /// </summary>
        public IEnumerable<BreakPoint> ForRunnable(string runnableName)
        {
            // Returns an empty sequence for every runnable name.
            return Enumerable.Empty<BreakPoint>();
        }

        public void Remove(BreakPoint breakPoint)
        {
            throw new System.NotImplementedException();
        }

        public int IndexOf(BreakPoint item)
        {
            throw new System.NotImplementedException();
        }

        public void Insert(int index, BreakPoint item)
        {
            throw new System.NotImplementedException();
        }

        public void RemoveAt(int index)
        {
            throw new System.NotImplementedException();
        }

        BreakPoint IList<BreakPoint>.this[int index] { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }

        /// <summary>
        /// Created once by the static initializer and shared by every user.
        /// </summary>
        public static readonly EmptyBreakPointCollection Instance = new EmptyBreakPointCollection();

    }
}
