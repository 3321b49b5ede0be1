using System;

namespace ixrinia.Utilities // Alias to ixrinia.Utilities
{
    public static class CharArrayExtensions
    {
        /// <summary>
        /// Turns a char[] into a string
        /// </summary>
        /// <param name="charArray">character array to be converted to string</param>
        /// <returns>created string</returns>
        public static String MakeString(this char[] charArray)
        {
            // A null array yields an empty string. Text after the first NUL is dropped, so
            // "ab\0cd" becomes "ab".
            String unprocessed = new string(charArray);

            // Find the null terminator if there is one and strip out the rest of the string.
            int endOfString = unprocessed.IndexOf('\x0000');

            if (endOfString >= 0)
            {
                return unprocessed.Substring(0, endOfString);
            }

            return unprocessed;
        }

    }
}
