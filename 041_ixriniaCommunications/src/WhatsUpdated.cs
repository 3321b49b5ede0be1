/*
 * Values run in sequence, not as flags, so BOTHUPDATED (1) is not PSUPDATED | OIAUPDATED (3).
 */
namespace ixrinia.Communications
{
    public enum WhatsUpdated : int
    {
        NOCHANGE = 0,
        BOTHUPDATED = 1,
        PSUPDATED = 2,
        OIAUPDATED = 3,
        PRTUPDATED = 4
    }
}
