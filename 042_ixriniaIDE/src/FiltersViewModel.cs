/*
 * Shows a set of filter rules as a list of view models. The list can be narrowed by a trimmed
 * search text, selected one filter at a time, and saved. The constructor passes the rules' filter
 * list and a wrapping factory to the base collection. Setting the search text refreshes the base's
 * filtered view, which applies the predicate to each filter. Saving persists the rules before the
 * collection is marked unchanged.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
	public class FiltersViewModel : DbItemCollectionViewModel<Filter, FilterViewModel>
	{
		private FilterRules FilterRules { get; }

		public ReadOnlyCollection<FilterViewModel> Filters => ViewModels;

		public ObservableCollection<FilterViewModel> SelectedFilters => SelectedViewModels;

		private string m_FilterString;

		public FiltersViewModel(IDetailsPaneViewModel detailsPane, FilterRules filterRules) :
			base(detailsPane, filterRules, filterRules.Filters, item => new FilterViewModel(item), null)
		{
			FilterRules = filterRules;
		}

		public void Select(Filter filter)
		{
			var newItem = Filters.FirstOrDefault(x => x.Filter == filter);

			if (newItem != null)
			{
				// Clearing before adding leaves exactly one selected filter; if no view model
				// wraps the filter, the current selection stays as it was.
				SelectedFilters.Clear();
				SelectedFilters.Add(newItem);
			}
		}

		public string FilterString
		{
			get { return m_FilterString; }
			set
			{
				// Trimming means "  abc " and "abc" count as the same value and cause no refresh,
				// while null stays null.
				var newvalue = value?.Trim();
				if (newvalue != m_FilterString)
				{
					m_FilterString = newvalue;
					FilteredModels.Refresh();
					OnPropertyChanged(nameof(Filters));
					OnPropertyChanged(nameof(FilterString));
					OnPropertyChanged(nameof(IsAllFiltersShown));
				}
			}
		}

		public bool IsAllFiltersShown => string.IsNullOrEmpty(FilterString);

		protected override void InternalSave()
		{
			FilterRules.Save();
			ChangeState = EnumChanged.HasNotChanged;
			base.InternalSave();
		}

		protected override Filter CreateNew() => new Filter();

		protected override bool FilterModelPredicate(Filter filter)
		{
			if (filter.IsDeleted)
			{
				return false;
			}

			if (string.IsNullOrEmpty(FilterString))
			{
				return true;
			}

			// A filter with a blank search string matches every search text, so it stays visible
			// unless it is deleted.
			if (string.IsNullOrWhiteSpace(filter.SearchString))
			{
				return true;
			}

			// This is a case-insensitive substring match, so the text "ab" matches the search
			// string "xABy".
			if (filter.SearchString.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return true;
			}

			if (!string.IsNullOrEmpty(filter.ReplaceString) &&
				filter.ReplaceString.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return true;
			}

			return false;
		}

		public override string Title => UIStrings.Filters;
	}
}
