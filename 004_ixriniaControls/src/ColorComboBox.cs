using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ixrinia.Controls
{
    /// <summary>
    /// A drop-down of the named colours, each shown as a swatch and its name. SelectedColor
    /// follows the selection and selects the matching entry when set.
    /// </summary>
    public class ColorComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorComboBox),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public ColorComboBox()
        {
            // Every public static property of Colors, sorted by name; the Tag holds the Color that
            // SelectColorItem matches on.
            foreach (var property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).OrderBy(p => p.Name))
            {
                var color = (Color)property.GetValue(null, null);
                var swatch = new Border
                {
                    Width = 14,
                    Height = 14,
                    Margin = new Thickness(0, 0, 4, 0),
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Background = new SolidColorBrush(color)
                };
                var content = new StackPanel { Orientation = Orientation.Horizontal };
                content.Children.Add(swatch);
                content.Children.Add(new TextBlock { Text = property.Name, VerticalAlignment = VerticalAlignment.Center });
                Items.Add(new ComboBoxItem { Content = content, Tag = color });
            }
            // Selects the default colour, black.
            SelectColorItem(SelectedColor);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Setting the colour reselects the matching entry; that sets the same colour again,
            // which a dependency property does not report, so the exchange ends there.
            if (SelectedItem is ComboBoxItem item && item.Tag is Color color)
                SelectedColor = color;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorComboBox)d).SelectColorItem((Color)e.NewValue);
        }

        private void SelectColorItem(Color color)
        {
            // A colour with no name leaves nothing selected.
            SelectedItem = Items.OfType<ComboBoxItem>().FirstOrDefault(item => item.Tag is Color c && c == color);
        }
    }
}
