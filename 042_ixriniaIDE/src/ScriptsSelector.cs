/*
 * Lists the scripts among the runnable manager's runnables through a filtered view, creates new
 * scripts under a unique name built from "Script", and opens each listed item in a
 * ScriptDetailsViewModel.
 */
using System.Collections.ObjectModel;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// Lists the solution's scripts.
    /// </summary>
    public class ScriptsSelector : RunnablesSelector
    {
        public ScriptsSelector(IDetailsPaneViewModel detailsPane, IDeveloperRuntimeClient debugger, SidRepository repository)
            : base(detailsPane, debugger, repository)
        {
        }

        public override string Name => "Scripts";

        public override string Description => "Use scripts to write logic in VBScript or JScript.";

        public override string Icon => "/ixrinia.IDE.Resources;Component/Graphics/General/Scripts.ico";

        public override ReadOnlyObservableCollection<Runnable> RunnablesCollection
        {
            get
            {
                if (m_FilteredCollection == null)
                {
                    // Built on the first read and kept, so later reads reuse the same filter over
                    // RunnableManager.Runnables.
                    m_FilteredCollection = new FilteredObservableCollection<Runnable>(RunnableManager.Runnables, runnable => runnable.IsScript);
                }
                // Each read returns a new read-only wrapper over the one filtered collection.
                return new ReadOnlyObservableCollection<Runnable>(m_FilteredCollection);
            }
        }

        public override object NewItem()
        {
            return RunnableManager.CreateScript(NextUniqueName("Script"));
        }

        public override DetailsViewModel CreateDetailsViewModel(object item)
        {
            // The data context is cast to Script, so an item that is not a script throws
            // InvalidCastException.
            return new ScriptDetailsViewModel(DetailsPane, Debugger, (Script)GetDataContext(item));
        }

        public override void ShowDetailsView()
        {
            DetailsPane.Add(new RunnableCollectionViewModel(DetailsPane, this, RunnableManager));
        }
    }
}
