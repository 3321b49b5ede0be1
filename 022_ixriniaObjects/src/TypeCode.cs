/*
 * Holds the numeric value-type codes used by the property writer and reader, and a process-wide
 * registry of named TypeCode objects. Static field initializers run first and add the built-in
 * instances, each with its fixed code, to the shared set; the static constructor then registers
 * every name again under codes counted up from 8193. Lookups scan that set by name, ignoring case,
 * or by code, and throw when nothing matches. Equality needs both code and name, while the hash
 * uses the code alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Objects
{
    public class TypeCode
    {
        public const int NLVT_NULL = 0;			
        public const int NLVT_ERROR = 1;
        public const int NLVT_BOOL = 2;
        public const int NLVT_INT64 = 3;
        public const int NLVT_UINT64 = 4;
        public const int NLVT_DOUBLE = 5;
        public const int NLVT_DECIMAL = 6;
        public const int NLVT_CURRENCY = 7;
        public const int NLVT_DATETIME = 8;
        public const int NLVT_STRING = 9;
        public const int NLVT_POINTER = 10;
        public const int NLVT_OBJECT = 11;
        public const int NLVT_ARRAY = 12;
        public const int NLVT_COLLECTION = 13;
        public const int NLVT_WSTRING = 14;
        public const int NLVT_RECORD = 15;
        public const int NLVT_COLOR = 16;
        /// <summary>
        /// Sub-width variants sit at 4096 and above, clear of the base codes 0 to 16; the reader
        /// and writer treat INT8 like INT64, the unsigned widths like UINT64 and SINGLE like
        /// DOUBLE.
        /// </summary>
        public const int NLVT_INT8 = 4096;//(NLVT_INT64 | 0x1000)
        public const int NLVT_UINT8 = 4097;//(NLVT_UINT64 | 0x1000)
        public const int NLVT_INT16 = 4098;//(NLVT_INT64 | (2 * 0x1000))
        public const int NLVT_UINT16 = 4099;//(NLVT_UINT64 | (2 * 0x1000))
        public const int NLVT_INT32 = 4100;//(NLVT_INT64 | (3 * 0x1000))
        public const int NLVT_UINT32 = 4101;//(NLVT_UINT64 | (3 * 0x1000))
        public const int NLVT_SINGLE = 4102;//(NLVT_DOUBLE | 0x1000)
        /// <summary>
        /// These evaluate to 256 and 257, above the range of base codes.
        /// </summary>
        public const int NLVT_NUMBER = (0x100 + NLVT_NULL);
        public const int NLVT_ANY = (0x100 + NLVT_ERROR);

        /// <summary>
        /// Must stay declared before the built-in instances below: their constructor adds each one
        /// to this set during static field initialization, which runs in textual order, so moving
        /// it later would leave it null at that point.
        /// </summary>
        private static HashSet<TypeCode> s_TypeCodes = new HashSet<TypeCode>();
        /// <summary>
        /// Counter for named registrations; the first call to RegisterTypeCode(string)
        /// pre-increments it and hands out 8193.
        /// </summary>
        private static ushort s_NextCode = START_CUSTOM_TYPECODE_RANGE;
        public const ushort START_CUSTOM_TYPECODE_RANGE = 8192;
        public static string CONSTANT_NULL = "Null";
        public static string CONSTANT_ERROR  = "Error";
        public static string CONSTANT_BOOL  = "Bool";
        public static string CONSTANT_INT64 = "Int64";
        public static string CONSTANT_UINT64  = "UInt64";
        public static string CONSTANT_DOUBLE  = "Double";
        public static string CONSTANT_DECIMAL  = "Decimal";
        public static string CONSTANT_CURRENCY  = "Currency";
        public static string CONSTANT_DATETIME  = "DateTime";
        public static string CONSTANT_STRING  = "String";
        public static string CONSTANT_POINTER  = "Pointer";
        public static string CONSTANT_OBJECT  = "Object";
        public static string CONSTANT_ARRAY  = "Array";
        public static string CONSTANT_COLLECTION  = "Collection";
        public static string CONSTANT_WIDESTRING  = "WideString";
        public static string CONSTANT_RECORD  = "Record";
        public static string CONSTANT_COLOR  = "Color";
        public static string CONSTANT_INT8  = "Int8";
        public static string CONSTANT_UINT8  = "UInt8";
        public static string CONSTANT_INT16  = "Int16";
        public static string CONSTANT_UINT16  = "UInt16";
        public static string CONSTANT_INT32  = "Int32";
        public static string CONSTANT_UINT32  = "UInt32";
        public static string CONSTANT_SINGLE  = "Single";

        /// <summary>
        /// Built-in instances register themselves through the three-argument constructor, which
        /// adds to the set whatever the flag's value.
        /// </summary>
        public static TypeCode s_NullTypeCode = new TypeCode(CONSTANT_NULL, 0, true);
        public static TypeCode s_ErrorTypeCode = new TypeCode(CONSTANT_ERROR, 1, true);
        public static TypeCode s_BoolTypeCode = new TypeCode(CONSTANT_BOOL, 2, true);
        public static TypeCode s_Int8TypeCode = new TypeCode(CONSTANT_INT8, NLVT_INT8, true);
        public static TypeCode s_UInt8TypeCode = new TypeCode(CONSTANT_UINT8, NLVT_UINT8, true);
        public static TypeCode s_Int16TypeCode = new TypeCode(CONSTANT_INT16, NLVT_INT16, true);
        public static TypeCode s_UInt16TypeCode = new TypeCode(CONSTANT_UINT16, NLVT_UINT16, true);
        public static TypeCode s_Int32TypeCode = new TypeCode(CONSTANT_INT32, NLVT_INT32, true);
        public static TypeCode s_UInt32TypeCode = new TypeCode(CONSTANT_UINT32, NLVT_UINT32, true);
        public static TypeCode s_Int64TypeCode = new TypeCode(CONSTANT_INT64, 3, true);
        public static TypeCode s_UInt64TypeCode = new TypeCode(CONSTANT_UINT64, 4, true);
        public static TypeCode s_DoubleTypeCode = new TypeCode(CONSTANT_DOUBLE, 5, true);
        public static TypeCode s_DecimalTypeCode = new TypeCode(CONSTANT_DECIMAL, 6, true);
        public static TypeCode s_CurrencyTypeCode = new TypeCode(CONSTANT_CURRENCY, 7, true);
        public static TypeCode s_DateTimeTypeCode = new TypeCode(CONSTANT_DATETIME, 8, true);
        public static TypeCode s_StringTypeCode = new TypeCode(CONSTANT_STRING, 9, true);
        public static TypeCode s_WStringTypeCode = new TypeCode(CONSTANT_WIDESTRING, NLVT_WSTRING, true);
        public static TypeCode s_PtrTypeCode = new TypeCode(CONSTANT_POINTER, NLVT_POINTER, true);
        public static TypeCode s_ObjectTypeCode = new TypeCode(CONSTANT_OBJECT, NLVT_OBJECT, true);
        public static TypeCode s_ArrayTypeCode = new TypeCode(CONSTANT_ARRAY, NLVT_ARRAY, true);
        public static TypeCode s_CollectionTypeCode = new TypeCode(CONSTANT_COLLECTION, NLVT_COLLECTION, true);
        public static TypeCode s_RecordTypeCode = new TypeCode(CONSTANT_RECORD, NLVT_RECORD, true);
        public static TypeCode s_ColorTypeCode = new TypeCode(CONSTANT_COLOR, NLVT_COLOR, true);
        public static TypeCode s_SingleTypeCode = new TypeCode(CONSTANT_SINGLE, NLVT_SINGLE, true);

        private string m_Name;
        private uint m_Type;
        /// <summary>
        /// Public construction sets only the code, leaving Name null, and does not register the
        /// instance.
        /// </summary>
        public TypeCode(ushort type)
        {
            m_Type = type;
        }

        public string Name => m_Name;

        public uint Type => m_Type;

        public override bool Equals(object value)
        {
            // Anything that is not exactly a TypeCode, including a subclass, falls back to
            // reference equality.
            if (value == null || value.GetType() != typeof(TypeCode))
                return base.Equals(value);
            TypeCode x = (TypeCode)value;
            // string.Compare returns 0 for two nulls, so two unnamed instances with the same code
            // are equal.
            return (x.Type == this.Type && string.Compare(x.Name, this.Name) == 0);
        }

        public override int GetHashCode()
        {
            Name?.GetHashCode();
            // The hash is the code alone, so entries with equal codes but different names collide
            // and are separated only by Equals.
            return (int)Type;
        }


        public static TypeCode RegisterTypeCode(string name)
        {
            // Each call takes a fresh code from the counter even when the name already exists, so
            // a repeated name is added again under a new code; null comes back only if an entry
            // with this name already holds that code.
            TypeCode typecode = new TypeCode(name, ++s_NextCode);
            if (!s_TypeCodes.Contains(typecode))
                s_TypeCodes.Add(typecode);
            else
                return null;
            return typecode;
        }

        public static TypeCode RegisterTypeCode(string name, ushort type)
        {
            // Returns null when the same code and name are already present; the same name with a
            // different code is accepted as a separate entry.
            TypeCode typecode = new TypeCode(name, type);
            if (!s_TypeCodes.Contains(typecode))
                s_TypeCodes.Add(typecode);
            else
                return null;
            return typecode;
        }

        public static TypeCode LookupTypeCode(string name)
        {
            // Set enumeration order decides which entry is returned when several share a name, as
            // the built-in and static-constructor entries do.
            foreach (TypeCode tc in s_TypeCodes)
            {
                if (string.Compare(tc.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return tc;
                }
            }
            throw new ArgumentException("Typecode not found");
        }

        public static TypeCode LookupTypeCode(ushort type)
        {
            // Compares codes only; the first match in set order is returned.
            foreach (TypeCode tc in s_TypeCodes)
            {
                if (tc.Type == type)
                {
                    return tc;
                }
            }
            throw new ArgumentException("Typecode not found");
        }

        /// <summary>
        /// Reports only whether the name exists, matched ignoring case; no instance is returned.
        /// </summary>
        public static bool TryLookupTypeCode(string name)
        {
            foreach (TypeCode tc in s_TypeCodes)
            {
                if (string.Compare(tc.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs after every static field initializer above, so the set already holds the built-in
        /// entries; each name is added again with a code from 8193 up in this order, so Null gets
        /// 8193 and Single 8216.
        /// </summary>
        static TypeCode()
        {
            RegisterTypeCode(CONSTANT_NULL);
            RegisterTypeCode(CONSTANT_ERROR);
            RegisterTypeCode(CONSTANT_BOOL);
            RegisterTypeCode(CONSTANT_INT64);
            RegisterTypeCode(CONSTANT_UINT64);
            RegisterTypeCode(CONSTANT_DOUBLE);
            RegisterTypeCode(CONSTANT_DECIMAL);
            RegisterTypeCode(CONSTANT_CURRENCY);
            RegisterTypeCode(CONSTANT_DATETIME);
            RegisterTypeCode(CONSTANT_STRING);
            RegisterTypeCode(CONSTANT_POINTER);
            RegisterTypeCode(CONSTANT_OBJECT);
            RegisterTypeCode(CONSTANT_ARRAY);
            RegisterTypeCode(CONSTANT_COLLECTION);
            RegisterTypeCode(CONSTANT_WIDESTRING);
            RegisterTypeCode(CONSTANT_RECORD);
            RegisterTypeCode(CONSTANT_COLOR);
            RegisterTypeCode(CONSTANT_INT8);
            RegisterTypeCode(CONSTANT_UINT8);
            RegisterTypeCode(CONSTANT_INT16);
            RegisterTypeCode(CONSTANT_UINT16);
            RegisterTypeCode(CONSTANT_INT32);
            RegisterTypeCode(CONSTANT_UINT32);
            RegisterTypeCode(CONSTANT_SINGLE);
        }

        /// <summary>
        /// Takes the next counter value as its code, moving the counter the same way
        /// RegisterTypeCode does.
        /// </summary>
        private TypeCode(string name)
        {
            m_Name = name;
            s_NextCode++;
            m_Type = s_NextCode;
        }

        /// <summary>
        /// Builds an unregistered instance; RegisterTypeCode decides whether it enters the set.
        /// </summary>
        private TypeCode(string name, ushort type)
        {
            m_Name = name;
            m_Type = type;
        }

        private TypeCode(string name, ushort type, bool register)
        {
            m_Name = name;
            m_Type = type;
            s_TypeCodes.Add(this);
        }

        private void SetName(string name)
        {
            m_Name = name;
        }

    }
}
