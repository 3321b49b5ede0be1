/*
 * Clipboard access that reads, writes and tests for text in a chosen format or for data keyed by a
 * format name; the setters return a bool.
 */
namespace ixrinia.Utilities;

public interface IClipboard
{
    string GetText();
    string GetText(TextDataFormat format);
    object GetData(string format);

    bool SetText(string value);
    bool SetText(string value, TextDataFormat format);
    bool SetData(string format, object data);

    bool ContainsText();
    bool ContainsText(TextDataFormat format);
    bool ContainsData(string format);
}
