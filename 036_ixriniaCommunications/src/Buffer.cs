/*
 * Keeps an array of struct values together with a count of filled slots, ConsumedLength, separate
 * from the allocated length. Adds write after the filled part and grow the array through Resize.
 * Consume drops items from the front by shifting the rest down, and SubArray and ToArray copy
 * filled items out into new arrays. Begin and End return iterators that hold this buffer and a
 * position.
 */
using System;
using System.Linq;

namespace ixrinia.Communications
{
    public class Buffer<T> where T : struct
    {
        private const int PageSize = 4096;

        public int ConsumedLength { get; private set; } // Bytes that have data

        public int TotalLength => m_Bytes.Length; // Bytes allocated for data that may or may not have data in it

        private T[] m_Bytes;

        /// <summary>
        /// This is the backing array itself, not a copy; growing the buffer can replace it, so a
        /// reference kept across an add may still point at the old array.
        /// </summary>
        public T[] Raw => m_Bytes;

        public Buffer()
        {
            m_Bytes = new T[PageSize];
        }

        /// <summary>
        /// Wraps the given array without copying, with no items counted as filled.
        /// </summary>
        public Buffer(T[] buffer)
        {
            m_Bytes = buffer;
        }

        public Buffer(T[] buffer, int consumedLength)
        {
            m_Bytes = buffer;
            ConsumedLength = consumedLength;
        }

        public void Add(T value)
        {
            m_Bytes = Resize(m_Bytes, ConsumedLength + 1);
            m_Bytes[ConsumedLength] = value;
            ++ConsumedLength;
        }

        /// <summary>
        /// Copies the first valueLength items of value, or all of value when valueLength is null.
        /// Example: with 4096 slots and 4000 filled, adding 96 reaches the allocated length and
        /// grows the array to 8192 slots, while adding 50 fits with no resize.
        /// </summary>
        public void Add(T[] value, int? valueLength = null)
        {
            var length = valueLength ?? value.Length;
            if (ConsumedLength + length >= m_Bytes.Length)
            {
                m_Bytes = Resize(m_Bytes, ConsumedLength + length);
            }

            Array.Copy(value, 0, m_Bytes, ConsumedLength, length);

            ConsumedLength += length;
        }

        /// <summary>
        /// Returns exactly length slots, or one page more when length is a whole multiple of
        /// PageSize: 4096 becomes 8192, and 5000 stays 5000. Contents up to the smaller length are
        /// kept, and a length of 0 or less returns the array unchanged.
        /// </summary>
        private static T[] Resize(T[] existingBuffer, int length)
        {
            if (length > 0)
            {
                if (length % PageSize == 0)
                {
                    var expandedBuffer = new T[(length / PageSize + 1) * PageSize];
                    Array.Copy(existingBuffer, 0, expandedBuffer, 0, Math.Min(existingBuffer.Length, length));
                    return expandedBuffer;
                }

                Array.Resize(ref existingBuffer, length);
            }

            return existingBuffer;

        }

        public T this[int index]
        {
            get
            {
                if (index >= ConsumedLength)
                {
                    throw new IndexOutOfRangeException();
                }

                return m_Bytes[index];
            }
            set
            {
                if (index >= ConsumedLength)
                {
                    throw new IndexOutOfRangeException();
                }

                m_Bytes[index] = value;
            }
        }

        public BufferIterator<T> Begin()
        {
            return new BufferIterator<T>(this, 0);
        }

        public BufferIterator<T> End()
        {
            return new BufferIterator<T>(this, ConsumedLength);
        }

        public int Size()
        {
            return ConsumedLength;
        }

        public bool Empty()
        {
            return ConsumedLength == 0;
        }

        /// <summary>
        /// Marks length items as filled, and slots added by growth hold default values; lengths
        /// below the current count throw.
        /// </summary>
        public void Expand(int length)
        {
            if (length < 0 || length < ConsumedLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            m_Bytes = Resize(m_Bytes, length);
            ConsumedLength = length;
        }

        /// <summary>
        /// Zeroes every allocated slot but keeps the capacity.
        /// </summary>
        public void Clear()
        {
            Array.Clear(m_Bytes, 0, m_Bytes.Length);
            ConsumedLength = 0;
        }

        /// <summary>
        /// Example: with 10 filled, Consume(4) moves items 4..9 to 0..5 and leaves 6 filled; slots
        /// past that keep their old values.
        /// </summary>
        public void Consume(int length)
        {
            if (length > ConsumedLength)
            {
                throw new ArgumentOutOfRangeException();
            }

            Array.Copy(m_Bytes, length, m_Bytes, 0, ConsumedLength - length);

            ConsumedLength -= length;
        }

        public T[] SubArray(int index, int length)
        {
            if (index + length > ConsumedLength)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            return m_Bytes.SubArray(index, length);
        }

        public T[] SubArray(BufferIterator<T> begin, BufferIterator<T> end)
        {
            if (!begin.IsAssociated(this) || !end.IsAssociated(this))
            {
                throw new ArgumentException();
            }

            // Checks only that both iterators belong to this buffer; the length copied is end
            // minus begin.
            return m_Bytes.SubArray(begin.Position, end.Position - begin.Position);
        }

        public T[] ToArray()
        {
            var trimmedBytes = new T[ConsumedLength];

            Array.Copy(m_Bytes, 0, trimmedBytes, 0, ConsumedLength);

            return trimmedBytes;
        }
    }

    public static class ArrayExtensions
    {
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }

}
