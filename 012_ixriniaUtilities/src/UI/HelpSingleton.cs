/*
 * Opens help content. Browser URLs and plain .htm/.html files go to InternetBrowserHelper, while
 * other paths, such as compiled help with an optional "::" section, are launched in hh.exe. The
 * hh.exe process that was started is kept in a static field, and Show calls Quit on every
 * non-browser path so that only one viewer is kept. The format-string constants take a name in
 * place of {0} to build reference page addresses.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;

using ixrinia.Utilities;

namespace ixrinia.Utilities.UI
{
    public static class HelpSingleton
    {
        #region Fields

        /// <summary>
        /// Holds the viewer last started by Show; it is null when none was started or after Quit.
        /// </summary>
        private static System.Diagnostics.Process s_HelpFileProcess;
        private static readonly string[] s_AcceptedHtmlExtension = new []
        {
                ".htm", ".html"
        };

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "URL names are used for readability (KT)")]
        public const string ControlHelpUrl = "http://www.docs.example/Help/v11/#Reference/Language_Reference/Objects/{0}_control.htm";

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "URL names are used for readability (KT)")]
        public const string PropertyHelpUrl = "http://www.docs.example/Help/v11/#Reference/Language_Reference/Properties/{0}_property.htm";

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "URL names are used for readability (KT)")]
        public const string MethodHelpUrl = "http://www.docs.example/Help/v11/#Reference/Language_Reference/Methods/{0}_method.htm";

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "URL names are used for readability (KT)")]
        public const string ActionHelpUrl = "http://www.docs.example/Help/v11/#Reference/Language_Reference/Actions/{0}_action.htm";

        #endregion

        #region Methods

        public static void Show(string url)
        {
            if (Validate.IsBrowserUrl(url))
            {
                InternetBrowserHelper.OpenInBrowser(url);
                return;
            }

            Quit();

           string helpFile = url;
            var helpSection = string.Empty;
            // Finds the separator with an ordinal search. For example, "guide.chm::/intro.htm"
            // gives helpFile "guide.chm" and helpSection "::/intro.htm", and the section keeps its
            // leading "::".
            int sectionIndex = url.IndexOf("::", StringComparison.Ordinal);

            // Index 0 is not taken as a separator, so a string that starts with "::" falls through
            // to the extension check whole.
            if (sectionIndex > 0)
            {
                helpFile    = url.Substring(0, sectionIndex);
                helpSection = url.Substring(sectionIndex);
            }
            else if (s_AcceptedHtmlExtension.Contains(Path.GetExtension(url)))
            {
                // The extension match against the array is case-sensitive, so a ".HTM" file is not
                // sent here and goes to hh.exe instead.
                InternetBrowserHelper.OpenInBrowser(url.RelativeToAbsolute());
                return;
            }

            // Only the file part passes through RelativeToAbsolute; the section is appended
            // unchanged.
            helpFile = helpFile.RelativeToAbsolute();

            s_HelpFileProcess = System.Diagnostics.Process.Start("hh.exe", helpFile+helpSection);
        }

        public static void Quit()
        {
            if (s_HelpFileProcess == null)
            {
                return;
            }

            // Kill is skipped if the viewer has already exited. WaitForExit blocks until the
            // process is gone, so the next viewer does not start beside it.
            if (!s_HelpFileProcess.HasExited)
            {
                s_HelpFileProcess.Kill();
                s_HelpFileProcess.WaitForExit();
            }

            s_HelpFileProcess = null;
        }

        #endregion
    }
}
