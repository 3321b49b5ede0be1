namespace ixrinia.Utilities;

//Value can be sed to get RGB equivalents by looking up index in Win32Pinvoke.GetSysColor().
public enum SystemColors
{
    /// <summary>
    /// Values are implicit and sequential, so inserting or reordering entries shifts every later
    /// index that GetSysColor looks up.
    /// </summary>
    Scrollbars = 0,
    Desktop,
    ActiveTitleBar,
    InactiveTitleBar,
    MenuBar,
    WindowBackground,
    WindowFrame,
    MenuText,
    WindowText,
    ActiveTitleBarText,
    ActiveBorder,
    InactiveBorder,
    ApplicationWorkspace,
    Highlight,
    HighlightText,
    ButtonFace,
    ButtonShadow,
    DisabledText,
    ButtonText,
    InactiveTitleBarText,
    ButtonLightShadow,
    ButtonDarkShadow,
    ButtonNotAsLightShadow,
    ToolTipText,
    /// <summary>
    /// Entries must stay in index order to match the system color indexes.
    /// </summary>
    ToolTip,
    Window = WindowBackground
}
