/*
 * Property codes for runnables, where the descriptive ones run from 10 through 20 and the script
 * language and code take 30 and 31.
 */
namespace ixrinia.Runtime
{
    /// <summary>
    /// Special property codes for runnables
    /// </summary>
    public enum RunnablePropertyCodes : int
    {
        NAME = 10,
        GROUP = 11,
        ICON = 12,
        SHORTCUTKEY = 13,
        AUTHOR = 14,
        COMMENTS = 15,
        DATECREATED = 16,
        DATEMODIFIED = 17,
        REVISION = 18,
        MODIFIEDBY = 19,
        COMPANY = 20,
        SCRIPTLANG = 30,
        SCRIPTCODE = 31
    }
}
