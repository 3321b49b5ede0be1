/*
 * Exposes the session clipboard to scripts as a system object named "Clipboard", passing every
 * call to the injected IClipboard and turning null text into an empty string on the way in and
 * out. The metadata is built once for the type and shared by every instance through the explicit
 * interface members at the end.
 */
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The script "Clipboard" object over the session's clipboard: text in and out, and the test
    /// for text.
    /// </summary>
    [ObjectClass(ObjectClass.Clipboard)]
    [ObjectName(ClipboardObjectName)]
    [IsSystemObject]
    public class ClipboardObject : IObjectMetaInfoAccessor
    {
        public const string ClipboardObjectName = "Clipboard";

        private static ObjectMetaInfo StaticObjectMetaInfo { get; } = new ObjectMetaInfo(typeof(ClipboardObject));

        private readonly IClipboard m_Clipboard;

        public ClipboardObject(IClipboard clipboard)
        {
            m_Clipboard = clipboard;
        }

        [NewlookMethod]
        public void Clear()
        {
            m_Clipboard.SetText(string.Empty);
        }

        [NewlookMethod]
        public string GetText()
        {
            // Scripts never get null: the result is empty when the clipboard holds no text, and
            // also when it reports text but GetText returns null.
            return m_Clipboard.ContainsText() ? m_Clipboard.GetText() ?? string.Empty : string.Empty;
        }

        [NewlookMethod]
        public bool SetText(string text)
        {
            return m_Clipboard.SetText(text ?? string.Empty);
        }

        [NewlookMethod]
        public bool ContainsText()
        {
            return m_Clipboard.ContainsText();
        }

        ObjectMetaInfo IObjectMetaInfoAccessor.ObjectMetaInfo => StaticObjectMetaInfo;

        string IObjectMetaInfoAccessor.ObjectName => ClipboardObjectName;
    }
}
