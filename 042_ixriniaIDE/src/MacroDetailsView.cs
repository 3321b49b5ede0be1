/*
 * Code-behind for the macro editor view: a grid list of macro action rows with label, condition
 * and action cells, plus an arguments panel and a properties expander. One FindPosition (line,
 * column, argument, text offset and length) records where the caret is. Cell focus handlers write
 * it, the Up, Down, Tab and Enter handlers move it, and UpdateUIFromLocalPosition writes it back
 * into the visual tree and publishes it through the two-way FocusPosition property. Only one row
 * at a time is activated through MacroEditorListViewItem.Activate and Deactivate. Column widths
 * are rescaled on resize and scroll, held at minimums, and saved with the splitter widths in the
 * current user's registry.
 */
namespace ixrinia.IDE
{
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using System.Windows.Threading;
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Globalization;
	using Microsoft.Win32;
	using ixrinia.Utilities;
	using ixrinia.Utilities.UI;
	using ixrinia.Runtime;
	using ixrinia.Controls;
	using System.Windows.Documents;
	using TextSelection = ixrinia.Utilities.TextSelection;

	public partial class MacroDetailsView : UserControl
	{
		#region Columns enum
		/// <summary>
		/// Values are cast to int and stored in FindPosition.Column, and
		/// UpdateColumnFocusAndTextSelection casts them back, so the member order is part of the
		/// stored position; Selector and LineNumber fall to its default branch, which focuses the
		/// row itself.
		/// </summary>
		public enum Columns
		{
			Selector,
			LineNumber,
			Label,
			Condition,
			Action,
			Arguments
		}
		#endregion
		
		#region Dependency Properties
		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof(bool), 
				typeof(MacroDetailsView), 
				new FrameworkPropertyMetadata(false, OnIsReadOnlyChanged));

		public bool IsReadOnly
		{
			get { return (bool) GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		/// <summary>
		/// Applies the flag to the view as both the TextBoxBase and ComboBox read-only values,
		/// disables the arguments panel and properties expander, and collapses the expander when
		/// switching to read-only.
		/// </summary>
		private static void OnIsReadOnlyChanged(DependencyObject sender,DependencyPropertyChangedEventArgs e)
		{
			if(sender is MacroDetailsView)
			{
				MacroDetailsView view = sender as MacroDetailsView;

				view.SetValue(TextBoxBase.IsReadOnlyProperty, e.NewValue);				
				view.SetValue(ComboBox.IsReadOnlyProperty, e.NewValue);
				view.actionArguments.IsEnabled = !(bool) e.NewValue;
				view.propertiesExpander.IsEnabled = !(bool) e.NewValue;
				if((bool)e.NewValue)
				{
					view.propertiesExpander.IsExpanded = false;
				}

				// Deactivating and then reactivating the selected row rebuilds the active row
				// under the new mode; before the control has loaded there is no row to refresh.
				if (view.IsLoaded)
				{
					view.DeactivateRow();
					view.ActivateRow(view.actionsListView.SelectedItem);
				}
			}
		}

		public static readonly DependencyProperty FocusPositionProperty =
			DependencyProperty.RegisterAttached("FocusPosition", typeof(FindPosition),
			typeof(MacroDetailsView),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
			OnFocusPositionChanged));
		
		public FindPosition FocusPosition
		{
			get { return (FindPosition) GetValue(FocusPositionProperty); }
			// TakeFocus is not compared, so a change to TakeFocus alone is not stored; when the
			// value is stored, the view gets a new FindPosition built from value rather than the
			// caller's instance.
			set
			{
				// only set the new value differs if difference is significant
				if(FocusPosition.Line != value.Line ||
					FocusPosition.Column != value.Column ||
					FocusPosition.Argument != value.Argument ||
					FocusPosition.Offset != value.Offset ||
					FocusPosition.Length != value.Length)
				{
					SetValue(FocusPositionProperty, new FindPosition(value));
				}
			}
		}
		
		/// <summary>
		/// Any new value, whether bound from outside or set by this view, goes through
		/// LocalPosition, which schedules a UI refresh.
		/// </summary>
		private static void OnFocusPositionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if(sender is MacroDetailsView)
			{
				MacroDetailsView view = sender as MacroDetailsView;
				
				view.LocalPosition = e.NewValue as FindPosition;
			}
		}
		
		/// <summary>
		/// Starts at Line -1, which is below every row index, until a cell takes focus or a
		/// position is bound in.
		/// </summary>
		private FindPosition m_LocalPosition = new FindPosition { Line = -1 };
		
		private FindPosition LocalPosition
		{
			get
			{
				return m_LocalPosition;
			}
			
			set
			{
				// ensure only one instance
				m_LocalPosition = new FindPosition(value);
				// Runs the refresh later at DataBind priority. That refresh sets FocusPosition to
				// a copy of this same value, and the difference check in that setter stops the
				// chain from repeating.
				Dispatcher.BeginInvoke( new System.Action(() => 
				{
					UpdateUIFromLocalPosition();
				}), 
				DispatcherPriority.DataBind);
			}
		}
		#endregion

		#region ReachedEnd dependency property
		/// <summary>
		/// Executed by UpdateUIFromLocalPosition when navigation moves past the last row.
		/// </summary>
		public static readonly DependencyProperty ReachedEndCommandProperty =
			DependencyProperty.RegisterAttached("ReachedEndCommand", typeof(ICommand), typeof(MacroDetailsView));
				   
		public ICommand ReachedEndCommand
		{
			get { return (ICommand) GetValue(ReachedEndCommandProperty); }
			set { SetValue(ReachedEndCommandProperty, value); }
		}
		#endregion

		#region BreakPoint dependency property
		/// <summary>
		/// Executed when the breakpoint column receives a left mouse button up.
		/// </summary>
		public static readonly DependencyProperty ToggleBreakPointCommandProperty =
			DependencyProperty.RegisterAttached("ToggleBreakPointCommand", typeof(ICommand), typeof(MacroDetailsView));

		public ICommand ToggleBreakPointCommand
		{
			get { return (ICommand) GetValue(ToggleBreakPointCommandProperty); }
			set { SetValue(ToggleBreakPointCommandProperty, value); }
		}
		#endregion

		public static readonly DependencyProperty PrintPreviewContextProperty =
			DependencyProperty.RegisterAttached("PrintPreviewContext", typeof(object), typeof(MacroDetailsView),
			                                    new UIPropertyMetadata(null,OnPrintPreviewContextChanged));

		public ICommand PrintPreviewContext
		{
			get { return (ICommand) GetValue(PrintPreviewContextProperty); }
			set { SetValue(PrintPreviewContextProperty, value); }
		}

		/// <summary>
		/// Each non-null value opens a new preview window whose DataContext is that value; setting
		/// null opens nothing.
		/// </summary>
		private static void OnPrintPreviewContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
			{
				var preview = new RunnablePrintPreview();
				preview.DataContext = e.NewValue;
				preview.Show();
			}
		}

		/// <summary>
		/// Minimum widths indexed by grid column position, used by both AdjustColumnWidths and
		/// ScaleColumnWidths.
		/// </summary>
		private double[] m_MinColumnWidths = new double[] { 15.0, 20.0, 40.0, 60.0, 80.0 };

		public MacroDetailsView()
		{
			InitializeComponent();
			// A Graphics for the desktop window (IntPtr.Zero) is used only to read the horizontal
			// DPI.
			var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
			// 16 * 78 is integer math (1248), divided by the float DpiX: at 96 DPI this gives 13,
			// at 144 DPI about 8.67.
			m_MinColumnWidths[0] = 16 * 78 / graphics.DpiX;

			// Using this lower level mechanism allows CanExecute to be handled first when shortcuts
			// are used to
			CommandManager.AddPreviewCanExecuteHandler(this, OnPreviewCanExecuteHandler);
			// Pairs with the CanExecute handler above so shortcut execution is intercepted at the
			// same preview stage.
			CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecutedEvent);
		}

		/// <summary>
		/// The row currently shown in its activated state, or null when none is.
		/// </summary>
		private MacroEditorListViewItem m_ActiveListViewItem;
		/// <summary>
		/// One-shot flag set by keyboard navigation so the next cell that receives focus selects
		/// all its text; SelectAllIfRequired clears it.
		/// </summary>
		private	bool m_SelectAllRequired;
		
		/// <summary>
		/// Delete is redirected to EditingCommands.Delete on the source element wherever focus is.
		/// Undo, Redo and SelectAll go to the command sink from the CommandSinkBinding attached
		/// property only while focus is inside the actions list; elsewhere they route normally.
		/// </summary>
		private void OnPreviewCanExecuteHandler(object sender, CanExecuteRoutedEventArgs e)
		{
			if (e.Command == ApplicationCommands.Delete)
			{
				e.CanExecute = EditingCommands.Delete.CanExecute(null, e.OriginalSource as IInputElement);
				e.Handled = true;
			}
			else
			{
				if (!actionsListView.IsKeyboardFocusWithin)
				{
					return;
				}

				if (e.Command == ApplicationCommands.Undo
					|| e.Command == ApplicationCommands.Redo
					|| e.Command == ApplicationCommands.SelectAll)
				{
					var sink = GetValue(CommandSinkBinding.CommandSinkProperty) as ICommandSink;
					var handled = false;
					e.CanExecute = sink.CanExecuteCommand(e.Command, e.Parameter, out handled);
					e.Handled = handled;
				}
			}
		}

		/// <summary>
		/// Mirrors OnPreviewCanExecuteHandler, executing the same redirected commands.
		/// </summary>
		private void OnPreviewExecutedEvent(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Command == ApplicationCommands.Delete)
			{
				EditingCommands.Delete.Execute(null, e.OriginalSource as IInputElement);
				e.Handled = true;
			}
			else
			{
				if (!actionsListView.IsKeyboardFocusWithin)
				{
					return;
				}

				if (e.Command == ApplicationCommands.Undo
					|| e.Command == ApplicationCommands.Redo
					|| e.Command == ApplicationCommands.SelectAll)
				{
					var sink = GetValue(CommandSinkBinding.CommandSinkProperty) as ICommandSink;
					var handled = false;
					sink.ExecuteCommand(e.Command, e.Parameter, out handled);
					e.Handled = handled;
				}
			}
		}

		/// <summary>
		/// Loaded can be raised again when the control re-enters the visual tree; this flag keeps
		/// the setup in OnLoaded from running twice and subscribing every handler a second time.
		/// </summary>
		private bool IsLoadedCalled
		{
			get;
			set;
		}

		protected void OnLoaded(object sender, RoutedEventArgs e)
		{
			if(IsLoadedCalled)
			{
				return;
			}

			IsLoadedCalled = true;
			// Order matters: saved widths are loaded first, then scaled to the current list width,
			// then held at their minimums with the remainder given to the last column.
			LoadColumnWidths();
			ScaleColumnWidths(actionsListView.ActualWidth);
			AdjustColumnWidths(actionsListView.ActualWidth);

			var gridView = actionsListView.View as GridView;
			var columns = gridView.Columns;

			// GridViewColumn width changes are observed through a property descriptor on each
			// column's Width, so header drags reach ActionsListView_ColumnWidthChanged.
			for (var i = 0; i < columns.Count; i++)
			{
				var dpd = DependencyPropertyDescriptor.FromProperty(GridViewColumn.WidthProperty, typeof(GridViewColumn));
				dpd.AddValueChanged(columns[i], ActionsListView_ColumnWidthChanged);
			}

			actionsListView.SizeChanged += ActionsListView_SizeChanged;
			
			// The list's ScrollViewer is found in its template because scrolling can show or hide
			// the vertical scroll bar, which changes the space the columns can use.
			var scrollViewer = VisualHelper.FindVisualChild<ScrollViewer>(actionsListView, null);
			if(null != scrollViewer)
			{
				scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
			}
			
			InvalidateVisual();
		}
		
		/// <summary>
		/// Navigation keys are left alone while the find panel has focus; any key not handled here
		/// goes to the base class.
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			bool handled = false;

			if (!findPanel.IsKeyboardFocusWithin)
			{
				// we only handle navigation keys here:
				switch (e.Key)
				{
					case Key.Up:
						handled = HandleUpKey(e);
						break;

					case Key.Down:
						handled = HandleDownKey(e);
						break;

					case Key.Tab:
						handled = HandleTabKey(e);
						break;

					case Key.Enter:
						handled = HandleEnterKey(e);
						break;
				}
			}

			if(handled)
			{
				e.Handled = true;
			}
			else
			{
				base.OnPreviewKeyDown(e);
			}
		}
		
		/// <summary>
		/// Checking OriginalSource ignores SelectionChanged events that bubble up from selectors
		/// nested inside rows, such as the action combo boxes.
		/// </summary>
		private void ActionsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(e.OriginalSource != actionsListView)
			{
				return;
			}

			// The row commands act on the view model's SelectedActions, which follow the list.
			if(DataContext is MacroDetailsViewModel viewModel)
			{
				viewModel.SelectedActions.Clear();
				foreach(MacroActionViewModel action in actionsListView.SelectedItems)
				{
					viewModel.SelectedActions.Add(action);
				}
			}

			// Exactly one selected row is activated; with zero or several selected, no row stays
			// active.
			if(actionsListView.SelectedItems.Count == 1)
			{
				ActivateRow(actionsListView.SelectedItem);
			}
			else
			{
				DeactivateRow();
				
				if(actionsListView.SelectedItems.Count > 1 && actionsListView.IsKeyboardFocusWithin)
				{
					// set keyboard focus to selected items
					actionsListView.Focus();
				}
			}
		}
		
		private void ActionsListView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// If the window width is changed, don't want to use width of columns over ride the window width, all columns become stacked on top of each other.
			ScaleColumnWidths(e.NewSize.Width);
			// Proportional scaling runs first, then minimums and the last-column fill, and widths
			// are saved only once the control is loaded.
			AdjustColumnWidths(e.NewSize.Width);
			
			if(IsLoaded)
			{
				SaveColumnWidths();
			}
		}
		
		/// <summary>
		/// A column drag only re-applies minimums and refills the last column, without proportional
		/// rescaling, so the dragged width is kept; the result is saved at once.
		/// </summary>
		private void ActionsListView_ColumnWidthChanged(object sender, EventArgs e)
		{
			AdjustColumnWidths(actionsListView.ActualWidth);
			SaveColumnWidths();
		}

		/// <summary>
		/// Records Label as the column, the row index from the TextBox's DataContext, and the caret
		/// selection, marks the position to take focus, then activates that row.
		/// </summary>
		private void LabelCell_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			
			if (sender is TextBox)
			{
				TextBox tb = (TextBox) sender;
				
				SelectAllIfRequired(tb);
				
				m_LocalPosition.Column = (int) Columns.Label;
				m_LocalPosition.Line = actionsListView.Items.IndexOf(tb.DataContext);
				m_LocalPosition.TakeFocus = true;
				m_LocalPosition.Offset = tb.SelectionStart;
				m_LocalPosition.Length = tb.SelectionLength;

				ActivateRow(tb.DataContext);
			}
		}
		
		/// <summary>
		/// Same as the label handler, with the Condition column recorded.
		/// </summary>
		private void ConditionCell_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			
			if (sender is TextBox)
			{
				TextBox tb = (TextBox) sender;
				
				SelectAllIfRequired(tb);
				
				m_LocalPosition.Column = (int) Columns.Condition;
				m_LocalPosition.Line = actionsListView.Items.IndexOf(tb.DataContext);
				m_LocalPosition.TakeFocus = true;
				m_LocalPosition.Offset = tb.SelectionStart;
				m_LocalPosition.Length = tb.SelectionLength;
				
				ActivateRow(tb.DataContext);
			}
		}
		
		/// <summary>
		/// Same as the label handler, for a TextBox in the Action column.
		/// </summary>
		private void ActionCell_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			
			if (sender is TextBox)
			{
				var textBox = sender as TextBox;
				
				SelectAllIfRequired(textBox);
				
				m_LocalPosition.Column = (int) Columns.Action;
				m_LocalPosition.Line = actionsListView.Items.IndexOf(textBox.DataContext);
				m_LocalPosition.TakeFocus = true;
				m_LocalPosition.Offset = textBox.SelectionStart;
				m_LocalPosition.Length = textBox.SelectionLength;
				
				ActivateRow(textBox.DataContext);
			}
		}
		
		/// <summary>
		/// For the action combo box the caret comes from its inner TextBox, and the row is found by
		/// walking up the visual tree; without an inner TextBox nothing is recorded.
		/// </summary>
		private void ActionComboBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);

			if (sender is ComboBox)
			{
				var comboBox = sender as ComboBox;
				var tb = VisualHelper.FindVisualChild<TextBox>(comboBox, null);
				
				if(null == tb)
				{
					return;
				}
				
				SelectAllIfRequired(tb);
				
				var lvi = FindListitemFromVisual(comboBox);
				
				if(null != lvi)
				{
					m_LocalPosition.Column = (int) Columns.Action;
					m_LocalPosition.Line = actionsListView.Items.IndexOf(lvi.DataContext);
					m_LocalPosition.TakeFocus = true;
					m_LocalPosition.Offset = tb.SelectionStart;
					m_LocalPosition.Length = tb.SelectionLength;

					ActivateRow(lvi.DataContext);
				}
			}
		}

		/// <summary>
		/// Records the Arguments column and the selected parameter index, publishing the position
		/// directly instead of activating a row.
		/// </summary>
		private void Arguments_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			
			m_LocalPosition.Column = (int) Columns.Arguments;
			m_LocalPosition.Argument = actionArguments.parametersListView.SelectedIndex;
			FocusPosition = m_LocalPosition;
		}
		
		private void ClearSelection()
		{
			m_LocalPosition.ResetSelection();
			FocusPosition = m_LocalPosition;
		}
		
		/// <summary>
		/// Scrolls a long text back to its start when the box loses focus.
		/// </summary>
		private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);
			
			if (sender is TextBox)
			{
				var tb = sender as TextBox;
				tb.ScrollToHome();
			}
		}
		
		private void ActionComboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);
			
			ClearSelection();
		}
		
		/// <summary>
		/// A triple click selects all text in the TextBox.
		/// </summary>
		private void Cell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);

			if(e.ClickCount == 3 && sender is TextBox)
			{
				var textbox = (TextBox) sender;
				textbox.SelectAll();
			}
		}
		
		/// <summary>
		/// The click is marked handled only when the breakpoint command is present and was
		/// executed.
		/// </summary>
		private void BreakPointColumn_PreviewMouseLeftButtonUp(object sender, MouseEventArgs e)
		{
			if (ToggleBreakPointCommand is null || !ToggleBreakPointCommand.CanExecute(null))
			{
				return;
			}

			ToggleBreakPointCommand.Execute(null);
			e.Handled = true;
		}
		
		/// <summary>
		/// Expects m_LocalPosition.Line to index a row of Actions, as set when a cell of that row
		/// took focus. The condition is written back only when the dialog returns true; in
		/// read-only mode the click is just marked handled.
		/// </summary>
		private void ConditionButton_Click(object sender, RoutedEventArgs e)
		{
			if (!IsReadOnly)
			{
				var app = (DeveloperApp) Application.Current;
				var viewModel = (MacroDetailsViewModel) DataContext;
				var actionViewModel = viewModel.Actions.ElementAt(m_LocalPosition.Line);
				
				var dialog = new ExpressionBuilderDialog(((IParserEnvironment) app.Frame.RuntimeEnvironment).Builtins)
				{
					Expression = actionViewModel.Condition
					,
					Owner = app.MainWindow
				};
				
				var result = dialog.ShowDialog();
				if (result == true)
				{
					actionViewModel.Condition = dialog.Expression;
				}
			}

			e.Handled = true;
		}
		
		/// <summary>
		/// Scrolling can change scroll bar visibility, so widths are recomputed and saved as on a
		/// resize.
		/// </summary>
		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			ScaleColumnWidths(actionsListView.ActualWidth);
			AdjustColumnWidths(actionsListView.ActualWidth);
			
			if(IsLoaded)
			{
				SaveColumnWidths();
			}
		}
		
		/// <summary>
		/// ScrollIntoView and UpdateLayout make sure the row's container exists before
		/// GetListViewItem is called. When the item is already active, only the position is
		/// republished.
		/// </summary>
		private void ActivateRow(object actionItem)
		{
			actionsListView.ScrollIntoView(actionItem);
			actionsListView.UpdateLayout();
			
			var listViewItem = actionsListView.GetListViewItem(actionItem);
			
			if(listViewItem == m_ActiveListViewItem)
			{
				// If the active item is already the item index we want
				// We just need to tell the ListViewItem to focus the control at
				// that point.
				FocusPosition = m_LocalPosition;
				return;
			}
			
			DeactivateRow();
			
			// If the item is not yet selected, selecting it raises SelectionChanged, which calls
			// ActivateRow again for the now-selected item and activates it there.
			m_LocalPosition.Line = actionsListView.Items.IndexOf(actionItem);
			
			if(actionsListView.SelectedItem != actionItem)
			{
				actionsListView.SelectedItem = actionItem;
				// We will be updated through SelectionChanged event handler
				UpdateUIFromLocalPosition();
				return;
			}
			
			if(null != listViewItem)
			{
				m_ActiveListViewItem = listViewItem as MacroEditorListViewItem;
				if(null != m_ActiveListViewItem)
				{
					m_ActiveListViewItem.Activate();
				}
			}
			
			UpdateUIFromLocalPosition();
		}
		
		/// <summary>
		/// Safe to call with no active row; it then does nothing.
		/// </summary>
		private void DeactivateRow()
		{
			if(null != m_ActiveListViewItem)
			{
				m_ActiveListViewItem.Deactivate();
				m_ActiveListViewItem = null;
			}
		}
		
		/// <summary>
		/// Walks visual parents upward until a MacroEditorListViewItem is found; returns null at
		/// the tree root or at a parent that is not a Visual.
		/// </summary>
		private MacroEditorListViewItem FindListitemFromVisual(Visual childVisual)
		{
			while(null != childVisual)
			{
				if(childVisual is MacroEditorListViewItem)
				{
					return childVisual as MacroEditorListViewItem;
				}

				var parent = VisualTreeHelper.GetParent(childVisual);

				if (!(parent is Visual))
					break;

				childVisual = parent as Visual;
			}
			return null;
		}
		
		private void SelectAllIfRequired(TextBox textBox)
		{
			if(m_SelectAllRequired)
			{
				textBox.SelectAll();
				m_SelectAllRequired = false;
			}
		}
		
		/// <summary>
		/// TakeFocus is consumed once: it is read, then cleared on both the local position and the
		/// published copy, so later refreshes do not move focus.
		/// </summary>
		private void UpdateUIFromLocalPosition()
		{
			var takeFocus = m_LocalPosition.TakeFocus;
			var position = new FindPosition(m_LocalPosition) { TakeFocus = false };
			m_LocalPosition.TakeFocus = false;

			// Past the last row, nothing is updated unless ReachedEndCommand can execute; when it
			// can, a sound plays, the command runs, and the local line is clamped to the last
			// index.
			if (m_LocalPosition.Line >= actionsListView.Items.Count)
			{
				if (ReachedEndCommand is null || !ReachedEndCommand.CanExecute(null))
				{
					return;
				}

				var sp = new System.Media.SoundPlayer();
				sp.Play();

				ReachedEndCommand.Execute(null);
				m_LocalPosition.Line = actionsListView.Items.Count - 1;
			}

			actionsListView.UpdateLayout();
			FocusPosition = position;

			var lvi = actionsListView.GetListViewItem(position.Line);
			if(null != lvi)
			{
				UpdateColumnFocusAndTextSelection(lvi, position, takeFocus);
			}
		}
		
		/// <summary>
		/// Offset and Length are clamped to at least 0. The column picks a named element in the row
		/// template: txtLabel, txtCondition, cbActions for the Action column, or txtCode for
		/// comment rows in the Action and Arguments columns. A non-comment Arguments position
		/// focuses the arguments panel instead; lvi must be a MacroEditorListViewItem for these
		/// branches.
		/// </summary>
		private void UpdateColumnFocusAndTextSelection(ListViewItem lvi, FindPosition position, bool takeFocus)
		{
			var textSelection = new TextSelection
			{
				Start = Math.Max(0, position.Offset),
				Length = Math.Max(0, position.Length)
			};
			
			string elementName = null;
			switch((Columns)position.Column)
			{
				case Columns.Label:
					elementName = "txtLabel";
					break;
					
				case Columns.Condition:
					elementName = "txtCondition";
					break;
					
				case Columns.Action:
					if((lvi as MacroEditorListViewItem).IsComment)
					{
						elementName = "txtCode";
					}
					else
					{
						elementName = "cbActions";
					}
					break;
					
				case Columns.Arguments:
					if((lvi as MacroEditorListViewItem).IsComment)
					{
						elementName = "txtCode";
					}
					else if(takeFocus)
					{
						actionArguments.Focus();
					}
					break;

				default:
					if(takeFocus)
					{
						lvi.Focus();
					}
					break;
			}
			
			if (elementName != null)
			{
				FrameworkElement control = VisualHelper.FindVisualChildByName(lvi, elementName);
				
				if (null != control)
				{
					// For a combo box the selection and focus go to its PART_EditableTextBox.
					if (control is ComboBox)
					{
						var cb = control as ComboBox;
						control = VisualHelper.FindVisualChildByName(cb, "PART_EditableTextBox");
					}
						
					if (control is TextBox && !TextSelection.SelectNone.Equals(textSelection))
					{
						var textbox = control as TextBox;
						if (textSelection != TextSelection.SelectNone)
						{
							textbox.Select(textSelection.Start, textSelection.Length);
						}
					}

					if(takeFocus)
					{
						control.Focus();
					}
				}
			}
		}
		
		/// <summary>
		/// Width left after a 6 pixel margin and, when shown, the vertical scroll bar. Every column
		/// but the last is raised to its minimum, and the first column is also capped at its
		/// minimum, which fixes its width. The last column gets what is left, at least 1: from 600
		/// with a 17 pixel scroll bar, 577 remain, and if the other columns take 400 the last gets
		/// 177.
		/// </summary>
		private void AdjustColumnWidths(double availableSpace)
		{
			availableSpace -= 6.0;
			
			var scrollViewer = VisualHelper.FindVisualChild<ScrollViewer>(actionsListView, null);
			if(null != scrollViewer && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
			{
				availableSpace -= SystemParameters.VerticalScrollBarWidth;
			}
			
			var gridView = actionsListView.View as GridView;
			var columns = gridView.Columns;
			
			// Adjust widths
			for(int i = 0; i < columns.Count - 1; i++)
			{
				if(columns[i].ActualWidth < m_MinColumnWidths[i])
				{
					columns[i].Width = m_MinColumnWidths[i];
				}
				if(i == 0 && columns[i].ActualWidth > m_MinColumnWidths[i])
				{
					columns[i].Width = m_MinColumnWidths[i];
				}
				availableSpace -= columns[i].ActualWidth;
			}
			var lastColumn = columns[columns.Count - 1];
			lastColumn.Width = Math.Max(availableSpace, 1.0);
			
			// Comment rows recompute their margins after the column widths change.
			for (var i = 0; i < actionsListView.Items.Count; i++)
			{
				var lvi = actionsListView.ItemContainerGenerator.ContainerFromIndex(i) as MacroEditorListViewItem;
				if(null != lvi && lvi.IsComment)
				{
					lvi.UpdateMargins();
				}
			}
		}

		/// <summary>
		/// Scales each column by availableSpace over the old total, then raises it to its minimum:
		/// old widths 100 and 300 (total 400) with 800 available become 200 and 600.
		/// </summary>
		private void ScaleColumnWidths(double availableSpace)
		{
			availableSpace -= 6.0;
			
			var scrollViewer = VisualHelper.FindVisualChild<ScrollViewer>(actionsListView, null);
			if (null != scrollViewer && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
			{
				availableSpace -= SystemParameters.VerticalScrollBarWidth;
			}
			
			var gridView = actionsListView.View as GridView;
			var columns = gridView.Columns;
			double oldColumnWidthTotal = 0.0;
			var oldWidths = new double[columns.Count];

			for (var i = 0; i < columns.Count; i++)
			{
				oldWidths[i] = columns[i].ActualWidth;
				oldColumnWidthTotal += columns[i].ActualWidth;
			}

			// Adjust widths
			for (var i = 0; i < columns.Count; i++)
			{
				var newWidth = oldWidths[i] * availableSpace / oldColumnWidthTotal;

				if (newWidth < m_MinColumnWidths[i])
				{
					newWidth = m_MinColumnWidths[i];
				}
				columns[i].Width = newWidth;
			}
		}
		
		/// <summary>
		/// Moves up one row in the same column, only while focus is in the list and not on the
		/// first row, and asks the next focused cell to select all its text.
		/// </summary>
		private bool HandleUpKey(KeyEventArgs e)
		{
			if (actionsListView.IsKeyboardFocusWithin && m_LocalPosition.Line > 0)
			{
				m_LocalPosition.Line--;
				m_LocalPosition.TakeFocus = true;
				m_LocalPosition.ResetSelection();
				m_SelectAllRequired = true;
				UpdateUIFromLocalPosition();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Moves down one row in the same column, only while a next row exists.
		/// </summary>
		private bool HandleDownKey(KeyEventArgs e)
		{
			if(actionsListView.IsKeyboardFocusWithin && m_LocalPosition.Line + 1 < actionsListView.Items.Count)
			{
				m_LocalPosition.Line++;
				m_LocalPosition.TakeFocus = true;
				m_LocalPosition.ResetSelection();
				m_SelectAllRequired = true;
				UpdateUIFromLocalPosition();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// The select-all flag is set even when this method returns false. Shift+Tab counts as
		/// backward only when the key really is Tab.
		/// </summary>
		private bool HandleTabKey(KeyEventArgs e)
		{
			m_SelectAllRequired = true;
			bool forward = true;
			if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.Shift)
			{
				forward = false;
			}
			if (actionsListView.IsKeyboardFocusWithin)
			{
				if(forward)
				{
					ListViewItem lvi = actionsListView.GetListViewItem(actionsListView.SelectedItem);
					// From a comment row, Tab jumps to the Label cell of the next row.
					if((lvi as MacroEditorListViewItem).IsComment)
					{
					m_LocalPosition.Line++;
					m_LocalPosition.Column = (int) Columns.Label;
					m_LocalPosition.TakeFocus = true;
					UpdateUIFromLocalPosition();
					return true;
				}
					else
					{
						// From the Action column, Tab enters the first parameter of the arguments
						// panel when it has any, and otherwise moves to the next row's Label;
						// other columns fall through to default Tab traversal.
						if(m_LocalPosition.Column == (int)Columns.Action)
						{
							if(actionArguments.parametersListView.Items.Count > 0)
							{
								var lviFirstParam = actionArguments.parametersListView.Items[0];
								var lviArguments = actionArguments.parametersListView;
								var lviFirstCell = lviArguments.GetListViewItem(lviFirstParam);
								lviFirstCell.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
								return true;
							}
							else
							{
								m_LocalPosition.Line++;
								m_LocalPosition.Column = (int) Columns.Label;
								m_LocalPosition.TakeFocus = true;
								UpdateUIFromLocalPosition();
								return true;
							}
						}
					}
				}
			}
			// Inside the arguments panel, Shift+Tab on the first parameter returns to the Action
			// column, and Tab on the last parameter moves to the next row's Label; incrementing
			// past the last row is handled by UpdateUIFromLocalPosition's reached-end branch.
			if(actionArguments.IsKeyboardFocusWithin)
			{
				var lviArguments = actionArguments.parametersListView;
				var items = actionArguments.parametersListView.Items;
				
				if(!forward)
				{
					var lastItemIndex = items.Count;
					if(lastItemIndex > 0)
					{
						var lvi = items[0];
						var lviCell = lviArguments.GetListViewItem(lvi);
						
						if(lviCell.IsKeyboardFocusWithin)
						{
							m_LocalPosition.Column = (int) Columns.Action;
							m_LocalPosition.TakeFocus = true;
							UpdateUIFromLocalPosition();
							return true;
						}
					}
				}
				
				if(forward)
				{
					var lastItemIndex = items.Count;
					if(lastItemIndex > 0)
					{
						var lvi = items[items.Count - 1];
						var lviCell = lviArguments.GetListViewItem(lvi);
						if(lviCell.IsKeyboardFocusWithin)
						{
							m_LocalPosition.Line++;
							m_LocalPosition.Column = (int) Columns.Label;
							m_LocalPosition.TakeFocus = true;
							UpdateUIFromLocalPosition();
							return true;
						}
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Acts only when a TextBox has focus. Because e.Key is Enter here, HandleTabKey always
		/// treats the move as forward, even with Shift held; when it declines, focus moves to the
		/// next tab stop.
		/// </summary>
		private bool HandleEnterKey(KeyEventArgs e)
		{
			System.Windows.IInputElement focusedElement = Keyboard.FocusedElement;
			if(focusedElement is TextBox)
			{
				m_SelectAllRequired = true;
				
				// First try move to next field
				if(true == HandleTabKey(e))
				{
					return true;
				}
				
				// Move focus from text box to next tab stop
				var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
				if(((UIElement) focusedElement).MoveFocus(tRequest))
				{
					return true;
				}
			}
			return false;
		}
		
		#region Column Width Logic
		
		/// <summary>
		/// Opens or creates the key under the current user hive. VertSplitter must hold exactly two
		/// comma-separated entries; a trailing "*" selects star units, otherwise pixels, and an
		/// empty entry becomes 1, so "300*,500*" gives 300* and 500*.
		/// </summary>
		private void LoadColumnWidths()
		{
			const string regKey = @"Software\ixrinia\newlook\10.6\Macro Editor";
			RegistryKey rKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regKey);
			if (null != rKey)
			{
				try
				{
					const string valueName = @"VertSplitter";
					const int numSplitterElements = 2;
					
					string value = (string)rKey.GetValue(valueName, null);
					if (null != value)
					{
						string[] widthValues = value.Split(',');
						if (widthValues.Length == numSplitterElements)
						{
							for (int i = 0; i < numSplitterElements; i++)
							{
								GridUnitType gridUnitType = GridUnitType.Pixel;
								if (widthValues[i].EndsWith("*"))
								{
									gridUnitType = GridUnitType.Star;
									widthValues[i] = widthValues[i].TrimEnd(new [] { '*' });
								}
								double newWidth = 1.0;
								if (widthValues[i].Length > 0)
								{
									newWidth = double.Parse(widthValues[i], CultureInfo.InvariantCulture);
								}
								splitterGrid.ColumnDefinitions[i].Width = new GridLength(newWidth, gridUnitType);
							}
						}
					}
					
					const string colValueName = @"ColumnWidths";
					
					string colValue = (string)rKey.GetValue(colValueName, null);
					if (null != colValue)
					{
						var gridView = actionsListView.View as GridView;
						var columns = gridView.Columns;

						// Column widths are parsed in the invariant culture, stopping at the first
						// missing or non-positive entry; a malformed or empty entry throws
						// FormatException, caught below, which leaves the remaining columns at
						// their current widths.
						string[] colWidthValues = colValue.Split(',');
						for (int i = 0; i < columns.Count; i++)
						{
							if (i >= colWidthValues.Length)
							{
								// Probably column width info was created with an older version of the scripting tool.
								// Columns added in later versions may need to be resized.
								break;
							}
							double newWidth = double.Parse(colWidthValues[i], CultureInfo.InvariantCulture);
							if (newWidth <= 0.0)
							{
								break;
							}
							columns[i].Width = newWidth;
						}
					}
				}
				catch (InvalidOperationException)
				{
					// We'll just live without the size
				}
				catch (FormatException)
				{
					// We'll just live without the valid size
				}
			}
		}
		
		/// <summary>
		/// Splitter widths are saved from ActualWidth, rounded by Convert.ToUInt32 and always
		/// written with "*", so a reload restores them as star proportions.
		/// </summary>
		private void SaveColumnWidths()
		{
			const string regKey = @"Software\ixrinia\newlook\10.6\Macro Editor";
			RegistryKey rKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regKey);
			
			if (null != rKey)
			{
				var width = string.Empty;
				
				const int numWidths = 2;
				
				for (int i = 0; i < numWidths; i++)
				{
					if (i > 0)
					{
						width += ",";
					}
					width += Convert.ToUInt32(splitterGrid.ColumnDefinitions[i].ActualWidth).ToString(CultureInfo.InvariantCulture);
					width += "*";
				}
				const string valueName = @"VertSplitter";
				rKey.SetValue(valueName, width);

				var gridView = actionsListView.View as GridView;
				var columns = gridView.Columns;

				var columnWidth = "";
				// Column widths are saved from Width, not ActualWidth; a column whose Width is not
				// above 0 is written as an empty entry between commas.
				for (int i = 0; i < columns.Count; i++)
				{
					if (i > 0)
					{
						columnWidth += ",";
					}
					if (columns[i].Width > 0.0)
					{
						columnWidth += Convert.ToUInt32(columns[i].Width).ToString(CultureInfo.InvariantCulture);
					}
				}
				const string colValueName = @"ColumnWidths";
				rKey.SetValue(colValueName, columnWidth);
			}
		}
		
		#endregion
	}
}
