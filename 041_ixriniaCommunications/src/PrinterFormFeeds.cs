/*
 * Form-feed modes numbered 0 to 2, with Continuous as the default value.
 */
namespace ixrinia.Communications
{
    public enum PrinterFormFeeds : int
    {
        Continuous = 0,
        Uncut = 1,
        Autocut = 2
    }
}
