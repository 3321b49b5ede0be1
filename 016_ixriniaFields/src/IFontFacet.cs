/*
 * Groups the five font settings (name, size, bold, italic, underline), all readable and writable,
 * shared by the grid, date, frame, label, list and list view fields.
 */
namespace ixrinia.Fields
{
    public interface IFontFacet
    {
        bool FontBold { get; set; }
        bool FontItalic { get; set; }
        string FontName { get; set; }
        int FontSize { get; set; }
        bool FontUnderline { get; set; }
    }
}
