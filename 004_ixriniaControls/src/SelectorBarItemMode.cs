namespace ixrinia.Controls
{
    /// <summary>
    /// How a SelectorBarItem reacts to a click: a plain button, a button with a separate arrow
    /// part that opens its popup (SplitButton), or an arrow only.
    /// </summary>
    public enum SelectorBarItemMode
    {
        Button,
        SplitButton,
        Arrow
    }
}
