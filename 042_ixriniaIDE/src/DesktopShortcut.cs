/*
 * Describes one desktop shortcut by its text, command line and icon file, and supplies a WPF image
 * for it, loading the icon file when it exists and otherwise a Smartclient icon packed in the
 * resources assembly.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ixrinia.IDE
{
	public class DesktopShortcut
    {
        public string Text
        {
            get;
            set;
        }

        public string CommandLine
        {
            get;
            set;
        }

        public string IconFile
        {
            get;
            set;
        }

        public ImageSource IconImage
        {
            get
            {
                // File.Exists resolves a relative IconFile against the process's current
                // directory, so a relative icon shows only when it is found there.
                if ((!string.IsNullOrEmpty(IconFile)) && File.Exists(IconFile))
                {
                    //set relative path to verify whether icon is relative to packaging output folder or user specified.
                    var uri = new Uri(IconFile, UriKind.RelativeOrAbsolute);

                    return BitmapFrame.Create(uri);
                }
                else
                {
                    return new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/Smartclient.ico"));
                }
            }
        }

        /// <summary>
        /// The argument order is text, icon, command line, so new DesktopShortcut("Smartclient",
        /// "", "ixrinia.Client.exe") has no icon file.
        /// </summary>
        public DesktopShortcut(string text, string icon, string commandLine)
        {
            Text = text;
            IconFile = icon;
            CommandLine = commandLine;
        }
    }
}
