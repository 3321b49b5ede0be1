/*
 * Bit flags naming log categories, combinable into a ulong mask. Primary names each take their own
 * bit from 1 << 0 up to 1UL << 60, and no member uses bits 25, 29 to 31 or 61 to 63. The other
 * members are aliases equal to a primary, so flag tests treat them as the same category, and
 * Enum.ToString shows only one of the aliased names. All sets every bit except Parser's.
 */
namespace ixrinia.Utilities.Logging;

[Flags]
public enum LogCategory : ulong
{
    None = 0,
    /// <summary>
    /// Shifts of 1 are int shifts, which is fine up to bit 30; members from bit 32 use 1UL because
    /// an int shift count wraps, so 1 &lt;&lt; 32 would give 1 and collide with Error.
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
    /// Error takes bit 0, value 1; ERROR and error share it.
    /// </summary>
    Error = 1 << 0,
    Session = 1 << 2,
    Application = 1 << 3,
    Screen = 1 << 4,
    Subfile = 1 << 5,
    Fields = 1 << 6,
    StatusInformation = 1UL << 32,
    CELL_MODEL = 1UL << 33,
    IBMiConnector = 1UL << 34,
    Title = 1UL << 35,
    SidDump = 1UL << 36,
    Provider = 1UL << 37,
    Internet = 1UL << 38,
    Favorites = 1UL << 39,
    Designer = 1UL << 40,
    XCO = 1UL << 41,
    Window = 1UL << 42,
    UpdateApplication = 1UL << 43,
    UI = 1UL << 44,
    Timer = 1UL << 45,
    System = 1UL << 46,
    Sandbox = 1UL << 47,
    Replication = 1UL << 48,
    Print = 1UL << 49,
    OnlineObjects = 1UL << 50,
    Mailbag = 1UL << 51,
    LookHelp = 1UL << 52,
    IntellXLParser = 1UL << 53,
    IBMi = 1UL << 54,
    FCL = 1UL << 55,
    Email = 1UL << 56,
    DynamicChart = 1UL << 57,
    Development = 1UL << 58,
    ControlActions = 1UL << 59,
    Activity = 1UL << 60,

    //Other names the parts use for the categories above
    Trace = General,
    Debug = General,
    Info = General,
    ERROR = Error,
    error = Error,
    App = Application,
    Client = Application,
    ApplicationContext = Application,
    TransactionPlayer = TransPlayer,
    ScreenLayout = Layout,
    RECOGNITION = Recognition,
    RECOG_INFORMATION = Recognition,
    RecognitionEngine = Recognition,
    RecogEngine = Recognition,
    Classification = Recognition,
    RulesOfRecognition = Rules,
    HostComm = CommsApi,
    Comms = CommsApi,
    Communication = CommsApi,
    Communications = CommsApi,
    CommsData = DataStream,
    DataStreamLogicalLayer = DataStream,
    PF_KeyPresses = Keyboard,
    License = Licensing,
    LicenseManager = Licensing,
    LicenseRemoteHost = Licensing,
    Macros = Macro,
    Tn3270 = Telnet,
    TN5250 = Telnet,
    PrinterStream = PrtDataStream,
    ScsPrinter = PrtDataStream,
    LOG_PRINTING = Print,
    OpenAccessService = OpenAccess,
    Datasource = Database,
    DatabaseDetail = Database,
    DatasheetSubfile = Subfile,
    Dev = Development,

    /// <summary>
    /// Parser is bit 13, value 8192.
    /// </summary>
    NotEnabledByDefault = Parser, //Parser is not enabled by default to avoid performance hit in parsing strings in vp.Trace
    /// <summary>
    /// Clearing bit 13 gives 0xFFFFFFFFFFFFDFFF; the mask also includes bits that no member names,
    /// so it is wider than the OR of the named categories.
    /// </summary>
    All = ulong.MaxValue & ~NotEnabledByDefault,
}
