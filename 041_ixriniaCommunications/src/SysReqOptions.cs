/*
 * Option bits; None is 0 and ShowMailStatus, bit 0x0001, is the only option.
 */
namespace ixrinia.Communications
{
    public enum SysReqOptions : int
    {
        None = 0,
        ShowMailStatus = 0x0001
    }
}
