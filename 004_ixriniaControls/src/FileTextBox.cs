using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Utilities;

namespace ixrinia.Controls
{
    /// <summary>
    /// A text box that completes file and folder names as the user types. The completed part is
    /// left selected so further typing replaces it.
    /// </summary>
    public class FileTextBox : InfoTextBox
    {
        public static readonly DependencyProperty DefaultExtensionProperty = DependencyProperty.Register("DefaultExtension", typeof(string), typeof(FileTextBox), new FrameworkPropertyMetadata(null));

        static FileTextBox()
        {
            // Uses the plain TextBox style, not a style of its own.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FileTextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
        }

        public string DefaultExtension
        {
            get => (string)GetValue(DefaultExtensionProperty);
            set => SetValue(DefaultExtensionProperty, value);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Runs after the base class has inserted the typed character, so Text already holds
            // it.
            base.OnTextInput(e);

            string newText = Text;
            string dirUntilLastSlash;
            string dirLastSlash;
            string lastPart;

            // Find last slash, separate between directory path and filenames
            int index = newText.LastIndexOf('\\');
            if (index < 0)
            {
                // With no backslash the name is taken relative to DataPathResolver.BasePath, and
                // no directory prefix is written back.
                dirUntilLastSlash = DataPathResolver.BasePath;
                dirLastSlash = string.Empty;
                lastPart = newText;
            }
            else
            {
                dirUntilLastSlash = newText.Substring(0, index + 1);
                dirLastSlash = dirUntilLastSlash;
                lastPart = newText.Substring(index + 1);
            }

            // If the last part is empty (last char is a slash) then there is no filename, skip
            if (lastPart.Length == 0)
            {
                return;
            }

            // Check if any forward slash exist in the last part, if so it is a search query to internet, skip
            index = lastPart.LastIndexOf('/');
            // A forward slash after the first character means the text is not treated as a path; a
            // leading "/" still goes on.
            if (index > 0)
            {
                return;
            }

            try
            {
                // Resolve directory path and get files and folders
                dirUntilLastSlash = DataPathResolver.RelativeToAbsolute(dirUntilLastSlash);
                if (!System.IO.Directory.Exists(dirUntilLastSlash)) return;

                // lastPart is a prefix here; wildcard characters typed by the user are passed on
                // to the file search unchanged.
                string search = lastPart + '*';

                // Get all files and folders, append the folders with a slash char (this is for autocompletion)
                var stringItems = new List<string>();
                foreach (string filePath in System.IO.Directory.GetFiles(dirUntilLastSlash, search, System.IO.SearchOption.TopDirectoryOnly))
                {
                    stringItems.Add(System.IO.Path.GetFileName(filePath));
                }
                foreach (string folderPath in System.IO.Directory.GetDirectories(dirUntilLastSlash, search, System.IO.SearchOption.TopDirectoryOnly))
                {
                    // A trailing backslash on folders lets the next keystroke start completing
                    // inside that folder.
                    stringItems.Add(System.IO.Path.GetFileName(folderPath) + '\\');
                }

                string autoComplete = "";
                if (stringItems.Count > 0)
                {
                    // Search the all items if they contain the default extension (this will put the file first)
                    if (!string.IsNullOrEmpty(DefaultExtension))
                    {
                        // DefaultExtension may hold several entries separated by ';', tried in
                        // order; the first name ending in one of them wins. Example: "*.xml;.txt".
                        string[] extensions = DefaultExtension.Split(';');
                        foreach (string extension in extensions)
                        {
                            autoComplete = stringItems.FirstOrDefault(x => x.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
                            if (!string.IsNullOrEmpty(autoComplete))
                            {
                                break;
                            }
                        }
                    }

                    // If file extension was not found or there were no extension defined then get the first entry (this could be either a file or a folder)
                    if (string.IsNullOrEmpty(autoComplete))
                    {
                        autoComplete = stringItems[0];
                    }
                }

                // Example: typing "C:\da" with folder "data" gives "C:\data\" and selects "ta\"
                // from position 5. File system matching ignores case, so the prefix typed by the
                // user is replaced by the name's own casing.
                if (autoComplete != null && autoComplete.Length >= lastPart.Length)
                {
                    Text = dirLastSlash + autoComplete;
                    SelectionStart = dirLastSlash.Length + lastPart.Length;
                    SelectionLength = autoComplete.Length - lastPart.Length;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Catch any invalid filenames
            }
        }
    }
}
