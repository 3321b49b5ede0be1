/*
 * A window whose templated content is scaled by Scale and whose closing is handed to its view
 * model. OnApplyTemplate must run before any measure pass, because MeasureOverride writes into the
 * ScaleTransform found there.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ixrinia.WpfControls
{
	public class LookPopup : Window
	{
		private ScaleTransform m_ContentScaleTransform;
		public double Scale { get; set; }

		public LookPopup()
		{
			DefaultStyleKey = typeof(LookPopup);
			Scale = 1.0;
			Closing += OnClosing;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// The content is measured with unlimited space, whatever size is offered.
			Size result = base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
			m_ContentScaleTransform.ScaleX = Scale;
			m_ContentScaleTransform.ScaleY = Scale;
			return result;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Grid obj = GetTemplateChild("ContentRoot") as Grid;
			m_ContentScaleTransform = ((TransformGroup)obj.RenderTransform).Children[4] as ScaleTransform;
		}

		public override string ToString()
		{
			return Name;
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			if (Visibility == Visibility.Visible)
			{
				// While the window is visible, the close is cancelled and handed to a
				// PresentationContainerViewModel DataContext, if there is one; once hidden, the
				// close goes ahead.
				e.Cancel = true;
				(base.DataContext as PresentationContainerViewModel)?.Close();
			}
		}
	}
}
