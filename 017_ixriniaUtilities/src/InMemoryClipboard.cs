/*
 * An in-process IClipboard with one text slot and one data slot, each stored with its format. Each
 * Set replaces its slot's previous content and returns true. Reads return null, or false, unless
 * the requested format matches the stored one.
 */
using System;


namespace ixrinia.Utilities // Alias to ixrinia.Utilities.
{
    public class InMemoryClipboard : IClipboard
    {
        private string m_Text = String.Empty;
        private TextDataFormat m_TextFormat = TextDataFormat.UnicodeText;
        private object m_Data;
        private string m_DataFormat;

        public string GetText()
        {
            return GetText(TextDataFormat.UnicodeText);
        }

        public string GetText(TextDataFormat format)
        {
            // The format must match the stored one exactly. For example, after SetText("a",
            // TextDataFormat.Text), GetText() asks for UnicodeText and returns null.
            return (format != m_TextFormat) ? null : m_Text;
        }

        public object GetData(string format)
        {
            return format == m_DataFormat ? m_Data : null;
        }

        public bool SetText(string value)
        {
            return SetText(value, TextDataFormat.UnicodeText);
        }

        public bool SetText(string value, TextDataFormat format)
        {
            m_Text = value;
            m_TextFormat = format;
            return true;
        }

        public bool SetData(string format, object data)
        {
            m_DataFormat = format;
            m_Data = data;
            return true;
        }

        public bool ContainsText()
        {
            return ContainsText(TextDataFormat.UnicodeText);
        }

        public bool ContainsText(TextDataFormat format)
        {
            // Empty or null text counts as absent even when the format matches.
            return !String.IsNullOrEmpty(m_Text) && (m_TextFormat == format);
        }

        public bool ContainsData(string format)
        {
            // A format set with null data counts as absent; the format names are compared
            // ordinally, so case matters.
            return (m_Data != null) && (string.CompareOrdinal(format, m_DataFormat) == 0);
        }
    }
}
