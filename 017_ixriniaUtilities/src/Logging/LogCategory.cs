namespace ixrinia.Utilities.Logging;

/// <summary>
/// Each category is a single bit, so filters combine with bitwise OR.
/// </summary>
[Flags]
public enum LogCategory : uint
{
    None = 0,
    /// <summary>
    /// Bit 0 and bit 25 are left unused.
    /// </summary>
    General = 1 << 1,

    //Migrated Log categories
    Recognition = 1 << 7,
    FieldTable = 1 << 8,
    Layout = 1 << 9,
    Keyboard = 1 << 10,
    CommsApi = 1 << 11,
    DataStream = 1 << 12,
    Parser = 1 << 13,
    PrtDataStream = 1 << 14,
    PsUsage = 1 << 15,
    TransPlayer = 1 << 16,
    OpenAccess = 1 << 17,
    Licensing = 1 << 18,
    Database = 1 << 19,
    Runtime = 1 << 20,
    Telnet = 1 << 21,
    Rules = 1 << 22,
    EventQueue = 1 << 23,
    Focus = 1 << 24,
    Compatibility = 1 << 26,
    Macro = 1 << 27,
    Performance = 1 << 28,

    /// <summary>
    /// Parser is left out of All by default because tracing parsed strings costs performance.
    /// </summary>
    NotEnabledByDefault = Parser, //Parser is not enabled by default to avoid performance hit in parsing strings in vp.Trace
    /// <summary>
    /// All sets every bit except the excluded categories, including bits that no category uses.
    /// </summary>
    All = uint.MaxValue & ~NotEnabledByDefault,
}
