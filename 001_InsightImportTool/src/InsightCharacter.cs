/*
 * One screen cell; ToString ORs Util.EBCDIC_ASCII[m_character] with m_attribute shifted left 16
 * and prints eight hex digits.
 */
using System;

namespace Insight_Import_Tool
{
    class InsightCharacter
    {
        public UInt16 m_character;
        public UInt16 m_attribute;

        public override string ToString()
        {
            UInt64 h = 0;
            h |= Util.EBCDIC_ASCII[m_character];
            h |= (UInt64)m_attribute << 16;
            
            return string.Format("{0:X8}", h);
        }
    }
}
