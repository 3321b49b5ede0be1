using System.IO;

namespace obderio.Web.Helpers
{
    public class PathConversion
    {
        /// <summary>
        /// Converts directory delimiters from backslashes to forward slashes
        /// </summary>
        /// <param name="strBackSlashes">The path that contains backshlashes</param>
        /// <returns>The path that contains forward slashes</returns>
        static public string ConvertBackslashesToForwardSlashes(string strBackSlashes)
        {
            return strBackSlashes.Replace('\\', '/');
        }

        /// <summary>
        /// Converts directory delimiters from forward slashes to backslashes 
        /// </summary>
        /// <param name="strForwardSlashes">The string that contains forward slashes</param>
        /// <returns>The path that contains backshlashes</returns>
        static public string ConvertForwardSlashesToBackslashes(string strForwardSlashes)
        {
            return strForwardSlashes.Replace('/', '\\');
        }

        /// <summary>
        /// Converts absolute paths to relative paths 
        /// </summary>
        /// <param name="strAbsoluteBasePath">The absolute base path</param>
        /// <param name="strAbsoluteFilePath">The absolute file path</param>
        /// <returns>The relative file path</returns>
        static public string ConvertAbsoluteToRelative(string strAbsoluteBasePath, string strAbsoluteFilePath)
        {
            if (!Path.IsPathRooted(strAbsoluteBasePath))
            {
                return null;
            }
            if (!Path.IsPathRooted(strAbsoluteFilePath))
            {
                return strAbsoluteFilePath;
            }

            string path = ConvertBackslashesToForwardSlashes(strAbsoluteBasePath);
            string strAbsPath = ConvertBackslashesToForwardSlashes(strAbsoluteFilePath);
            // The prefix test uses string.IndexOf(string), which is case-sensitive and
            // culture-sensitive, so "c:\Site" does not match "C:\site".
            if (0 == strAbsPath.IndexOf(path))
            {
                // "C:\site\" with "C:\site\img\a.png" gives "img/a.png". A base without a trailing
                // slash leaves a leading "/", giving "/img/a.png".
                return strAbsPath.Substring(path.Length);
            }
            else
            {
                return strAbsoluteFilePath;
            }
        }
    }
}
