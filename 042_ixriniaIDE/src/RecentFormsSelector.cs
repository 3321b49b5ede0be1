/*
 * Presents the solution's recent forms as a "Recent" selector list. Items come straight from the
 * solution's forms MRU list. Each item is turned into an ApplicationContext.Screen using the
 * solution's screen factory and the repository's screen records, and that screen backs the form
 * details view model.
 */
using ixrinia.Repository;

using System.Collections;
using System.Windows;

namespace ixrinia.IDE
{
    public class RecentFormsSelector : SelectorBase
    {
        public RecentFormsSelector(IDeveloperSolution solution, IDetailsPaneViewModel detailsPane, SidRepository repository)
            : base(detailsPane)
        {
            this.Solution = solution;
            this.Repository = repository;
        }

        IDeveloperSolution Solution { get; }

        SidRepository Repository { get; }

        /// <summary>
        /// Read from Solution on every access, so Items reflects whichever list the solution holds
        /// at that moment.
        /// </summary>
        internal MRUScreenRecordsList MRUList { get { return Solution.FormsMRUList; } }

        public override string Name { get { return "Recent"; } }

        public override string Description { get { return "Recent host, added and master forms."; } }

        public override string Icon { get { return "/ixrinia.IDE.Resources;Component/Graphics/Rules/HostForms.ico"; } }

        /// <summary>
        /// Recent entries cannot be created from here, so the New control is collapsed.
        /// </summary>
        public override Visibility NewVisibility { get { return Visibility.Collapsed; } }

        public override ICollection Items { get { return MRUList.Collection; } }

        public override object GetDataContext(object item)
        {
            return FormsSelector.ConvertObjectToScreen(Solution.ScreenFactory, Repository.ScreenRecords, item);
        }

        public override DetailsViewModel CreateDetailsViewModel(object item)
        {
            // The cast expects the converter to return an ApplicationContext.Screen; any other
            // type throws InvalidCastException.
            return new FormDetailsViewModel(DetailsPane, Solution, (ApplicationContext.Screen)GetDataContext(item));
        }
    }
}
