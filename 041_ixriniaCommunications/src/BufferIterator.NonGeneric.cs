/*
 * Walks a byte array with a movable position, so callers can read, write, search and slice a
 * shared buffer as it is parsed or filled. The constructors, clones, Find and the arithmetic
 * operators all yield iterators over the same backing array, which therefore shares its contents
 * among them. Write, CopyFrom, ++ and -- move the iterator they are called on, while + and -
 * return new iterators and leave the operand where it was. Equality counts only when two iterators
 * use the same array instance at the same position.
 */
using ixrinia.Utilities;
using System;
using System.Linq;
using System.Text;

namespace ixrinia.Communications
{
    public class BufferIterator
    {
        #region Properties

        private byte[] Buffer { get; set; }
        public int Position { get; private set; }

        #endregion

        #region Constructor

        public BufferIterator(byte[] buffer)
            : this(buffer, 0)
        {
        }

        /// <summary>
        /// The position is not checked here, so out-of-range values surface later as negative
        /// Remaining or index errors.
        /// </summary>
        public BufferIterator(byte[] buffer, int position)
        {
            this.Buffer = buffer;
            this.Position = position;
        }

        #endregion

        #region Iterator

        public bool AtEnd
        {
            get
            {
                // Remaining turns zero or negative once Position reaches or passes the array
                // length, so both count as the end.
                return 0 >= Remaining;
            }
        }

        #endregion

        #region Value

        public byte Value
        {
            get
            {
                // Reads without advancing; at the end this indexes past the array and the array
                // access throws.
                return Buffer[Position];
            }
        }

        #endregion

        #region Remaining

        public int Remaining
        {
            get
            {
                return Buffer.Length - Position;
            }
        }

        #endregion

        #region Equality overrides

        public override bool Equals(object obj)
        {
            var other = obj as BufferIterator;
            if (null == other)
            {
                return false;
            }
            return this.Buffer == other.Buffer && this.Position == other.Position;
        }

        public override int GetHashCode()
        {
            // Matches Equals: the array's reference hash is combined with the position.
            return this.Buffer.GetHashCode() ^ this.Position;
        }

        #endregion

        #region Methods

        #region CopyFrom

        /// <summary>
        /// Copies the first length bytes of the source to the current position and then advances
        /// past them. With Remaining 5, a length of 6 throws before anything is written.
        /// </summary>
        public void CopyFrom(byte[] buffer, int length)
        {
            if (length > buffer.Length || length > Remaining)
            {
                throw new ArgumentOutOfRangeException();
            }
            Array.Copy(buffer, 0, Buffer, Position, length);
            Position += length;
        }

        #endregion

        #region Clone

        public BufferIterator Clone()
        {
            // The clone shares the backing array, so writes through either iterator are seen by
            // both, but their positions move apart.
            return new BufferIterator(Buffer, Position);
        }

        #endregion

        #region ConsumedBuffer

        public byte[] ConsumedBuffer()
        {
            return Buffer.SubArray(0, Position);
        }

        #endregion

        #region RemainingBuffer

        public byte[] RemainingBuffer()
        {
            return RemainingBuffer(-1);
        }

        public byte[] RemainingBuffer(int length)
        {
            // A negative length means "everything left"; a larger one is cut to Remaining, so with
            // 3 bytes left a request for 10 yields 3.
            if (0 > length)
            {
                length = Remaining;
            }
            return Buffer.SubArray(Position, Math.Min(length, Remaining));
        }

        #endregion

        #region Find

        public BufferIterator Find(byte value)
        {
            return Find(value, -1);
        }

        /// <summary>
        /// Scans from the current position for the first byte equal to value and returns a new
        /// iterator there, or null when none is found. A non-negative inputLength bounds the scan
        /// relative to Position: at Position 4 with inputLength 3, indices 4, 5 and 6 are checked.
        /// </summary>
        public BufferIterator Find(byte value, int inputLength)
        {
            if (0 > inputLength)
            {
                inputLength = Buffer.Length;
            }
            else
            {
                inputLength = Position + inputLength;
            }
            for (var index = this.Position; index < inputLength; index++)
            {
                if (Buffer[index] == value)
                {
                    return new BufferIterator(Buffer, index);
                }
            }
            return null;
        }

        #endregion

        #region Assign

        /// <summary>
        /// Unlike Write, this neither checks for the end nor advances the position.
        /// </summary>
        public void Assign(byte value)
        {
            Buffer[Position] = value;
        }

        #endregion

        #region Write

        public void Write(byte value)
        {
            if (AtEnd)
            {
                throw new ArgumentOutOfRangeException();
            }
            Buffer[Position] = value;
            ++Position;
        }

        #endregion

        #endregion

        #region Operator overrides

        /// <summary>
        /// Moves the given iterator itself and returns it, so every reference to that object sees
        /// the new position.
        /// </summary>
        public static BufferIterator operator ++(BufferIterator iterator)
        {
            if (iterator.AtEnd)
            {
                throw new ArgumentOutOfRangeException();
            }
            ++iterator.Position;
            return iterator;
        }

        public static BufferIterator operator --(BufferIterator iterator)
        {
            if (0 >= iterator.Position)
            {
                throw new ArgumentOutOfRangeException();
            }
            --iterator.Position;
            return iterator;
        }

        public static bool operator ==(BufferIterator lhs, BufferIterator rhs)
        {
            if ((object)lhs == null)
            {
                return (object)rhs == null;
            }
            return lhs.Equals(rhs);
        }

        public static bool operator !=(BufferIterator lhs, BufferIterator rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Gives an iterator whose position is the distance between the two, e.g. 7 − 3 yields
        /// position 3 on the same array. Both operands must share one array instance, and the left
        /// one may not be behind the right.
        /// </summary>
        public static BufferIterator operator -(BufferIterator lhs, BufferIterator rhs)
        {
            if (!Object.Equals(lhs.Buffer, rhs.Buffer))
            {
                throw new InvalidOperationException();
            }
            if (0 > lhs.Position - rhs.Position)
            {
                throw new ArgumentOutOfRangeException();
            }
            return new BufferIterator(lhs.Buffer, lhs.Position - rhs.Position);
        }

        public static BufferIterator operator +(BufferIterator iterator, int value)
        {
            // Landing exactly on the array length is allowed: with length 8, Position 5 + 3 is
            // accepted, but + 4 throws.
            if (iterator.Position + value > iterator.Buffer.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            return new BufferIterator(iterator.Buffer, iterator.Position + value);
        }

        public static BufferIterator operator -(BufferIterator iterator, int value)
        {
            if (0 > iterator.Position - value)
            {
                throw new ArgumentOutOfRangeException();
            }
            return new BufferIterator(iterator.Buffer, iterator.Position - value);
        }

        public static explicit operator byte(BufferIterator iterator)
        {
            return iterator.Value;
        }

        public static explicit operator int(BufferIterator iterator)
        {
            // Reads four bytes at the position in the machine's byte order without advancing.
            return BitConverter.ToInt32(iterator.Buffer, iterator.Position);
        }

        public static explicit operator String(BufferIterator iterator)
        {
            var builder = new StringBuilder();
            // Decodes every remaining byte with StreamReader's default encoding, drops NUL
            // characters, and leaves the position unchanged.
            using (var ms = new System.IO.MemoryStream(iterator.Buffer, iterator.Position, iterator.Remaining))
            {
                using (var sr = new System.IO.StreamReader(ms))
                {
                    int i;
                    while (-1 != (i = sr.Read()))
                    {
                        var ch = (char)i;
                        if (0 != ch)
                        {
                            builder.Append(ch);
                        }
                    }
                }
            }
            return builder.ToString();
        }

        #endregion
    }
}
