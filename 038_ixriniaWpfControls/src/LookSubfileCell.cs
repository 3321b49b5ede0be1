/*
 * A templated grid cell that turns mouse, keyboard and text input into commands on the enclosing
 * LookSubfile and its DataGridViewModel. Typing into the template's PART_TextBox can run an
 * auto-enter command or move focus to the next tabbable control, and holding Ctrl postpones that
 * move until Ctrl is released. Clicks, drags and right-clicks drive plain, Ctrl-additive and
 * Shift-range selection, and a plain click sets the selection anchor. Focus arriving in the cell
 * makes it the active cell and starts editing, and focus leaving ends editing. Mouse handlers
 * first confirm the event came from this cell and not from a nested button or calendar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    public class LookSubfileCell : Control
    {
        public LookSubfileCell()
        {
            DefaultStyleKey = typeof(LookSubfileCell);

            // Editing follows keyboard focus: BeginEditCommand runs when focus enters the cell or
            // its children, and EndEditCommand runs when focus leaves.
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            // Passing true registers these handlers for handled events too, so they still run when
            // a child such as the TextBox has already marked the event handled.
            AddHandler(UIElement.MouseMoveEvent, (MouseEventHandler)OnMouseMove, true);
            AddHandler(PreviewMouseDoubleClickEvent, (MouseButtonEventHandler)OnPreviewMouseDoubleClick, true);
        }

        #region Dependency Properties

        /// <summary>
        /// This class only ever sets it to true. Once it is true, OnMouseDown and
        /// OnPreviewGotKeyboardFocus skip their first-focus path.
        /// </summary>
        public static readonly DependencyProperty HasBeenFocusedProperty = DependencyProperty.Register("HasBeenFocused", typeof(bool),
            typeof(LookSubfileCell), new PropertyMetadata(false));
        public bool HasBeenFocused
        {
            get { return (bool)GetValue(HasBeenFocusedProperty); }
            set { SetValue(HasBeenFocusedProperty, value); }
        }

        /// <summary>
        /// When true, the first mouse down or keyboard focus sets HasBeenFocused and forces a
        /// layout pass before searching for the inner TextBox, so a TextBox that appears after that
        /// layout can still be found.
        /// </summary>
        public static readonly DependencyProperty HasFocusDependentTemplateProperty =
            DependencyProperty.Register("HasFocusDependentTemplate", typeof(bool),
            typeof(LookSubfileCell), new PropertyMetadata(false));
        public bool HasFocusDependentTemplate
        {
            get { return (bool)GetValue(HasFocusDependentTemplateProperty); }
            set { SetValue(HasFocusDependentTemplateProperty, value); }
        }

        /// <summary>
        /// When the text box can auto-tab, the grid's AutoEnterCommand runs instead of moving
        /// focus. If there is no LookSubfile ancestor, normal auto-tab happens instead.
        /// </summary>
        public static readonly DependencyProperty IsAutoEnterProperty =
            DependencyProperty.Register("IsAutoEnter", typeof(bool),
            typeof(LookSubfileCell), new PropertyMetadata(false));
        public bool IsAutoEnter
        {
            get { return (bool)GetValue(IsAutoEnterProperty); }
            set { SetValue(IsAutoEnterProperty, value); }
        }

        /// <summary>
        /// When true, text changes trigger neither auto-enter nor auto-tab.
        /// </summary>
        public static readonly DependencyProperty IsFieldExitRequiredProperty =
            DependencyProperty.Register("IsFieldExitRequired", typeof(bool),
            typeof(LookSubfileCell), new PropertyMetadata(false));
        public bool IsFieldExitRequired
        {
            get { return (bool)GetValue(IsFieldExitRequiredProperty); }
            set { SetValue(IsFieldExitRequiredProperty, value); }
        }

        #endregion

        /// <summary>
        /// Reads the live keyboard state rather than event modifiers, so deferred code and handlers
        /// for non-keyboard events see the keys held right now.
        /// </summary>
        private bool IsCtrlPressed
        {
            get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); }
        }
        private bool IsShiftPressed
        {
            get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no TextBox named PART_TextBox, no text handlers are attached and
            // auto-tab never fires.
            if (Template.FindName("PART_TextBox", this) is TextBox txtBox)
            {
                txtBox.TextChanged += OnTextBoxTextChanged;
                txtBox.PreviewTextInput += OnPreviewTextInput;

                // Auto-tab preempt handling.
                txtBox.KeyUp += TextBox_KeyUp;
            }
        }

        #region Autotab Preempt
        /// <summary>
        /// Set when auto-tab fires while Ctrl is held. TextBox_KeyUp then performs the postponed
        /// focus move and clears the flag.
        /// </summary>
        private bool DelayNextTabNavigation { get; set; }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only releasing a Ctrl key completes the postponed move; releasing any other key
            // leaves the flag pending.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                if (DelayNextTabNavigation &&
                    Template.FindName("PART_TextBox", this) is TextBox txtBox)
                {
                    InputHelper.FocusNextTabbableControl(txtBox);
                    DelayNextTabNavigation = false;
                }
            }
        }
        #endregion

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox txtBox)) return;
            if (IsFieldExitRequired) return;

            // Precedence is auto-enter first, then the Ctrl postponement, then an immediate focus
            // move.
            if (InputHelper.CanAutoTabTextBox(txtBox))
            {
                if (IsAutoEnter)
                {
                    var grid = VisualHelper.FindParent<LookSubfile>(this);
                    if (grid != null)
                    {
                        grid.AutoEnterCommand?.Execute(null);
                        return;
                    }
                }

                if (IsCtrlPressed)
                {
                    DelayNextTabNavigation = true;
                    return;
                }

                InputHelper.FocusNextTabbableControl(txtBox);
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox txtBox) InputHelper.OnPreviewTextInput(txtBox);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Clicks that land on a nested button or calendar skip selection handling and go
            // straight to base.
            if (IsMouseEventFromCell(e))
            {
                var grid = VisualHelper.FindParent<LookSubfile>(this);
                if (grid?.DataContext is DataGridViewModel vm)
                {
                    // A double click makes this cell active and applies the option. The event is
                    // marked handled so it stops here.
                    if (e.ClickCount == 2)
                    {
                        grid.SetActiveCellCommand.Execute(DataContext);
                        grid.ApplyOptionCommand.Execute(null);
                        e.Handled = true;
                        return;
                    }

                    // A plain click clears the selection and anchors later Shift ranges at this
                    // cell's model. The event stays unhandled, so the click keeps routing to the
                    // inner controls.
                    if (!IsCtrlPressed && !IsShiftPressed)
                    {
                        vm.ClearSelections();
                        vm.SelectionAnchor = (DataContext as DataGridCellViewModel)?.Model;
                    }
                    else
                    {
                        // A modified click moves focus to the grid rather than the text box and is
                        // marked handled. Shift takes precedence over Ctrl when both are held.
                        Keyboard.Focus(grid);
                        
                        if (IsShiftPressed)
                            grid.SelectRangeCommand.Execute(DataContext);
                        else
                            grid.SelectCellCommand.Execute(DataContext);

                        e.Handled = true;
                        return;
                    }
                }
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // On the first mouse down for a focus-dependent template, UpdateLayout runs
            // synchronously so the TextBox can be found. The same event is then re-raised on the
            // TextBox so it also receives the click.
            if (HasFocusDependentTemplate &&
                !HasBeenFocused)
            {
                HasBeenFocused = true;
                UpdateLayout();

                var txtBox = VisualHelper.FindVisualChild<TextBox>(this);
                txtBox?.Focus();
                if (txtBox == null) return;
                txtBox.RaiseEvent(e);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Capturing the mouse makes the button-up and drag moves arrive here even if the
            // pointer leaves the cell; OnMouseLeftButtonUp releases the capture. Skipping capture
            // when it is already within avoids taking it from a child that holds it.
            if (!IsMouseCaptureWithin)
                CaptureMouse();
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
                ReleaseMouseCapture();

            base.OnMouseLeftButtonUp(e);
        }

        private void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsMouseEventFromCell(e)) return;

            if (e.ChangedButton == MouseButton.Left)
            {
                var grid = VisualHelper.FindParent<LookSubfile>(this);
                if (grid?.DataContext is DataGridViewModel viewModel)
                {
                    // The view model itself is passed as the command parameter.
                    viewModel.OnDblClick.Execute(viewModel);
                }
            }
        }
        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            var grid = VisualHelper.FindParent<LookSubfile>(this);
            if (!(grid?.DataContext is DataGridViewModel viewModel)) return;
            if (!(DataContext is DataGridCellViewModel cell)) return;
            // Right-clicking an unselected cell selects it, clearing other cells unless Ctrl or
            // Shift is held. Right-clicking a cell that is already selected leaves the selection
            // unchanged.
            if (!cell.IsSelected)
            {
                if (!IsCtrlPressed && !IsShiftPressed)
                    viewModel.ClearSelections();

                grid.SelectCellCommand.Execute(cell);
            }

            e.Handled = true;
            // The menu setup is queued at ApplicationIdle priority, so it runs after
            // higher-priority dispatcher work such as layout triggered by the selection commands.
            // ShowOptionsCommand receives this cell, and the menu then opens below it.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                grid.ShowOptionsCommand?.Execute(this);
                ContextMenu.Visibility = Visibility.Visible;
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }));
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Drag selection runs only while the left button is down and the drag began in this
            // cell. The grid is hit-tested at the pointer to find the cell underneath.
            if (e.LeftButton != MouseButtonState.Pressed) return;
            if (!IsMouseEventFromCell(e)) return;

            var grid = VisualHelper.FindParent<LookSubfile>(this);
            if (!(grid?.DataContext is DataGridViewModel viewModel)) return;

            if (!(grid.InputHitTest(e.GetPosition(grid)) is FrameworkElement element)) return;
            // Until a selection is in progress, moves inside this same cell are ignored, so jitter
            // within the clicked cell does not start a range.
            if (!viewModel.IsSelectingCells && IsAncestorOf(element)) return;
            if (!(element.DataContext is DataGridCellViewModel cell)) return;

            // Example: click cell A, which sets it as the anchor, then drag onto cell B. B differs
            // from the anchor, so the selection is cleared and the range A to B is selected; with
            // Ctrl held, B is added on its own instead. While IsSelectingCells is true, every move
            // reselects the range, even back over the anchor.
            if (viewModel.IsSelectingCells || viewModel.SelectionAnchor != cell)
            {
                Keyboard.Focus(grid);
                if (IsCtrlPressed)
                {
                    grid.SelectCellCommand.Execute(cell);
                    return;
                }
                
                if (!IsShiftPressed) viewModel.ClearSelections();
                grid.SelectRangeCommand.Execute(cell);
            }
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);

            // Marking the preview event handled when GiveFocusIfActive succeeds cancels focus
            // landing on the original target. Returning here skips the active-cell and select-all
            // steps on this pass.
            if (HasFocusDependentTemplate &&
                !HasBeenFocused)
            {
                HasBeenFocused = true;
                UpdateLayout();

                var txtBox = VisualHelper.FindVisualChild<TextBox>(this);
                if (FocusHelper.GiveFocusIfActive(txtBox))
                    e.Handled = true;
                return;
            }


            var grid = VisualHelper.FindParent<LookSubfile>(this);
            if (grid == null) return;

            grid.SetActiveCellCommand?.Execute(DataContext);

            // Text is selected in full only when focus arrives without a mouse button down, such
            // as through Tab, so a click can position the caret instead.
            if (Mouse.LeftButton != MouseButtonState.Pressed &&
                Mouse.RightButton != MouseButtonState.Pressed)
            {
                var textBox = VisualHelper.FindVisualChild<TextBox>(this);
                textBox?.SelectAll();
            }
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);

            // Unselect cell content to prevent unwanted visuals.
            (e.OldFocus as TextBox)?.Select(0, 0);
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var grid = VisualHelper.FindParent<LookSubfile>(this);
            if (grid == null) return;

            if ((bool)e.NewValue)
            {
                grid.BeginEditCommand?.Execute(null);
                return;
            }

            grid.EndEditCommand?.Execute(null);
        }
        
        private bool IsMouseEventFromCell(MouseEventArgs e)
        {
            // When OriginalSource is not a Visual, Source is used instead.
            var current = e.OriginalSource as DependencyObject;
            if (!(current is Visual)) current = e.Source as DependencyObject;

            // Walks up the visual tree and returns true on reaching this cell. It returns false at
            // the first ButtonBase or Calendar on the way, at a non-Visual, or at the top of the
            // tree.
            while (current != null)
            {
                if (Equals(this, current))
                    return true;

                if (current is ButtonBase || current is Calendar)
                    return false;
                
                current = current is Visual ? 
                    VisualTreeHelper.GetParent(current) : null;
            }

            return false;
        }
    }
}
