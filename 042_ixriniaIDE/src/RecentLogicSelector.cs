/*
 * Presents the solution's recent macros and scripts as a "Recent" selector list whose items are
 * the solution's runnables MRU collection. Selecting an item builds a macro or script details view
 * model, and each one is handed the runtime client along with the details pane.
 */
using System.Collections;
using System.Windows;

namespace ixrinia.IDE
{
    public class RecentLogicSelector : SelectorBase
    {
        public RecentLogicSelector(IDetailsPaneViewModel detailsPane, IDeveloperSolution solution, IDeveloperRuntimeClient debugger)
            : base(detailsPane)
        {
            Solution = solution;
            Debugger = debugger;
        }

        IDeveloperSolution Solution { get; }

        IDeveloperRuntimeClient Debugger { get; }

        /// <summary>
        /// Read from Solution on every access, so Items always shows the list the solution
        /// currently holds.
        /// </summary>
        internal MRURunnablesList MRUList { get { return Solution.RunnablesMRUList; } }

        public override string Name { get { return "Recent"; } }

        public override string Description { get { return "Recent macros and scripts."; } }

        public override string Icon { get { return "/ixrinia.IDE.Resources;Component/Graphics/General/Macros.ico"; } }

        public override ICollection Items { get { return MRUList.Collection; } }

        public override Visibility NewVisibility { get { return Visibility.Collapsed; } }

        public override DetailsViewModel CreateDetailsViewModel(object item)
        {
            // Dispatch is on the item's own runtime type, checking for a macro first and then a
            // script.
            if (item is Runtime.Macro)
            {
                return new MacroDetailsViewModel(DetailsPane, Debugger, (Runtime.Macro)GetDataContext(item));
            }
            if (item is Runtime.Script)
            {
                return new ScriptDetailsViewModel(DetailsPane, Debugger, (Runtime.Script)GetDataContext(item));
            }
            // Any other item, including null, reaches this throw because neither type test
            // matches.
            throw new System.InvalidOperationException("The item specified does not match the selector.");
        }
    }
}
