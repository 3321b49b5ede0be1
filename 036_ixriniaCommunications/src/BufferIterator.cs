/*
 * Marks a position in a Buffer<T>, in the manner of a C++ iterator. The arithmetic and ++/--
 * operators return new iterators on the same buffer, while Write and CopyFrom move this one
 * forward in place. Constructors that take a raw array wrap it in a Buffer whose whole length
 * counts as filled. Two iterators are equal only when they share the same buffer instance and the
 * same position.
 */
using System;

namespace ixrinia.Communications
{
    public class BufferIterator<T> where T : struct
    {
        private Buffer<T> Buffer { get; }
        public int Position { get; private set; }

        public BufferIterator(T[] buffer) : this(buffer, 0)
        {
        }

        /// <summary>
        /// The array is wrapped, not copied, so writes through the iterator change it.
        /// </summary>
        public BufferIterator(T[] buffer, int position) : this(new Buffer<T>(buffer, buffer.Length), position)
        {
        }

        public BufferIterator(Buffer<T> buffer, int position)
        {
            Buffer = buffer;
            Position = position;
        }



        /// <summary>
        /// Also true for a position past the filled part, since Remaining is then negative.
        /// </summary>
        public bool AtEnd => Remaining <= 0;

        /// <summary>
        /// Reads through the buffer's indexer, so it throws at or past the end.
        /// </summary>
        public T Value => Buffer[Position];

        public int Remaining => Buffer.ConsumedLength - Position;

        public override bool Equals(object obj)
        {
            var other = obj as BufferIterator<T>;
            return other != null && (ReferenceEquals(Buffer, other.Buffer) && Position == other.Position);
        }

        public override int GetHashCode()
        {
            // Buffer<T> does not override GetHashCode, so this mixes the buffer's reference hash
            // with the position, matching Equals.
            return Buffer.GetHashCode() ^ Position;
        }

        /// <summary>
        /// Copies the first length items of buffer to the current position and moves past them; the
        /// copy must fit both in the source and in the filled part after Position. Example: with 10
        /// filled and Position 6, 4 remain, so a length of 5 throws.
        /// </summary>
        public void CopyFrom(T[] buffer, int length)
        {
            if (length > buffer.Length || length > Remaining)
            {
                throw new ArgumentOutOfRangeException();
            }

            global::System.Array.Copy(buffer, 0, Buffer.Raw, Position, length);

            Position += length;
        }

        public BufferIterator<T> Clone()
        {
            return new BufferIterator<T>(Buffer, Position);
        }

        public BufferIterator<T> End()
        {
            return new BufferIterator<T>(Buffer, Buffer.ConsumedLength);
        }

        /// <summary>
        /// Items from the start of the buffer up to, but not including, Position.
        /// </summary>
        public T[] ConsumedBuffer()
        {
            return Buffer.SubArray(0, Position);
        }

        public T[] RemainingBuffer()
        {
            return RemainingBuffer(-1);
        }

        /// <summary>
        /// A negative length means everything left, and larger lengths are clamped: Position 6 of
        /// 10 with length 10 gives 4 items.
        /// </summary>
        public T[] RemainingBuffer(int length)
        {
            if (length < 0)
            {
                length = Remaining;
            }

            return Buffer.SubArray(Position, Math.Min(length, Remaining));
        }

        public BufferIterator<T> Find(T value)
        {
            return Find(value, -1);
        }

        /// <summary>
        /// A negative inputLength scans to the end of the filled part; otherwise it scans
        /// inputLength items from Position, and a window reaching past the filled part throws from
        /// the indexer once the scan gets there. Values are compared with object.Equals on boxed
        /// values, and the result is null, not End, when nothing matches.
        /// </summary>
        public BufferIterator<T> Find(T value, int inputLength)
        {
            if (inputLength < 0)
            {
                inputLength = Buffer.ConsumedLength;
            }
            else
            {
                inputLength = Position + inputLength;
            }

            for (var index = Position; index < inputLength; ++index)
            {
                if (Equals(Buffer[index], value))
                {
                    return new BufferIterator<T>(Buffer, index);
                }
            }

            return null;
        }

        public bool IsAssociated(Buffer<T> buffer)
        {
            return ReferenceEquals(Buffer, buffer);
        }

        /// <summary>
        /// Overwrites the current item without moving, unlike Write.
        /// </summary>
        public void Assign(T value)
        {
            Buffer[Position] = value;
        }

        public void Write(T value)
        {
            if (AtEnd)
            {
                throw new ArgumentOutOfRangeException();
            }

            Buffer[Position] = value;
            ++Position;
        }

        /// <summary>
        /// Returns a new iterator one further on, so a copy taken before (as in it++) keeps its
        /// position.
        /// </summary>
        public static BufferIterator<T> operator ++(BufferIterator<T> iterator)
        {
            if (iterator.AtEnd)
            {
                throw new ArgumentOutOfRangeException();
            }

            return new BufferIterator<T>(iterator.Buffer, iterator.Position + 1);
        }

        public static BufferIterator<T> operator --(BufferIterator<T> iterator)
        {
            if (iterator.Position == 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            return new BufferIterator<T>(iterator.Buffer, iterator.Position - 1);
        }

        /// <summary>
        /// Null on the left is checked first, so comparing with null does not throw.
        /// </summary>
        public static bool operator ==(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// These compare positions only; iterators over different buffers are not rejected.
        /// </summary>
        public static bool operator <(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            return lhs.Position < rhs.Position;
        }

        public static bool operator >(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            return lhs.Position > rhs.Position;
        }

        public static bool operator <=(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            return lhs.Position <= rhs.Position;
        }

        public static bool operator >=(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            return lhs.Position >= rhs.Position;
        }

        /// <summary>
        /// Yields an iterator whose Position is the distance between the two, on the left buffer: 7
        /// minus 3 gives position 4. Different buffers or a negative distance throw.
        /// </summary>
        public static BufferIterator<T> operator -(BufferIterator<T> lhs, BufferIterator<T> rhs)
        {
            if (!ReferenceEquals(lhs.Buffer, rhs.Buffer))
            {
                throw new InvalidOperationException();
            }

            if (lhs.Position - rhs.Position < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            return new BufferIterator<T>(lhs.Buffer, lhs.Position - rhs.Position);
        }

        /// <summary>
        /// The end position, ConsumedLength, is allowed as a result.
        /// </summary>
        public static BufferIterator<T> operator +(BufferIterator<T> iterator, int value)
        {
            if ((iterator.Position + value) > iterator.Buffer.ConsumedLength)
            {
                throw new ArgumentOutOfRangeException();
            }

            return new BufferIterator<T>(iterator.Buffer, iterator.Position + value);
        }

        public static BufferIterator<T> operator -(BufferIterator<T> iterator, int value)
        {
            if ((iterator.Position - value) < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            return new BufferIterator<T>(iterator.Buffer, iterator.Position - value);
        }

        /// <summary>
        /// Reads Value, so converting an end iterator throws.
        /// </summary>
        public static implicit operator T(BufferIterator<T> iterator)
        {
            return iterator.Value;
        }

        /// <summary>
        /// Converts each item from Position to the end with Convert.ToChar and drops zero
        /// characters; bytes 72, 0, 105 give "Hi".
        /// </summary>
        public static explicit operator string(BufferIterator<T> iterator)
        {
            var builder = new System.Text.StringBuilder();
            for (int index = iterator.Position; index < iterator.Buffer.ConsumedLength; ++index)
            {
                var c = Convert.ToChar(iterator.Buffer[index]);
                if (c != 0) builder.Append(c);
            }

            return builder.ToString();
        }
    }
}
