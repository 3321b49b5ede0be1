/*
 * Selects the OS400 or the Unix style for FTP listings.
 */
namespace ixrinia.Communications
{
    public enum FtpListType
    {
        OS400 = 0,

        Unix = 1
    }
}
