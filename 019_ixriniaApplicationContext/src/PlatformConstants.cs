namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The operating systems System.OSPlatform reports; the values are the script constants
    /// OSWin31 ... OSWin2003 (SystemEnvironment.OSPlatform gives them).
    /// </summary>
    public enum PlatformConstants
    {
        OSWin31 = 0,
        OSWin95 = 1,
        OSWinNT = 2,
        OSUnknown = 3,
        OSWin98 = 4,
        OSWinMe = 5,
        OSWin2000 = 6,
        OSWinXP = 7,
        OSWin2003 = 8
    }

    /// <summary>
    /// Marks a form object that builds its fields from a host screen (<see cref="Screen"/>).
    /// </summary>
    public interface IScreenBuilder
    {
    }
}
