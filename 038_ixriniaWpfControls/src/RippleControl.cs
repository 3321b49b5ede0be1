/*
 * Draws a ripple on clicks. On mouse down inside the nearest ContentControl ancestor, the
 * template's ellipse is placed at the click point or at the center, and a clone of the
 * "RippleAnimation" storyboard runs on it. Mouse up stops the running storyboard. If the
 * storyboard finishes before mouse up and the pointer is over the control, the ellipse's scale is
 * held at 2 until the next mouse up resets it to 0. ToolTipPositionConverter computes offsets that
 * center a tooltip over its target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
	public class RippleControl : Control
	{
		private Canvas m_Canvas;
		private Ellipse m_Ellipse;
		private Storyboard m_Storyboard;

		public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(RippleControl), new FrameworkPropertyMetadata(Brushes.White));
		public static readonly DependencyProperty IsCenteredProperty = DependencyProperty.Register(nameof(IsCentered), typeof(bool), typeof(RippleControl), new FrameworkPropertyMetadata(false));

		public Brush Fill
		{
			get { return (Brush)GetValue(FillProperty); }
			set { SetValue(FillProperty, value); }
		}

		public bool IsCentered
		{
			get { return (bool)GetValue(IsCenteredProperty); }
			set { SetValue(IsCenteredProperty, value); }
		}

		/// <summary>
		/// The ripple never takes focus and stretches to fill its container by default.
		/// </summary>
		static RippleControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RippleControl), new FrameworkPropertyMetadata(typeof(RippleControl)));
			FocusableProperty.OverrideMetadata(typeof(RippleControl), new FrameworkPropertyMetadata(false));
			HorizontalAlignmentProperty.OverrideMetadata(typeof(RippleControl), new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));
			VerticalAlignmentProperty.OverrideMetadata(typeof(RippleControl), new FrameworkPropertyMetadata(VerticalAlignment.Stretch));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The control needs a ContentControl ancestor to listen to; the handlers use
			// handledEventsToo, so clicks still start a ripple when the parent has marked them
			// handled.
			ContentControl parent = VisualHelper.FindParent<ContentControl>(this, null);
			if (parent == null)
			{
				throw new Exception("Must be child of ContentControl");
			}

			m_Canvas = (Canvas)GetTemplateChild("PART_Canvas");
			m_Ellipse = (Ellipse)GetTemplateChild("PART_Ellipse");

			parent.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown), true);
			parent.AddHandler(PreviewMouseUpEvent, new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp), true);
		}

		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Offsets by the ellipse's radius so it is centered on the chosen point. For example,
			// a 20-wide ellipse clicked at (50, 30) gets left 40 and top 20.
			double rippleRadius = m_Ellipse.ActualWidth / 2;
			if (IsCentered)
			{
				Canvas.SetLeft(m_Ellipse, m_Canvas.ActualWidth / 2 - rippleRadius);
				Canvas.SetTop(m_Ellipse, m_Canvas.ActualHeight / 2 - rippleRadius);
			}
			else
			{
				Point p = e.GetPosition(m_Canvas);
				Canvas.SetLeft(m_Ellipse, p.X - rippleRadius);
				Canvas.SetTop(m_Ellipse, p.Y - rippleRadius);
			}
			// Any previous ripple is stopped first. Each press gets its own clone with its own
			// Completed handler, and FillBehavior.Stop reverts the animated values when it is
			// stopped.
			m_Storyboard?.Stop();
			Storyboard storyboard = (Storyboard)TryFindResource("RippleAnimation");
			m_Storyboard = storyboard.Clone();
			m_Storyboard.FillBehavior = FillBehavior.Stop;
			m_Storyboard.Completed += new EventHandler(OnStoryboardCompleted);
			m_Ellipse.BeginStoryboard(m_Storyboard, HandoffBehavior.Compose, true);
		}

		private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// A null storyboard here means it already completed, so the scale held at 2 is reset
			// to 0; any exception from setting it is swallowed.
			if (m_Storyboard == null)
			{
				if (m_Ellipse.RenderTransform is ScaleTransform scaleTransform)
				{
					try
					{
						scaleTransform.ScaleX = scaleTransform.ScaleY = 0;
					}
					catch
					{
						// ignored
					}
				}
				return;
			}
			m_Storyboard.Stop();
			m_Storyboard = null;
		}

		private void OnStoryboardCompleted(object sender, EventArgs e)
		{
			if (m_Storyboard != null)
			{
				m_Storyboard.Stop();
				m_Storyboard = null;
				// If the pointer has left the control, the scale is not held at 2.
				if (VisualTreeHelper.HitTest(this, Mouse.GetPosition(this)) == null)
				{
					return;
				}
				if (m_Ellipse.RenderTransform is ScaleTransform scaleTransform)
				{
					scaleTransform.ScaleX = scaleTransform.ScaleY = 2;
				}
			}
		}
	}

	public class ToolTipPositionConverter : IMultiValueConverter
	{
		/// <summary>
		/// values[0] is the placement target and values[1] is the tooltip width. With the
		/// "VerticalOffset" parameter this returns half the target's font size. Otherwise it
		/// returns the horizontal offset that centers the tooltip; for example, a 100-wide target
		/// and a 60-wide tooltip give 20. Any other input gives NaN.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values.Length == 2)
			{
				if (values[0] is FrameworkElement placementTarget)
				{
					double toolTipWidth;
					object toolTipValue = values[1];
					if (toolTipValue is double)
					{
						toolTipWidth = (double)toolTipValue;
						if ((string)parameter == "VerticalOffset")
						{
							return TextElement.GetFontSize(placementTarget) / 2;
						}
						return placementTarget.ActualWidth / 2 - toolTipWidth / 2;
					}
				}
			}
			return double.NaN;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
