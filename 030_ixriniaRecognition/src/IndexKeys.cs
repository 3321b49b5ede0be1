/*
 * Distinct integer keys covering 1 to 14; KEY_CHANGE is 14 though listed after KEY_SPRP, so
 * declaration order is not numeric order.
 */
namespace ixrinia.Recognition
{
    public enum IndexKeys : int
    {
        KEY_INFO = 1,
        KEY_SID = 2,
        KEY_SPS = 3,
        KEY_SPRP = 4,
        KEY_CHANGE = 14,
        KEY_MACROS = 5,
        KEY_ACTIONS = 6,
        KEY_FILTERS = 7,
        KEY_BORDERS = 8,
        KEY_SUBMARKERS = 9,
        KEY_CHKVALUES = 10,
        KEY_CONNECTIONS = 11,
        KEY_WEBSERVICES = 12,
        KEY_TRANSACTIONS = 13
    }
}
