/*
 * Lists report severities from Information to Stopped, then None. As declared, None has the
 * highest underlying value, 4, so numeric comparisons place it above Error.
 */
using ixrinia.Resources;

namespace ixrinia.IDE {
    public enum ReportItemSeverity {
        [EnumResourceStringKey("EnumReportItemSeverity_Information")]
        Information,

        [EnumResourceStringKey("EnumReportItemSeverity_Warning")]
        Warning,

        [EnumResourceStringKey("EnumReportItemSeverity_Error")]
        Error,

        [EnumResourceStringKey("EnumReportItemSeverity_Stopped")]
        Stopped,

        [EnumResourceStringKey("EnumReportItemSeverity_None")]
        None
    }
}
