using System;
using System.Web;
using ixrinia.Utilities;

namespace obderio.Web.Helpers
{
    public class ImageUrlHelper
    {
        /// <summary>
        /// Null, empty or URL paths are returned unchanged. Others become app-relative paths, e.g.
        /// "images\logo.gif" gives "~/images/logo.gif".
        /// </summary>
        public static string ExtractImageUrl(HttpContextBase context, string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath) || Validate.IsUrl(imagePath))
            {
                return imagePath;
            }

            // Fixing up vPath to work on UNC shared directories by trapping UNC paths
            // and switching them back to physical paths
            if (System.IO.Path.IsPathRooted(imagePath))
            {
                // With the application at "C:\site\", "C:\site\img\a.png" becomes "img/a.png" and
                // then "~/img/a.png".
                imagePath =PathConversion.ConvertAbsoluteToRelative(
                    context.Request.PhysicalApplicationPath, imagePath);
            }
            imagePath = PathConversion.ConvertBackslashesToForwardSlashes(imagePath);            

            if (!imagePath.StartsWith("~", StringComparison.Ordinal))
            {
                imagePath = System.IO.Path.Combine("~" + System.IO.Path.AltDirectorySeparatorChar, imagePath);
            }

            return imagePath;
        }
    }
}
