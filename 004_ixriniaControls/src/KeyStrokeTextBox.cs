using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Controls
{
    /// <summary>
    /// A text box that records the key stroke typed into it as text, e.g. "Ctrl+Shift+F2" (the
    /// key names of VirtualKeyDescriptions, which KeyHelper.ToKeyGesture reads back). Tab and
    /// Shift+Tab without other modifiers still move the focus.
    /// </summary>
    public class KeyStrokeTextBox : TextBox
    {
        public KeyStrokeTextBox()
        {
            IsReadOnly = true;
            IsReadOnlyCaretVisible = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var modifiers = Keyboard.Modifiers;

            if (key == Key.Tab && (modifiers & ~ModifierKeys.Shift) == ModifierKeys.None)
            {
                base.OnPreviewKeyDown(e);
                return;
            }

            e.Handled = true;
            switch (key)
            {
                // A modifier on its own is not a key stroke yet.
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LWin:
                case Key.RWin:
                    return;
            }

            Text = ToText(key, modifiers);
            CaretIndex = Text.Length;
        }

        /// <summary>
        /// The text of a key stroke: the modifiers (Ctrl, Alt, Shift) then the key, joined by "+".
        /// </summary>
        public static string ToText(Key key, ModifierKeys modifiers)
        {
            var text = new StringBuilder();
            if ((modifiers & ModifierKeys.Control) != 0)
                text.Append(VirtualKeyDescriptions.GetKeyDesc(VirtualKey.ControlKey)).Append('+');
            if ((modifiers & ModifierKeys.Alt) != 0)
                text.Append(VirtualKeyDescriptions.GetKeyDesc(VirtualKey.Menu)).Append('+');
            if ((modifiers & ModifierKeys.Shift) != 0)
                text.Append(VirtualKeyDescriptions.GetKeyDesc(VirtualKey.ShiftKey)).Append('+');
            text.Append(KeyHelper.ToString(KeyHelper.ToVKey(key)));
            return text.ToString();
        }
    }
}
