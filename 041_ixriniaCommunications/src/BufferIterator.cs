/*
 * A cursor over an array of value-type elements that pairs the array with a position and reads,
 * writes, moves and searches from it. Clone, Find and the integer + and - operators return new
 * iterators over the same array, while ++, --, Write and CopyFrom move this instance in place.
 * Equality compares array identity and position, not contents. ConsumedBuffer and RemainingBuffer
 * copy out the parts before and after the position through SubArray.
 */
using System;
using System.Linq;
using System.Text;

namespace ixrinia.Communications
{
    public class BufferIterator<T> where T : struct
    {
        private T[] Buffer
        {
            get;
            set;
        }

        public int Position
        {
            get;
            private set;
        }

        public BufferIterator(T[] buffer)
            : this(buffer, 0)
        { }

        public BufferIterator(T[] buffer, int position)
        {
            Buffer = buffer;
            Position = position;
        }

        public bool AtEnd
        {
            get
            {
                // Position can reach Buffer.Length through ++ or +, which counts as the end; at
                // that point Value has no element to return.
                return Remaining <= 0;
            }
        }

        public T Value
        {
            get
            {
                // Nothing is checked here, so reading at the end throws from the array indexer.
                return Buffer[Position];
            }
        }

        public int Remaining
        {
            get
            {
                return Buffer.Length - Position;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var lhs = obj as BufferIterator<T>;
            if (null == lhs)
            {
                return false;
            }

            // The arrays are compared by reference, so two iterators over distinct arrays with
            // equal contents are never equal.
            return Buffer == lhs.Buffer && Position == lhs.Position;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes only the buffer and position, the same fields that Equals compares.
            return Buffer.GetHashCode() ^ Position;
        }

        /// <summary>
        /// Copies the contents of this buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="length">The length.</param>
        public void CopyFrom(T[] buffer, int length)
        {
            // The source is always read from its index zero; with a 10-element buffer at position
            // 7, Remaining is 3, so a length of 4 throws before anything is written.
            if (length > buffer.Length || length > Remaining)
            { throw new ArgumentOutOfRangeException(); }

            System.Array.Copy(buffer, 0, Buffer, Position, length);
            Position += length;
        }

        public BufferIterator<T> Clone()
        {
            return new BufferIterator<T>(Buffer, Position);
        }

        public T[] ConsumedBuffer()
        {
            return this.Buffer.SubArray(0, this.Position);
        }

        public T[] RemainingBuffer()
        {
            return RemainingBuffer(-1);
        }

        public T[] RemainingBuffer(int length)
        {
            if (length < 0)
            {
                length = this.Remaining;
            }
            // An oversized request is clamped: at position 8 of 10, RemainingBuffer(5) returns 2
            // elements.
            return this.Buffer.SubArray(this.Position, Math.Min(length, this.Remaining));
        }

        public BufferIterator<T> Find(T value)
        {
            return Find(value, -1);
        }

        public BufferIterator<T> Find(T value, int inputLength)
        {
            if (inputLength < 0)
            {
                inputLength = Buffer.Length;
            }
            else
            {
                // A non-negative length counts from the current position, so position 3 with
                // length 4 scans indexes 3 to 6; a negative length scans to the array's end.
                inputLength = this.Position + inputLength;
            }

            for (int i = Position; i < inputLength; i++)
            {
                // Object.Equals boxes both values and uses the element type's Equals.
                if (Object.Equals(Buffer[i], value))
                {
                    // A match yields a new iterator, leaving this one where it was; no match
                    // returns null.
                    return new BufferIterator<T>(this.Buffer, i);
                }
            }
            return null;
        }

        public void Assign(T value)
        {
            // Unlike Write, this neither checks AtEnd nor advances the position.
            Buffer[Position] = value;
        }

        public void Write(T value)
        {
            if (AtEnd)
            {
                throw new ArgumentOutOfRangeException();
            }
            Buffer[Position] = value;
            Position++;
        }

        public static BufferIterator<T> operator ++(BufferIterator<T> iterator)
        {
            if (iterator.AtEnd)
            { throw new ArgumentOutOfRangeException(); }
            // The operator changes the instance it receives, so every reference to this iterator
            // moves along with it.
            ++iterator.Position;
            return iterator;
        }

        public static BufferIterator<T> operator --(BufferIterator<T> iterator)
        {
            // Stepping back is refused at position zero, since it would land before the buffer.
            if (iterator.Position <= 0)
            { throw new ArgumentOutOfRangeException(); }
            --iterator.Position;
            return iterator;
        }

        public static bool operator ==(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            if ((object)lhs == null)
            {
                return (object)rhs == null;
            }
            return lhs.Equals(rhs);
        }

        public static bool operator !=(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            return !(lhs == rhs);
        }

        public static BufferIterator<T> operator -(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            // Object.Equals on arrays is reference equality, so only iterators over the very same
            // array can be subtracted.
            if (!Object.Equals(lhs.Buffer, rhs.Buffer))
            {
                throw new InvalidOperationException();
            }
            if (lhs.Position - rhs.Position < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // The result carries the distance as its position, e.g. positions 9 and 4 give an
            // iterator at 5 over the same array.
            return new BufferIterator<T>(lhs.Buffer, lhs.Position - rhs.Position);
        }

        public static BufferIterator<T> operator +(BufferIterator<T> iterator, int value)
        {
            // Landing exactly on Buffer.Length is allowed, since that is the end position.
            if (iterator.Position + value > iterator.Buffer.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            else
            {
                return new BufferIterator<T>(iterator.Buffer, iterator.Position + value);
            }
        }

        public static BufferIterator<T> operator -(BufferIterator<T> iterator, int value)
        {
            if (iterator.Position - value < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            else
            {
                return new BufferIterator<T>(iterator.Buffer, iterator.Position - value);
            }
        }

        public static explicit operator T(BufferIterator<T> iterator)
        {
            return iterator.Value;
        }

        public static explicit operator string (BufferIterator<T> iterator)
        {
            var builder = new StringBuilder();
            // Every element from the position to the array's end is converted, and '\0' characters
            // are dropped wherever they appear, not only at the end.
            for (int i = iterator.Position; i < iterator.Buffer.Length; ++i)
            {
                char c = Convert.ToChar(iterator.Buffer[i]);
                if (c != '\0')
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
