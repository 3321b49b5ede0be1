namespace ixrinia.Utilities
{
    public static partial class PathHelper
    {
        /// <summary>
        /// A path longer than <paramref name="maxLength"/> as its first fifth, "..." and its end,
        /// <paramref name="maxLength"/> characters in all (as the MRU list shows paths).
        /// </summary>
        public static string ShortenPath(string path, int maxLength)
        {
            if (path == null || path.Length <= maxLength || maxLength < 5)
            {
                return path;
            }

            int keep = maxLength / 5;
            return path.Substring(0, keep) + "..." + path.Substring(path.Length - (maxLength - keep - 3));
        }
    }
}
