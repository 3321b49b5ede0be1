using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Designer;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ixrinia.IDE
{
	/// <summary>Interaction logic for FormIdentifyView.xaml</summary>
	public partial class FormIdentifyView : UserControl
	{
		#region Dependency properties

		public static readonly DependencyProperty ScreenProperty = DependencyProperty.RegisterAttached("Screen", typeof(Screen), typeof(FormIdentifyView), new UIPropertyMetadata(null, OnScreenChanged));

		/// <summary>
		/// When the screen changes, detach from the old screen before unloading so a late reload
		/// cannot redraw a detached view. Then load the new screen before subscribing so the first
		/// reload finds the canvas built.
		/// </summary>
		private static void OnScreenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			if (sender is FormIdentifyView view)
			{
				if (args.OldValue != null)
				{
					view.Screen.Reloaded -= view.OnScreenReloaded;
					view.Unload();
					view.Screen = null;
				}
				if (args.NewValue != null)
				{
					// Screen is a plain property here, separate from the dependency property, so
					// it must be assigned before Load, which reads Screen.ScreenData.
					view.Screen = args.NewValue as Screen;
					view.Unload();
					view.Load();
					view.Screen.Reloaded += view.OnScreenReloaded;
				}
			}
		}

		#endregion

		#region Properties

		private DesignerSettings DesignerSettings => DesignerSettings.Current;

		private ixrinia.Controls.HintAssistant HintAssistant => ixrinia.Controls.HintAssistant.Current;

		public FormIdentifyViewModel ViewModel
		{
			get { return DataContext as FormIdentifyViewModel; }
		}

		internal Screen Screen { get; set; }

		internal PresentationSpace PS => m_PS;

		internal int Columns => m_PS.Columns;

		internal int Rows => m_PS.Rows;

		public System.Collections.ObjectModel.ObservableCollection<IdentifySelection> Selections => ViewModel.Selections;

		public IdentifySelection CurrentSelection
		{
			get { return ViewModel.CurrentSelection; }
			set 
			{
				if (value != CurrentSelection)
					ViewModel.CurrentSelection = value;
			}
		}

		#endregion

		#region Locals

		private PresentationSpace m_PS;
		internal double m_CharWidth;
		internal double m_CharHeight;
		private FrameworkElement[] m_IdentifyVisuals;
		private List<FrameworkElement> m_GroupVisuals;
		private readonly Dictionary<IdentifySelection, Rectangle> m_SelectionVisuals;
		private Rectangle m_Caret;
		private Point m_ClickRowCol;
		private Path m_WindowArea;
		private Array m_ToolsMenuList;
		private ContextMenu m_ToolsMenuHolder;

		#endregion

		#region Constructors

		public FormIdentifyView()
		{
			InitializeComponent();
			m_IdentifyVisuals = null;
			m_GroupVisuals = new List<FrameworkElement>();
			m_SelectionVisuals = new Dictionary<IdentifySelection, Rectangle>();
			m_Caret = null;
			DataContextChanged += OnDataContextChanged;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
			SizeChanged += OnSizeChanged;
			IsVisibleChanged += OnIsVisibleChanged;
			canvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
			canvas.MouseLeftButtonUp += OnMouseLeftButtonUp;
			canvas.MouseRightButtonDown += OnMouseRightButtonDown;
			canvas.MouseMove += OnMouseMove;
			canvas.MouseLeave += OnMouseLeave;
			canvas.KeyDown += OnKeyDown;
			canvas.PreviewTextInput += OnPreviewTextInput;
			PropertyGridSplitter.DragCompleted += OnSplitterDragCompleted;
			LoadCustomMenuItems();
		}

		#endregion

		#region Events (overriden)

		public FormDetailsView OwnerView { get; set; }

		#endregion

		#region Events handlers

		/// <summary>
		/// Handlers are attached to each new view model. Nothing here detaches them from a previous
		/// one.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			FormIdentifyViewModel viewModel = DataContext as FormIdentifyViewModel;
			if (viewModel == null) return;
			viewModel.GroupingChanged += OnGroupingChanged;
			viewModel.WindowAreaChanged += OnWindowAreaChanged;
			viewModel.VisualsChanged += OnVisualsChanged;
			viewModel.PropertyChanged += OnViewModelPropertyChanged;
			viewModel.Selections.CollectionChanged += OnSelectionsCollectionChanged;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// OnLoaded runs while IsLoaded is already true, so this branch is only taken if the
			// event is raised before loading completes. Focus is always requested.
			if (IsLoaded == false)
			{
				// Apply property grid settings
				RootGrid.ColumnDefinitions[1].Width = new GridLength(DesignerSettings.PropertyGridSettings.PropertyGridWidth);

				// Load screen
				Load();
			}
			Focus();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Unload();
			e.Handled = true;
		}

		private void OnScreenReloaded(object sender, ixrinia.Fields.ReloadedEventArgs e)
		{
			Unload();
			Load();
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The property grid column may never take more than half the grid, which keeps the
			// screen canvas at least as wide as the grid.
			RootGrid.ColumnDefinitions[1].MinWidth = 50;
			RootGrid.ColumnDefinitions[1].MaxWidth = RootGrid.ActualWidth / 2;
			AdjustIdentifySize();
			e.Handled = true;
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// Hints are queued at Background priority so they appear after layout and
				// rendering of the newly visible view.
				Dispatcher.InvokeAsync(() =>
				{
					HintAssistant.Show("HintIdentifyPurpose");
					if (Screen != null && Screen.ScreenID != null && Screen.ScreenID.IdStrings.Count > 0)
						HintAssistant.Show("HintIdentifyScreenID");
					HintAssistant.Show("HintIdentifyDoubleClick");
					HintAssistant.Show("HintIdentifyRightClick");
				}, DispatcherPriority.Background);
			}
		}

		// Left mouse button

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point position = e.GetPosition(canvas);

			// Hide caret if being shown
			ViewModel.IsCaretVisible = false;

			// Hide rubber band
			rubberBand.Visibility = Visibility.Collapsed;

			// Cancel tooltip
			ShowHoverMessage(false, e);

			// Clear items unless CTRL or SHIFT being pressed
			if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
				ViewModel.ClearSelections(false);

			// The start cell is clamped to 0..Columns and 0..Rows. A click just past the last
			// column therefore starts at Columns, and the width clamp on release then gives that
			// edge its size.
			if (e.ClickCount == 1 && !canvas.IsMouseCaptured)
			{
				// Track the start row and column
				m_ClickRowCol.X = Math.Max(0, (int)(position.X / m_CharWidth));
				m_ClickRowCol.Y = Math.Max(0, (int)(position.Y / m_CharHeight));
				m_ClickRowCol.X = (int)Math.Min(m_ClickRowCol.X, m_PS.Columns);
				m_ClickRowCol.Y = (int)Math.Min(m_ClickRowCol.Y, m_PS.Rows);

				// Begin drag to create new selection
				canvas.CaptureMouse();
				UpdateStatusBarSizePosition((int)m_ClickRowCol.X, (int)m_ClickRowCol.Y, 1, 1);
				canvas.Focus();
			}

			// On a double click the first click has already captured the mouse and started a drag.
			// The nearest field replaces that pending area as the selection.
			if (e.ClickCount == 2)
			{
				// Get nearest field
				IdentifySelection selection = FindNearestField(position);
				rubberBand.Visibility = Visibility.Collapsed;
				AddSelection(selection);
				UpdateStatusBarSizePosition(CurrentSelection.Rect);
			}
			e.Handled = true;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (canvas.IsMouseCaptured)
			{
				// Complete drag to select area
				canvas.ReleaseMouseCapture();

				// Determine row and col where the drag ended
				Point position = e.GetPosition(canvas);
				// The end cell is not clamped to the upper edge. The width and height clamps below
				// cut the area back to the screen.
				Point endRowCol = new Point(Math.Max(0, (int)(position.X / m_CharWidth)),
					Math.Max(0, (int)(position.Y / m_CharHeight)));

				// Use the startxy and endxy to calc selected area, column and row
				int selectedColumn = (int)Math.Min(endRowCol.X, m_ClickRowCol.X);
				int selectedRow = (int)Math.Min(endRowCol.Y, m_ClickRowCol.Y);
				// Start and end cells are both inclusive, so the size is the difference plus one.
				// For example, a drag from column 5 to column 2 gives column 2, width 4.
				int selectedWidth = (int)Math.Max(1.0, Math.Abs(endRowCol.X - m_ClickRowCol.X) + 1);
				int selectedHeight = (int)Math.Max(1.0, Math.Abs(endRowCol.Y - m_ClickRowCol.Y) + 1);

				// Restrict to IDEA
				selectedWidth = Math.Min(selectedWidth, m_PS.Columns - selectedColumn);
				selectedHeight = Math.Min(selectedHeight, m_PS.Rows - selectedRow);

				// Add a new selection area
				IdentifySelection selection = new IdentifySelection(
					new Rect(selectedColumn, selectedRow, selectedWidth, selectedHeight));
				AddSelection(selection);

				// If the start was a field enclosed with attributes 
				// then update the property grid
				// This is done in properties view model when current selection changed
				ViewModel.SelectedGroup = 0;
				IdentifySelection nearest = FindNearestField(selectedRow, selectedColumn);
				// Linear buffer offset is row * Columns + column. For example, row 2, column 10 on
				// an 80-column screen is 170.
				int offset = (nearest.Top * m_PS.Columns) + nearest.Left;
				Field field = Screen.FindFieldByOffset(offset);
				if (field != null)
				{
					ViewModel.SelectedGroup = field.HostField.GroupField;
				}

				// Hide the rubberband
				rubberBand.Visibility = Visibility.Collapsed;
				UpdateStatusBarSizePosition(CurrentSelection.Rect);
			}

			e.Handled = true;
		}

		// Right mouse button

		private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point position = e.GetPosition(canvas);
			Point rowCol = new Point(Math.Max(0, (int)(position.X / m_CharWidth)),
				Math.Max(0, (int)(position.Y / m_CharHeight)));

			// If the position is not contained in any existing selection
			// then clear all and (if required) add new selection
			foreach (IdentifySelection selection in Selections)
			{
				if (selection.Rect.Contains(rowCol))
					return;
			}

			// Hide rubber band
			rubberBand.Visibility = Visibility.Collapsed;

			// Clear all current selections
			ViewModel.ClearSelections(true);

			// Get nearest field
			AddSelection(FindNearestField(position));
			UpdateStatusBarSizePosition(CurrentSelection.Rect);
		}

		// Mouse move

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			Point position = e.GetPosition(canvas);
			Point rowCol = new Point(Math.Max(0, (int)(position.X / m_CharWidth)),
				Math.Max(0, (int)(position.Y / m_CharHeight)));

			if (canvas.IsMouseCaptured)
			{
				// In dragging mode so track position to reflect size of new selection
				// Determine starty and endy
				int selectedColumn = (int)Math.Min(rowCol.X, m_ClickRowCol.X);
				int selectedRow = (int)Math.Min(rowCol.Y, m_ClickRowCol.Y);
				int selectedWidth = (int)Math.Max(1.0, Math.Abs(rowCol.X - m_ClickRowCol.X) + 1);
				int selectedHeight = (int)Math.Max(1.0, Math.Abs(rowCol.Y - m_ClickRowCol.Y) + 1);

				// Restrict to IDEA
				selectedWidth = Math.Min(selectedWidth, m_PS.Columns - selectedColumn);
				selectedHeight = Math.Min(selectedHeight, m_PS.Rows - selectedRow);

				Canvas.SetLeft(rubberBand, selectedColumn * m_CharWidth);
				Canvas.SetTop(rubberBand, selectedRow * m_CharHeight);
				rubberBand.Width = selectedWidth * m_CharWidth;
				rubberBand.Height = selectedHeight * m_CharHeight;
				rubberBand.Visibility = Visibility.Visible;
				UpdateStatusBarSizePosition(selectedColumn, selectedRow, selectedWidth, selectedHeight);
				ShowHoverMessage(false, e);
			}
			else
			{
				ShowHoverMessage(true, e);
			}
			e.Handled = true;
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			ShowHoverMessage(false, e);
		}

		// Keyboard

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// The caret moves in screen coordinates. Home, End, PageUp, PageDown and Enter limit
			// it to the host window rectangle instead of the whole screen.
			HostScreen hostScreen = Screen.HostScreen;
			switch (e.Key)
			{
				case Key.Up:

				// Up and Down wrap around. Row 0 goes up to the last row, and the last row goes
				// down to row 0.
				if (ViewModel.CaretRow > 0)
				{
					ViewModel.CaretRow--;
				}
				else
				{
					ViewModel.CaretRow = m_PS.Rows - 1;
				}
				e.Handled = true;
				break;
			case Key.Down:

				if (ViewModel.CaretRow < (m_PS.Rows - 1))
				{
					ViewModel.CaretRow++;
				}
				else
				{
					ViewModel.CaretRow = 0;
				}
				e.Handled = true;
				break;
			case Key.Left:

				ViewModel.IncrementCaretPosition(-1);
				e.Handled = true;
				break;

			case Key.Right:

				ViewModel.IncrementCaretPosition(1);
				e.Handled = true;
				break;

			case Key.Home:

				// Move to the beginning of this window
				ViewModel.CaretColumn = hostScreen.WindowColumn;
				e.Handled = true;
				break;

			case Key.End:

				// Move to the end of the current field
				ViewModel.CaretColumn = hostScreen.WindowColumn + hostScreen.WindowWidth - 1;
				e.Handled = true;
				break;

			case Key.PageUp:

				// Move to the upper of this window
				ViewModel.CaretRow = hostScreen.WindowRow;
				e.Handled = true;
				break;

			// Key.Next is the Page Down key.
			case Key.Next:

				// Move to the bottom of this window
				ViewModel.CaretRow = hostScreen.WindowRow + hostScreen.WindowHeight - 1;
				e.Handled = true;
				break;

			case Key.Delete:

				// Delete selections or delte character at caret
				if (Selections.Count > 0)
				{
					ApplicationCommands.Delete.Execute(sender, null);
				}
				else
				{
					ViewModel.DeleteCharacter();
				}
				e.Handled = true;
				break;

			case Key.Escape:

				ViewModel.IsCaretVisible = false;
				ViewModel.ClearSelections(true);
				rubberBand.Visibility = Visibility.Collapsed;
				e.Handled = true;
				break;

			case Key.Enter:

				// Move to the next row on current window, if past the bottom, move to the top of the window
				if (ViewModel.CaretRow < hostScreen.WindowRow + hostScreen.WindowHeight - 1)
				{
					ViewModel.CaretRow++;
				}
				else
				{
					ViewModel.CaretRow = hostScreen.WindowRow;
				}

				// Move to the left of the window
				ViewModel.CaretColumn = hostScreen.WindowColumn;
				e.Handled = true;
				break;

			case Key.Back:

				// Move left one position
				ViewModel.IncrementCaretPosition(-1);

				// Delete the character
				ViewModel.DeleteCharacter();
				e.Handled = true;
				break;

			case Key.A:

				// Only handle attribute if exactly in Ctrl-A state
				if (Keyboard.Modifiers != ModifierKeys.Control)
					break;

				// Have a selection?
				if (Selections.Count == 0 && ViewModel.IsCaretVisible == false)
					break;

				// If the caret is visible then add attribute at caret else setup on selection(s)
				ViewModel.IsCaretVisible = true;
				ViewModel.AddAttribute();
				ViewModel.IncrementCaretPosition(1);
				e.Handled = true;
				break;
			}
		}

		// Special text input events

		private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Typing only takes effect once there is a selection or a visible caret. Text typed
			// with neither present is ignored.
			if (Selections.Count == 0 && ViewModel.IsCaretVisible == false)
				return;

			// Skip multiple characters as its probably an extended character
			if (e.Text.Length != 1)
				return;

			ViewModel.IsCaretVisible = true;
			ViewModel.AddCharacter(e.Text[0]);
			ViewModel.IncrementCaretPosition(1);
		}

		// Update the identify visuals for the range of rows provided

		private void OnVisualsChanged(object sender, FormIdentifyViewModel.VisualsChangedEventArgs e)
		{
			// The row range is inclusive at both ends. CreateVisualsForRow ignores rows outside
			// the screen.
			for (int row = e.StartRow; row <= e.EndRow; row++)
			{
				CreateVisualsForRow(row);
			}
		}

		// Update the group grid panel

		private void OnGroupingChanged(object sender, EventArgs e)
		{
			CreateGroupVisuals();
		}

		// Update the window area hilite

		private void OnWindowAreaChanged(object sender, EventArgs e)
		{
			// Use this as an indication that a recognition has completed 
			// and don't want to be showing rubber band on top of identify
			rubberBand.Visibility = Visibility.Collapsed;
			CreateWindowArea();
		}

		// Properties changed from view model

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsCaretVisible")
			{
				ShowHideCaret();
			}

			if (e.PropertyName == "CaretRow" || e.PropertyName == "CaretColumn")
			{
				PositionCaret();
			}
		}

		// Collection of selections changed

		private void OnSelectionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Move and Replace actions are not handled. Only Add, Remove and Reset change the
			// selection rectangles.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (IdentifySelection selection in e.NewItems)
						CreateSelectionVisual(selection);
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (IdentifySelection selection in e.OldItems)
						DestroySelectionVisual(selection);
					break;
				case NotifyCollectionChangedAction.Reset:
					DestroyAllSelectionVisuals();
					break;
			}
		}

		// Splitter controls

		private void OnSplitterDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			if (sender == PropertyGridSplitter)
			{
				// The splitter width is saved as a whole number, so fractional widths are
				// truncated.
				DesignerSettings.PropertyGridSettings.PropertyGridWidth = (int)RootGrid.ColumnDefinitions[1].Width.Value;
				DesignerSettings.Save();
				AdjustIdentifySize();
			}
		}

		#endregion

		#region Setup and tear down

		/// <summary>
		/// m_PS must be set before the canvas is destroyed and rebuilt, because both size their
		/// work from the presentation space rows and columns.
		/// </summary>
		private void Load()
		{
			// Setup data access only for fast access
			m_PS = Screen.ScreenData.PS;

			// Create the canvas layout and initial visuals
			DestroyCanvas();
			CreateCanvas();
			CreateWindowArea();
			CreateAllVisuals();

			// Set the dynamic properties from expressions
			ViewModel.UpdateProperties();
		}

		private void Unload()
		{
		}

		#endregion

		#region Canvas

		private void CreateCanvas()
		{
			FormIdentifyViewModel viewModel = DataContext as FormIdentifyViewModel;
			if (viewModel == null) return;

			// Need to relate monospaced font width and height
			// so can position characters and overlap groups
			TextBlock testBlock = new TextBlock();
			testBlock.Text = "ABC123";
			testBlock.FontFamily = viewModel.MonospacedFontFamily;
			testBlock.FontSize = viewModel.MonospacedFontSize;

			testBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			m_CharWidth = testBlock.DesiredSize.Width / testBlock.Text.Length;

			// There seems to be a rendering issue when applied attributes are not displayed
			// I think its because the identify canvas height is not enough to accommodate
			// the trailing fields, so increase to 1
			m_CharHeight = testBlock.DesiredSize.Height + 1;

			// Create the visuals collection for rapid updates
			m_IdentifyVisuals = new FrameworkElement[m_PS.Rows * m_PS.Columns];
			m_GroupVisuals = new List<FrameworkElement>();

			// Allow for canvas sizing
			canvas.Width = m_PS.Columns * m_CharWidth;
			canvas.Height = m_PS.Rows * m_CharHeight;

			// Iterate through the rows and columns
			int offset = 0;
			PresentationSpaceCell prevCell = new PresentationSpaceCell();
			for (int row = 0; row < m_PS.Rows; row++)
			{
				int firstinLine = 0;
				string textLine = "";
				string dbcsTextLine = "";
				List<TextBlockElement> arrTextElements = new List<TextBlockElement>();
				// The loop runs one column past the row end so that the last pending text run is
				// flushed even when no attribute ends it.
				for (int col = 0; col < m_PS.Columns + 1; col++, offset++)
				{
					// cell stays null on the extra column, which is why prevCell is only updated
					// inside the row.
					PresentationSpaceCell cell = null;
					// When exceeding a row length, this is to ensure that the final elements are output
					if (col < m_PS.Columns)
					{
						cell = m_PS.Cell(offset);

						// Skip attributes, handled separately...
						if (!cell.IsAttribute)
						{
							char ch = cell.Character;
							// Null cells are shown as spaces so that text runs keep their cell
							// alignment.
							if (ch == '\0')
							{
								ch = ' ';
							}
							// A DBCS character takes two cells. The extra col and offset step
							// skips the second cell.
							if (Utilities.DBCS.IsDBCSCharacter(Screen.HostPage, ch))
							{
								if (textLine.Length > 0)
								{
									// Output a mono text field then merge continuing into the dbcs text line
									TextBlockElement td = new TextBlockElement();
									td.CharType = TextBlockElement.TextType.MonoText;
									td.Text = textLine;
									arrTextElements.Add(td);
									textLine = "";
								}

								// Span dbcs as need to double width for dbcs chars
								col++;
								offset++;
								dbcsTextLine += ch.ToString();
							}
							else
							{
								if (dbcsTextLine.Length > 0)
								{
									// Output a dbcs text field then merge continuing into the mono text line
									TextBlockElement th = new TextBlockElement();
									th.CharType = TextBlockElement.TextType.DbcsText;
									th.Text = dbcsTextLine;
									arrTextElements.Add(th);
									dbcsTextLine = "";
								}
								textLine += ch.ToString();
							}
							// Text cells only extend the current run. Output happens at an
							// attribute or at the end of the row.
							continue;
						}
						else
						{
							// Add an attribute image ...
							CreateAttributeImage(row, col);
						}
					}

					// If we are either at the boundary with attribute or end of current text fields
					if (textLine.Length > 0)
					{
						TextBlockElement ts = new TextBlockElement();
						ts.CharType = TextBlockElement.TextType.MonoText;
						ts.Text = textLine;
						arrTextElements.Add(ts);
					}
					if (dbcsTextLine.Length > 0)
					{
						TextBlockElement tn = new TextBlockElement();
						tn.CharType = TextBlockElement.TextType.DbcsText;
						tn.Text = dbcsTextLine;
						arrTextElements.Add(tn);
					}

					// Create the field text block ...
					if (arrTextElements.Count > 0)
					{
						// The run is coloured by the attribute cell that came before it. prevCell
						// is the attribute that opened the run.
						CreateFieldTextBlock(row, firstinLine, arrTextElements, prevCell);
					}

					// Merge in the next text to the textLine...
					textLine = "";
					dbcsTextLine = "";
					arrTextElements.Clear();
					// The next run starts in the cell after the attribute or flush point.
					firstinLine = col + 1;
					if (col < m_PS.Columns)
					{
						prevCell = cell;
					}
				}
				// The extra flush column also advanced offset, so offset is stepped back to keep
				// it at row * Columns for the next row.
				offset--;
			}
		}

		private void DestroyCanvas()
		{
			// Remove the visuals from the canvas
			for (int i = canvas.Children.Count - 1; i >= 0; i--)
			{
				UIElement child = canvas.Children[i];
				if (child is TextBlock || child is Image)
					canvas.Children.Remove(child);
			}
			if (m_IdentifyVisuals != null)
			{
				// The array slots are cleared here, but CreateCanvas allocates a new array anyway.
				for (int i = m_IdentifyVisuals.Length - 1; i >= 0; i--)
				{
					if (m_IdentifyVisuals[i] != null)
						canvas.Children.Remove(m_IdentifyVisuals[i]);
					m_IdentifyVisuals[i] = null;
				}
			}
			foreach (FrameworkElement element in m_GroupVisuals)
				canvas.Children.Remove(element);
			m_GroupVisuals.Clear();

			// Also clear out window area and carets
			if (m_WindowArea != null)
				canvas.Children.Remove(m_WindowArea);
			m_WindowArea = null;
			if (m_Caret != null)
			{
				m_Caret.Visibility = Visibility.Collapsed;
				canvas.Children.Remove(m_Caret);
			}
			m_Caret = null;
		}

		private void CreateAttributeImage(int row, int column)
		{
			Image image = new Image();
			image.Height = 5;
			image.Width = 5;
			image.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Attribute.png"));

			// Insert the attribute border on the canvas in below the rubber band and above others
			int index = canvas.Children.IndexOf(rubberBand);
			canvas.Children.Insert(index, image);

			// Center to a cell
			Canvas.SetLeft(image, column * m_CharWidth + (m_CharWidth - image.Width ) / 2);
			Canvas.SetTop(image, row * m_CharHeight + (m_CharHeight - image.Height) / 2);
		}

		private void CreateFieldTextBlock(int row, int column, List<TextBlockElement> arrTextElements, PresentationSpaceCell attributes)
		{
			foreach (TextBlockElement te in arrTextElements)
			{
				TextBlock block = new TextBlock();

				if (te.CharType == TextBlockElement.TextType.DbcsText)
				{
					// DBCS runs use a font size of twice the cell width, so each glyph roughly
					// fills two cells.
					block.FontSize = m_CharWidth * 2;
				}

				// Non-display fields keep their trailing spaces but show every other character as
				// a bullet.
				string renderText = attributes.IsDisplay ? te.Text : ConvertHiddenText(te.Text);
				renderText = renderText.Replace(Utilities.DBCS.ShiftOutCharacter, '►');
				renderText = renderText.Replace(Utilities.DBCS.ShiftInCharacter, '◄');
				// Spaces become non-breaking spaces so that runs of blanks keep their width and
				// are not collapsed.
				renderText = renderText.Replace(' ', '\u00A0'); // Force XSmart to display space chars in OOI :) 
				block.Text = renderText;

				block.TextTrimming = TextTrimming.None;
				block.TextWrapping = TextWrapping.NoWrap;

				HostColors color = attributes.Color;
				// LimeGreen is used when the host colour matches none of the listed cases.
				Color rgb = Colors.LimeGreen;
				switch (color)
				{
					case HostColors.Black: rgb = Colors.Black; break;
					case HostColors.Blue: rgb = Color.FromRgb(120, 144, 240); break;
					case HostColors.Green: rgb = Color.FromRgb(36, 216, 48); break;
					case HostColors.Cyan: rgb = Color.FromRgb(88, 240, 240); break;
					case HostColors.Red: rgb = Color.FromRgb(240, 24, 24); break;
					case HostColors.Magenta: rgb = Colors.Magenta; break;
					case HostColors.Yellow: rgb = Colors.Yellow; break;
					case HostColors.White: rgb = Colors.White; break;
				}

				// If non-display then set 
				if (attributes.IsDisplay == false)
				{
					rgb = Colors.DarkGray;
				}

				// Reverse image swaps the colours, so the field colour becomes the background
				// behind black text.
				if (attributes.IsReverseImage)
				{
					block.Background = new SolidColorBrush(rgb);
					block.Foreground = new SolidColorBrush(Colors.Black);
				}
				else
				{
					block.Foreground = new SolidColorBrush(rgb);
					block.Background = new SolidColorBrush(Colors.Black);
				}

				if (attributes.IsUnderlined)
				{
					TextDecoration underline = new TextDecoration();
					underline.Pen = new Pen(block.Foreground, 1);
					underline.PenThicknessUnit = TextDecorationUnit.FontRecommended;
					TextDecorationCollection myCollection = new TextDecorationCollection();
					myCollection.Add(underline);
					block.TextDecorations = myCollection;
				}

				// Insert the text block on the canvas in below the rubber band and above the attributes
				int index = canvas.Children.IndexOf(rubberBand);
				canvas.Children.Insert(index, block);

				// Move to the position of the field
				Canvas.SetLeft(block, column * m_CharWidth);
				Canvas.SetTop(block, row * m_CharHeight);

				// If dbcs then accommodate double chars
				column += te.CharType == TextBlockElement.TextType.MonoText ? te.Text.Length : te.Text.Length * 2;
			}
		}

		#endregion

		#region Selections

		/// <summary>
		/// The view model adds the selection, which raises CollectionChanged and creates the
		/// rectangle. Only then can every rectangle be positioned in canvas units.
		/// </summary>
		private void AddSelection(IdentifySelection selection)
		{
			// Add a view model - this updates the collection triggering new visual but needs domain to position
			ViewModel.AddSelection(selection);
			foreach (IdentifySelection item in Selections)
			{
				PositionSelectionVisual(item);
			}
		}

		private void CreateSelectionVisual(IdentifySelection selection)
		{
			// A selection already in the map keeps its rectangle, so adding a duplicate does not
			// create a second one.
			if (m_SelectionVisuals.ContainsKey(selection) == false)
			{
				Rectangle rectangle = new Rectangle();
				rectangle.StrokeThickness = 1;
				rectangle.Stroke = new SolidColorBrush(Color.FromRgb(105, 161, 191));
				rectangle.Fill = new SolidColorBrush(Color.FromArgb(128, 210, 230, 250));

				// Insert the selection visual on the canvas in below the rubber band and above the attributes
				int index = canvas.Children.IndexOf(rubberBand);
				canvas.Children.Insert(index, rectangle);
				m_SelectionVisuals[selection] = rectangle;
			}
		}

		private void DestroySelectionVisual(IdentifySelection selection)
		{
			if (m_SelectionVisuals.ContainsKey(selection))
			{
				Rectangle rectangle = m_SelectionVisuals[selection];
				canvas.Children.Remove(rectangle);
				m_SelectionVisuals.Remove(selection);
			}
		}

		private void DestroyAllSelectionVisuals()
		{
			foreach (Rectangle rectangle in m_SelectionVisuals.Values)
			{
				canvas.Children.Remove(rectangle);
			}
			m_SelectionVisuals.Clear();
		}

		/// <summary>
		/// Selections are in cell units, and rectangles are in canvas pixels.
		/// </summary>
		private void PositionSelectionVisual(IdentifySelection selection)
		{
			Rectangle rectangle = m_SelectionVisuals[selection];
			rectangle.Width = selection.Width * m_CharWidth;
			rectangle.Height = selection.Height * m_CharHeight;
			Canvas.SetLeft(rectangle, selection.Left * m_CharWidth);
			Canvas.SetTop(rectangle, selection.Top * m_CharHeight);
		}

		#endregion

		#region Window area

		#region Methods

		/// <summary>
		/// The overlay dims everything outside the host window. Screens without a screen ID are
		/// left as they are.
		/// </summary>
		private void CreateWindowArea()
		{
			if (null == Screen.ScreenID)
			{
				return;
			}
			// If the window size is full screen then hide window area rather than clear
			// as this will also have the effect of clearing windows that are full
			// screen already on display
			if (Screen.HostScreen.WindowColumn == 0 && Screen.HostScreen.WindowRow == 0 &&
				Screen.HostScreen.WindowWidth == m_PS.Columns && Screen.HostScreen.WindowHeight == m_PS.Rows)
			{
				if (m_WindowArea != null)
				{
					canvas.Children.Remove(m_WindowArea);
					m_WindowArea = null;
					Changed();
				}
				return;
			}

			// Window area is the whole screen (0, 0, PS_Cols * CharWidth, PS_Rows * CharHeight)
			// excluding the window rectangle (WindowCol, WindowRow, WindowWidth * CharWidth, WindowHeight * CharHeight)

			// Build up the path ...
			Rect screenRect = new Rect(0, 0, m_PS.Columns * m_CharWidth, m_PS.Rows * m_CharHeight);
			Rect windowRect = new Rect(Screen.HostScreen.WindowColumn * m_CharWidth, Screen.HostScreen.WindowRow * m_CharHeight,
				Screen.HostScreen.WindowWidth * m_CharWidth, Screen.HostScreen.WindowHeight * m_CharHeight);
			// Exclude subtracts the window rectangle from the whole screen, so the window is left
			// as an undimmed hole.
			CombinedGeometry geometry = new CombinedGeometry();
			geometry.GeometryCombineMode = GeometryCombineMode.Exclude;
			geometry.Geometry1 = new RectangleGeometry(screenRect);
			geometry.Geometry2 = new RectangleGeometry(windowRect);

			// First time around create the Path ...
			if (m_WindowArea == null)
			{
				m_WindowArea = new Path();

				// Insert the window area on the canvas in below the rubber band and above the texts and attributes visual
				int index = canvas.Children.IndexOf(rubberBand);
				canvas.Children.Insert(index, m_WindowArea);
			}

			// Set dimmed gray over all of the screen will be transparent in the window area
			m_WindowArea.Fill = new SolidColorBrush(Colors.DimGray);
			m_WindowArea.Opacity = 0.5;

			// Set the window area path
			m_WindowArea.Data = geometry;
		}

		#endregion

		#endregion

		#region Utilities

		/// <summary>
		/// Find nearest field from point in identify canvas
		/// </summary>
		/// <param name="point">Point to locate, either singular or a rectangular area from rubber band</param>
		/// <returns>IdentifySelection containing the selected start/end coordinates</returns>
		private IdentifySelection FindNearestField(Point point)
		{
			// Calc row and column and the equivalent offset
			int row = (int)(point.Y / m_CharHeight);
			int col = (int)(point.X / m_CharWidth);
			return FindNearestField(row, col);
		}

		/// <summary>
		/// Find nearest field from row, col
		/// </summary>
		/// <param name="row">Row to start</param>
		/// <param name="col">Column to start</param>
		/// <returns>IdentifySelection containing the selected start/end coordinates</returns>
		private IdentifySelection FindNearestField(int row, int col)
		{
			// Start->end col identify nearest field start/end coordinates
			col = Math.Min(col, m_PS.Columns - 1);
			row = Math.Min(row, m_PS.Rows - 1);
			int minCol = col;
			// maxCol is exclusive. The area covers the columns from minCol up to, but not
			// including, maxCol.
			int maxCol = col + 1;
			int offset = row * m_PS.Columns + col;
			// An attribute cell, whether from the host or added by the user, selects just that
			// single cell.
			if (IsAttributeOrUserAttribute(offset) == false)
			{
				// Locate field containing this col
				IdentifyMapData data = Screen.IdentifyMap[offset];
				if (data.Class != FieldClass.None)
				{
					FieldClass fieldClass = data.Class;
					offset = row * m_PS.Columns + minCol;

					// Adjust left as long as last item on left is identified as same field class
					while (minCol > 0)
					{
						data = Screen.IdentifyMap[offset - 1];
						if (data.Class != fieldClass)
							break;
						if (m_PS.Cell(offset - 1).IsAttribute)
							break;
						minCol--;
						offset--;
					}

					// Adjust right as long as last item is identified as same field class
					offset = row * m_PS.Columns + maxCol;
					while (maxCol < m_PS.Columns)
					{
						data = Screen.IdentifyMap[offset];
						if (data.Class != fieldClass)
							break;
						if (m_PS.Cell(offset).IsAttribute)
							break;
						maxCol++;
						offset++;
					}
				}
				else
				{
					// Neither identified not recognised so just use contiguous non-attribute text
					offset = row * m_PS.Columns + minCol;

					// Adjust left as long as last item on left is same text state as left item
					while (minCol > 0)
					{
						if (IsAttributeOrUserAttribute(offset - 1)) break;
						minCol--;
						offset--;
					}

					// Adjust right as long as last item on right is same text state as right item
					offset = row * m_PS.Columns + maxCol;
					while (maxCol < m_PS.Columns)
					{
						if (IsAttributeOrUserAttribute(offset)) break;
						maxCol++;
						offset++;
					}
				}
			}

			// Create the new selection area from the min and max cols
			return new IdentifySelection(new Rect(new Point(minCol, row), new Point(maxCol, row + 1)));
		}

		private void CreateAllVisuals()
		{
			for (int row = 0; row < m_PS.Rows; row++)
			{
				CreateVisualsForRow(row);
			}
		}

		private void CreateGroupVisuals()
		{
			foreach (FrameworkElement element in m_GroupVisuals)
				canvas.Children.Remove(element);
			m_GroupVisuals.Clear();
			// Group 0 means no group, so no outlines are drawn.
			if (ViewModel.SelectedGroup != 0)
			{
				for (int f = 0; f < Screen.FieldCount; f++)
				{
					Field field = Screen[f];
					if (field.HostField.GroupField == ViewModel.SelectedGroup)
					{
						Ellipse grouping = new Ellipse();
						grouping.Stroke = new SolidColorBrush(Colors.Yellow);
						grouping.Height = m_CharHeight;
						// Each outline covers the field's host length on a single row.
						grouping.Width = field.HostLength * m_CharWidth;

						// Insert the grouping on the canvas in below the rubber band and above the attributes
						int index = canvas.Children.IndexOf(rubberBand);
						canvas.Children.Insert(index, grouping);
						Canvas.SetLeft(grouping, field.HostColumn * m_CharWidth);
						Canvas.SetTop(grouping, field.HostRow * m_CharHeight);
						m_GroupVisuals.Add(grouping);
					}
				}
			}
		}

		/// <summary>
		/// Create the identify visuals for a row
		/// </summary>
		/// <param name="row">Identify visual row to create (0...PS.Rows-1) </param>
		/// <remarks>
		/// This will merge neighbouring contiguous fields of the same editable attribation state
		/// into a single textblock for visual perfomance and better recognition interposition
		/// The reset of the text blocks are created on the canvas at time of binding of the screen
		/// as these text blocks merge/separate when recognition/identification data changes ...
		/// The cols will be same so key is at row,col where the text block begins ...
		/// </remarks>
		/// 
		private void CreateVisualsForRow(int row)
		{
			FormIdentifyViewModel viewModel = DataContext as FormIdentifyViewModel;
			if (viewModel == null) return;
			if (row < 0 || row >= m_PS.Rows) return;
			for (int col = 0; col < m_PS.Columns; col++)
			{
				int offset = row * m_PS.Columns + col;
				IdentifyMapData data = Screen.IdentifyMap[offset];

				// If the cell is not identified or recognised or attribute or has screen id then ensure the visual is removed and continue
				if (data.IsNewText == false && data.IsNewAttribute == false && data.IsScreenID == false && data.IsIdentified == false)
				{
					if (m_IdentifyVisuals[offset] != null)
					{
						canvas.Children.Remove(m_IdentifyVisuals[offset]);
						m_IdentifyVisuals[offset] = null;
					}
					continue;
				}

				// Merge contiguous field regions of same textual/attribute state, start at col
				int fromOffset = offset;
				int fromColumn = col;

				// Extend to right
				int toOffset = offset;
				int toColumn = col;
				// A run grows right only while the next cell has the same new-text, new-attribute,
				// identified and screen-ID flags, and the same class when identified. Attribute
				// cells never merge, so each one keeps its own one-cell visual.
				while (toColumn < m_PS.Columns - 1)
				{
					IdentifyMapData nextdata = Screen.IdentifyMap[toOffset + 1];

					// Only merge new fields for text or attribute 
					if (data.IsNewAttribute == true || m_PS.Cell(toOffset).IsAttribute == true ||
						(nextdata.IsNewText == false && m_PS.Cell(toOffset + 1).IsAttribute == true) ||
						data.IsNewText != nextdata.IsNewText || data.IsNewAttribute != nextdata.IsNewAttribute ||
						data.IsIdentified != nextdata.IsIdentified || data.IsScreenID != nextdata.IsScreenID ||
						(data.IsIdentified && data.Class != nextdata.Class))
						break;

					// Remove the subsumed visual here and it will be added at the end of the column loop
					if (m_IdentifyVisuals[toOffset + 1] != null)
					{
						canvas.Children.Remove(m_IdentifyVisuals[toOffset + 1]);
						m_IdentifyVisuals[toOffset + 1] = null;
					}
					toColumn++;
					toOffset++;
				}

				// Create a new mono visual ...
				FrameworkElement element = null;
				bool isattribute = false;
				if (data.IsNewAttribute == true)
				{
					isattribute = true;
				}
				else
				{
					if (data.IsNewText == false && m_PS.Cell(fromOffset).IsAttribute == true)
					{
						isattribute = true;
					}
				}

				if (isattribute)
				{
					System.Windows.Controls.Border border = null;

					// Attributes are rubber bands around grayscale channel/host data
					// reuse any existing or create a new one
					if (m_IdentifyVisuals[fromOffset] != null)
					{
						if (m_IdentifyVisuals[fromOffset].GetType() == typeof(System.Windows.Controls.Border))
						{
							border = (System.Windows.Controls.Border)m_IdentifyVisuals[fromOffset];
						}
						else
						{
							canvas.Children.Remove(m_IdentifyVisuals[fromOffset]);
							m_IdentifyVisuals[fromOffset] = null;
						}
					}
					if (border == null)
					{
						border = new System.Windows.Controls.Border();
					}

					// This border holds a 5x5 attribute image sized to one cell

					Image image = new Image();
					image.Height = 5;
					image.Width = 5;
					image.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Attribute.png"));

					border.Child = image;

					border.Width = m_CharWidth;
					border.Height = m_CharHeight;

					// Colors
					// For new attributes, use DarkMagenta background or if host attribute use DarkCyan background
					border.Background = data.IsNewAttribute ? new SolidColorBrush(Colors.DarkMagenta) : new SolidColorBrush(Colors.DarkCyan);

					// Store as master
					element = border;
				}
				else
				{
					// This is a mono text block or transparent spacer 
					// reuse any existing or create a new one
					TextBlock block = null;
					if (m_IdentifyVisuals[fromOffset] != null)
					{
						if (m_IdentifyVisuals[fromOffset].GetType() == typeof(TextBlock))
						{
							block = (TextBlock)m_IdentifyVisuals[fromOffset];
						}
						else
						{
							canvas.Children.Remove(m_IdentifyVisuals[fromOffset]);
							m_IdentifyVisuals[fromOffset] = null;
						}
					}
					if (block == null)
					{
						block = new TextBlock();
					}

					if (data.IsNewText || data.IsNewAttribute)
					{
						// New texts or new attributes are identifiable using special highlight colors
						block.Foreground = Brushes.Yellow;
						block.Background = Brushes.DarkMagenta;
					}
					else
					{
						if (data.IsIdentified)
						{
							// Identified host fields get special highlight colors
							block.Foreground = Brushes.White;
							block.Background = Brushes.DarkCyan;
						}
						else
						{
							// Host fields are invisible
							block.Foreground = Brushes.Transparent;
							block.Background = Brushes.Transparent;
						}
					}

					block.Text = "";

					// Each pass adds one character to the block. For a DBCS character c is stepped
					// past its second cell, so the block text can be shorter than the cell count.
					for (int c = fromOffset; c <= toOffset; c++)
					{
						// Transparent font will show host text color unless identified/new/dbsc

						// Get the char or space
						char ch = (char)m_PS[c];
						char renderCh = ch == '\0' ? ' ' : ch;

						// Convert font character values (where needed) to UI usable ones
						if (renderCh == Utilities.DBCS.ShiftOutCharacter)
							renderCh = '►';
						else if (renderCh == Utilities.DBCS.ShiftInCharacter)
							renderCh = '◄';

						// Handle hidden attribute
						PresentationSpaceCell attributes = m_PS.Cell(c);
						if (attributes.IsDisplay == false)
						{
							renderCh = '●';
						}

						// Overlay new text (esp. shift-out etc.)
						data = Screen.IdentifyMap[c];
						if (data.IsNewText == true)
							renderCh = data.Character;

						// Make white space visible
						if (renderCh == ' ')
							renderCh = '\u00A0';

						// Merge the character or space that maybe invisible
						block.Text += renderCh.ToString();

						// If a dbcs then increment due to an attribute that occupies the cell
						if (Utilities.DBCS.IsDBCSCharacter(Screen.HostPage, ch))
							c++;
					}

					// Font (needed because side panel washes out tab-stop)
					block.FontFamily = viewModel.MonospacedFontFamily;
					block.FontSize = viewModel.MonospacedFontSize;

					// Store this mono merged text as master
					element = block;
				}

				// Remove any stale visual from the canvas
				if (m_IdentifyVisuals[fromOffset] != element || data.IsScreenID == true)
				{
					if (m_IdentifyVisuals[fromOffset] != null)
					{
						canvas.Children.Remove(m_IdentifyVisuals[fromOffset]);
						m_IdentifyVisuals[fromOffset] = null;
					}
				}

				// If at screen ID position then show animated ellipse around field
				if (data.IsScreenID == true)
				{
					System.Windows.Controls.Border border = CreateAnimatedBorder(element);
					element = border;
				}

				// If new visual then add to canvas
				if (m_IdentifyVisuals[fromOffset] != element)
				{
					// Insert the visual on the canvas in below the rubber band and above the attributes
					int index = canvas.Children.IndexOf(rubberBand);
					canvas.Children.Insert(index, element);

					// Set position when not in canvas ...
					Canvas.SetLeft(element, fromColumn * m_CharWidth);
					Canvas.SetTop(element, row * m_CharHeight);

					// Attach new visual at pos
					m_IdentifyVisuals[fromOffset] = element;
				}

				// Advance 
				col = toColumn;
			}
		}

		private string ConvertHiddenText(string text)
		{
			// Replace everything up to the trailing spaces with ● keeping the original length
			int i = text.Length - 1;
			for (; i >= 0; i--)
			{
				if (text[i] != ' ')
				{
					break;
				}
			}
			if (i >= 0)
			{
				var originalLength = text.Length;
				text = text.Remove(0, i + 1);
				text = text.PadLeft(originalLength, '●');
			}
			return text;
		}

		private void ShowHoverMessage(bool show, MouseEventArgs e)
		{
			// Only show hover message if not editing
			if (ViewModel.IsCaretVisible)
				show = false;

			if (show)
			{
				Point position = e.GetPosition(canvas);
				// Cell indexes are not clamped here. The range check below rejects points outside
				// the grid.
				Point rowCol = new Point((int)(position.X / m_CharWidth), (int)(position.Y / m_CharHeight));
				int col = (int)rowCol.X;
				int row = (int)rowCol.Y;

				if (col >= 0 && col < m_PS.Columns && row >= 0 && row < m_PS.Rows)
				{
					int offset = row * m_PS.Columns + col;
					IdentifyMapData data = Screen.IdentifyMap[offset];

					// Only show hover hint if identified/recognised or new text or attribute or screenID
					if (data.IsIdentified == false && data.IsNewAttribute == false && data.IsNewText == false &&
						data.IsScreenID == false && data.Class == FieldClass.Unknown)
						show = false;

					// Show buffer 'pos' in 1-based unit
					if (show)
					{
						FieldClassesToStringConverter converter = new FieldClassesToStringConverter();

						string message = (string)converter.Convert(data.Class, typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture);
						if (data.IsScreenID == true)
							message += " (+ Screen ID)";

						// Move to the point then down underneath cell ...
						Canvas.SetLeft(HoverMessage, position.X);
						// The message is placed one cell height plus 4 pixels below the pointer,
						// so it does not cover the cell under it.
						Canvas.SetTop(HoverMessage, position.Y + m_CharHeight + 4);

						if (data.IsIdentified)
						{
							HoverMessageImage.Source = ResourceHelper.LoadImage("lookIdentifyImage", "lookDefaultImage");
						}
						else
						{
							HoverMessageImage.Source = ResourceHelper.LoadImage("lookRecognisedImage", "lookDefaultImage");
						}
						HoverMessageText.Text = message;

						HoverMessage.Visibility = Visibility.Visible;
						return;
					}
				}
			}
			HoverMessage.Visibility = Visibility.Hidden;
		}

		private void ShowHideCaret()
		{
			if (ViewModel.IsCaretVisible)
			{
				// If currently showing then skip otherwise create it
				if (m_Caret == null)
				{
					// Position at first selection
					IdentifySelection selection = Selections[0];
					ViewModel.CaretRow = selection.Top;
					ViewModel.CaretColumn = selection.Left;

					// Hide the rubberband and reset all the selections (if any are made)
					rubberBand.Visibility = Visibility.Collapsed;
					ViewModel.ClearSelections(true);

					// Allocate it
					m_Caret = new Rectangle();
					m_Caret.Fill = new SolidColorBrush(Colors.White);
					m_Caret.Width = m_CharWidth;
					m_Caret.Height = m_CharHeight;
					m_Caret.Name = "caret";

					// Insert the caret on the canvas in below the rubber band and above the attributes
					int index = canvas.Children.IndexOf(rubberBand);
					canvas.Children.Insert(index, m_Caret);
					PositionCaret();

					// Register this and let it out ....
					NameScope.SetNameScope(this, new NameScope());
					this.RegisterName(m_Caret.Name, m_Caret);

					// From half opacity to none ...
					DoubleAnimation storyFade = new DoubleAnimation();
					storyFade.From = 1.0;
					storyFade.To = 0.0;
					storyFade.Duration = TimeSpan.FromSeconds(0.3);
					Storyboard.SetTargetName(storyFade, m_Caret.Name);
					Storyboard.SetTargetProperty(storyFade, new PropertyPath(OpacityProperty));

					// From none to half opacity ...
					DoubleAnimation storyShow = new DoubleAnimation();
					storyShow.From = 0.0;
					storyShow.To = 1.0;
					storyShow.Duration = TimeSpan.FromSeconds(0.5);
					Storyboard.SetTargetName(storyShow, m_Caret.Name);
					Storyboard.SetTargetProperty(storyShow, new PropertyPath(OpacityProperty));

					// Storyboard...               
					Storyboard storyboard = new Storyboard();
					// Fade out over 0.3 s, then in over 0.5 s, auto-reversed and repeated, which
					// makes the caret blink.
					storyboard.AutoReverse = true;
					storyboard.RepeatBehavior = RepeatBehavior.Forever;
					storyboard.Children.Add(storyFade);
					storyboard.Children.Add(storyShow);
					storyboard.Begin(this);
				}
			}
			else
			{
				if (m_Caret != null)
				{
					// Remove and de-allocate the caret  ...
					// Not sure whether to freeze hence this work around
					// You need to ensure that the animation is removed then
					// the root visual is removed, otherwise it will try to animate a disconnected visual and fail  
					m_Caret.Visibility = Visibility.Collapsed;
					canvas.Children.Remove(m_Caret);
					m_Caret = null;
				}
			}
		}

		private void PositionCaret()
		{
			if (m_Caret != null)
			{
				// Resize width to match underlying character
				int charwidth = 1;
				int offset = ViewModel.CaretRow * m_PS.Columns + ViewModel.CaretColumn;
				PresentationSpaceCell cell = m_PS.Cell(offset);
				// The caret covers two cells when it is on a DBCS character.
				if (Utilities.DBCS.IsDBCSCharacter(Screen.HostPage, cell.Character))
				{
					charwidth = 2;
				}
				m_Caret.Width = m_CharWidth * charwidth;

				// Move into the caret position ...
				Canvas.SetLeft(m_Caret, ViewModel.CaretColumn * m_CharWidth);
				Canvas.SetTop(m_Caret, ViewModel.CaretRow * m_CharHeight);

				UpdateStatusBarSizePosition(ViewModel.CaretColumn, ViewModel.CaretRow, 1, 1);
			}
		}

		#endregion

		#region Commands

		private void CanExportToNL(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void DoExportToNL(object sender, ExecutedRoutedEventArgs e)
		{
			// Show file dialog ...
			CommonFileDialog dialog = new CommonFileDialog(FileDialogAction.Save);
			dialog.Title = "Select a host file";
			dialog.Filters.Add(new CommonFileDialog.FileFilter("Host File (*.nl)", "*.nl"));
			dialog.DefaultExtension = ".nl";
			// Cancelling the dialog writes nothing.
			if (dialog.ShowSaveAsDialog(Application.Current.MainWindow) == false)
			{
				return;
			}

			// Save as a host file in .nl format
			Screen.ScreenData.Save(dialog.FileName);
		}

		private void CanSetDefaultScreenID(object sender, CanExecuteRoutedEventArgs e)
		{
			// CanExecute stays false unless a screen with a presentation space is loaded.
			if (Screen != null && Screen.HasPs)
				e.CanExecute = true;
		}

		private void DoSetDefaultScreenID(object sender, ExecutedRoutedEventArgs e)
		{
			SidRepository sidRepository = ServiceProvider.Current.GetService<SidRepository>();
			ScreenID scrnID = new ScreenID();
			Screen.ExtractScreenID(scrnID);

			// No ScreenID then add best default and try again
			if (scrnID.IdStrings.Count == 0)
			{
				HintAssistant.ShowError("HintNoScreenID",
					() =>
					{
						ixrinia.Recognition.SidFind.ApplyBestScreenID(Screen.HostScreen);
						CreateAllVisuals();
						Screen.ExtractScreenID(scrnID);
						if (scrnID.IdStrings.Count > 0)
						{
							IdentifyCommands.SetDefaultScreenID.Execute(null, this);
						}
					});
				return;
			}
			else if (scrnID.IdStrings.Count > 0)
			{
				sidRepository.DefaultScreenID = scrnID;
				HintAssistant.ShowNote("The default screen ID position has now been set.");
			}
		}

		private void CanClearDefaultScreenID(object sender, CanExecuteRoutedEventArgs e)
		{
			SidRepository sidRepository = ServiceProvider.Current.GetService<SidRepository>();
			e.CanExecute = sidRepository.DefaultScreenID != null;
		}

		private void DoClearDefaultScreenID(object sender, ExecutedRoutedEventArgs e)
		{
			SidRepository sidRepository = ServiceProvider.Current.GetService<SidRepository>();
			sidRepository.DefaultScreenID = null;
			HintAssistant.ShowNote("The default screen ID position has now been cleared.");
		}

		#endregion

		#region Adjusting identify size
		private void AdjustIdentifySize()
		{
			// Get the available area
			double width = canvasPanel.ActualWidth;
			double height = canvasPanel.ActualHeight;

			// Adjust the identify size if needed
			if (canvas.Width > width || canvas.Height > height)
			{
				double newScale = 0.0;
				double availableWidth = canvas.Height * width / canvas.Width;
				double availableHeight = canvas.Width * height / canvas.Height;
				if (availableWidth < height)
				{
					newScale = width / canvas.Width;
				}
				else if (availableWidth == height && availableHeight == width)
				{
					newScale = 1.0;
				}
				else
				{
					newScale = height / canvas.Height;
				}

				ScaleTransform transform = new ScaleTransform();
				transform.ScaleX = newScale;
				transform.ScaleY = newScale;
				canvas.LayoutTransform = transform;
			}
			else
			{
				canvas.LayoutTransform = null;
			}

			// Invalidate selection rectangle
			foreach (IdentifySelection selection in Selections)
			{
				PositionSelectionVisual(selection);
			}
		}
		#endregion

		#region Support

		/// <summary>
		/// True for host attribute cells and for attributes added in the identify map.
		/// </summary>
		private bool IsAttributeOrUserAttribute(int offset)
		{
			// Check if the current offset is an attribute byte
			PresentationSpaceCell cell = m_PS.Cell(offset);
			if (cell.IsAttribute == true)
				return true;

			// Check if the current offset is  user attribute byte
			IdentifyMapData data = Screen.IdentifyMap[offset];
			if (data.IsNewAttribute == true)
				return true;

			return false;
		}

		// Menu support

		private static Array CopyMenuSubItems(Menu menu)
		{
			// Create target array
			object[] targetArray = new object[menu.Items.Count];

			// Copy the items to an array
			menu.Items.CopyTo(targetArray, 0);

			// Remove original items
			foreach (object obj in targetArray)
			{
				menu.Items.Remove(obj);
			}

			// Return the array of items
			return targetArray;
		}

		private void LoadCustomMenuItems()
		{
			// Load template menu list
			Menu menu = (Menu)TryFindResource("Menu.Tools");
			m_ToolsMenuList = CopyMenuSubItems(menu);

			// Create a holder for the menu items at the base of the visual tree that will own them
			m_ToolsMenuHolder = new ContextMenu();
			foreach (object obj in m_ToolsMenuList)
			{
				m_ToolsMenuHolder.Items.Add(obj);
			}
		}

		/// <summary>
		/// Moves the view's tools items into the main Tools menu. It does nothing when that menu
		/// cannot be found.
		/// </summary>
		public void AddUIElements()
		{
			DeveloperApp app = (DeveloperApp)Application.Current;
			DeveloperFrame mainWindow = (DeveloperFrame)app.MainWindow;

			// Locate the host menu item
			MenuItem hostMenu = (MenuItem)mainWindow?.mainMenu.FindName("toolsMenu");
			if (hostMenu == null)
				return;

			// Remove from the items holder menu and add into target menu
			foreach (object obj in m_ToolsMenuList)
			{
				m_ToolsMenuHolder.Items.Remove(obj);
				hostMenu.Items.Add(obj);
			}
		}

		/// <summary>
		/// Moves the items back to the holder, so they leave the main Tools menu.
		/// </summary>
		public void RemoveUIElements()
		{
			DeveloperApp app = (DeveloperApp)Application.Current;
			DeveloperFrame mainWindow = (DeveloperFrame)app.MainWindow;

			// Locate the host menu item
			MenuItem hostMenu = (MenuItem)mainWindow?.mainMenu.FindName("toolsMenu");
			if (hostMenu == null)
				return;

			// Remove from target and add back to items holder menu (re-parent so won't show in cop UI for example)
			foreach (object obj in m_ToolsMenuList)
			{
				hostMenu.Items.Remove(obj);
				m_ToolsMenuHolder.Items.Add(obj);
			}
		}

		// Animated border

		public System.Windows.Controls.Border CreateAnimatedBorder(FrameworkElement element)
		{
			Line dashLine = new Line()
			{
				Stroke = Brushes.White,
				StrokeThickness = 2,
				StrokeDashArray = new DoubleCollection() { 3, 2 },
				StrokeDashOffset = 0,
				StrokeDashCap = PenLineCap.Round
			};

			double width = m_CharWidth;
			TextBlock textblock = element as TextBlock;
			if (textblock != null)
			{
				// The underline spans one cell per text character. Other elements get one cell.
				width *= textblock.Text.Length;
			}

			dashLine.X1 = 0;
			dashLine.X2 = width;
			dashLine.Y1 = 0;
			dashLine.Y2 = 0;
			dashLine.Width = width;
			dashLine.Height = 2;
			dashLine.VerticalAlignment = VerticalAlignment.Bottom;

			// Animating the dash offset from 5 to 0 every 0.5 s makes the dashes appear to move.
			DoubleAnimation animation = new DoubleAnimation
			{
				From = 5,
				To = 0,
				Duration = new Duration(new TimeSpan(0, 0, 0, 0, 500)),
				RepeatBehavior = RepeatBehavior.Forever
			};

			dashLine.BeginAnimation(Line.StrokeDashOffsetProperty, animation);

			Grid grid = new Grid();
			grid.Children.Add(element);
			grid.Children.Add(dashLine);

			System.Windows.Controls.Border border = new System.Windows.Controls.Border();
			border.Child = grid;
			return border;
		}

		#endregion

		#region StatusBar Handling

		private void UpdateStatusBarSizePosition(Rect rect)
		{
			UpdateStatusBarSizePosition((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height);
		}

		private void UpdateStatusBarSizePosition(int left, int top, int width, int height)
		{
			// Update property grid state
			FormIdentifyViewModel viewModel = DataContext as FormIdentifyViewModel;
			if (!(viewModel?.StatusBar is FormIdentifyStatusBarViewModel statusBarViewModel)) return;

			// Position
			string position = Convert.ToString(top + 1) + ", " + Convert.ToString(left + 1);
			statusBarViewModel.Position = position;

			// Size
			string size = Convert.ToString(height) + " x " + Convert.ToString(width);
			statusBarViewModel.Size = size;
		}
		#endregion

		#region Utils

		private void Changed()
		{
			FormIdentifyViewModel viewModel = DataContext as FormIdentifyViewModel;
			viewModel?.Changed();
		}

		#endregion
	}
}
