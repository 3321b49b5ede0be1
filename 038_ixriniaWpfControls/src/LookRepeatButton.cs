using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// A RepeatButton that adds a CornerRadius so templates can round the button's border.
    /// </summary>
    public class LookRepeatButton : RepeatButton
    {
        // Using a DependencyProperty as the backing store for CornerRadius.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(LookRepeatButton), new PropertyMetadata(new CornerRadius()));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
