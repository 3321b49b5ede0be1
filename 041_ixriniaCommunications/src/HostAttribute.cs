/*
 * Packs one presentation-space cell into a single 32-bit word. The character sits in the low 16
 * bits, a three-bit color at bits 16 to 18, and one bit per display flag above that. Properties
 * read and write their bits in place, equality and hashing use the whole word, and Clone and Copy
 * move the word between instances.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class HostAttribute
    {
        /// <summary>
        /// Combines ATTR_ATTRIBUTE, ATTR_DISPLAY and ATTR_PROTECT with color value 2 in the color
        /// bits and character 0.
        /// </summary>
        private const uint ATTR_COLOR_DEFAULT = 0x00720000;
        private const uint PS_COLOR_MASK = 0x00070000;
        private const uint ATTR_ATTRIBUTE = 0x00100000;
        private const uint ATTR_DISPLAY = 0x00200000;
        private const uint ATTR_PROTECT = 0x00400000;
        private const uint ATTR_COLSEP = 0x00800000;
        private const uint ATTR_HIGH_INTENSITY = 0x01000000;
        private const uint ATTR_REVERSE_IMAGE = 0x02000000;
        private const uint ATTR_UNDERLINE = 0x04000000;
        private const uint ATTR_BLINKING = 0x08000000;
        /// <summary>
        /// Includes the ATTR_COLSEP bit, so setting IsDbcsGraphic also sets column separators and
        /// clearing it clears them; it reads true only when both bits are set.
        /// </summary>
        private const uint ATTR_DBCS_GRAPHIC = 0x10800000;
        private const uint ATTR_UNICODE_DATA = 0x20000000;
        private const uint ATTR_NULLBYTE = 0x40000000;
        private const uint ATTR_NODATA = 0x80000000;

        /// <summary>
        /// Holds the whole cell; two instances with equal bits compare equal even if they are
        /// different objects.
        /// </summary>
        protected uint m_dwAttributeBits;

        public HostAttribute()
        {
            m_dwAttributeBits = ATTR_COLOR_DEFAULT;
        }

        public HostAttribute(uint dwAttrs)
        {
            m_dwAttributeBits = dwAttrs;
        }

        public HostAttribute(HostColors color)
        {
            m_dwAttributeBits = ATTR_COLOR_DEFAULT;
            Color = color;
        }

        public HostAttribute Clone()
        {
            return new HostAttribute(m_dwAttributeBits);
        }

        /// <summary>
        /// The same reference, or both null, gives true; exactly one null gives false; otherwise
        /// the packed words decide.
        /// </summary>
        public static bool operator ==(HostAttribute v1, HostAttribute v2)
        {
            if (ReferenceEquals(v1, v2))
            {
                return true;
            }

            if (ReferenceEquals(v1, null) || ReferenceEquals(v2, null))
            {
                return false;
            }

            return v1.m_dwAttributeBits == v2.m_dwAttributeBits;
        }

        public static bool operator !=(HostAttribute v1, HostAttribute v2)
        {
            return (!(v1 == v2));
        }

        public override bool Equals(object obj)
        {
            var p = obj as HostAttribute;
            if ((object)p == null)
            {
                return false;
            }
            // Equals compares the packed bits, like ==. GetHashCode is derived from the same bits.
            return m_dwAttributeBits == p.m_dwAttributeBits;
        }
        /// <summary>
        /// Uses the bits directly, so attributes equal under Equals hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)m_dwAttributeBits;
        }

        /// <summary>
        /// The setter keeps the upper 16 bits and replaces the character: 0x00720000 with 'A'
        /// becomes 0x00720041.
        /// </summary>
        public char Character { get { return (char)(m_dwAttributeBits & 0xFFFF); } set { m_dwAttributeBits = (m_dwAttributeBits & 0xFFFF0000) | value; } }
        /// <summary>
        /// The setter clears only the three color bits and ORs in the value shifted left by 16
        /// without masking it, so a value of 8 would set 0x00080000, outside the color field.
        /// </summary>
        public HostColors Color { get { return (HostColors)HostHelper.PS_COLOR(m_dwAttributeBits); } set { m_dwAttributeBits &= ~PS_COLOR_MASK; m_dwAttributeBits |= (UInt32)((UInt16)(value) << 16); } }
        public bool IsAttribute { get { return (((m_dwAttributeBits & ATTR_ATTRIBUTE) == ATTR_ATTRIBUTE) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_ATTRIBUTE; } else { m_dwAttributeBits &= ~ATTR_ATTRIBUTE; } } }
        public bool IsBlinking { get { return (((m_dwAttributeBits & ATTR_BLINKING) == ATTR_BLINKING) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_BLINKING; } else { m_dwAttributeBits &= ~ATTR_BLINKING; } } }
        /// <summary>
        /// An unprotected Yellow or Cyan cell reads as having column separators whatever the bit
        /// says, so setting false on such a cell still reads back true.
        /// </summary>
        public bool IsColumnSeparators { get { if (!IsProtected && (Color == HostColors.Yellow || Color == HostColors.Cyan)) return true; return (((m_dwAttributeBits & ATTR_COLSEP) == ATTR_COLSEP) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_COLSEP; } else { m_dwAttributeBits &= ~ATTR_COLSEP; } } }
        public bool IsDbcsGraphic { get { return (((m_dwAttributeBits & ATTR_DBCS_GRAPHIC) == ATTR_DBCS_GRAPHIC) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_DBCS_GRAPHIC; } else { m_dwAttributeBits &= ~ATTR_DBCS_GRAPHIC; } } }
        public bool IsDisplay { get { return (((m_dwAttributeBits & ATTR_DISPLAY) == ATTR_DISPLAY) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_DISPLAY; } else { m_dwAttributeBits &= ~ATTR_DISPLAY; } } }
        public bool IsHighIntensity { get { return (((m_dwAttributeBits & ATTR_HIGH_INTENSITY) == ATTR_HIGH_INTENSITY) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_HIGH_INTENSITY; } else { m_dwAttributeBits &= ~ATTR_HIGH_INTENSITY; } } }
        public bool IsNoData { get { return (((m_dwAttributeBits & ATTR_NODATA) == ATTR_NODATA) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_NODATA; } else { m_dwAttributeBits &= ~ATTR_NODATA; } } }
        public bool IsNullByte { get { return (((m_dwAttributeBits & ATTR_NULLBYTE) == ATTR_NULLBYTE) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_NULLBYTE; } else { m_dwAttributeBits &= ~ATTR_NULLBYTE; } } }
        public bool IsProtected { get { return (((m_dwAttributeBits & ATTR_PROTECT) == ATTR_PROTECT) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_PROTECT; } else { m_dwAttributeBits &= ~ATTR_PROTECT; } } }
        public bool IsReverseImage { get { return (((m_dwAttributeBits & ATTR_REVERSE_IMAGE) == ATTR_REVERSE_IMAGE) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_REVERSE_IMAGE; } else { m_dwAttributeBits &= ~ATTR_REVERSE_IMAGE; } } }
        public bool IsUnderlined { get { return (((m_dwAttributeBits & ATTR_UNDERLINE) == ATTR_UNDERLINE) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_UNDERLINE; } else { m_dwAttributeBits &= ~ATTR_UNDERLINE; } } }
        public bool IsUnicodeData { get { return (((m_dwAttributeBits & ATTR_UNICODE_DATA) == ATTR_UNICODE_DATA) ? true : false); } set { if (value) { m_dwAttributeBits |= ATTR_UNICODE_DATA; } else { m_dwAttributeBits &= ~ATTR_UNICODE_DATA; } } }

        public UInt32 ToUInt32()
        {
            return (m_dwAttributeBits);
        }

        /// <summary>
        /// Takes the other attribute's whole word, character included; a null argument throws.
        /// </summary>
        public void Copy(HostAttribute hostAttribute)
        {
            m_dwAttributeBits = hostAttribute.ToUInt32();
        }
    }
}
