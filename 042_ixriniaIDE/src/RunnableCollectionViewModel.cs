/*
 * View model for one category of runnables, macros or scripts, chosen by the selector. The base
 * DbItemCollectionViewModel wraps each IDbRunnable in a RunnableViewModel and keeps only the
 * models whose IsScript flag matches whether the selector is a ScriptsSelector. The selector
 * supplies new items, unique names and the details view models that Open, New and Duplicate put
 * into the details pane, while RunnableManager duplicates and deletes. FilterString narrows
 * FilteredModels on top of the base filter, and Closing first asks the pane to close the changed
 * editors of changed runnables.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ixrinia.Controls;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Resources;
using ixrinia.RuntimeClient;
using ixrinia.Repository.Interfaces;

namespace ixrinia.IDE
{
    public class RunnableCollectionViewModel : DbItemCollectionViewModel<IDbRunnable, RunnableViewModel>
    {
        public static readonly RoutedCommand OpenCommand = new RoutedCommand();

        public RunnablesSelector Selector { get; private set; }
        public RunnableManager RunnableManager { get; private set; }

        private string m_FilterString;
        public string FilterString
        {
            get { return m_FilterString; }
            set
            {
                // Trimming means surrounding spaces never change the filter; for example, setting
                // "abc " after "abc" does nothing. A null value stays null, and the refresh and
                // notification happen only on a real change.
                var filter = value == null ? value : value.Trim();
                if (filter != m_FilterString)
                {
                    m_FilterString = filter;
                    FilteredModels.Refresh();
                    OnPropertyChanged("FilterString");
                }
            }
        }

        public string Icon
        {
            get { return Selector.Icon; }
        }

        public override string Title
        {
            get { return Selector.Name; }
        }

        public string Description
        {
            get { return Selector.Description; }
        }

        /// <summary>
        /// The last base argument picks the models for this collection: GetType compares exact
        /// types, so only a selector whose type is exactly ScriptsSelector shows scripts, and any
        /// other selector shows non-scripts.
        /// </summary>
        public RunnableCollectionViewModel(IDetailsPaneViewModel detailsPane, RunnablesSelector selector, RunnableManager runnableManager)
            : base(
                detailsPane, 
                runnableManager, 
                (model) => new RunnableViewModel(detailsPane, runnableManager, model),
                (model) => model.IsScript == (selector.GetType() == typeof(ScriptsSelector)))
        {
            Selector = selector;
            RunnableManager = runnableManager;

            // Open is enabled only while at least one item is selected.
            CommandSink.RegisterCommand(ApplicationCommands.Open, param => CanOpen, param => Open());
        }

        public bool CanOpen
        {
            get { return SelectedViewModels.Count > 0; }
        }

        public void Open()
        {
            foreach (var viewModel in SelectedViewModels)
            {
                var detailsViewModel = Selector.CreateDetailsViewModel(viewModel.RepositoryItem);
                // The list item's changed flag is copied to the new editor, so unsaved state is
                // shown there too.
                detailsViewModel.ChangeState = viewModel.HasChanged ? EnumChanged.HasChanged : EnumChanged.HasNotChanged;
                DetailsPane.Add(detailsViewModel);
            }
        }

        /// <summary>
        /// A new runnable is made by the selector (a macro or a script).
        /// </summary>
        protected override IDbRunnable CreateNew()
        {
            return Selector.NewItem() as IDbRunnable;
        }

        protected override void New()
        {
            // New does not use CreateNew: it casts the selector's new item to Runnable and opens
            // an editor for it in the details pane straight away.
            var runnable = Selector.NewItem() as Runnable;
            DetailsPane.Add(Selector.CreateDetailsViewModel(runnable));
        }

        protected override void Duplicate()
        {
            foreach (var viewModel in SelectedViewModels)
            {
                // Each copy gets a name that the selector derives from its source's name, and the
                // copy is then opened in the pane.
                var newName = Selector.NextUniqueName(viewModel.Name);
                var runnable = RunnableManager.Duplicate(newName, viewModel.Runnable);
                DetailsPane.Add(Selector.CreateDetailsViewModel(runnable));
            }
        }

        protected override void Delete(RunnableViewModel viewModel)
        {
            RunnableManager.ForceDelete(viewModel.RepositoryItem);
        }

        public override bool Closing()
        {
            // Editors are only checked when this collection reports changes.
            if (ChangeState == EnumChanged.HasChanged)
            {
                try
                {
                    // find all of the modified models
                    var modifiedModels = ViewModels.Where(viewModel => viewModel.HasChanged)
                                                   .Select(viewModel => new { viewModelRunnable = viewModel.Runnable, detailsViewModels = DetailsPane.Items })
                                                   .SelectMany(a => a.detailsViewModels, (a, detailsView) => new { a.viewModelRunnable, detailsView })
                                                   .Where(a => a.detailsView.ChangeState == EnumChanged.HasChanged && a.detailsView.Match(a.viewModelRunnable))
                                                   .Select(a => a.detailsView)
                                                   .ToArray();

                    // Editors are closed one at a time from a fixed array; the first one that
                    // refuses cancels the whole close and leaves the rest open.
                    foreach (var detailsViewModel in modifiedModels.ToArray())
                    {
                        if (!DetailsPane.Close(detailsViewModel))
                            return false;
                    }
                }
                finally
                {
                    // Runs on success, refusal or exception, so this collection is brought back
                    // into view in every case.
                    DetailsPane.BringIntoView(this);
                }
            }

            return base.Closing();
        }

        protected override bool IsModified(IDbRunnable model)
        {
            // A deleted model counts as modified as well as a changed one.
            return model.IsChanged || model.IsDeleted;
        }

        public override bool Match(object item)
        {
            if (item is RunnableCollectionViewModel)
            {
                var runnableCollection = item as RunnableCollectionViewModel;
                // Two collection view models match when their selectors are equal; any other item
                // falls back to the base comparison.
                return Selector.Equals(runnableCollection.Selector);
            }
            return base.Match(item);
        }

        protected override bool FilterModelPredicate(IDbRunnable runnable)
        {
            // The base filter applies first, and an empty filter then accepts everything it
            // accepts. Otherwise the filter is a case-insensitive substring match on name, author
            // or company; for example, "mac" matches the name "MyMacro".
            if (!base.FilterModelPredicate(runnable))
                return false;

            if (string.IsNullOrEmpty(FilterString))
                return true;

            var name = runnable.Name;
            if (!string.IsNullOrEmpty(name) && name.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (!string.IsNullOrEmpty(runnable.Author) && runnable.Author.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (!string.IsNullOrEmpty(runnable.Company) && runnable.Company.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }

        public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
        {
            // Weak events raised by this collection's own ViewModels are reported as handled with
            // no further action, so they never reach the base handler.
            if (sender == ViewModels)
                return true;

            return base.ReceiveWeakEvent(managerType, sender, args);
        }
    }
}
