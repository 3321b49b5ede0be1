/*
 * Command kinds as int codes; DBCmdUnspecified is -1 and every other member is positive.
 */
namespace ixrinia.Database
{
    public enum DBCommandTypeConstants
    {
        DBCmdFile = 256,
        DBCmdStoredProc = 4,
        DBCmdTable = 2,
        DBCmdTableDirect = 512,
        DBCmdText = 1,
        DBCmdUnknown = 8,
        DBCmdUnspecified = -1
    }
}
