using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	///     ResponsivePanelBehaviour enhances a Panel to display a subset of its items based on
	///     the required and available space to display those items.
	/// </summary>
	public static class ResponsivePanelBehaviour
	{
		#region Attached Properties

		public static readonly DependencyProperty ModeProperty =
			DependencyProperty.RegisterAttached(
				"Mode", typeof(ResponsiveMode), typeof(ResponsivePanelBehaviour),
				new UIPropertyMetadata(ResponsiveMode.Unknown, OnModePropertyChanged));

		public static ResponsiveMode GetMode(FrameworkElement element)
		{
			return (ResponsiveMode)element.GetValue(ModeProperty);
		}

		public static void SetMode(FrameworkElement element, ResponsiveMode value)
		{
			element.SetValue(ModeProperty, value);
		}

		private static void OnModePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var element = obj as FrameworkElement;
			// Only a change from Unknown subscribes, so switching between other modes adds no
			// second handler.
			if (element != null && (ResponsiveMode)e.OldValue == ResponsiveMode.Unknown)
			{
				AttachToElement(element);
			}
		}

		#endregion // Attached Properties

		#region Auto-Size Logic

		private static void AttachToElement(FrameworkElement element)
		{
			element.SizeChanged += OnSizeChanged;
		}

		private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			var panel = sender as Panel;
			if (panel != null)
			{
				var infiniteSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
				var haveMoreAdaptingToDo = false;
				// The reset runs before the None check, so a None panel shows every child at full
				// size.
				ResetToFullSize(panel);

				// If the panel wants to contain min-sized children which sum to a greater width
				// than is available, adapt the children.
				if (GetMode(panel) == ResponsiveMode.None)
				{
					return;
				}

				do
				{
					// Measuring with unlimited space gives the width the children want.
					panel.Measure(infiniteSize);
					if (panel.DesiredSize.Width <= panel.ActualWidth)
					{
						break;
					}

					haveMoreAdaptingToDo = false;

					// Try to shrink an element
					for (var i = panel.Children.Count - 1; i >= 0; --i)
					{
						var element = panel.Children[i];
						if (ResponsiveBehaviour.GetIsResponsive(element) &&
							ResponsiveState.Collapsed != ResponsiveBehaviour.GetState(element))
						{
							ResponsiveBehaviour.SetState(element, ResponsiveState.Collapsed);
							panel.InvalidateMeasure();
							haveMoreAdaptingToDo = true;
							break; // Giving the panel a chance to re-measure
						}
					}
				}
				while (haveMoreAdaptingToDo);
			}
		}

		public static void ResetToFullSize(Panel panel)
		{
			foreach (UIElement element in panel.Children)
			{
				ResponsiveBehaviour.SetState(element, ResponsiveState.FullSize);
			}
		}

		#endregion // Auto-Size Logic
	}
}
