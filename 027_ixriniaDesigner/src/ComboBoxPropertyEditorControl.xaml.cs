/*
 * Code-behind for an editable combo box property editor. While the user types, it opens the
 * drop-down when the text is the start of some item and closes it when no item matches. Return and
 * Down get extra key handling. When keyboard focus leaves the control, an invalid value is
 * reverted in the view model and the text box is reset to match. The combo box and inner text box
 * handlers are wired on the first Loaded, because the TextBox property looks up a part of the
 * combo box template. m_IsTextBoxTextReverted links the focus-loss revert to the text-changed
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ixrinia.Designer
{
    /// <summary>
    /// Property editor with an editable combo box.
    /// </summary>
    public partial class ComboBoxPropertyEditorControl : UserControl
    {
        #region Private Fields...

        /// <summary>
        /// Loaded can be raised more than once, so this flag keeps the drop-down and text handlers
        /// from being subscribed twice.
        /// </summary>
        private bool m_IsLoaded = false;
        /// <summary>
        /// Set just before the code writes reverted text into the text box, so the next TextChanged
        /// skips its prefix matching once.
        /// </summary>
        private bool m_IsTextBoxTextReverted = false;

        #endregion
        #region Public Properties...

        /// <summary>
        /// Gets the inner TextBox control of the ComboBox control.
        /// </summary>
        public TextBox TextBox => (TextBox)ComboBox.Template.FindName("PART_EditableTextBox", ComboBox);

        #endregion
        #region Constructors...

        /// <summary>
        /// Create a new property editor control
        /// </summary>
        public ComboBoxPropertyEditorControl()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            PreviewKeyDown += OnPreviewKeyDown;
        }

        #endregion
        #region Event Handlers...

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!m_IsLoaded)
            {
                m_IsLoaded = true;

                ComboBox.DropDownClosed += OnComboBoxDropDownClosed;
                TextBox.TextChanged += OnTextBoxTextChanged;
            }
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
            {
                // Deferred to the dispatcher at Input priority, so the scroll and revert run after
                // the current focus change has been processed.
                Dispatcher?.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    // Shows the start of a long value once the control no longer has focus.
                    TextBox.ScrollToHome();

                    // Reset IsInvalid
                    if (DataContext is PropertyEditor viewModel && viewModel.IsInvalid)
                    {
                        viewModel.RevertValue();
                        var text = viewModel.Value?.ToString() ?? string.Empty;

                        // The flag is set only when the text really changes; otherwise no
                        // TextChanged would follow, and a stale flag would swallow the user's next
                        // real edit.
                        if (TextBox.Text != text)
                        {
                            m_IsTextBoxTextReverted = true;
                            TextBox.Text = text;
                        }
                    }
                }));
            }
        }

        private void OnComboBoxDropDownClosed(object sender, EventArgs e)
        {
            if (IsKeyboardFocusWithin)
            {
                // Places the caret at the end of the current selection, clamped to 0..Text.Length.
                // For example, with text "abc", SelectionStart 1 and SelectionLength 2, the caret
                // goes to 3.
                var newPosition = TextBox.SelectionStart + TextBox.SelectionLength;
                newPosition = Math.Max(0, Math.Min(TextBox.Text.Length, newPosition));
                TextBox.CaretIndex = newPosition;
            }
        }

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_IsTextBoxTextReverted)
            {
                m_IsTextBoxTextReverted = false;
                return;
            }

            // The text is valid when it is non-empty and some item's ToString starts with it,
            // ignoring case. So "sh" matches an item "Show", and empty text never matches.
            bool valid = false;

            foreach (object itemObj in ComboBox.Items)
            {
                if (TextBox.Text != ""
                    && itemObj.ToString().StartsWith(TextBox.Text, StringComparison.OrdinalIgnoreCase))
                {
                    valid = true;
                    break;
                }
            }

            if ((IsKeyboardFocusWithin && !ComboBox.IsDropDownOpen) && valid)
            {
                // The selection is saved before the drop-down opens and restored after it, so
                // typing continues from the same selection.
                var start = TextBox.SelectionStart;
                var length = TextBox.SelectionLength;

                ComboBox.IsDropDownOpen = true;

                TextBox.SelectionStart = start;
                TextBox.SelectionLength = length;
            }

            if (!valid)
            {
                ComboBox.IsDropDownOpen = false;
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Return is consumed only when the drop-down is open and the selected item has
                    // non-whitespace text. Otherwise the key passes through unchanged.
                    if (ComboBox.IsDropDownOpen)
                    {
                        var text = ComboBox.SelectedItem?.ToString();
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            TextBox.Text = text;

                            ComboBox.IsDropDownOpen = false;

                            e.Handled = true;
                        }
                    }
                    break;
                // Down opens a closed drop-down. If the drop-down is already open with nothing
                // selected, it selects the first item. In every other case the key is left to the
                // combo box.
                case Key.Down:
                    if (!ComboBox.IsDropDownOpen)
                    {
                        ComboBox.IsDropDownOpen = true;
                        e.Handled = true;
                    }
                    else if (ComboBox.SelectedItem == null && ComboBox.Items.Count > 0)
                    {
                        ComboBox.SelectedIndex = 0;
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion
    }
}
