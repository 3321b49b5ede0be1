using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ixrinia.Configuration
{
    internal class IniSettingsHelper
    {
        /// <summary>
        /// Create a file name based on the passed in file name
        /// The new file name has an auto incremented suffix
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        internal static string MakeNextFile(string fileName)
        {
            // Null is treated as empty, which yields just "1".
            if (fileName == null)
            {
                fileName = string.Empty;
            }

            string baseName = Path.GetFileNameWithoutExtension(fileName);

            string folderName = null;

            if (!string.IsNullOrEmpty(fileName))
            {
                folderName = Path.GetDirectoryName(fileName);
            }

            // Fallback when no directory was found, stripping a backslash-separated file name off
            // the input.
            if (folderName == null)
            {
                folderName = fileName.Replace("\\" + Path.GetFileName(fileName), "");
            }

            string extension = Path.GetExtension(fileName);
            int suffixNumber;
            // Parses trailing digits of the base name; with none, TryParse leaves 0, so
            // "scheme.ini" becomes "scheme1.ini" and "scheme9.ini" becomes "scheme10.ini".
            int.TryParse(Regex.Match(baseName, "\\d+$").Value, out suffixNumber);

            // Increment the file name suffix by one
            suffixNumber++;

            // The old digits are replaced, so "scheme2" becomes "scheme3".
            string name = string.Format("{0}{1}", Regex.Replace(baseName, "\\d+$", string.Empty), suffixNumber);

            string path = !string.IsNullOrEmpty(folderName) ? Path.Combine(folderName, name) : name;
            if (!string.IsNullOrEmpty(extension))
            {
                path += extension;
            }

            return path;
        }
    }
}
