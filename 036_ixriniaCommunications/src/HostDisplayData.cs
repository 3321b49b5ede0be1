using System;
using System.Collections.Generic;

namespace ixrinia.Communications
{
    /// <summary>
    /// The display buffer of a data stream: one ushort per screen cell (EBCDIC byte, attribute
    /// 0x20-0x3F, or a UTF-16 character where the usage marks Unicode data), a usage byte per cell
    /// (UsageFlags) and the last extended attribute written to each cell. The buffer is allocated
    /// for the largest screen and the telnet client gives the current size.
    /// </summary>
    public class HostDisplayData
    {
        private const int Capacity = (HostDataStream.MAXROWS + 1) * HostDataStream.MAXCOLS + 1;

        private readonly ITelnetClient m_Client;
        private readonly ushort[] m_Image = new ushort[Capacity];
        private readonly byte[] m_Usage = new byte[Capacity];
        private readonly byte[] m_ExtendedType = new byte[Capacity];
        private readonly byte[] m_ExtendedValue = new byte[Capacity];

        public HostDisplayData(ITelnetClient client)
        {
            m_Client = client;
        }

        public bool IsPSUpdated { get; private set; }

        public ushort[] ScreenImage => m_Image;

        public byte[] Usage => m_Usage;

        private int ScreenSize => Math.Min(Math.Max(m_Client.ScreenSize, 0), Capacity);

        public ushort this[int index]
        {
            get => m_Image[index];
            set
            {
                m_Image[index] = value;
                m_Usage[index] |= (byte)UsageFlags.DataWritten;
                IsPSUpdated = true;
            }
        }

        public void ClearPSUpdated() => IsPSUpdated = false;

        public bool IsUnicodeData(int index) => (m_Usage[index] & (byte)UsageFlags.UnicodeData) != 0;

        public byte ExtendedAttributeType(int index) => m_ExtendedType[index];

        public byte ExtendedAttributeValue(int index) => m_ExtendedValue[index];

        public void WriteCharacter(int index, ushort character, UsageFlags usage)
        {
            m_Image[index] = character;
            m_Usage[index] = (byte)(UsageFlags.DataWritten | usage);
            IsPSUpdated = true;
        }

        public void WriteExtendedAttribute(int index, byte type, byte value)
        {
            m_ExtendedType[index] = type;
            m_ExtendedValue[index] = value;
            IsPSUpdated = true;
        }

        /// <summary>
        /// Empties the whole buffer: nulls, nothing written.
        /// </summary>
        public void Reset()
        {
            Array.Clear(m_Image, 0, m_Image.Length);
            Array.Clear(m_Usage, 0, m_Usage.Length);
            Array.Clear(m_ExtendedType, 0, m_ExtendedType.Length);
            Array.Clear(m_ExtendedValue, 0, m_ExtendedValue.Length);
            IsPSUpdated = true;
        }

        /// <summary>
        /// Writes the character into every cell of the screen.
        /// </summary>
        public void Fill(byte character)
        {
            for (int i = 0; i < ScreenSize; i++)
            {
                WriteCharacter(i, character, UsageFlags.None);
            }
        }

        /// <summary>
        /// Clears length cells from index to nulls, as never written.
        /// </summary>
        public void Clear(int index, int length)
        {
            length = Math.Min(length, Capacity - index);
            Array.Clear(m_Image, index, length);
            Array.Clear(m_Usage, index, length);
            Array.Clear(m_ExtendedType, index, length);
            Array.Clear(m_ExtendedValue, index, length);
            IsPSUpdated = true;
        }

        public void CopyTo(ushort[] destination, int index, int length)
        {
            Array.Copy(m_Image, index, destination, 0, Math.Min(length, destination.Length));
        }

        public void CopyTo(byte[] destination, int index, int length)
        {
            length = Math.Min(length, destination.Length);
            for (int i = 0; i < length; i++)
            {
                destination[i] = (byte)m_Image[index + i];
            }
        }

        /// <summary>
        /// Writes the saved cells back from index.
        /// </summary>
        public void Copy(ushort[] source, int index, int length)
        {
            length = Math.Min(Math.Min(length, source.Length), Capacity - index);
            for (int i = 0; i < length; i++)
            {
                this[index + i] = source[i];
            }
        }

        /// <summary>
        /// Moves lines topLine..bottomLine (1-based) up by length lines; the lines left free at
        /// the bottom are cleared.
        /// </summary>
        public void RollUp(int topLine, int bottomLine, int length)
        {
            int columns = m_Client.Columns;
            for (int line = topLine; line <= bottomLine; line++)
            {
                int source = line + length;
                if (source <= bottomLine)
                {
                    CopyLine(source, line, columns);
                }
                else
                {
                    Clear((line - 1) * columns, columns);
                }
            }
            IsPSUpdated = true;
        }

        /// <summary>
        /// Moves lines topLine..bottomLine (1-based) down by length lines; the lines left free at
        /// the top are cleared.
        /// </summary>
        public void RollDown(int topLine, int bottomLine, int length)
        {
            int columns = m_Client.Columns;
            for (int line = bottomLine; line >= topLine; line--)
            {
                int source = line - length;
                if (source >= topLine)
                {
                    CopyLine(source, line, columns);
                }
                else
                {
                    Clear((line - 1) * columns, columns);
                }
            }
            IsPSUpdated = true;
        }

        private void CopyLine(int sourceLine, int targetLine, int columns)
        {
            int source = (sourceLine - 1) * columns;
            int target = (targetLine - 1) * columns;
            Array.Copy(m_Image, source, m_Image, target, columns);
            Array.Copy(m_Usage, source, m_Usage, target, columns);
            Array.Copy(m_ExtendedType, source, m_ExtendedType, target, columns);
            Array.Copy(m_ExtendedValue, source, m_ExtendedValue, target, columns);
        }

        /// <summary>
        /// The bytes sent to the host for length cells from index: one EBCDIC byte per cell, or
        /// two bytes (big-endian UTF-16) per cell with sendUtf16. With sendExtendedAttrs a
        /// write extended attribute order (0x12, type, value) comes before each cell that has
        /// one. With trimNulls trailing nulls are left out.
        /// </summary>
        public byte[] ReadScreen(int index, int length, bool sendUtf16, bool sendExtendedAttrs, bool trimNulls)
        {
            length = Math.Max(Math.Min(length, Capacity - index), 0);
            if (trimNulls)
            {
                while (length > 0 && m_Image[index + length - 1] == 0)
                {
                    length--;
                }
            }

            var data = new List<byte>(sendUtf16 ? length * 2 : length);
            for (int i = index; i < index + length; i++)
            {
                if (sendExtendedAttrs && m_ExtendedType[i] != 0)
                {
                    data.Add(0x12);
                    data.Add(m_ExtendedType[i]);
                    data.Add(m_ExtendedValue[i]);
                }

                ushort cell = m_Image[i];
                if (sendUtf16)
                {
                    data.Add((byte)(cell >> 8));
                    data.Add((byte)cell);
                }
                else
                {
                    data.Add((byte)cell);
                }
            }
            return data.ToArray();
        }
    }
}
