using System;

namespace ixrinia.Configuration
{
    /// <summary>
    /// What a display attribute defines (background colour, foreground colour, font) and how it
    /// relates to the others.
    /// </summary>
    [Flags]
    public enum DisplayAttributeFlag : ushort
    {
        DF_NONE         = 0,
        DF_USEBCLR      = 0x0001,
        DF_USEFCLR      = 0x0002,
        DF_USEFONT      = 0x0004,
        Font            = DF_USEFONT,
        FontDefined     = DF_USEFONT,
        /// <summary>Background, foreground and font.</summary>
        DF_STD          = DF_USEBCLR | DF_USEFCLR | DF_USEFONT,
        /// <summary>The background colours follow those of the background category.</summary>
        DF_DEFBKGND     = 0x0008,
        /// <summary>The font is that of the category named by the attribute's link.</summary>
        DF_LINKFONT     = 0x0010,
        DF_ENTRY        = 0x0020,
        DF_FIXEDFONT    = 0x0040
    }
}
