/*
 * Receives screen content placed by row and column: attribute starts, plain text, and fields with
 * class, flags and a property writer.
 */
using ixrinia.Objects;

namespace ixrinia.Recognition
{
    public interface IScreenWriter
    {
        void WriteNewAttribute(short row, short column);
        void WriteNewText(short row, short column, string text);
        void WriteField(short row, short column, short length, short _class, uint flags, string text, PropertyWriter propertyWriter);
    }
}
