/*
 * Runs a compatibility check over the solution and collects each reported item into Items for
 * display. Verify empties Items, builds a new CompatibilityVerifier tied to the application's
 * dispatcher, subscribes to its ItemReported event and only then starts it with the two platform
 * flags, so each run fills Items afresh.
 */
using System.Collections.ObjectModel;
using System.Windows;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    /// <summary>
    /// The compatibility report of the solution: Verify runs the CompatibilityVerifier over every
    /// form and lists what it reports (errors, warnings, per platform).
    /// </summary>
    public class CompatibilityReportViewModel : DetailsViewModel
    {
        public CompatibilityReportViewModel(IDetailsPaneViewModel detailsPane, IDeveloperSolution solution)
            : base(detailsPane)
        {
            Solution = solution;
            VerifyCommand = new DelegateCommand(param => Verify());
        }

        public IDeveloperSolution Solution { get; }

        public override string Title => UIStrings.CompatibilityReport;

        public bool VerifySmartClient { get; set; } = true;

        public bool VerifyServer { get; set; } = true;

        public ObservableCollection<ReportItem> Items { get; } = new ObservableCollection<ReportItem>();

        public DelegateCommand VerifyCommand { get; }

        public void Verify()
        {
            // Clearing first means the list holds only the current run's items; without it
            // repeated runs would pile up.
            Items.Clear();
            var verifier = new CompatibilityVerifier(Solution, new ApplicationDispatcher(Application.Current.Dispatcher));
            // The handler must be attached before verifier.Verify is called, or items reported
            // early in the run would never reach Items.
            verifier.ItemReported += (sender, args) => Items.Add(args.Item);
            verifier.Verify(VerifySmartClient, VerifyServer);
        }
    }
}
