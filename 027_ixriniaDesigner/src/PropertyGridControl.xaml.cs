/*
 * Keeps a two-level property list (categories holding nested item lists, or one flat alphabetical
 * list) in step with a PropertyGridViewModel, and routes keyboard, mouse, scroll and focus events
 * into the view model's selection fields. Navigation runs through NavigateToItem and
 * NavigateToCategory. These set SelectedCategory, SelectedProperty and SelectedItem on the view
 * model, then select and scroll the matching ListBox rows; in categorized mode that includes the
 * inner ListBox found inside a category's container. Navigate walks the current positions of the
 * default collection views, so arrow keys move across categories and their items. Two flags shape
 * these calls: m_DontNavigateToCategory suppresses category navigation while focus handling
 * selects a category, and m_ForceFocus lets focus move even when this control lacks keyboard
 * focus. The first column width is restored from DesignerSettings on load and saved back after a
 * splitter drag.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
	public partial class PropertyGridControl : UserControl
	{
		/// <summary>
		/// Reads DesignerSettings.Current on each access, so loads and saves below use whichever
		/// settings object is current at that moment.
		/// </summary>
		private DesignerSettings DesignerSettings { get { return DesignerSettings.Current; } }

		/// <summary>
		/// Holds the row element of the selected property; NavigateToItem sets it, and the
		/// double-click handler searches it for a link button.
		/// </summary>
		public static DependencyProperty SelectedPropertyElementProperty = DependencyProperty.Register("SelectedPropertyElement", typeof(UIElement), typeof(PropertyGridControl), new PropertyMetadata());

		/// <summary>
		/// Set only around the programmatic category selection in OnListBoxItemFocusChanged, so
		/// OnListBoxSelectionChanged does not treat that selection as a move to the category row.
		/// </summary>
		private bool m_DontNavigateToCategory = false;
		/// <summary>
		/// Raised only during GiveFocusToSelectedProperty; it bypasses the early return in
		/// NavigateToItem and lets focus move even when keyboard focus is outside this control.
		/// </summary>
		private bool m_ForceFocus = false;

		public PropertyGridControl()
		{
			InitializeComponent();

			Loaded += new RoutedEventHandler(OnLoaded);
			DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
			// Completing a splitter drag persists the column width that OnLoaded restores.
			Splitter.DragCompleted += new DragCompletedEventHandler(OnSplitterDragCompleted);
		}

		public UIElement SelectedPropertyElement
		{
			get { return (UIElement)GetValue(SelectedPropertyElementProperty); }
			set { SetValue(SelectedPropertyElementProperty, value); }
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			ListBoxGrid.ColumnDefinitions[0].Width = new GridLength(DesignerSettings.PropertyGridSettings.PropertyGridColumnWidth);
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Non-null values of any other type are ignored, so no subscription or navigation
			// happens for them.
			if ((e.NewValue != null) && (typeof(PropertyGridViewModel).IsInstanceOfType(e.NewValue)))
			{
				var vm = (PropertyGridViewModel)DataContext;
				vm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnViewModelPropertyChanged);

				if (vm.SelectedProperty != null)
				{
					// Queued at Loaded priority rather than run at once, so pending binding and
					// render work runs first; NavigateToItem looks up the list's item containers.
					Dispatcher.BeginInvoke(
						new Action(() =>
						{
							NavigateToItem(vm.SelectedProperty);
						}),
						DispatcherPriority.Loaded);
				}
			}
		}

		/// <summary>
		/// Sizes the search box to fill the toolbar width left over after its other items and 20
		/// units of slack. For example, an arrange width of 300 with other items totalling 120
		/// gives the box 160. When the leftover is not above the box's MinWidth, the box is allowed
		/// to move into the overflow panel.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			var result = base.ArrangeOverride(arrangeBounds);

			var width = arrangeBounds.Width - 20;
			foreach (Control c in ToolBar.Items)
			{
				if (c != SearchTextBox)
				{
					width -= c.DesiredSize.Width;
				}
			}
			width = Math.Max(width, 0);

			// Binding to a constant source sets the ToolBar.OverflowMode attached property on
			// every arrange pass.
			if (width > SearchTextBox.MinWidth)
			{
				SearchTextBox.SetBinding(ToolBar.OverflowModeProperty, new Binding() { Source = OverflowMode.Never });
			} else
			{
				SearchTextBox.SetBinding(ToolBar.OverflowModeProperty, new Binding() { Source = OverflowMode.AsNeeded });
			}
			// The width is clamped to zero above, so a narrow arrange never assigns a negative
			// Width.
			SearchTextBox.Width = width;

			return result;
		}

		private void OnScrolled(object sender, ScrollChangedEventArgs e)
		{
			// Ignores ScrollChanged events that carry no actual offset change; only a real scroll
			// hides the linked-property popup.
			if ((e.VerticalChange == 0) && (e.HorizontalChange == 0))
				return;

			var vm = DataContext as PropertyGridViewModel;
			if (vm != null)
			{
				vm.ShowLinkedPropertyPopup = false;
			}
		}

		/// <summary>
		/// Serves selection in the outer list and in the inner category lists. A category row
		/// navigates to the category. A property row first moves the current position of the
		/// matching view, then navigates to the property. Events with no added items are only
		/// marked handled.
		/// </summary>
		private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				var vm = DataContext as PropertyGridViewModel;
				// Any new selection leaves edit mode.
				vm.IsInEditMode = false;

				var item = e.AddedItems[0] as PropertyBase;
				if (item != null)
				{
					if (item is PropertyCategory)
					{
						// Skipped while focus handling selects the item's category, so
						// NavigateToCategory does not clear the inner selection.
						if (!m_DontNavigateToCategory)
						{
							var category = item as PropertyCategory;
							CollectionViewSource.GetDefaultView(PropertyListBox.ItemsSource).MoveCurrentTo(category);
							NavigateToCategory(category);
						}
					}
					else
					{
						var selected = item as PropertyItem;
						ICollectionView view = CollectionViewSource.GetDefaultView(PropertyListBox.ItemsSource);
						// In alphabetical mode properties sit directly in the outer list. In
						// categorized mode the current position lives in the category's own Items
						// view, which Navigate later reads.
						if (vm.IsSortAlphabetical)
						{
							view.MoveCurrentTo(selected);
						}
						else
						{
							view = CollectionViewSource.GetDefaultView(selected.Category.Items);
							view.MoveCurrentTo(selected);
						}
						NavigateToItem(selected);
					}
				}
			}

			// Marked handled even when nothing was added, which stops the routed event from
			// bubbling further up the tree.
			e.Handled = true;
		}

		/// <summary>
		/// Keyboard handling for list rows. Tab and Space open the editor, Up and Down walk items
		/// and categories, Left and Right collapse or expand a category, and Enter toggles a
		/// focused expander. Any key not listed below moves focus toward the editor.
		/// </summary>
		private void OnListBoxPreviewKeyDown(object sender, KeyEventArgs e)
		{
			bool shiftDown = (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));

			var vm = DataContext as PropertyGridViewModel;
			switch (e.Key)
			{
				case Key.Tab:
				case Key.Space:
					// Shift+Tab, focus outside a row, or a category selection leave the key
					// unhandled, so normal focus traversal applies.
					if (((e.Key == Key.Tab) && (shiftDown)) ||
						(!(Keyboard.FocusedElement is ListBoxItem)) ||
						(!(vm.SelectedItem is PropertyItem)))
					{
						break;
					}

					// A read-only property still consumes the key, but focus stays where it is.
					if (vm.SelectedProperty.IsWritable)
					{
						GiveFocusToPropertyEditor(vm.SelectedItem as PropertyItem);
					}
					e.Handled = true;
					break;

				case Key.Up:
					// Returning without marking the event handled lets arrow keys reach editors
					// when focus is inside a value.
					if ((!(Keyboard.FocusedElement is ListBoxItem)) && (!(Keyboard.FocusedElement is Expander)))
						return;

					Navigate(FocusNavigationDirection.Previous);
					e.Handled = true;
					break;

				case Key.Down:
					if ((!(Keyboard.FocusedElement is ListBoxItem)) && (!(Keyboard.FocusedElement is Expander)))
						return;

					Navigate(FocusNavigationDirection.Next);
					e.Handled = true;
					break;

				case Key.Left:
					// Left collapses an expanded category first; it steps backward only when a row
					// has focus and no expanded category is selected.
					if ((vm.SelectedItem is PropertyCategory) && (vm.SelectedCategory.IsExpanded))
					{
						vm.SelectedCategory.IsExpanded = false;
						e.Handled = true;
					} else if (Keyboard.FocusedElement is ListBoxItem)
					{
						Navigate(FocusNavigationDirection.Previous);
						e.Handled = true;
					}
					break;

				case Key.Right:
					if ((vm.SelectedItem is PropertyCategory) && (!vm.SelectedCategory.IsExpanded))
					{
						vm.SelectedCategory.IsExpanded = true;
						e.Handled = true;
					} else if (Keyboard.FocusedElement is ListBoxItem)
					{
						Navigate(FocusNavigationDirection.Next);
						e.Handled = true;
					}
					break;

				case Key.Enter:
					if (Keyboard.FocusedElement is Expander)
					{
						vm.SelectedCategory.IsExpanded = !vm.SelectedCategory.IsExpanded;
						e.Handled = true;
					}
					break;

				// These keys keep their default handling and never redirect focus to the editor.
				case Key.Back:
				case Key.Clear:
				case Key.CapsLock:
				case Key.Escape:
				case Key.PageUp:
				case Key.PageDown:
				case Key.End:
				case Key.Home:
				case Key.Delete:
				case Key.LWin:
				case Key.RWin:
				case Key.LeftShift:
				case Key.RightShift:
				case Key.LeftCtrl:
				case Key.RightCtrl:
				case Key.LeftAlt:
				case Key.RightAlt:
					break;

				// Any other key pressed on a property row moves focus into its editor; the event
				// is not marked handled.
				default:
					if (vm.SelectedItem is PropertyItem)
					{
						var selected = vm.SelectedItem as PropertyItem;

						if ((!(Keyboard.FocusedElement is ListBoxItem)) && (!(Keyboard.FocusedElement is Expander)))
						{
							return;
						}

						GiveFocusToPropertyEditor(selected);
					}
					break;
			}
		}

		/// <summary>
		/// Keeps list selection in step with keyboard focus. When a property row gains focus in
		/// categorized mode, its category is selected in the outer list with
		/// m_DontNavigateToCategory set, and the row is selected in that category's inner ListBox.
		/// In alphabetical mode the row is selected directly.
		/// </summary>
		private void OnListBoxItemFocusChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var vm = DataContext as PropertyGridViewModel;

			if ((bool)e.NewValue)
			{
				var item = PropertyFromElement(sender as FrameworkElement);
				if (item is PropertyItem)
				{
					var selected = item as PropertyItem;
					if (vm.IsSortCategorized)
					{
						m_DontNavigateToCategory = true;
						PropertyListBox.SelectedItem = selected.Category;
						m_DontNavigateToCategory = false;
						var container = PropertyListBox.ItemContainerGenerator.ContainerFromItem(selected.Category);
						if (container != null)
						{
							var controller = VisualHelper.FindVisualChild<ListBox>(container);
							if (controller != null)
							{
								controller.SelectedItem = selected;
							}
						}
					}
					else
					{
						PropertyListBox.SelectedItem = selected;
					}
				}
			}
		}

		/// <summary>
		/// Runs the DefaultValue command only when the pointer lies inside the bounds of
		/// PART_LinkButton within the selected row; for example, a point at (-1, 5) relative to the
		/// button is rejected.
		/// </summary>
		private void OnListBoxMouseDoubleClick(object sender, MouseEventArgs e)
		{
			UIElement selected = SelectedPropertyElement;
			if (selected == null)
				return;

			var linkButton = VisualHelper.FindVisualChildByName(selected, "PART_LinkButton");
			if (linkButton == null)
				return;

			Point pt = e.GetPosition(linkButton);
			if ((pt.X >= 0) && (pt.X < linkButton.ActualWidth) && (pt.Y >= 0) && (pt.Y < linkButton.ActualHeight))
			{
				PropertyGridViewModel.DefaultValue.Execute(null, this);
			}
		}

		/// <summary>
		/// Tab without Shift falls through to normal traversal inside the editor. Shift+Tab, Enter
		/// and Escape return focus from the editor to the property's row, found in the outer list
		/// or, when categorized, in the category's inner ListBox.
		/// </summary>
		private void OnValueKeyDown(object sender, KeyEventArgs e)
		{
			var vm = DataContext as PropertyGridViewModel;

			if ((e.Key == Key.Tab) && (!Keyboard.IsKeyDown(Key.LeftShift)) && (!Keyboard.IsKeyDown(Key.RightShift)))
			{
			}
			else
			{
				switch (e.Key)
				{
					case Key.Tab:
					case Key.Enter:
					case Key.Escape:
						if (vm.IsSortAlphabetical)
						{
							var container = PropertyListBox.ItemContainerGenerator.ContainerFromItem(vm.SelectedItem);
							(container as ListBoxItem).Focus();
						}
						else
						{
							var item = vm.SelectedItem as PropertyItem;

							var container = PropertyListBox.ItemContainerGenerator.ContainerFromItem(item.Category);

							var controller = VisualHelper.FindVisualChild<ListBox>(container as ListBoxItem);

							var itemContainer = controller.ItemContainerGenerator.ContainerFromItem(item);

							(itemContainer as ListBoxItem).Focus();
						}
						e.Handled = true;
						break;
				}
			}
		}

		private void OnValueKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var vm = DataContext as PropertyGridViewModel;

			// Only boolean values update edit mode, which follows whether keyboard focus is inside
			// the value editor.
			if (e.NewValue.GetType() == typeof(bool))
			{
				vm.IsInEditMode = (bool)e.NewValue;
			}
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// After the instance changes, the scroll viewer is re-measured and the last selected
			// property is re-selected by name once Loaded-priority work runs.
			if (e.PropertyName == "Instance")
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
					new SendOrPostCallback(
						(object o) =>
						{
							PropertyScrollViewer.InvalidateMeasure();
							var vm = DataContext as PropertyGridViewModel;
							NavigateToItem(vm.LastSelectedPropertyName);
						}
						), null);
			}
			// Mirrors a selection made from the view model into the list rows.
			if (e.PropertyName == "SelectedProperty")
			{
				var vm = DataContext as PropertyGridViewModel;
				if (vm.SelectedProperty != null)
				{
					NavigateToItem(vm.SelectedProperty);
				}
			}
		}

		/// <summary>
		/// Turns each wheel event into one LineUp or LineDown on the property scroll viewer; a
		/// negative Delta scrolls down. The wheel is left alone when a combo box drop-down is open,
		/// when the source is outside this control, or when focus is in a popup. Sources inside a
		/// nested PropertyGridControl get base handling.
		/// </summary>
		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
		{
			var ppParent = VisualHelper.FindParent<ComboBox>((UIElement)e.OriginalSource);
			if ((ppParent != null) && (ppParent.IsDropDownOpen))
			{
				e.Handled = false;
				return;
			}

			if (!IsAncestorOf((DependencyObject)e.OriginalSource))
				return;

			if (VisualHelper.IsInPopup((FrameworkElement)Keyboard.FocusedElement))
				return;

			var parent = VisualHelper.FindParent<PropertyGridControl>((UIElement)e.OriginalSource);
			if (parent == this)
			{
				if (e.Delta < 0)
				{
					PropertyScrollViewer.LineDown();
				}
				else
				{
					PropertyScrollViewer.LineUp();
				}
				e.Handled = true;
			}
			else
			{
				base.OnPreviewMouseWheel(e);
			}
		}

		/// <summary>
		/// The cast to int drops the fractional part of the pixel width, and the settings are saved
		/// immediately.
		/// </summary>
		private void OnSplitterDragCompleted(object sender, DragCompletedEventArgs e)
		{
			DesignerSettings.PropertyGridSettings.PropertyGridColumnWidth = (int)ListBoxGrid.ColumnDefinitions[0].Width.Value;
			DesignerSettings.Save();
		}

		/// <summary>
		/// Moves selection one step by using the current positions of collection views. In
		/// alphabetical mode it steps in the flat view. In categorized mode it steps within the
		/// current category's items. Stepping back before the first item selects the category row
		/// itself. Running past the end, or starting on a category row, moves to the next or
		/// previous category. Going down enters an expanded category at its first item, and going
		/// up lands on an expanded category's last item.
		/// </summary>
		private void Navigate(FocusNavigationDirection direction)
		{
			var vm = DataContext as PropertyGridViewModel;

			bool moveSucceeded = false;
			var allView = CollectionViewSource.GetDefaultView(PropertyListBox.ItemsSource);
			if (vm.IsSortAlphabetical)
			{
				if (direction == FocusNavigationDirection.Previous)
				{
					if (allView.IsCurrentAfterLast)
					{
						allView.MoveCurrentToLast();
					}
					moveSucceeded = allView.MoveCurrentToPrevious();
				} else
				{
					if (allView.IsCurrentBeforeFirst)
					{
						allView.MoveCurrentToFirst();
					}
					moveSucceeded = allView.MoveCurrentToNext();
				}
				if (moveSucceeded)
				{
					NavigateToItem(allView.CurrentItem as PropertyItem);
				}
			}
			else
			{
				PropertyCategory category = vm.SelectedCategory;
				if (category == null)
					return;

				PropertyBase oldSelectedItem = vm.SelectedItem;

				if (oldSelectedItem != category)
				{
					allView = CollectionViewSource.GetDefaultView(category.Items);
					if (allView == null)
						return;

					if (direction == FocusNavigationDirection.Previous)
					{
						if (allView.IsCurrentAfterLast)
						{
							allView.MoveCurrentToLast();
						}
						moveSucceeded = allView.MoveCurrentToPrevious();
					}
					else
					{
						if (allView.IsCurrentBeforeFirst)
						{
							allView.MoveCurrentToFirst();
						}
						moveSucceeded = allView.MoveCurrentToNext();
					}
					if (moveSucceeded)
					{
						NavigateToItem(allView.CurrentItem as PropertyItem);
						return;
					}
					// After a failed backward step the inner position sits before the first item,
					// meaning the cursor went up from the first property, so the category row is
					// selected.
					if (allView.IsCurrentBeforeFirst)
					{
						NavigateToCategory(category);
						return;
					}
				}
				else if ((category.IsExpanded) && (direction == FocusNavigationDirection.Next)) // on category - should go to first item if it's expanded
				{
					allView = CollectionViewSource.GetDefaultView(category.Items);
					if (allView != null)
					{
						moveSucceeded = allView.MoveCurrentToFirst();
						if (moveSucceeded)
						{
							NavigateToItem(allView.CurrentItem as PropertyItem);
							return;
						}
					}
				}

				allView = CollectionViewSource.GetDefaultView(PropertyListBox.ItemsSource);
				if (direction == FocusNavigationDirection.Previous)
				{
					if (allView.IsCurrentAfterLast)
					{
						allView.MoveCurrentToLast();
					}
					moveSucceeded = allView.MoveCurrentToPrevious();
				}
				else
				{
					if (allView.IsCurrentBeforeFirst)
					{
						allView.MoveCurrentToFirst();
					}
					moveSucceeded = allView.MoveCurrentToNext();
				}
				if (moveSucceeded)
				{
					// Outer list entries are categories in this mode, so the cast picks the newly
					// reached category.
					category = allView.CurrentItem as PropertyCategory;
					NavigateToCategory(category);

					if ((category.IsExpanded) && (direction == FocusNavigationDirection.Previous))
					{
						allView = CollectionViewSource.GetDefaultView(category.Items);
						if (allView != null)
						{
							moveSucceeded = allView.MoveCurrentToLast();
							if (moveSucceeded)
							{
								NavigateToItem(allView.CurrentItem as PropertyItem);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Selects a category row: it clears the inner selection of the previously selected
		/// category, records the category as the selected item with no selected property, and
		/// scrolls it into view. It returns at once if the category is already the selected item.
		/// </summary>
		private void NavigateToCategory(PropertyCategory category)
		{
			var vm = DataContext as PropertyGridViewModel;

			if (category == vm.SelectedItem)
			{
				return;
			}

			// deselect sub item
			if (vm.SelectedCategory != null)
			{
				var container = PropertyListBox.ItemContainerGenerator.ContainerFromItem(vm.SelectedCategory);
				if (container != null)
				{
					var controller = VisualHelper.FindVisualChild<ListBox>(container);

					if (controller != null)
					{
						controller.SelectedItem = null;
					}
				}
			}

			vm.SelectedCategory = category;
			vm.SelectedProperty = null;
			vm.SelectedItem = category;

			PropertyListBox.SelectedItem = category;
			PropertyListBox.ScrollIntoView(category);
		}

		/// <summary>
		/// Selects a property. In alphabetical mode this happens directly in the outer list.
		/// Otherwise it clears the old category's inner selection when the category changes,
		/// selects and expands the item's category, then selects the item in the inner ListBox and
		/// may focus its row. SelectedPropertyElement ends as whichever container was found, which
		/// can be null when containers are not generated.
		/// </summary>
		private void NavigateToItem(PropertyItem item)
		{
			var vm = DataContext as PropertyGridViewModel;

			// Skips the work when the item is already selected unless forced; the
			// PropertyListBox.SelectedItem check repeats navigation if the list has lost its
			// selection.
			if ((!m_ForceFocus) && (vm.SelectedItem == item) && (PropertyListBox.SelectedItem != null))
			{
				return;
			}

			ListBoxItem container;
			if (vm.IsSortAlphabetical)
			{
				vm.SelectedCategory = null;
				vm.SelectedProperty = item;
				vm.SelectedItem = item;

				PropertyListBox.SelectedItem = item;
				PropertyListBox.ScrollIntoView(item);

				container = PropertyListBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;

				SelectedPropertyElement = container;
				return;
			}

			if (item.Category != vm.SelectedCategory)
			{
				if (vm.SelectedCategory != null)
				{
					var oldContainer = PropertyListBox.ItemContainerGenerator.ContainerFromItem(vm.SelectedCategory);
					if (oldContainer != null)
					{
						var oldController = VisualHelper.FindVisualChild<ListBox>(oldContainer);

						if (oldController != null)
						{
							oldController.SelectedItem = null;
						}
					}
				}
			}

			vm.SelectedCategory = item.Category;
			vm.SelectedProperty = item;
			vm.SelectedItem = item;

			PropertyListBox.SelectedItem = item.Category;
			PropertyListBox.ScrollIntoView(item.Category);

			if (vm.SelectedCategory != null)
			{
				// Selecting a property always expands its category.
				vm.SelectedCategory.IsExpanded = true;
			}

			container = PropertyListBox.ItemContainerGenerator.ContainerFromItem(item.Category) as ListBoxItem;

			if (container != null)
			{
				var controller = VisualHelper.FindVisualChild<ListBox>(container);

				if (controller != null)
				{
					controller.SelectedItem = item;
					controller.ScrollIntoView(item);

					container = controller.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
					// Focus moves only when this control already holds keyboard focus or focus is
					// forced, so a selection driven from the view model does not take focus from
					// elsewhere.
					if (IsKeyboardFocusWithin || m_ForceFocus)
					{
						if (container != null)
						{
							if ((m_ForceFocus) || (!container.IsKeyboardFocusWithin))
							{
								container.Focus();
							}
						}
					}
				}
			}

			SelectedPropertyElement = container;
		}

		/// <summary>
		/// Navigates to the first property whose Name matches; a name with no match leaves the
		/// selection unchanged. Categorized mode searches each category's items, otherwise the flat
		/// Properties list.
		/// </summary>
		private void NavigateToItem(string name)
		{
			var vm = DataContext as PropertyGridViewModel;
			if (vm.IsSortCategorized)
			{
				foreach (PropertyCategory category in vm.PropertyCollection.Categories)
				{
					foreach (PropertyItem item in category.Items)
					{
						if (item.Name == name)
						{
							NavigateToItem(item);
							return;
						}
					}
				}
			}
			else
			{
				foreach (PropertyItem item in vm.PropertyCollection.Properties)
				{
					if (item.Name == name)
					{
						NavigateToItem(item);
						return;
					}
				}
			}
		}

		/// <summary>
		/// m_ForceFocus is set only for the duration of this synchronous call, so the selected row
		/// takes focus even when focus is elsewhere.
		/// </summary>
		public void GiveFocusToSelectedProperty()
		{
			m_ForceFocus = true;
			var vm = DataContext as PropertyGridViewModel;
			NavigateToItem(vm.LastSelectedPropertyName);
			m_ForceFocus = false;
		}

		/// <summary>
		/// For a writable property, focus moves from its row to the next focusable element, and a
		/// TextBox that receives focus has its text selected. A read-only property focuses the row
		/// instead. Nothing happens unless this control has keyboard focus or focus is forced.
		/// </summary>
		private void GiveFocusToPropertyEditor(PropertyItem selectedItem)
		{
			var vm = DataContext as PropertyGridViewModel;
			ListBoxItem container;
			if (vm.IsSortAlphabetical)
			{
				container = PropertyListBox.ItemContainerGenerator.ContainerFromItem(selectedItem) as ListBoxItem;
				if (container != null)
				{
					if (selectedItem.IsWritable)
					{
						if (IsKeyboardFocusWithin || m_ForceFocus)
						{
							container.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

							var focusedElement = Keyboard.FocusedElement;
							if (focusedElement is TextBox)
							{
								((TextBox)focusedElement).SelectAll();
							}
						}
					} else 
					{
						if (IsKeyboardFocusWithin || m_ForceFocus)
						{
							container.Focus();
						}
					}
				}
				return;
			}

			container = PropertyListBox.ItemContainerGenerator.ContainerFromItem(selectedItem.Category) as ListBoxItem;

			if (container != null)
			{
				var controller = VisualHelper.FindVisualChild<ListBox>(container);

				if (controller != null)
				{
					var subContainer = controller.ItemContainerGenerator.ContainerFromItem(selectedItem) as ListBoxItem;
					if (subContainer != null)
					{
						if (selectedItem.IsWritable)
						{
							if (IsKeyboardFocusWithin || m_ForceFocus)
							{
								subContainer.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

								var focusedElement = Keyboard.FocusedElement;
								if (focusedElement is TextBox)
								{
									((TextBox)focusedElement).SelectAll();
								}
							}
						} else
						{
							if (IsKeyboardFocusWithin || m_ForceFocus)
							{
								subContainer.Focus();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks up the visual tree to the nearest ListBoxItem and returns its DataContext as a
		/// PropertyBase; returns null if no ListBoxItem lies above or its data is not a
		/// PropertyBase.
		/// </summary>
		private PropertyBase PropertyFromElement(FrameworkElement element)
		{
			while (element != null)
			{
				if (element is ListBoxItem)
					break;

				element = VisualTreeHelper.GetParent(element) as FrameworkElement;
			}
			if (element != null)
			{
				return element.DataContext as PropertyBase;
			}
			return null;
		}
	}
}
