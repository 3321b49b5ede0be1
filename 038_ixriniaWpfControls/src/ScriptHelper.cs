/*
 * Builds HTML script tags, and holds file URIs for bundled JavaScript under the application's base
 * path.
 */
using System;
using System.IO;
using System.Text;
using ixrinia.Utilities;

namespace ixrinia.WpfControls
{
    public static class ScriptHelper
    {
        /// <summary>
        /// Emits three lines per file in the given order, inserting each path unchanged; with no
        /// arguments it returns an empty string.
        /// </summary>
        public static string IncludeScriptTags(params string[] scriptFiles)
        {
            StringBuilder resourceLinks = new StringBuilder();

            foreach (var scriptFile in scriptFiles)
            {
                resourceLinks.AppendLine("  <script type=\"text/javascript\"");
                resourceLinks.AppendLine("    src=\"" + scriptFile + "\">");
                resourceLinks.AppendLine("  </script>");
            }

            return resourceLinks.ToString();
        }

        public static readonly string JQueryJsPath = new Uri(Path.Combine(AppPathResolver.BasePath, @"JQuery\js\jquery-3.7.0.js")).AbsoluteUri;
        public static readonly string JQueryNewlookJsPath = new Uri(Path.Combine(AppPathResolver.BasePath, @"JQuery\js\jquery-3.7.0.newlook.js")).AbsoluteUri;
        public static readonly string TryCatchWrapperJsPath = new Uri(Path.Combine(AppPathResolver.BasePath, @"Scripts\Session\Helpers\TryCatchWrapper.js")).AbsoluteUri;
    }
}
