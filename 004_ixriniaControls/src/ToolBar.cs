/*
 * A ToolBar whose HideOverflow property collapses the template's "OverflowButton" toggle. The
 * change callback handles an already applied template. OnApplyTemplate handles a value set before
 * the template exists, when the lookup in the callback finds nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ixrinia.Controls
{
	public class ToolBar : System.Windows.Controls.ToolBar
	{
		public static DependencyProperty HideOverflowProperty;

		static ToolBar()
		{
			HideOverflowProperty = DependencyProperty.Register("HideOverflow", typeof(bool), typeof(ToolBar),
				new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnHideOverflowChanged)));
		}

		public bool HideOverflow
		{
			get { return (bool)GetValue(HideOverflowProperty); }
			set { SetValue(HideOverflowProperty, value); }
		}

		private static void OnHideOverflowChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ToolBar o)
            {
				// Setting false makes the button visible again.
				if (o.GetTemplateChild("OverflowButton") is ToggleButton overflow)
					overflow.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public override void OnApplyTemplate()
        {
			base.OnApplyTemplate();

			// Only collapses; when false, the button keeps the visibility the template gives it.
			if (HideOverflow)
            {
				if (GetTemplateChild("OverflowButton") is ToggleButton overflow)
					overflow.Visibility = Visibility.Collapsed;
			}
        }
    }
}
