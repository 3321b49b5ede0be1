using System;
using System.Windows;

namespace ixrinia.Utilities
{
    /// <summary>
    /// The Try methods never throw. A null clipboard, a busy clipboard or a bad format all give
    /// false with a null output.
    /// </summary>
    public static class ClipboardExtensionMethods
    {
        /// <summary>
        /// The output is set to null first, so it is null on every false return.
        /// </summary>
        public static bool TryGetText(this IClipboard clipboard, out string text)
        {
            // Initialize state
            text = null;

            // Any exception from the check or the read counts as "no text"; the cause is not kept.
            try
            {
                // Determine if the clipboard does not contain text
                if (!clipboard.ContainsText())
                {
                    // Nothing to retrieve
                    return false;
                }

                // Get the text from the clipboard
                text = clipboard.GetText();

                // Success
                return true;
            }
            catch (Exception)
            {
                // Unsupported clipboard format
                return false;
            }
        }

        /// <summary>
        /// Like the method above, but limited to one TextDataFormat.
        /// </summary>
        public static bool TryGetText(this IClipboard clipboard, TextDataFormat format, out string text)
        {
            // Initialize state
            text = null;

            try
            {
                // Determine if the clipboard does not contain text
                if (!clipboard.ContainsText(format))
                {
                    // Nothing to retrieve
                    return false;
                }

                // Get the text from the clipboard
                text = clipboard.GetText(format);

                // Success
                return true;
            }
            catch (Exception)
            {
                // Unsupported clipboard format
                return false;
            }
        }

        /// <summary>
        /// The format is a clipboard format name. The data may still be null if GetData returns
        /// null after ContainsData passed.
        /// </summary>
        public static bool TryGetData(this IClipboard clipboard, string format, out object data)
        {
            // Initialize state
            data = null;

            try
            {
                // Determine if the clipboard does not contain the specified data format
                if (!clipboard.ContainsData(format))
                {
                    // Nothing to retrieve
                    return false;
                }

                // Get the data from the clipboard
                data = clipboard.GetData(format);

                // Success
                return true;
            }
            catch (Exception)
            {
                // Unsupported clipboard format
                return false;
            }
        }
    }
}
