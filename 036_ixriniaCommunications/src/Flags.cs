/*
 * Status bit flags; ErrorsOffMask 56 is 32+16+8, so it covers ReadModReq and ReadModAltReq.
 */
namespace ixrinia.Communications
{
    public enum Flags
    {
        DataStreamError = 128,
        AttnKey = 64,
        ReadModReq = 16,
        ReadModAltReq = 8,
        SysReqKey = 4,
        TestReqKey = 2,
        HelpInError = 1,
        ErrorsOffMask = 56
    }
}
