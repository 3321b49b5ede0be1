/*
 * Ordered severities from Trace 0 to Critical 5, with None at int.MaxValue so that it sorts above
 * every level; the trailing names are aliases.
 */
namespace ixrinia.Utilities.Logging;

public enum LogLevel
{
    Trace = 0,
    Debug = 1,
    Information = 2,
    Warning = 3,
    Error = 4,
    Critical = 5,
    None = int.MaxValue,

    //aliases
    Info = Information,
    Verbose = Trace,
    Warn = Warning,
    Fatal = Critical,
}
