using System;
using System.Collections;
using System.Collections.Generic;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Turns a non-generic enumerator into IEnumerator&lt;T&gt; by casting each item.
    /// </summary>
    public class CastEnumerator<T> : IEnumerator<T>
    {
        private readonly IEnumerator m_Enumerator;

        /// <summary>
        /// Initializes a new instance of the <see cref="CastEnumerator{T}"/> class.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        public CastEnumerator(IEnumerator enumerator)
        {
            // Set our default
            m_Enumerator = enumerator;
        }

        /// <summary>
        /// The wrapped enumerator is not disposed.
        /// </summary>
        public void Dispose()
        {
            // We do not need to manually dispose; the dotnet garbage collector will handle it
            GC.SuppressFinalize(this);
        }

        public bool MoveNext()
        {
            // Move to next enumerated item
            return m_Enumerator.MoveNext();
        }

        public void Reset()
        {
            // Reset our enumerator
            m_Enumerator.Reset();
        }

        public T Current
        {
            get
            {
                // This throws InvalidCastException if an item is not a T. The cast happens on each
                // read, not during MoveNext.
                return (T)m_Enumerator.Current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }
    }
}
