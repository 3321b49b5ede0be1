using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;

using DisplayAttrib = ixrinia.Configuration.DisplayAttribute;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// A screen layout that places fields at fixed pixel positions and makes their fonts
    /// (<see cref="FixedScreenLayoutBase{TFieldLayout}"/>). The field layouts call back through it.
    /// </summary>
    public interface IFixedScreenLayout : IScreenLayout, IFixedLayout
    {
        (FontHandle Font, FontHandle FontOverstriked) CreateFont(DisplayAttrib displayAttribute, bool maintainRatio);

        Win32Pinvoke.LOGFONT ScaleFont(IFieldLayout field, Win32Pinvoke.LOGFONT logFont, int avgCharWidth, int avgCharHeight);
    }

    /// <summary>
    /// The classic (character grid) layout: the offsets of the grid and the mapping of pixel
    /// positions to scaled columns and rows (<see cref="ClassicScreenLayout"/>).
    /// </summary>
    public interface IClassicScreenLayout : IFixedScreenLayout
    {
        int LeftOffset { get; }

        int TopOffset { get; }

        bool XToScale(int x, int sign, ref int pcol, ref int poffset, ref int pmin);

        bool YToScale(int y, int sign, ref int prow, ref int poffset, ref int pmin);
    }
}
