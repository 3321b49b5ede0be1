/*
 * Names the platform a report item applies to: all, smart client or server, each with a display
 * resource key.
 */
using ixrinia.Resources;

namespace ixrinia.IDE {
    public enum ReportItemPlatform {
        [EnumResourceStringKey("EnumReportItemPlatform_All")]
        All,

        [EnumResourceStringKey("EnumReportItemPlatform_SmartClient")]
        Smartclient,

        [EnumResourceStringKey("EnumReportItemPlatform_Server")]
        Server
    }
}
