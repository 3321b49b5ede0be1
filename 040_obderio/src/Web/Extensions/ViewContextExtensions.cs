/*
 * Turns an image path into an application URL: blank paths return unchanged, and others pass
 * through ImageUrlHelper, then UrlHelper.Content, which resolves "~/" paths against the
 * application root.
 */
#region using

using System.Web.Mvc;
using obderio.Web.Helpers;

#endregion

namespace obderio.Web.Extensions
{
    public static class ViewContextExtensions
    {
        public static string ExtractImageUrl(this ViewContext viewContext, string imagePath)
        {
            if (string.IsNullOrWhiteSpace(imagePath)) return imagePath;
            imagePath = ImageUrlHelper.ExtractImageUrl(viewContext.HttpContext, imagePath);
            return new UrlHelper(viewContext.RequestContext).Content(imagePath);
        }
    }
}
