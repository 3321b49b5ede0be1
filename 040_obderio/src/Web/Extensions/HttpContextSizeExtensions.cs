using System.Globalization;
using System.Web;
using obderio.Web.Configuration;

namespace obderio.Web.Extensions
{
    /// <summary>
    /// The size of the page the session's outermost screen needs, kept in the session for the
    /// layout.
    /// </summary>
    public static class HttpContextSizeExtensions
    {
        public const string ScreenWidthKey = "ScreenWidth";
        public const string ScreenHeightKey = "ScreenHeight";

        /// <summary>
        /// Stores the screen's width and height scaled by the display scaling percentage.
        /// </summary>
        public static void SetDynamicSize(this HttpContextBase context, IHttpSettings settings, int width, int height)
        {
            if (context.Session == null)
            {
                return;
            }

            var scaling = settings?.Display.ScalingPercentage > 0 ? settings.Display.ScalingPercentage : 100;
            context.Session[ScreenWidthKey] = (width * scaling / 100).ToString(CultureInfo.InvariantCulture);
            context.Session[ScreenHeightKey] = (height * scaling / 100).ToString(CultureInfo.InvariantCulture);
        }
    }
}
