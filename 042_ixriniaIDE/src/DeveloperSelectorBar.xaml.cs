/*
 * A side bar of list boxes that show repository items and recently used entries. Hovering selects
 * the item under the mouse. Releasing the left button opens that item in the details pane, or
 * brings an open view of it forward. Item buttons pin or remove recent entries, and a per-selector
 * button creates a new item. The license is consulted at construction to hide the web services
 * entry, and again before any item is opened or created.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.License;
using ixrinia.Repository;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
	/// <summary>
	/// Interaction logic for DeveloperSelectorBar.xaml
	/// </summary>
	public partial class DeveloperSelectorBar : UserControl
	{
		/// <summary>
		/// Defaults to false and can be set or bound from XAML.
		/// </summary>
		public static readonly DependencyProperty IsAnimationEnabledProperty =
			DependencyProperty.Register(
				"IsAnimationEnabled",
				typeof(bool),
				typeof(DeveloperSelectorBar),
				new PropertyMetadata(false)
			);

		public DeveloperSelectorBar()
		{
			InitializeComponent();

			// If selecting other web services is not allowed...
			try
			{
				if(!LicenseSingleton.License.IsWebServiceEditingAllowed)
				{
					// ...remove the web services button from the admin nav bar.
					sbiWebServices.Visibility = Visibility.Collapsed;
				}
			}
			catch(LicenseException)
			{
				// A license that cannot be read is treated like one that forbids web service
				// editing.
				sbiWebServices.Visibility = Visibility.Collapsed;
			}
		}

		public bool IsAnimationEnabled
		{
			get { return (bool)GetValue(IsAnimationEnabledProperty); }
			set { SetValue(IsAnimationEnabledProperty, value); }
		}

		#region Event Handlers

		private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			// Ignores moves whose original source is not a DependencyObject, because the parent
			// lookups below need one.
			if(!(e.OriginalSource is DependencyObject)) return;

			ListBox listBox = (e.Source is ListBox)
				? e.Source as ListBox
				: VisualHelper.FindParent<ListBox>(e.Source as DependencyObject);
			if(listBox == null) return;

			// Looks up from OriginalSource, the deepest element under the pointer, to find the row
			// being hovered.
			ListBoxItem item = (e.Source is ListBoxItem)
				? e.Source as ListBoxItem
				: VisualHelper.FindParent<ListBoxItem>(e.OriginalSource as DependencyObject);
			if(item != null)
			{
				// Focuses the list before selecting, so the hover selection shows as a focused
				// selection.
				listBox.Focus();
				item.IsSelected = true;
			}
		}

		private void ListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			DeveloperApp app = (DeveloperApp)Application.Current;
			// Nothing opens when the license check fails.
			if(!app.Frame.CheckLicense()) return;

			using(new WaitCursor())
			{
				ListBox listBox = (e.Source is ListBox)
					? e.Source as ListBox
					: VisualHelper.FindParent<ListBox>(e.Source as DependencyObject);
				if(listBox == null) return;

				object item = listBox.SelectedItem;
				if(item == null) return;
				// Recent-list entries wrap the real item; the wrapper is removed so lookup and
				// view creation use the underlying item.
				if(item is MRUListEntry) item = ((MRUListEntry)item).Item;

				// The list box's DataContext is the selector that knows how to build a details
				// view for its items.
				SelectorBase selector = (SelectorBase)listBox.DataContext;
				if(selector == null) return;

				// load the item
				selectorBar.ActiveItem = null;
				// Looks for an open view first, so the same item is not opened twice.
				IDetailsViewModel detailsViewExisting = app.Frame.DetailsPane.Find(item);
				// if item is already loaded
				if(detailsViewExisting != null)
				{
					// bring it into view
					app.Frame.DetailsPane.BringIntoView(detailsViewExisting);
				}
				else
				{
					// otherwise load it now
					app.Frame.DetailsPane.Add(selector.CreateDetailsViewModel(item));
				}
			}
			// Runs after the wait cursor is disposed. The early returns inside the using block
			// skip this, leaving the event unhandled.
			Cursor = Cursors.Arrow;
			e.Handled = true;
		}

		private void PinButton_Click(object sender, RoutedEventArgs e)
		{
			// Walks up the visual tree from the clicked button to its containing row. If no
			// ListBoxItem is found, nothing happens.
			FrameworkElement items = e.Source as FrameworkElement;
			while(items != null)
			{
				if(items is ListBoxItem) break;
				items = VisualTreeHelper.GetParent(items) as FrameworkElement;
			}
			if(items == null) return;
			MRUListEntry item = ((ListBoxItem)items).DataContext as MRUListEntry;
			item.TogglePinned();
		}

		private void DeleteMRUButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement items = e.Source as FrameworkElement;
			while(items != null)
			{
				if(items is ListBoxItem) break;
				items = VisualTreeHelper.GetParent(items) as FrameworkElement;
			}
			if(items == null) return;
			MRUListEntry item = (MRUListEntry)((ListBoxItem)items).DataContext;
			DeveloperApp app = (DeveloperApp)Application.Current;
			// Forms are kept in FormsMRUList, and every other entry type is removed from
			// RunnablesMRUList.
			if(item.Item is ScreenRecord)
				app.Solution.FormsMRUList.Remove(item);
			else
				app.Solution.RunnablesMRUList.Remove(item);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			DeveloperApp app = (DeveloperApp)Application.Current;
			if(!app.Frame.CheckLicense()) return;

			selectorBar.ActiveItem = null;
			Button button = sender as Button;
			SelectorBase selector = button.DataContext as SelectorBase;
			// The button's DataContext is the selector that creates both the new item and its view
			// model.
			object item = selector.NewItem();
			DetailsViewModel dvm = selector.CreateDetailsViewModel(item);
			// Marks the new view as never changed.
			dvm.ChangeState = EnumChanged.HasNeverChanged;
			app.Frame.DetailsPane.Add(dvm);
		}

		#endregion
	}
}
