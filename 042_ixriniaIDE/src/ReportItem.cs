using System;

namespace ixrinia.IDE {
    /// <summary>
    /// One finding of the compatibility verifier: the repository item it concerns (a screen record,
    /// runnable, ...; null for the whole solution), the platform it applies to, how severe it is, and
    /// what to tell the user. Parameter narrows it down within the item; Help is a link with more
    /// information, or null.
    /// </summary>
    public class ReportItem {
        public ReportItem(object item, ReportItemPlatform platform, ReportItemSeverity severity, string message) {
            Item = item;
            Platform = platform;
            Severity = severity;
            Message = message;
        }

        public object Item { get; }

        public ReportItemPlatform Platform { get; }

        public ReportItemSeverity Severity { get; }

        public string Message { get; }

        public object Parameter { get; set; }

        public string Help { get; set; }

        public override string ToString() {
            return Severity + ": " + Message;
        }
    }

    /// <summary>
    /// Carries one report item from the verifier to the report view.
    /// </summary>
    public class ReportItemEventArgs : EventArgs {
        public ReportItemEventArgs(ReportItem item) {
            Item = item;
        }

        public ReportItem Item { get; }
    }
}
