using System;
using System.Linq;

namespace as400recio
{
    public class _System
    {
        /// <summary>
        /// This method copies the specified byte array from the specified source
        /// array, beginning at the specified position, to the specified position of
        /// the destination array 
        /// </summary>
        /// <param name="src">The source data</param>
        /// <param name="srcPos">Starting position in the source data.</param>
        /// <param name="dst">Destination data. </param>
        /// <param name="dstPos">Starting position in the destination data.</param>
        /// <param name="length">The number of array elements to be copied.</param>
        /// <exception cref="IndexOutOfBoundsException">If copying would cause access of data outside array bounds.</exception>
        /// <exception cref="NullPointerException">If either src or dst is null.</exception>
        public static void arraycopy(CByteArray src, int srcPos, CByteArray dst, int dstPos, int length)
        {
            if (srcPos + length - 1 > src.GetSize())
            {
                throw new Exception(new CString("Array index out of bounds"));
            }
            if (dstPos + length - 1 > dst.GetSize())
            {
                throw new Exception(new CString("Array index out of bounds"));
            }

            // Copies run front to back one element at a time. If src and dst are the same array
            // with dstPos above srcPos, later source elements are overwritten before they are
            // read.
            for (int i = 0; i < length; ++i)
            {
                dst[dstPos + i] = src[srcPos + i];
            }
        }

        /// <summary>
        /// Returns the current time in milliseconds.
        /// </summary>
        /// <returns></returns>
        public static DateTime currentTimeMillis()
        {
            // Despite the name, this returns a DateTime, not a count of milliseconds.
            return CTime.GetCurrentTime().GetTime();
        }
    }
}
