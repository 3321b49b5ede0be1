using System;
using System.Runtime.InteropServices;

namespace ixrinia.Fields
{
    /// <summary>
    /// COM marshaler that passes a <see cref="BorderStyle"/> as its numeric value.
    /// </summary>
    public class BorderStyleMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// The marshaler keeps no state, so one shared instance serves every cookie.
        /// </summary>
        private static readonly BorderStyleMarshaler s_Instance = new BorderStyleMarshaler();

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return s_Instance;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // The value travels in the pointer itself, not behind it. Only the low 16 bits are
            // kept.
            return (BorderStyle)(short)pNativeData.ToInt64();
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            // Anything other than a BorderStyle, null included, goes across as 0.
            return new IntPtr(ManagedObj is BorderStyle style ? (short)style : 0);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return sizeof(short);
        }
    }
}
