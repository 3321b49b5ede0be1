namespace ixrinia.Utilities;

/// <summary>
/// The numbers are a fixed contract; append new formats instead of renumbering.
/// </summary>
public enum TextDataFormat
{
    Text = 0,
    UnicodeText = 1,
    Rtf = 2,
    Html = 3,
    CommaSeparatedValue = 4,
    Xaml = 5,
    // Other name of the default text format (037's transaction recorder).
    PlainText = UnicodeText,
    // Names the IDE uses for the ANSI and Unicode text formats.
    ANSI = Text,
    Unicode = UnicodeText,
}
