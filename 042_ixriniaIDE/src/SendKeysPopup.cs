using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ixrinia.IDE
{
    /// <summary>
    /// Drops down under the browse button of a SendKeys parameter and lists the host keys; picking
    /// one closes it with the key in send-keys form ("{F3}") in strSelectedItem, nothing picked
    /// leaves it empty. Closed is raised either way.
    /// </summary>
    public class SendKeysPopup : Popup
    {
        private static readonly string[] HostKeys =
        {
            "Enter", "Help", "RollUp", "RollDown", "Clear", "Reset", "SysReq", "Attn", "Print",
            "FieldExit", "FieldPlus", "FieldMinus", "Home", "Tab", "BackTab", "Up", "Down", "Left", "Right",
            "Insert", "Delete", "Backspace", "EraseEOF", "Dup", "NewLine", "FieldMark", "PA1", "PA2", "PA3", "ErInp", "Test"
        };

        internal readonly Button m_button;

        internal string strSelectedItem = string.Empty;

        public SendKeysPopup(Button button)
        {
            m_button = button;
            PlacementTarget = button;
            Placement = PlacementMode.Bottom;
            StaysOpen = false;

            var list = new ListBox
            {
                ItemsSource = HostKeys.Concat(Enumerable.Range(1, 24).Select(number => "F" + number)).ToList(),
                MaxHeight = 300
            };
            list.SelectionChanged += (sender, e) =>
            {
                if (list.SelectedItem is string key)
                {
                    strSelectedItem = "{" + key + "}";
                    IsOpen = false;
                }
            };
            Child = new Border { BorderThickness = new Thickness(1), BorderBrush = SystemColors.ActiveBorderBrush, Child = list };
            base.Closed += (sender, e) => Closed?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Raised when the popup closes, with or without a key picked.
        /// </summary>
        public new event RoutedEventHandler Closed;
    }
}
