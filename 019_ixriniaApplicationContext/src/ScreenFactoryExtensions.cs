/*
 * Builds a popup screen at a given position and size. It creates a screen with default options and
 * fails with an exception if none comes back. It then marks the screen as an internal modal popup
 * with an empty picture, adds two host-screen flags, writes the rectangle into whichever layout
 * kind the screen uses, and applies the layout last.
 */
using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext;

public static class ScreenFactoryExtensions
{
    public static Screen CreateModalPopup(this IScreenFactory screenFactory, int x, int y, int width, int height)
    {
        Screen screen = screenFactory.CreateScreen(default(CreateScreenOptions));
        if (screen == null)
        {
            throw new NewlookRuntimeException("Could not create screen");
        }

        screen.InternalPopup = true;
        screen.CssClass = "modal";
        screen.Picture = string.Empty;
        screen.HostScreen.AddFlag(2u);
        screen.HostScreen.AddFlag(65536u);

        // Only classic and fixed layouts receive the rectangle. Any other layout keeps its own
        // geometry, though the layout is still applied.
        if (screen.ScreenLayout is ClassicScreenLayout)
        {
            ClassicScreenLayout classicLayout = (ClassicScreenLayout)screen.ScreenLayout;
            classicLayout.PopupLeft = x;
            classicLayout.PopupWidth = width;
            classicLayout.PopupTop = y;
            classicLayout.PopupHeight = height;
        }
        else if (screen.ScreenLayout is IFixedLayout)
        {
            IFixedLayout fixedLayout = (IFixedLayout)screen.ScreenLayout;
            fixedLayout.Left = x;
            fixedLayout.Width = width;
            fixedLayout.Top = y;
            fixedLayout.Height = height;
        }

        screen.ApplyLayout();
        return screen;
    }
}
