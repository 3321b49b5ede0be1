/*
 * Wraps one 16-bit short value as a Number, built from a raw short, another Short or text, and
 * read back as a short, an int or a CString.
 */
using System;
using System.Linq;

namespace as400recio
{
    public class Short : Number
    {

        //----------------------------------------------------
        //
        // Variables
        // 

        private short m_value;

        //
        //
        //----------------------------------------------------

        /// <summary>
        /// Construcst a new Short object from <paramref name="value"/>
        /// </summary>
        /// <param name="value"></param>
        public Short(short value)
        {
            m_value = value;
        }

        public Short(CString value)
        {
            // If the text does not parse as a short, m_value keeps its default of 0; for example
            // "70000" lies outside -32768..32767, so TryParse fails and the object holds 0 with no
            // error.
            short outValue;
            if (short.TryParse(value.c_str(), out outValue))
            {
                m_value = outValue;
            }
        }

        public Short(Short src)
        {
            m_value = src.m_value;
        }

        public override Object CopyFrom(Object src)
        {
            // The as cast yields null both for a null src and for any object that is not a Short,
            // so both cases throw ArgumentException and leave this unchanged.
            Short srcShort = src as Short;
            if (srcShort != null)
            {
                m_value = srcShort.m_value;
            }
            else
            {
                throw new ArgumentException("src");
            }
            return this;
        }

        public override CString toString()
        {
            return toString(m_value);
        }

        public override int intValue()
        {
            return (int)m_value;
        }

        /// <summary>
        /// Converts this Short object to a short.
        /// </summary>
        /// <returns></returns>
        public short shortValue()
        {
            return m_value;
        }

        //----------------------------------------------------
        //
        // Static functions
        // 

        public static CString toString(short value)
        {
            return new CString(value.ToString());
        }


    }
}
