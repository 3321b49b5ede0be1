/*
 * Attached properties that let an element be shrunk to save space. IsResponsive only stores a
 * flag, true by default. Changing State on a ButtonBase collapses or restores its Label content
 * and padding, showing the label text as a tooltip while collapsed; OriginalPadding holds the
 * padding to restore.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	///     ResponsiveBehaviour adds priorities and minimum size states to control
	///     how content is displayed within limited space.
	/// </summary>
	public static class ResponsiveBehaviour
	{
		#region Attached Properties

		public static readonly DependencyProperty IsResponsiveProperty =
			DependencyProperty.RegisterAttached(
				"IsResponsive", typeof(bool), typeof(ResponsiveBehaviour),
				new UIPropertyMetadata(true));

		public static bool GetIsResponsive(UIElement element)
		{
			return (bool)element.GetValue(IsResponsiveProperty);
		}

		public static void SetIsResponsive(UIElement element, bool value)
		{
			element.SetValue(IsResponsiveProperty, value);
		}

		public static readonly DependencyProperty OriginalPaddingProperty =
			DependencyProperty.RegisterAttached(
				"OriginalPadding", typeof(Thickness), typeof(ResponsiveBehaviour),
				new UIPropertyMetadata());

		public static Thickness GetOriginalPadding(UIElement element)
		{
			return (Thickness)element.GetValue(OriginalPaddingProperty);
		}

		public static void SetOriginalPadding(UIElement element, Thickness value)
		{
			element.SetValue(OriginalPaddingProperty, value);
		}

		/// <summary>
		/// AffectsMeasure and AffectsParentArrange make a State change trigger a new layout pass
		/// for the element and its parent.
		/// </summary>
		public static readonly DependencyProperty StateProperty =
			DependencyProperty.RegisterAttached(
				"State", typeof(ResponsiveState), typeof(ResponsiveBehaviour),
				new FrameworkPropertyMetadata(ResponsiveState.FullSize,
					FrameworkPropertyMetadataOptions.AffectsMeasure |
					FrameworkPropertyMetadataOptions.AffectsParentArrange,
					OnStatePropertyChanged));

		public static ResponsiveState GetState(UIElement element)
		{
			return (ResponsiveState)element.GetValue(StateProperty);
		}

		public static void SetState(UIElement element, ResponsiveState value)
		{
			element.SetValue(StateProperty, value);
		}

		/// <summary>
		/// Elements other than ButtonBase keep the State value but are not resized here.
		/// </summary>
		private static void OnStatePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var button = obj as ButtonBase;
			if (button != null)
			{
				ResizeButton(button, (ResponsiveState)e.NewValue);
			}
		}

		#endregion // Attached Properties

		#region Private Methods

		private static void ResizeButton(ButtonBase button, ResponsiveState state)
		{
			// Hide/show the button's content based on new state
			var content = VisualHelper.FindVisualChild<Label>(button);
			if (content != null)
			{
				if (state == ResponsiveState.Collapsed)
				{
					content.Visibility = Visibility.Collapsed;
					// Only string content becomes a tooltip; other content leaves the existing
					// ToolTip in place.
					if (content.Content is string)
					{
						// Underscores mark access keys in WPF labels, so "_Save" shows as the
						// tooltip "Save".
						var tipContent = ((string)content.Content).Replace("_", string.Empty);
						button.ToolTip = new ToolTip
						{
							Content = tipContent
						};
					}
				}
				else
				{
					content.Visibility = Visibility.Visible;
					button.ToolTip = null;
				}
			}

			// Change padding based on new state
			if (state == ResponsiveState.Collapsed)
			{
				// The current padding is saved each time the button collapses, then replaced by a
				// uniform thickness equal to the smaller of top and bottom: Padding (8,4,8,6)
				// becomes 4 on every side.
				SetOriginalPadding(button, button.Padding);
				button.Padding = new Thickness(Math.Min(button.Padding.Top, button.Padding.Bottom));
			}
			else
			{
				// Any non-collapsed state restores the padding saved at the last collapse.
				button.Padding = GetOriginalPadding(button);
			}

			// Invalidate visual on the button
			VisualHelper.InvalidateMeasureAndChildren(button);
		}

		#endregion // Private Methods
	}
}
