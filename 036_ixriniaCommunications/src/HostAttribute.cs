/*
 * Packs one character and its display attributes into a single 32-bit value: the low 16 bits hold
 * the character, bits 16 to 18 the color, and higher bits individual flags. Each property reads or
 * rewrites its bits through the private AttributeBits property. That property substitutes
 * PS_DEFAULT when the nullable backing field is unset, so a default-initialized struct behaves
 * like one built from 0x00720000. Equality and hashing use only these resolved bits.
 */
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public struct HostAttribute
    {
        private const uint HOST_ATTRIBUTE_CHAR_MASK = 0x0000FFFF;
        private const uint HOST_ATTRIBUTE_COLOR_MASK = 0x00070000;
        private const uint PS_ATTRIB_NUM = 0x00100000;
        private const uint PS_NON_DSP = 0x00200000;
        private const uint PS_PROTECT_EOF = 0x00400000;
        private const uint PS_COL_SEP = 0x00800000;
        private const uint PS_HI_INTENSITY = 0x01000000;
        private const uint PS_REVERSE_IMAGE = 0x02000000;
        private const uint PS_UNDERLINE = 0x04000000;
        private const uint PS_BLINK = 0x08000000;
        /// <summary>
        /// Spans two bits, one of which is PS_COL_SEP, so setting or clearing IsDbcsGraphic also
        /// sets or clears the column separator bit, and its getter needs both bits.
        /// </summary>
        private const uint PS_DBCS_GRPH = 0x10800000;
        private const uint PS_UNICODE = 0x20000000;
        private const uint PS_NULLVALUE = 0x40000000;
        private const uint PS_NODATA = 0x80000000;
        /// <summary>
        /// Decodes as color bits 0x00020000 (color value 2) plus PS_ATTRIB_NUM, PS_NON_DSP and
        /// PS_PROTECT_EOF.
        /// </summary>
        private const uint PS_DEFAULT = 0x00720000;

        /// <summary>
        /// Null for a default-initialized struct; AttributeBits fills it with PS_DEFAULT on first
        /// read.
        /// </summary>
        private uint? m_AttributeBits;

        public HostAttribute(uint dwAttrs)  
        {
            this.m_AttributeBits = dwAttrs;
        }

        /// <summary>
        /// Starts from PS_DEFAULT and replaces only the color bits, so the default's flag bits are
        /// kept.
        /// </summary>
        public HostAttribute(HostColors color)
        {
            this.m_AttributeBits = PS_DEFAULT;
            this.Color = color; 
        }

        /// <summary>
        /// Compares resolved bits, so an unset attribute equals one created with PS_DEFAULT.
        /// </summary>
        public static bool operator ==(HostAttribute v1, HostAttribute v2)
        {
            return v1.AttributeBits == v2.AttributeBits;
        }   

        public static bool operator !=(HostAttribute v1,  HostAttribute v2)
        {
            return !(v1 == v2); 
        }

        public override bool Equals(object obj)
        {
            if (obj is HostAttribute)
            {
                HostAttribute tmp = (HostAttribute)obj;
                return this.AttributeBits == tmp.AttributeBits;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // In an unchecked context the uint-to-int cast turns values with the top bit set
            // (PS_NODATA) into negative hashes; equal attributes still give equal hashes.
            return (int)this.AttributeBits;
        }

        public char Character
        {
            get
            {
                return (char)(this.AttributeBits & HOST_ATTRIBUTE_CHAR_MASK);
            }
            set
            {
              // Replaces only the low 16 bits; for example, 0x00720000 with 'A' (0x41) becomes
              // 0x00720041.
              this.AttributeBits = (this.AttributeBits & ~HOST_ATTRIBUTE_CHAR_MASK) | value;
            }
        
        }

        public ixrinia.Communications.HostColors Color
        {
            get 
            {
                return (ixrinia.Communications.HostColors)ixrinia.Utilities.HostHelper.PS_COLOR(this.AttributeBits);
            }
            set
            {
                //clear color bits
                this.AttributeBits = this.AttributeBits & ~HOST_ATTRIBUTE_COLOR_MASK;
                // The cast binds before the shift, so the color value lands at bit 16; it is not
                // masked, so a value above 7 also sets bits from 0x00080000 upward.
                this.AttributeBits = this.AttributeBits  | (uint)(ushort)value << 16;
            }
        }

        public bool IsAttribute
        {
            get
            {
                return ((this.AttributeBits & PS_ATTRIB_NUM) == PS_ATTRIB_NUM);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_ATTRIB_NUM;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_ATTRIB_NUM;
            }
        }

        public bool IsBlinking
        {
            get
            {
                return ((this.AttributeBits & PS_BLINK) == PS_BLINK);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_BLINK;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_BLINK;

            }
        }

        public bool IsColumnSeparators
        {
            get
            {
                // Unprotected attributes colored Yellow or Cyan report column separators even
                // without PS_COL_SEP, and setting this property to false does not change that.
                if (this.IsProtected == false && 
                    (this.Color == HostColors.Yellow || this.Color == HostColors.Cyan))
                    return true;

                return ((this.AttributeBits & PS_COL_SEP) == PS_COL_SEP);    
            }
            set
            {
                if (value == true)
                    this.AttributeBits |= PS_COL_SEP;
                else
                    this.AttributeBits &= ~PS_COL_SEP;

            }
        }

        public bool IsDbcsGraphic
        {
            get
            {
                return ((this.AttributeBits & PS_DBCS_GRPH) == PS_DBCS_GRPH);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_DBCS_GRPH;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_DBCS_GRPH;

            }
        }

        public bool IsDisplay
        {
            get
            {
                return ((this.AttributeBits & PS_NON_DSP) == PS_NON_DSP);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_NON_DSP;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_NON_DSP;

            }
        }

        public bool IsHighIntensity
        {
            get
            {
                return ((this.AttributeBits & PS_HI_INTENSITY) == PS_HI_INTENSITY);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_HI_INTENSITY;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_HI_INTENSITY;

            }
        }

        public bool IsNoData
        {
            get
            {
                return ((this.AttributeBits & PS_NODATA) == PS_NODATA);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_NODATA;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_NODATA;

            }
        }

        public bool IsNullByte
        {
            get
            {
                return ((this.AttributeBits & PS_NULLVALUE) == PS_NULLVALUE);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_NULLVALUE;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_NULLVALUE;

            }
        }

        public bool IsProtected
        {
            get
            {
                return ((this.AttributeBits & PS_PROTECT_EOF) == PS_PROTECT_EOF);
            }

            set
            {
                
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_PROTECT_EOF;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_PROTECT_EOF;

            }
        }

        public bool IsReverseImage
        {
            get
            {
                return ((this.AttributeBits & PS_REVERSE_IMAGE) == PS_REVERSE_IMAGE);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_REVERSE_IMAGE;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_REVERSE_IMAGE;

            }
        }

        public bool IsUnderlined
        {
            get
            {
                return ((this.AttributeBits & PS_UNDERLINE) == PS_UNDERLINE);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_UNDERLINE;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_UNDERLINE;

            }
        }

        public bool IsUnicodeData
        {
            get
            {
                return ((this.AttributeBits & PS_UNICODE) == PS_UNICODE);
            }

            set
            {
                if (value == true)
                    this.AttributeBits = this.AttributeBits | PS_UNICODE;
                else
                    this.AttributeBits = this.AttributeBits & ~PS_UNICODE;

            }
        }

        /// <summary>
        /// Returns the resolved bits, which are PS_DEFAULT for an unset attribute.
        /// </summary>
        public uint ToUInt32()
        {
            return this.AttributeBits;
        }

        /// <summary>
        /// Overwrites this instance's bits; because this is a struct, a call on a copy changes only
        /// that copy.
        /// </summary>
        public void Copy(HostAttribute hostAttribute)
        {
            this.AttributeBits = hostAttribute.ToUInt32();
        }

        /// <summary>
        /// The getter writes PS_DEFAULT into the backing field on first read, so reading mutates
        /// the struct; on a readonly field that write goes to a temporary copy.
        /// </summary>
        private uint AttributeBits
        {
            get
            {
                if (!this.m_AttributeBits.HasValue)
                {
                    this.m_AttributeBits = PS_DEFAULT; //default normal green (dark is black anyway);
                }
                return this.m_AttributeBits.Value;
            }
            set
            {
                this.m_AttributeBits = value;
            }
        }

    }
}
