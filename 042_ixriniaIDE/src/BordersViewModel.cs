/*
 * Lists the borders held by a BorderRules object as BorderViewModel items, creates new blank
 * borders, and lets code select a single border by its model.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    public class BordersViewModel : DbItemCollectionViewModel<Border, BorderViewModel>
    {
        public BordersViewModel(IDetailsPaneViewModel viewModel, BorderRules borderRules) :
            base(viewModel, borderRules, borderRules.Borders, item => new BorderViewModel(item))
        {
        }

        public override string Title
        {
            get { return UIStrings.Borders; }
        }

        public ReadOnlyCollection<BorderViewModel> Borders
        {
            get { return ViewModels; }
        }

        public ObservableCollection<BorderViewModel> SelectedBorders
        {
            get { return SelectedViewModels; }
        }

        protected override Border CreateNew()
        {
            return new Border();
        }

        /// <summary>
        /// Looks up the view model whose Border equals the given one. If one is found it becomes
        /// the only selection; otherwise the current selection stays as it is.
        /// </summary>
        public void Select(Border border)
        {
            BorderViewModel borderViewModel = Borders.FirstOrDefault(x => x.Border == border);
            if (borderViewModel != null)
            {
                SelectedBorders.Clear();
                SelectedBorders.Add(borderViewModel);
            }
        }
    }
}
