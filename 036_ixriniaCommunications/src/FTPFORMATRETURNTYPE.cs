/*
 * Selects the OS400 or the Unix format for FTP return data.
 */
namespace ixrinia.Communications
{
    public enum FtpFormatReturnType
    {
        OS400 = 0,

        Unix = 1
    }
}
