/*
 * Presents macros as one kind of runnable. It filters the runnable manager's shared list down to
 * the entries that are not scripts and creates new macros under a unique name. It also opens
 * either a macro's details or the runnable collection in the details pane.
 */
using System.Collections.ObjectModel;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// Lists the solution's macros.
    /// </summary>
    public class MacrosSelector : RunnablesSelector
    {
        public MacrosSelector(IDetailsPaneViewModel detailsPane, IDeveloperRuntimeClient debugger, SidRepository repository)
            : base(detailsPane, debugger, repository)
        {
        }

        public override string Name => "Macros";

        public override string Description => "Use macros to automate the host application one action at a time.";

        public override string Icon => "/ixrinia.IDE.Resources;Component/Graphics/General/Macros.ico";

        public override ReadOnlyObservableCollection<Runnable> RunnablesCollection
        {
            get
            {
                // The filtered collection is built only on the first get and then reused. It keeps
                // the runnables whose IsScript is false.
                if (m_FilteredCollection == null)
                {
                    m_FilteredCollection = new FilteredObservableCollection<Runnable>(RunnableManager.Runnables, runnable => !runnable.IsScript);
                }
                // A new read-only wrapper is returned on every get, always over the same filtered
                // collection.
                return new ReadOnlyObservableCollection<Runnable>(m_FilteredCollection);
            }
        }

        public override object NewItem()
        {
            return RunnableManager.CreateMacro(NextUniqueName("Macro"));
        }

        public override DetailsViewModel CreateDetailsViewModel(object item)
        {
            // The item's data context must be a Macro; anything else makes the cast throw.
            return new MacroDetailsViewModel(DetailsPane, Debugger, (Macro)GetDataContext(item));
        }

        public override void ShowDetailsView()
        {
            DetailsPane.Add(new RunnableCollectionViewModel(DetailsPane, this, RunnableManager));
        }
    }
}
