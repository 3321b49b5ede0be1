/*
 * Static keyboard and focus helpers for TextBox-based input. The CodePage and DbcsType attached
 * properties let CanAutoTabTextBox measure text in code-page units instead of characters.
 * AutoTabTextBox uses that check to move focus onward once a field is full and the caret sits at
 * its end. Focus moves go through FocusTabbableControl, which stays among siblings inside an
 * ITabBoundry ancestor when there is one. Up/Down and PageUp/PageDown presses can be handed to a
 * parent element as fresh KeyDown events, and overtype mode is read and written through non-public
 * TextBox members by reflection.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls.Controls;

namespace ixrinia.WpfControls
{
    public static class InputHelper
    {
        /// <summary>
        /// The default of 0 means no code page, and length is then counted in .NET characters.
        /// </summary>
        public static readonly DependencyProperty CodePageProperty =
            DependencyProperty.RegisterAttached(
                "CodePage",
                typeof(int),
                typeof(InputHelper),
                new PropertyMetadata(0)
            );

        public static int GetCodePage(DependencyObject obj)
        {
            return (int)obj.GetValue(CodePageProperty);
        }

        public static void SetCodePage(DependencyObject obj, int value)
        {
            obj.SetValue(CodePageProperty, value);
        }

        public static readonly DependencyProperty DbcsTypeProperty =
            DependencyProperty.RegisterAttached(
                "DbcsType",
                typeof(DbcsType),
                typeof(InputHelper),
                new PropertyMetadata(DbcsType.Uninitialized)
            );

        public static DbcsType GetDbcsType(DependencyObject obj)
        {
            return (DbcsType)obj.GetValue(DbcsTypeProperty);
        }

        /// <summary>
        /// Takes an int and casts it to DbcsType, so any integer is stored even if it names no
        /// member.
        /// </summary>
        public static void SetDbcsType(DependencyObject obj, int value)
        {
            obj.SetValue(DbcsTypeProperty, (DbcsType)value);
        }

        /// <summary>
        /// In overtype mode the character after the caret is selected before the text goes in, so
        /// typing replaces it instead of inserting.
        /// </summary>
        public static void OnPreviewTextInput(TextBox textBox)
        {
            if (!GetOvertypeMode(textBox))
            {
                return;
            }

            // An existing selection is left as it is, since the typed text already replaces it.
            if (textBox.SelectionLength > 0)
            {
                return;
            }

            // Select the next character.
            textBox.Select(textBox.CaretIndex, 1);
        }

        public static bool OnPreviewUpDown(UIElement parentElement, KeyEventArgs e)
        {
            if (parentElement == null)
            {
                return false;
            }

            if (e.Key != Key.Up && e.Key != Key.Down)
            {
                return false;
            }

            // The original press is marked handled, which stops the text box's own handling of the
            // key. A new KeyDown with the same key is then raised on the parent, so the parent
            // reacts to it instead.
            e.Handled = true;
            var eventArgs = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = UIElement.KeyDownEvent };
            parentElement.RaiseEvent(eventArgs);
            return true;
        }

        public static bool OnPreviewPageUpPageDown(UIElement parentElement, KeyEventArgs e)
        {
            if (parentElement == null)
            {
                return false;
            }

            if (e.Key != Key.PageUp && e.Key != Key.PageDown)
            {
                return false;
            }

            // Same re-raising as OnPreviewUpDown, here for the page keys.
            e.Handled = true;
            var eventArgs = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = UIElement.KeyDownEvent };
            parentElement.RaiseEvent(eventArgs);
            return true;
        }

        public static void AutoTabTextBox(TextBox textBox)
        {
            if (!CanAutoTabTextBox(textBox))
            {
                return;
            }

            FocusNextTabbableControl(textBox);
        }

        public static bool CanAutoTabTextBox(TextBox textBox)
        {
            if (textBox == null)
            {
                return false;
            }

            // The binding source is updated before any check, so it receives the text even when
            // the method returns false.
            BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            bindingExpression?.UpdateSource();

            if (!textBox.IsKeyboardFocused)
            {
                return false;
            }

            // A MaxLength of 0 means no limit on a TextBox, so the field never becomes full.
            if (textBox.MaxLength == 0)
            {
                return false;
            }

            int lengthOfText = textBox.Text.Length;
            int codePage = GetCodePage(textBox);
            if (codePage != 0)
            {
                // With a code page set, length comes from the DBCS helpers. A Unicode code page
                // uses UnicodeLength. Any other code page uses ByteLength, with the DBCS flag true
                // unless DbcsType is SBCS, so Uninitialized also counts as DBCS.
                if (CodePage.IsUnicodeCodePage(codePage))
                {
                    lengthOfText = DBCS.UnicodeLength(codePage, textBox.Text);
                }
                else
                {
                    bool isDBCS = DbcsType.SBCS != GetDbcsType(textBox);
                    lengthOfText = DBCS.ByteLength(codePage, textBox.Text, isDBCS);
                }
            }

            if (lengthOfText < textBox.MaxLength)
            {
                return false;
            }

            // The caret must be at the end with nothing selected. For example, Text "1234" with
            // MaxLength 4, SelectionStart 4 and SelectionLength 0 passes, while SelectionStart 2
            // does not.
            if ((textBox.SelectionStart < textBox.Text.Length) || (textBox.SelectionLength != 0))
            {
                return false;
            }

            return true;
        }

        public static void FocusNextTabbableControl(TextBox textBox)
        {
            FocusTabbableControl(textBox, FocusNavigationDirection.Next);
        }

        public static void FocusPreviousTabbableControl(TextBox textBox)
        {
            FocusTabbableControl(textBox, FocusNavigationDirection.Previous);
        }

        public static void FocusTabbableControl(UIElement element, FocusNavigationDirection direction)
        {
            // Try to redirect any focus changes to the parent control's presenter's siblings
            Action action = null;
            // Looks for the nearest Control ancestor implementing ITabBoundry. When found, focus
            // goes to the next or previous tabbable sibling that VisualHelper finds within it, and
            // nothing is focused if there is none.
            var presentationContainer = VisualHelper.FindParent<Control>(element, (control) => (control is ITabBoundry));
            if (presentationContainer != null)
            {
                action = () => { VisualHelper.FindNextTabbableSibling(element, presentationContainer, (direction == FocusNavigationDirection.Next))?.Focus(); };
            }

            // Otherwise just move focus
            if (action == null)
            {
                action = () => { element.MoveFocus(new TraversalRequest(direction)); };
            }
            // Queued at Input priority, so the move runs after the current input event finishes
            // instead of inside it.
            element.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, action);
        }

        #region TextBox.TextEditor._OvertypeMode

        public static bool GetOvertypeMode(IInputElement element)
        {
            if (element is TextBox)
            {
                // Reflection on non-public TextBox internals; if either member is missing, the
                // getter returns false and the setter does nothing.
                var textEditor = typeof(TextBox).GetProperty("TextEditor", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(element, null);
                if (textEditor != null)
                {
                    PropertyInfo propertyInfo = textEditor.GetType().GetProperty("_OvertypeMode", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (null != propertyInfo)
                    {
                        return (bool)propertyInfo.GetValue(textEditor, null);
                    }
                }
            }

            return false;
        }

        public static void SetOvertypeMode(IInputElement element, bool value)
        {
            if (element is TextBox)
            {
                var textEditor = typeof(TextBox).GetProperty("TextEditor", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(element, null);

                textEditor?.GetType().GetProperty("_OvertypeMode", BindingFlags.Instance | BindingFlags.NonPublic)
                        ?.SetValue(textEditor, value, null);
            }
        }
        #endregion TextEditor._OvertypeMode
    }
}
