using System;

namespace ixrinia.Utilities // Alias to ixrinia.Utilities
{
	/// <summary>
	/// The <see cref="StringExtensions"/> class provides helper methods 
	/// for string formatting.
	/// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Find the start index of and the number of digits in a C-style 
        /// numeric field.
        /// </summary>
        /// <param name="printfFormatString">printf format string</param>
        /// <param name="startIndex">start index of first possible numeric field</param>
        /// <param name="formatIndex">first index of identified numeric format</param>
        /// <returns>start index of a C-style numeric format or -1 if not found</returns>
        static int MatchNumericFormat(string printfFormatString, int startIndex, out int formatIndex)
        {
            // Every format is tried, and the one that occurs earliest in the string wins.
            String[] numericFormat = { "%d", "%02d", "%03d", "%04d", "%05d", "%06d", "%07d", "%08d", "%09d" };
            int bestIndex = -1;
            int bestFormat = -1;
            for (formatIndex = 0; formatIndex < numericFormat.Length; formatIndex++)
            {
                int index = printfFormatString.IndexOf(numericFormat[formatIndex], startIndex, StringComparison.Ordinal);
                if (index >= 0 && (bestIndex < 0 || index < bestIndex))
                {
                    // Turns the list index into the digit count: "%03d" at index 2 returns 3, and
                    // "%d" returns 1.
                    bestFormat = formatIndex + 1;  // Want number of digits which is formatIndex-1
                    bestIndex = index;
                }
            }

            // -1 means no numeric field was found after startIndex.
            formatIndex = bestFormat;
            return bestIndex;
        }

        /// <summary>
        /// Converts a printf formatted string into a String.Format formatted 
        /// string.
        /// </summary>
        /// <param name="printfFormatString">printf format string</param>
        /// <returns>String.Format() compatible format string</returns>
        public static String ToDotNetFormatString(this string printfFormatString)
        {
            // Each %ls or numeric field found takes the next argument index. For example, "%ls:
            // %03d" becomes "{0}: {1:D3}". An empty input returns an empty string.
            int iStart = 0;
            int index = 0;
            String dotNetFormatString = String.Empty;

            // Convert all occurences of %ls (Win32 string formatting) with {x} (system string formatting)
            while (iStart < printfFormatString.Length)
            {
                int iLoc = printfFormatString.IndexOf("%ls", iStart, StringComparison.Ordinal);
                int numFieldSize;
                int iNum = MatchNumericFormat(printfFormatString, iStart, out numFieldSize);

                if (iLoc >= 0 && (iNum < 0 || iLoc < iNum))
                {
                    if (iLoc > iStart)
                        dotNetFormatString += printfFormatString.Substring(iStart, iLoc - iStart);
                    dotNetFormatString += String.Format("{{{0}}}", index);
                    iStart = (iLoc + "%ls".Length);
                    index++;
                }
                else
                {
                    iLoc = iNum;

                    if (iLoc >= 0)
                    {
                        if (iLoc > iStart)
                            dotNetFormatString += printfFormatString.Substring(iStart, iLoc - iStart);
                        dotNetFormatString += String.Format("{{{0}:D{1}}}", index, numFieldSize);
                        // "%d" is two characters long and every padded form "%0Nd" is four.
                        iStart = iLoc + (numFieldSize == 1 ? "%d".Length : "%00d".Length);
                        index++;
                    }
                    else
                    {
                        // No placeholder was found ahead, so the remaining characters are copied
                        // one at a time.
                        dotNetFormatString += printfFormatString[iStart].ToString();
                        iStart++;
                    }
                }
            }
            return dotNetFormatString;
        }
    }
}
