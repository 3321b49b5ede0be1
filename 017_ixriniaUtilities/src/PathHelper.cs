using System.IO;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// File names made from item names (the repository export writes one file per item).
    /// </summary>
    public static partial class PathHelper
    {
        /// <summary>
        /// Characters no file name may hold on Windows; the platform's own are added to them.
        /// </summary>
        private static readonly char[] s_InvalidFileNameChars =
            "<>:\"/\\|?*".Concat(Enumerable.Range(0, 32).Select(c => (char)c)).Concat(Path.GetInvalidFileNameChars()).Distinct().ToArray();

        /// <summary>
        /// The name with every character a file name cannot hold replaced by '_'.
        /// </summary>
        public static string ValidFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;
            var chars = fileName.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                if (s_InvalidFileNameChars.Contains(chars[i]))
                    chars[i] = '_';
            }
            return new string(chars);
        }
    }
}
