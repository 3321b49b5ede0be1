/*
 * Holds one coded property value as an untyped object together with a type code. Typed views
 * (Boolean, Char, Short, Long, Color, Text) convert the stored object when it is read, not when it
 * is written. Each typed getter first checks the type code and returns a zero-like value for a
 * code it does not accept; otherwise it uses the stored object directly or parses its string form.
 * Equality and hashing use only the numeric property code, so two properties with different values
 * compare equal when their codes match.
 */
using System;
using System.Text;
using ixrinia.Utilities;

namespace ixrinia.Objects
{
    public class Property
    {
        /// <summary>
        /// Only read and written through HasChanged and copied by the copy constructor; nothing in
        /// this class sets it when the value changes.
        /// </summary>
        private bool m_HasChanged;
        private readonly int m_PropertyCode;
        /// <summary>
        /// Not readonly because SetValue can give the property a new type code after construction.
        /// </summary>
        private PropertyTypeCode m_PropertyTypeCode;
        private readonly string m_PropertyName;
        /// <summary>
        /// May hold a bool, short, int, char, string, byte array, LookColor or any object passed to
        /// Value, so each typed getter has to cope with several stored types.
        /// </summary>
        private object m_Value;

        public Property(PropertyMetaInfo propertyInfo)
            : this(propertyInfo.PropertyCode, propertyInfo.PropertyTypeCode, propertyInfo.Name)
        {
        }

        public Property(int propertyCode, PropertyTypeCode propertyTypeCode, string propertyName = "")
        {
            m_PropertyCode = propertyCode;
            m_PropertyTypeCode = propertyTypeCode;
            // A null or empty name is replaced by a generated one; for example, code 12 gives
            // "Property12".
            if (string.IsNullOrEmpty(propertyName))
                m_PropertyName = string.Format("Property{0}", m_PropertyCode);
            else
                m_PropertyName = propertyName;
        }

        public Property(Property p)
        {
            m_HasChanged = p.m_HasChanged;
            m_PropertyCode = p.m_PropertyCode;
            m_PropertyTypeCode = p.m_PropertyTypeCode;
            // Cloneable values, byte arrays among them, are cloned so the copy does not share
            // them; any other value is assigned as it is.
            ICloneable clone = p.m_Value as ICloneable;
            m_Value = clone != null ? clone.Clone() : p.m_Value;
        }

        public int PropertyCode
        {
            get { return m_PropertyCode; }
        }

        public PropertyTypeCode PropertyTypeCode
        {
            get { return m_PropertyTypeCode; }
        }

        public object Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public bool Boolean
        {
            get
            {
                // Only BOOL and SHORT codes are read. A stored bool is returned directly; anything
                // else is parsed as a short and any nonzero number counts as true, so "-1" gives
                // true, while "0" and "abc" give false.
                if (!(IsBoolean || IsShort))
                    return false;
                if (m_Value is bool)
                    return (bool) m_Value;

                var value = (short) 0;
                return short.TryParse(m_Value.ToString(), out value) && (value != 0);
            }
            // Stores a short, not a bool: true becomes -1 and false becomes 0, which both this
            // getter and Short read back.
            set { m_Value = value ? (short) -1 : (short) 0; }
        }

        public char Char
        {
            get
            {
                if (!IsChar) return (char) 0;
                var result = (char) 0;
                if (char.TryParse(m_Value.ToString(), out result))
                    return result;
                return (char) 0;
            }
            set { m_Value = value; }
        }
        public Int16 Short
        {
            get
            {
                // Accepts BOOL, SHORT and LONG codes; a stored bool maps to -1 or 0. An int
                // outside the short range, such as 40000, fails TryParse and yields 0.
                if (false == (IsBoolean || IsShort || IsLong))
                    return 0;
                if (m_Value is bool && false == (bool)m_Value) 
                    return 0;
                if (m_Value is bool && true == (bool)m_Value) 
                    return -1;
                var result = (short) 0;
                if (short.TryParse(m_Value.ToString(), out result))
                    return result;
                return 0;
            }
            set { m_Value = value; }
        }

        public int Long
        {
            get
            {
                // Accepts LONG, SHORT and TEXT codes but not BOOL; text is parsed, so "42" gives
                // 42 and "4x" gives 0.
                if (false == (IsLong || IsShort || IsText))
                    return 0;
                var result = 0;
                if (int.TryParse(m_Value.ToString(), out result))
                    return result;
                return 0;
            }
            set { m_Value = value; }
        }

        public LookColor Color
        {
            get
            {
                // Accepts COLOR or LONG codes; a stored LookColor is returned as it is, and
                // anything else goes through LookColor.TryParse, falling back to a new LookColor.
                if (!IsColor && !IsLong) 
                    return new LookColor();
                if (m_Value.GetType() == typeof (LookColor))
                    return (LookColor) m_Value;
                LookColor result = null;
                if (LookColor.TryParse(m_Value.ToString(), out result))
                    return result;

                return new LookColor();
            }
            set { m_Value = value; }
        }

        public string Text
        {
            get
            {
                // A byte array is decoded as UTF-16 little-endian whatever the type code, so bytes
                // 0x41 0x00 0x42 0x00 give "AB".
                if (m_Value is byte[])
                {
                    Byte[] utf16 = m_Value as byte[];
                    return System.Text.Encoding.Unicode.GetString(utf16);
                }
                try
                {
                    // A null value casts to null; any other non-string value throws
                    // InvalidCastException here, and that becomes an empty string.
                    return (string)m_Value;
                }
                catch (InvalidCastException)
                {
                    return String.Empty;
                }
            }
            set { m_Value = value; }
        }

        public bool IsBoolean
        {
            get { return m_PropertyTypeCode == PropertyTypeCode.BOOL; }
        }

        public bool IsChar
        {
            get { return m_PropertyTypeCode == PropertyTypeCode.CHAR; }
        }

        public bool IsShort
        {
            get { return m_PropertyTypeCode == PropertyTypeCode.SHORT; }
        }

        public bool IsLong
        {
            get { return m_PropertyTypeCode == PropertyTypeCode.LONG; }
        }

        public bool IsColor
        {
            get { return m_PropertyTypeCode == PropertyTypeCode.COLOR; }
        }

        public bool IsText
        {
            get { return m_PropertyTypeCode == PropertyTypeCode.TEXT; }
        }

        public bool IsPointer
        {
            get { return m_PropertyTypeCode == PropertyTypeCode.PTR; }
        }

        public bool HasChanged
        {
            get { return m_HasChanged; }
            set { m_HasChanged = value; }
        }

        /// <summary>
        /// The hash is the code alone, consistent with Equals, so dictionaries and sets treat
        /// properties with the same code as one key.
        /// </summary>
        public override int GetHashCode() { return m_PropertyCode; }

        public override bool Equals(object obj)
        {
            Property that = obj as Property;
            if (that == null)
                return false;

            return this.m_PropertyCode == that.m_PropertyCode;
        }

        public static bool operator ==(Property p1, Property p2)
        {
            // Two references to the same object, or two nulls, are equal; exactly one null is
            // unequal; otherwise the codes decide.
            if (ReferenceEquals(p1, p2))
                return true;

            if (((object)p1 == null) || ((object)p2 == null) || !p1.Equals(p2))
                return false;

            return true;
        }

        public static bool operator !=(Property p1, Property p2)
        {
            return !(p1 == p2);
        }

        /// <summary>
        /// Changes the type code as well as the value, which changes which typed getters accept the
        /// value afterwards.
        /// </summary>
        public void SetValue(PropertyTypeCode typeCode, Object value)
        {
            m_PropertyTypeCode = typeCode;
            Value = value;
        }

        public void SetPointer(Byte[] buffer)
        {
            // Only TEXT and PTR properties take the buffer; for any other type code the call
            // leaves the value as it was.
            switch (m_PropertyTypeCode)
            {
                case PropertyTypeCode.TEXT:
                case PropertyTypeCode.PTR:
                    if (buffer == null)
                    {
                        m_Value = null;
                    }
                    else
                    {
                        // Stores a private copy, so later changes to the caller's array do not
                        // show through this property.
                        var cp = new Byte[buffer.Length];
                        buffer.CopyTo(cp, 0);
                        m_Value = cp;
                    }
                    break;
            }
        }
    }
}
