/*
 * Connects a property collection to a WPF grid. SetInstance builds a collection for one object,
 * several objects or none. The PropertyCollection setter moves the event subscriptions to the new
 * collection and disposes the old one. RefreshItemsSource then points the single items source at
 * either the flat property list or the category list, depending on the sort mode.
 * RefreshPropertyList applies the filter and sort to that source's default view. The constructor
 * registers routed commands that pair each Can check with its Do action, and value changes are
 * passed on and then committed to the optional undo manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using ixrinia.Utilities;

namespace ixrinia.Designer
{
	/// <summary />
	public class PropertyGridViewModel : ViewModelBase
	{
		/// <summary />
		public bool AllowLinkedProperties
		{
			get;
			set;
		}

		/// <summary>
		/// Whether to use "Cancel" instead of "Default" as the button text for property editors
		/// </summary>
		public bool IsInEditMode
		{
			get;
			set;
		}

		/// <summary>
		/// While this is true, OnCategoryExpanded returns early. Setting it back to false runs one
		/// RefreshPropertyList, which catches up on any expansions that were skipped in the
		/// meantime.
		/// </summary>
		bool m_IgnoreCategoryExpansions;

		/// <summary>
		/// Used to control if expansion of category should invalidate the view
		/// </summary>
		public bool IgnoreCategoryExpansions
		{
			get
			{
				return m_IgnoreCategoryExpansions;
			}
			set
			{
				if (value != m_IgnoreCategoryExpansions)
				{
					m_IgnoreCategoryExpansions = value;
					if (!value)
					{
						RefreshPropertyList();
					}
				}
			}
		}

		bool m_ShowLinkedPropertyPopup;
		/// <summary>
		/// Guards against re-entry: if an Opening or Closed handler sets ShowLinkedPropertyPopup
		/// again, that nested set returns without doing anything.
		/// </summary>
		bool m_ChangingShowLinkedPropertyPopup;

		/// <summary />
		public event EventHandler CategoryExpanded;

		/// <summary />
		public event LinkedPropertyEventHandler LinkedPropertyOpening;

		/// <summary />
		public event LinkedPropertyEventHandler LinkedPropertyClosed;

		/// <summary />
		public event LinkedPropertyEventHandler LinkedPropertyRemoved;

		/// <summary />
		public event EventHandler PropertiesRefreshed;

		/// <summary />
		public event EventHandler<ValueChangedEventArgs> ValueChanged;

		/// <summary />
		public event EventHandler<ValidateEventArgs> Validate;

		/// <summary/>
		IUndoManager UndoManager { get; }

		/// <summary />
		public class LinkedPropertyEventArgs : EventArgs
		{
			/// <summary />
			public PropertyItem Item
			{
				get;
			}

			/// <summary />
			public LinkedPropertyEventArgs(PropertyItem item)
			{
				Item = item;
			}
		}

		/// <summary />
		public delegate void LinkedPropertyEventHandler(object sender, LinkedPropertyEventArgs e);

		/// <summary />
		public PropertyGridViewModel(IUndoManager undoManager = null)
		{
			// The undo manager may be null, and every use of it below is null-conditional.
			UndoManager = undoManager;

			RegisterCommands();

			SupportsDefaultAll = true;
		}

		/// <summary />
		DesignerSettings DesignerSettings
		{
			get
			{
				return DesignerSettings.Current;
			}
		}

		/// <summary />
		public bool ShowLinkedPropertyPopup
		{
			get
			{
				return m_ShowLinkedPropertyPopup;
			}

			set
			{
				// With no selected property, every set is ignored. That includes the false set
				// from DoUnlinkProperty, so the popup cannot open without a target.
				if (SelectedProperty is null || m_ChangingShowLinkedPropertyPopup)
				{
					return;
				}

				if (value != m_ShowLinkedPropertyPopup)
				{
					m_ChangingShowLinkedPropertyPopup = true;

					if (value)
					{
						// The event is raised before the field changes, so handlers still read the
						// old popup state.
						LinkedPropertyOpening?.Invoke(this, new LinkedPropertyEventArgs(SelectedProperty));
					}
					else
					{
						LinkedPropertyClosed?.Invoke(this, new LinkedPropertyEventArgs(SelectedProperty));
					}

					m_ShowLinkedPropertyPopup = value;
					OnPropertyChanged(nameof(ShowLinkedPropertyPopup));

					// Notify that the visibility of Link buttons might have been changed.
					CommandManager.InvalidateRequerySuggested();

					m_ChangingShowLinkedPropertyPopup = false;
				}
			}
		}

		object m_Instance;
		/// <summary />
		public object Instance
		{
			get
			{
				return m_Instance;
			}

			// The setter is private, so Instance changes only through SetInstance.
			private set
			{
				if (value != m_Instance)
				{
					m_Instance = value;
					OnPropertyChanged(nameof(Instance));
				}
			}
		}

		/// <summary />
		public bool IsSortAlphabetical
		{
			get
			{
				return DesignerSettings.PropertyGridSettings.IsSortAlphabetical;
			}

			set
			{
				if (value != IsSortAlphabetical)
				{
					// The sort mode lives in the shared designer settings and is saved at once.
					// Both notifications are raised because IsSortCategorized is derived from this
					// value. RefreshItemsSource then switches between the flat list and the
					// categories.
					DesignerSettings.PropertyGridSettings.IsSortAlphabetical = value;
					DesignerSettings.Save();
					OnPropertyChanged(nameof(IsSortAlphabetical));
					OnPropertyChanged(nameof(IsSortCategorized));
					RefreshItemsSource();
				}
			}
		}

		/// <summary />
		public bool IsSortCategorized
		{
			get
			{
				return !IsSortAlphabetical;
			}

			set
			{
				IsSortAlphabetical = !value;
			}
		}

		bool m_IsShowEvents;
		/// <summary />
		public bool IsShowEvents
		{
			get
			{
				return m_IsShowEvents;
			}

			set
			{
				if (value != m_IsShowEvents)
				{
					m_IsShowEvents = value;
					OnPropertyChanged(nameof(IsShowEvents));
					OnPropertyChanged(nameof(IsShowProperties));
					RefreshPropertyList();
				}
			}
		}

		/// <summary />
		public bool IsShowProperties
		{
			get
			{
				return !m_IsShowEvents;
			}

			set
			{
				IsShowEvents = !value;
			}
		}

		/// <summary />
		public bool SupportsDefaultAll {
			get;
			set;
		}

		/// <summary />
		public string LastSelectedPropertyName {
			get;
			set;
		}

		PropertyCollection m_PropertyCollection;
		/// <summary />
		public PropertyCollection PropertyCollection
		{
			get
			{
				return m_PropertyCollection;
			}

			private set
			{
				// The old collection is unsubscribed and disposed first so that its events stop
				// reaching this model. SetInstance always passes a newly built collection, so the
				// branch runs on every call.
				if (value != m_PropertyCollection)
				{
					if (m_PropertyCollection is not null)
					{
						m_PropertyCollection.CategoryExpanded -= OnCategoryExpanded;
						m_PropertyCollection.PropertiesRefreshed -= OnPropertiesRefreshed;
						m_PropertyCollection.ValueChanged -= OnValueChanged;
						m_PropertyCollection.Validate -= OnValidate;
						m_PropertyCollection.Dispose();
					}

					m_PropertyCollection = value;
					m_PropertyCollection.CategoryExpanded += OnCategoryExpanded;
					m_PropertyCollection.PropertiesRefreshed += OnPropertiesRefreshed;
					m_PropertyCollection.ValueChanged += OnValueChanged;
					m_PropertyCollection.Validate += OnValidate;
					// The items source is rebuilt before the PropertyCollection notification, so
					// listeners already see the new items.
					RefreshItemsSource();
					OnPropertyChanged(nameof(PropertyCollection));
				}
			}
		}

		/// <summary>
		/// The same wrapper object is kept for the whole lifetime and only its SourceCollection is
		/// swapped. As a result, ItemsSource and its default collection view keep one identity
		/// across instance and sort changes.
		/// </summary>
		readonly RedirectedReadonlyObservableCollection<PropertyBase> m_RedirectedItemsSource = new RedirectedReadonlyObservableCollection<PropertyBase>();
		/// <summary />
		public IEnumerable<PropertyBase> ItemsSource
		{
			get
			{
				return m_RedirectedItemsSource;
			}
		}

		string m_SearchText;
		/// <summary />
		public string SearchText
		{
			get
			{
				return m_SearchText;
			}

			set
			{
				if (value != m_SearchText)
				{
					m_SearchText = value;
					OnPropertyChanged(nameof(SearchText));
					RefreshPropertyList();
				}
			}
		}

		PropertyCategory m_SelectedCategory;
		/// <summary />
		public PropertyCategory SelectedCategory
		{
			get
			{
				return m_SelectedCategory;
			}

			set
			{
				if (value != m_SelectedCategory)
				{
					m_SelectedCategory = value;
					OnPropertyChanged(nameof(SelectedCategory));
				}
			}
		}

		PropertyBase m_SelectedItem;
		/// <summary />
		public PropertyBase SelectedItem
		{
			get
			{
				return m_SelectedItem;
			}

			set
			{
				if (value != m_SelectedItem)
				{
					m_SelectedItem = value;
					OnPropertyChanged(nameof(SelectedItem));
				}
			}
		}

		PropertyItem m_SelectedProperty;
		/// <summary />
		public PropertyItem SelectedProperty
		{
			get
			{
				return m_SelectedProperty;
			}

			set
			{
				if (value != m_SelectedProperty)
				{
					m_SelectedProperty = value;
					OnPropertyChanged(nameof(SelectedProperty));

					// Clearing the selection to null leaves SelectedItem and
					// LastSelectedPropertyName unchanged.
					if (value is not null)
					{
						SelectedItem = value;
						LastSelectedPropertyName = value.Name;
					}

					// Notify that the availability of Default commands might have been changed.
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		/// <summary />
		public bool SortCategories
		{
			get;
			// When this is false in categorized mode, RefreshPropertyList removes the custom sort,
			// so categories appear in source order.
			set;
		} = true;

		/// <summary />
		public static RoutedUICommand SortCategorized = new RoutedUICommand("Categorized", nameof(SortCategorized), typeof(PropertyGridViewModel));
		/// <summary />
		public static RoutedUICommand SortAlphabetical = new RoutedUICommand("Alphabetical", nameof(SortAlphabetical), typeof(PropertyGridViewModel));
		/// <summary />
		public static RoutedUICommand ShowProperties = new RoutedUICommand("Properties", nameof(ShowProperties), typeof(PropertyGridViewModel));
		/// <summary />
		public static RoutedUICommand ShowEvents = new RoutedUICommand("Events", nameof(ShowEvents), typeof(PropertyGridViewModel));
		/// <summary />
		public static RoutedUICommand DefaultValue = new RoutedUICommand("Default", nameof(DefaultValue), typeof(PropertyGridViewModel));
		/// <summary />
		public static RoutedUICommand DefaultAll = new RoutedUICommand("Default All", nameof(DefaultAll), typeof(PropertyGridViewModel));
		/// <summary />
		public static RoutedUICommand LinkProperty = new RoutedUICommand("Link Property", nameof(LinkProperty), typeof(PropertyGridViewModel));
		/// <summary />
		public static RoutedUICommand LinkSelectedProperty = new RoutedUICommand("Link Property", nameof(LinkSelectedProperty), typeof(PropertyGridViewModel));
		/// <summary />
		public static RoutedUICommand UnlinkProperty = new RoutedUICommand("Remove Property Link", nameof(UnlinkProperty), typeof(PropertyGridViewModel));
		/// <summary />
		public static RoutedUICommand ClearSearch = new RoutedUICommand("Clear", nameof(ClearSearch), typeof(PropertyGridViewModel));

		/// <summary />
		public bool CanSortAlphabetical
		{
			get
			{
				return Instance is not null;
			}
		}

		/// <summary />
		void DoSortAlphabetical()
		{
			IsSortAlphabetical = true;
		}

		/// <summary />
		public bool CanSortCategorized
		{
			get
			{
				return Instance is not null;
			}
		}

		/// <summary />
		void DoSortCategorized()
		{
			IsSortAlphabetical = false;
		}

		/// <summary />
		public bool CanShowProperties
		{
			get
			{
				return Instance is not null;
			}
		}

		/// <summary />
		void DoShowProperties()
		{
			IsShowEvents = false;
		}

		/// <summary />
		public bool CanShowEvents
		{
			get
			{
				return Instance is not null;
			}
		}

		/// <summary />
		void DoShowEvents()
		{
			IsShowEvents = true;
		}

		/// <summary />
		public bool CanDefaultValue
		{
			get
			{
				// The checks run in this order. No selection or a read-only property disables
				// Default. A linked property enables it even when it cannot be reset, because
				// defaulting also removes the link. Otherwise the property's own CanResetValue
				// decides.
				if (SelectedProperty is null)
				{
					return false;
				}
				if (!SelectedProperty.IsWritable)
				{
					return false;
				}
				if (CanUnlinkProperty)
				{
					return true;
				}
				return SelectedProperty.CanResetValue;
			}
		}

		/// <summary />
		void DoDefaultValue()
		{
			// If the item being defaulted is a linked property then removed the link first.
			DoUnlinkProperty(SelectedProperty);

			using (UndoManager?.CreateTransaction("Defaulted selected property"))
			{
				// The unlink above runs for any selected property, so LinkedPropertyRemoved fires
				// even when the property had no link. The reset is wrapped in an undo transaction
				// when a manager exists; a null manager makes the using block a no-op.
				SelectedProperty.ResetValue();
			}
		}

		/// <summary />
		public bool CanDefaultAll
		{
			get
			{
				if (!SupportsDefaultAll)
				{
					return false;
				}
				return Instance is not null;
			}
		}

		/// <summary />
		void DoDefaultAll()
		{
			// All resets share one transaction. ToList takes a snapshot first, so the loop does
			// not enumerate the live collection while the resets run.
			using (UndoManager?.CreateTransaction("Defaulted all properties"))
			{
				// If there were any linked items then remove the links first.
				foreach (var item in PropertyCollection.Properties.ToList())
				{
					DoUnlinkProperty(item);
					item.ResetValue();
				}
			}
		}

		/// <summary />
		public bool CanLinkProperty(PropertyItem property)
		{
			if (property is null)
			{
				return false;
			}

			if (!AllowLinkedProperties)
			{
				return false;
			}

			// Linking needs a non-null property, grid-wide permission and the property's own
			// IsLinkable flag.
			return property.IsLinkable;
		}

		/// <summary />
		void DoLinkProperty(PropertyItem property)
		{
			SelectedProperty = property;
			// Selects the target and then toggles the popup, so invoking the command twice on the
			// same property opens the popup and then closes it.
			ShowLinkedPropertyPopup = !ShowLinkedPropertyPopup;
		}

		/// <summary />
		public Visibility LinkPropertyVisibility
		{
			get
			{
				if (!AllowLinkedProperties)
				{
					return Visibility.Collapsed;
				}

				return Visibility.Visible;
			}
		}

		/// <summary />
		public bool CanUnlinkProperty
		{
			get
			{
				return SelectedProperty?.LinkedProperty is not null;
			}
		}

		/// <summary />
		void DoUnlinkProperty(PropertyItem item)
		{
			// Closing the popup raises LinkedPropertyClosed if it was open, and that happens
			// before LinkedPropertyRemoved.
			ShowLinkedPropertyPopup = false;
			LinkedPropertyRemoved?.Invoke(this, new LinkedPropertyEventArgs(item));
		}

		/// <summary />
		public bool CanClearSearch
		{
			get
			{
				return !string.IsNullOrEmpty(SearchText);
			}
		}

		/// <summary />
		void DoClearSearch()
		{
			SearchText = string.Empty;
		}

		/// <summary />
		public void SetInstances(IEnumerable instance)
		{
			SetInstance(instance, new PropertyCollection(instance, true));
		}

		/// <summary />
		public void SetInstance(object instance)
		{
			if (instance is null)
			{
				// A null instance still gets an empty collection, so PropertyCollection is not
				// null after any SetInstance call. The Can checks that test Instance then disable
				// their commands.
				SetInstance(null, new PropertyCollection());
			}
			else
			{
				SetInstance(instance, new PropertyCollection(instance));
			}
		}

		void SetInstance(object instance, PropertyCollection propertyCollection)
		{
			// Instance is assigned first so that it already holds the new object when the
			// PropertyCollection setter refreshes the view.
			Instance = instance;
			PropertyCollection = propertyCollection;
		}

		/// <summary />
		void OnCategoryExpanded(object sender, CategoryExpandedArgs args)
		{
			if (IgnoreCategoryExpansions)
			{
				return;
			}

			// The filter only looks at advanced expansion, so only that change needs a refilter.
			// Plain expand or collapse is passed on without one.
			if (args.IsAdvancedModified)
			{
				RefreshPropertyList();
			}

			CategoryExpanded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary />
		void OnPropertiesRefreshed(object sender, PropertiesRefreshedArgs args)
		{
			PropertiesRefreshed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary />
		void OnValueChanged(object sender, ValueChangedEventArgs args)
		{
			ValueChanged?.Invoke(this, args);
			// The commit runs after the ValueChanged handlers have finished.
			UndoManager?.Commit("Property Change");
		}

		/// <summary />
		void OnValidate(object sender, ValidateEventArgs args)
		{
			Validate?.Invoke(this, args);
		}

		/// <summary />
		void RegisterCommands()
		{
			CommandSink.RegisterCommand(SortCategorized, param =>
			{
				return CanSortCategorized;
			}, param =>
			{
				DoSortCategorized();
			});

			CommandSink.RegisterCommand(SortAlphabetical, param =>
			{
				return CanSortAlphabetical;
			}, param =>
			{
				DoSortAlphabetical();
			});

			CommandSink.RegisterCommand(ShowProperties, param =>
			{
				return CanShowProperties;
			}, param =>
			{
				DoShowProperties();
			});

			CommandSink.RegisterCommand(ShowEvents, param =>
			{
				return CanShowEvents;
			}, param =>
			{
				DoShowEvents();
			});

			CommandSink.RegisterCommand(DefaultValue, param =>
			{
				return CanDefaultValue;
			}, param =>
			{
				DoDefaultValue();
			});

			CommandSink.RegisterCommand(DefaultAll, param =>
			{
				return CanDefaultAll;
			}, param =>
			{
				DoDefaultAll();
			});

			CommandSink.RegisterCommand(ClearSearch, param =>
			{
				return CanClearSearch;
			}, param =>
			{
				DoClearSearch();
			});

			CommandSink.RegisterCommand(LinkProperty, param =>
			{
				// An explicit command parameter must be a PropertyItem. Without one, the command
				// acts on the selected property.
				return CanLinkProperty(param != null ? (PropertyItem)param : SelectedProperty);
			}, param =>
			{
				DoLinkProperty(param != null ? (PropertyItem)param : SelectedProperty);
			});

			CommandSink.RegisterCommand(UnlinkProperty, param =>
			{
				return CanUnlinkProperty;
			}, param =>
			{
				DoUnlinkProperty(SelectedProperty);
			});
		}

		/// <summary />
		bool ShouldShowProperty(PropertyItem item)
		{
			// Decides visibility in two steps. Any non-empty search text that the name does not
			// contain, ignoring case, hides the item. In categorized mode, an advanced item in a
			// collapsed advanced section is hidden unless it is invalid or resettable. The search
			// check at 976 then shows it again: any non-empty search that reaches that line has
			// already matched. For example, with "col" typed, an advanced "ForeColor" item is
			// shown even when its advanced section is collapsed.
			var show = true;

			// Tests if the property name contains the search text
			if (!string.IsNullOrEmpty(SearchText) && item.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) < 0)
			{
				return (show = false);
			}

			// Test if the item should be hidden from the list
			if (IsSortCategorized && item.IsAdvanced && !item.Category.IsAdvancedExpanded)
			{
				if (!item.IsInvalid && !item.CanResetValue)
				{
					show = false;
				}
				if (!string.IsNullOrEmpty(SearchText) && item.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					show = true;
				}
			}

			return show;
		}

		/// <summary />
		void RefreshItemsSource()
		{
			// The constructor path has no collection yet, so there is nothing to point at.
			if (m_PropertyCollection is null)
			{
				return;
			}

			if (IsSortAlphabetical)
			{
				// Alphabetical mode shows the flat property list. Categorized mode shows
				// categories, and each category's items get their own filtered view in
				// FilterCallback.
				m_RedirectedItemsSource.SourceCollection = new ObservableCastCollection<PropertyItem, PropertyBase>(m_PropertyCollection.Properties,
					from => (PropertyItem)from, to => to);
			}
			else
			{
				m_RedirectedItemsSource.SourceCollection = new ObservableCastCollection<PropertyCategory, PropertyBase>(m_PropertyCollection.Categories,
					from => (PropertyCategory)from, to => to);
			}

			RefreshPropertyList();
		}

		/// <summary />
		void RefreshPropertyList()
		{
			var view = CollectionViewSource.GetDefaultView(ItemsSource);
			if (view is null)
			{
				return;
			}

			// The filter is installed once and reused; later calls only refresh the view.
			if (view.Filter is null)
			{
				view.Filter = FilterCallback;
			}

			if (view is ListCollectionView lcv)
			{
				if (IsSortCategorized && !SortCategories)
				{
					lcv.CustomSort = null;
				}
				else if (lcv.CustomSort is null)
				{
					// Comparer.Default relies on each element's IComparable, so categories sort
					// through PropertyCategory.CompareTo.
					lcv.CustomSort = Comparer.Default;
				}
			}

			// Refresh re-runs both the filter and the sort over the current source.
			view.Refresh();

			if (string.IsNullOrEmpty(LastSelectedPropertyName))
			{
				// Falls back to "Text" when no property has been selected yet.
				LastSelectedPropertyName = "Text";
			}
		}

		/// <summary />
		bool FilterCallback(object obj)
		{
			// Serves both the top-level view and each category's inner item view. A category is
			// shown only in categorized mode, and while searching only if at least one of its
			// items passes ShouldShowProperty.
			var show = true;

			// PropertyCategory
			if (obj is PropertyCategory category)
			{
				show = IsSortCategorized;

				// Test if any items in the category contain the search text
				if (show && !string.IsNullOrEmpty(SearchText))
				{
					// Reset value
					show = false;

					// Test if any items in the category contain the search text
					foreach (var item in category.Items)
					{
						if (ShouldShowProperty(item))
						{
							show = true; // Show category if any of it's items are shown
							break;
						}
					}
				}

				if (show)
				{
					// Filters on the properties inside the category
					var cc = CollectionViewSource.GetDefaultView(category.Items);
					if (cc is not null)
					{
						if (cc.Filter is null)
						{
							cc.Filter = FilterCallback;
						}
						cc.Refresh();
					}
				}
			}
			// PropertyItem
			else
			{
				// Every other element in these views is treated as a PropertyItem.
				var item = (PropertyItem)obj;
				show = ShouldShowProperty(item);
			}

			return show;
		}
	}
}
