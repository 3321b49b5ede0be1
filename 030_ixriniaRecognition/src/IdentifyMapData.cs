/*
 * Packs one grid cell's recognition state into a single 32-bit value: the character in the upper
 * 16 bits, four flags in bits 12 to 15 and a field class in the low 12 bits. Each property reads
 * or writes only its own mask and leaves the other bits untouched, and equality compares the flags
 * and the class but compares the character only for new text.
 */
using System;

namespace ixrinia.Recognition
{
    using Repository.Interfaces;

    public struct IdentifyMapData
    {
        public const UInt32 BIT_IDENTIFIED = 0x8000;
        public const UInt32 BIT_SCREENID = 0x4000;
        public const UInt32 BIT_NEWTEXT = 0x2000;
        public const UInt32 BIT_NEWATTR = 0x1000;
        public const UInt32 BITS_CLASS = 0x0FFF;
        /// <summary>
        /// Example: character 'A' (0x41), class 3 and identified give 0x00410000 | 0x8000 | 3 =
        /// 0x00418003.
        /// </summary>
        public const UInt32 BITS_CHARACTER = 0xFFFF0000;

        public UInt32 Bits { get; private set; }

        public IdentifyMapData( UInt32 bits ) 
            : this()
        {
            Bits = bits;
        }

        public Boolean IsIdentified
        {
            get { return ( Bits & BIT_IDENTIFIED ) != 0; }
            set
            {
                if ( value )
                    Bits |= BIT_IDENTIFIED;
                else
                    Bits &= ~BIT_IDENTIFIED;
            }
        }

        public Boolean IsScreenID
        {
            get { return ( Bits & BIT_SCREENID ) != 0; }
            set
            {
                if ( value )
                    Bits |= BIT_SCREENID;
                else
                    Bits &= ~BIT_SCREENID;
            }
        }

        public Boolean IsNewText
        {
            get { return ( Bits & BIT_NEWTEXT ) != 0; }
            set
            {
                if ( value )
                    Bits |= BIT_NEWTEXT;
                else
                    Bits &= ~BIT_NEWTEXT;
            }
        }

        public Boolean IsNewAttribute
        {
            get { return ( Bits & BIT_NEWATTR ) != 0; }
            set
            {
                if ( value )
                    Bits |= BIT_NEWATTR;
                else
                    Bits &= ~BIT_NEWATTR;
            }
        }

        public FieldClass Class
        {
            get { return ( FieldClass )( Bits & BITS_CLASS ); }
            set
            {
                // Clears the 12 class bits before OR-ing the new value in; a class value must fit
                // in 0x0FFF, or it would set flag or character bits.
                Bits &= ~BITS_CLASS;
                Bits |= ( uint )value;
            }
        }

        public Char Character
        {
            get { return ( Char )( ( Bits & BITS_CHARACTER ) >> 16 ); }
            set
            {
                // Clearing the mask first stops an earlier character from mixing with the new one
                // before it is shifted into the upper half.
                Bits &= ~BITS_CHARACTER;
                Bits |= ( ( UInt32 )value << 16 );
            }
        }

        /// <summary>
        /// Flags plus class only: 0x00418003 gives 0x8003.
        /// </summary>
        public UInt32 NonCharacterBits { get { return Bits & ~BITS_CHARACTER; } }

        public override bool Equals( object obj )
        {
            if ( obj == null || obj.GetType() != typeof( IdentifyMapData ) ) return false;
            var other = ( IdentifyMapData )obj;
            if ( IsIdentified != other.IsIdentified
              || IsScreenID != other.IsScreenID
              || IsNewText != other.IsNewText
              || IsNewAttribute != other.IsNewAttribute
              || Class != other.Class ) return false;
            // The character matters only when this cell has IsNewText set: two cells with equal
            // flags and class but different characters are equal unless the text is marked new.
            if ( IsNewText && Character != other.Character ) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
