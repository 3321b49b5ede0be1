/*
 * Enumerations for responsive mode, responsive state and toolbar size, whose members carry 16, 24
 * and 32.
 */
namespace ixrinia.Utilities.UI
{
    public enum ResponsiveMode
    {
        Unknown=0,
        None,
        Collapse
    }
    public enum ResponsiveState
    {
        FullSize = 0,
        Collapsed
    }
    public enum ToolBarSize
    {
        Small = 16,
        Medium = 24,
        Large = 32
    }
}
