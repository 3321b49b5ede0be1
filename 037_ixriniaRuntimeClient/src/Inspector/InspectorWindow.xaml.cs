/*
 * Shows an inspector window with three tree lists (all, auto and watch items) whose item names and
 * values can be edited in place. Clicking a name or value, the new-watch button, or setting
 * EditState to Editing all lead to BeginEditing. BeginEditing hides the item's TextBlock and puts
 * a property editor's control or a plain TextBox into the same grid. EndEditing writes the result
 * back when asked to save, removes the control and resets EditState to None. m_IsEditingValue
 * chooses name or value and is set by callers before BeginEditing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.UI.Automation;
using ixrinia.Configuration;
using ixrinia.Designer;
using ixrinia.Controls;
using WindowAutomationPeer = ixrinia.Utilities.UI.Automation.WindowAutomationPeer;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// Interaction logic for InspectorWindow.xaml
	/// </summary>
	public partial class InspectorWindow : Window, IModelessWindowView
	{
		/// <summary>
		/// Binds two-way by default, so an outside binding can request editing by setting Editing,
		/// and it sees None again once the window ends or refuses an edit.
		/// </summary>
		public static readonly DependencyProperty EditStateProperty =
			DependencyProperty.Register(nameof(EditState), typeof(InspectorEditState), typeof(InspectorWindow),
				new FrameworkPropertyMetadata(InspectorEditState.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					new PropertyChangedCallback(OnEditStateChanged)));

		public InspectorEditState EditState
		{
			get { return (InspectorEditState)GetValue(EditStateProperty); }
			// SetCurrentValue changes the value without replacing a binding on the property, so
			// the two-way link to the bound source survives writes made by the window itself.
			set { SetCurrentValue(EditStateProperty, value); }
		}

		static void OnEditStateChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
		{
			var inspectorWindow = (InspectorWindow)dependencyObject;
			// Only a change to Editing starts work; the resets to None made by the window fall
			// through here without effect, so they cause no recursion.
			if(inspectorWindow.EditState == InspectorEditState.Editing) inspectorWindow.OnEditValueRequired();
		}

		/// <summary>
		/// True while the value column is being edited, false for the name column; EndEditing reads
		/// it to decide which property gets the text.
		/// </summary>
		private bool m_IsEditingValue;
		private TextBlock m_ItemTextBlock;
		private PropertyEditor m_PropertyEditor;
		/// <summary>
		/// Non-null exactly while an edit is open; it is the control placed over the hidden
		/// TextBlock.
		/// </summary>
		private Control m_EditingControl;

		public InspectorWindow()
		{
			InitializeComponent();

			DataContextChanged += OnDataContextChanged;
			Closing += OnClosing;
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return DisabledAutomationPeer.CreateAutomationPeer(this, () => WindowAutomationPeer.CreateAutomationPeer(this));
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if(e.NewValue is InspectorWindowViewModel model)
			{
                // Bind the width and height of the placement window to the options
				SetBinding(WidthProperty, new Binding("WindowWidth") { Source = model.Options, Mode = BindingMode.TwoWay });
				SetBinding(HeightProperty, new Binding("WindowHeight") { Source = model.Options, Mode = BindingMode.TwoWay });
			}
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Break the link with the main window so that the link doesn't get loopy
			if(sender is Window inspectorWindow) inspectorWindow.Owner = null;
		}

		/// <summary>
		/// Closes any open edit, then starts a name edit only if the last watch row is a blank
		/// item. If that row's container has not been generated, ContainerFromIndex returns null
		/// and nothing is edited.
		/// </summary>
		private void OnNewWatchClick(object sender, RoutedEventArgs e)
		{
			EndEditing(true);
			var watchCount = TreeViewListWatch.Items.Count;
			if(watchCount > 0)
			{
				if((TreeViewListWatch.ItemContainerGenerator.ContainerFromIndex(watchCount - 1) is InspectorTreeViewItem treeViewItem) &&
					treeViewItem.IsBlank)
				{
					treeViewItem.IsSelected = true;
					var textBlock = VisualHelper.FindVisualChild<TextBlock>(treeViewItem);
					m_IsEditingValue = false;
					BeginEditing(textBlock);
				}
			}

			e.Handled = true;
		}

		private void OnItemNameClick(object sender, MouseButtonEventArgs e)
		{
			EndEditing(true);
			m_IsEditingValue = false;
			BeginEditing(sender as TextBlock);
			e.Handled = true;
		}

		private void OnItemValueClick(object sender, MouseButtonEventArgs e)
		{
			EndEditing(true);
			m_IsEditingValue = true;
			BeginEditing(sender as TextBlock);
			e.Handled = true;
		}

		/// <summary>
		/// Enter commits and Escape discards; other keys are not marked handled and reach the
		/// editor.
		/// </summary>
		private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			switch(e.Key)
			{
				case Key.Enter:
					EndEditing(true);
					break;

				case Key.Escape:
					EndEditing(false);
					break;
			}
		}

		/// <summary>
		/// Losing keyboard focus commits the edit, just as Enter does.
		/// </summary>
		private void OnTextBoxIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if(((bool)e.NewValue) == false)
			{
				EndEditing(true);
			}
		}

		/// <summary>
		/// Tab index 0, 1 and 2 map to the all, auto and watch lists; any other index cancels the
		/// request by resetting EditState.
		/// </summary>
		private void OnEditValueRequired()
		{
			TreeListView treeListView = null;
			switch(InspectorTabControl.SelectedIndex)
			{
				case 0:
					treeListView = TreeViewListAll;
					break;
				case 1:
					treeListView = TreeViewListAuto;
					break;
				case 2:
					treeListView = TreeViewListWatch;
					break;
				default:
					EditState = InspectorEditState.None;
					return;
			}

			var textBlock = GetEditingTextBlock(treeListView);
			if(textBlock != null)
			{
				m_IsEditingValue = true;
				BeginEditing(textBlock);
				// GetEditor may return no control, in which case no edit is open and the request
				// is cancelled.
				if(m_EditingControl == null) EditState = InspectorEditState.None;
			}
			else
			{
				EditState = InspectorEditState.None;
			}
		}

		private TextBlock GetEditingTextBlock(TreeListView treeListView)
		{
			// Searches only inside the selected item's container, so with no selection the row
			// presenter is null and the method returns null.
			var rowPresenter = VisualHelper.FindVisualChild<TreeGridViewRowPresenter>((DependencyObject)treeListView.GetSelectedItemContainer());
			if(rowPresenter == null) return null;
			return VisualHelper.FindVisualChild<TextBlock>(rowPresenter, textBlock => textBlock.Name == "tbValue");
		}

		/// <summary>
		/// The first click on an unselected, non-blank item only selects it, so a second click is
		/// needed to edit; blank items open for editing at once.
		/// </summary>
		public void BeginEditing(TextBlock textBlock)
		{
			EndEditing(true);

			m_ItemTextBlock = textBlock;

			var treeViewItem = VisualHelper.FindParent<InspectorTreeViewItem>(textBlock);
			if(treeViewItem == null) return;
			if((treeViewItem.IsSelected == false) && (treeViewItem.IsBlank == false))
			{
				treeViewItem.IsSelected = true;
				return;
			}

			if(m_IsEditingValue)
			{
				if(treeViewItem.IsValueEditable == false) return;
			}
			else
			{
				if(treeViewItem.IsNameEditable == false) return;
			}

			// Expects the TextBlock to sit directly in a Grid, because the editing control is
			// added to and later removed from that grid.
			var grid = (Grid)textBlock.Parent;
			if(m_IsEditingValue && (treeViewItem.PropertyEditor != null))
			{
				m_PropertyEditor = treeViewItem.PropertyEditor;
				m_EditingControl = m_PropertyEditor.GetEditor();
			}
			else
			{
				m_PropertyEditor = null;
				m_EditingControl = new TextBox() { Padding = new Thickness(1) };
			}

			if(m_EditingControl != null)
			{
				textBlock.Visibility = Visibility.Hidden;
				grid.Children.Add(m_EditingControl);

				m_EditingControl.KeyDown += OnTextBoxKeyDown;
				m_EditingControl.IsKeyboardFocusWithinChanged += OnTextBoxIsKeyboardFocusWithinChanged;
				var textBox = m_EditingControl as TextBox;

				if(m_PropertyEditor != null)
					m_PropertyEditor.Value = treeViewItem.NodeValue;
				else if(textBox != null)
				{
					if(!treeViewItem.IsBlank) textBox.Text = m_IsEditingValue == false ? treeViewItem.NodeName : treeViewItem.NodeValue;
					textBox.Focus();
				}

				// Runs later at Input priority, after the new control is in the visual tree. For a
				// property editor it moves focus to the next focusable element inside the grid,
				// then selects all text if focus is in a TextBox.
				Dispatcher.BeginInvoke(DispatcherPriority.Input, (SendOrPostCallback)(x =>
				{
					if(m_PropertyEditor != null)
					{
						grid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					}
					(Keyboard.FocusedElement as TextBox)?.SelectAll();
				}), null);
			}
		}

		private void EndEditing(bool save)
		{
			// Does nothing when no edit is open, which is why every handler can call it before
			// starting a new edit.
			if(m_EditingControl == null) return;

			var treeViewItem = VisualHelper.FindParent<InspectorTreeViewItem>(m_EditingControl);
			// If the control is not under an InspectorTreeViewItem, it returns with the edit
			// fields unchanged.
			if(treeViewItem == null) return;

			if(save)
			{
				if(m_PropertyEditor != null)
				{
					// The editor value is stored as its string form; a null value stores null.
					treeViewItem.NodeValue = m_PropertyEditor.Value?.ToString();
				}
				else
				{
					var textBox = (TextBox)m_EditingControl;

					if(textBox != null)
					{
						// Leading and trailing spaces are trimmed; m_IsEditingValue picks whether
						// the text becomes the node's value or its name.
						var text = textBox.Text.Trim();
						if(m_IsEditingValue)
						{
							treeViewItem.NodeValue = text;
						}
						else
						{
							treeViewItem.NodeName = text;
						}
					}
				}
			}
			treeViewItem.IsEditing = false;

			if(m_EditingControl != null)
			{
				m_EditingControl.IsKeyboardFocusWithinChanged -= OnTextBoxIsKeyboardFocusWithinChanged;
				m_EditingControl.KeyDown -= OnTextBoxKeyDown;
				((Grid)m_EditingControl.Parent).Children.Remove(m_EditingControl);
			}
			m_EditingControl = null;
			m_PropertyEditor = null;
			EditState = InspectorEditState.None;
			// Shows the TextBlock again that BeginEditing hid, so the row shows its normal text
			// once more.
			m_ItemTextBlock.Visibility = Visibility.Visible;
		}

		#region IModelessWindowView Members

		/// <summary>
		/// These explicit members forward the view interfaces to the matching Window members.
		/// </summary>
		event EventHandler IModelessWindowView.Closed
		{
			add { this.Closed += value; }
			remove { this.Closed -= value; }
		}

		void IModelessWindowView.Close()
		{
			this.Close();
		}

		bool IModelessWindowView.IsVisible
		{
			get { return this.IsVisible; }
		}

		bool IModelessWindowView.IsLoaded
		{
			get { return this.IsLoaded; }
		}

		#endregion

		#region IView Members

		object IView.FindName(string name)
		{
			return this.FindName(name);
		}

		object IView.DataContext
		{
			get { return this.DataContext; }
			set { this.DataContext = value; }
		}

		event RoutedEventHandler IView.Loaded
		{
			add { this.Loaded += value; }
			remove { this.Loaded -= value; }
		}

		void IView.Show()
		{
			this.Show();
		}

		#endregion
	}
}
