using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// Attached property to align the baseline of a TextBlock with some other UI element.
	/// </summary>
	/// <example>
	/// <![CDATA[
	/// <!- Aligns the baseline of 'tb1' with 'tb2' -->
	/// <TextBlock Name="tb1" BaselineBehaviour.AlignTo="{Binding ElementName=tb2}" />
	/// <TextBlock Name="tb2" FontSize="48"/>
	/// ]]>
	/// </example>
	/// <example>
	/// <![CDATA[
	/// <!- Aligns the baseline of 'tb1' with a TextBlock in 'uc2' -->
	/// <TextBlock BaselineBehaviour.AlignTo="{Binding ElementName=uc2}" />
	/// <UserControl Name="uc2">
	///		<TextBlock FontSize="48"/>
	/// </UserControl>
	/// ]]>
	/// </example>
	public static class BaselineBehaviour
	{
		/// <summary>
		/// Attached to a TextBlock; the value is the element whose baseline it follows, either a
		/// TextBlock or a container holding one.
		/// </summary>
		public static readonly DependencyProperty AlignToProperty =
			DependencyProperty.RegisterAttached(
				"AlignTo", typeof(FrameworkElement), typeof(BaselineBehaviour),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnAlignToPropertyChanged));

		public static void SetAlignTo(TextBlock textBlock, FrameworkElement alignTo)
		{
			textBlock.SetValue(AlignToProperty, alignTo);
		}

		public static FrameworkElement GetAlignTo(TextBlock textBlock)
		{
			return (FrameworkElement)textBlock.GetValue(AlignToProperty);
		}

		private static void OnAlignToPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			TextBlock textBlock = obj as TextBlock;
			// Only a change from null subscribes, so later reassignments add no handler for the
			// new element.
			if (textBlock != null && e.OldValue == null)
			{
				Attach(textBlock, (FrameworkElement)e.NewValue);
			}
		}

		private static void Attach(TextBlock textBlock, FrameworkElement alignTo)
		{
			// The handler runs after every layout pass of the other element.
			alignTo.LayoutUpdated += (s, e) => AlignBaselines(textBlock, alignTo);
		}

		private static void AlignBaselines(TextBlock target, FrameworkElement alignTo)
		{
			if (!target.IsVisible)
			{
				return;
			}

			// Positions read before arrange completes would be stale, so wait for a later pass.
			if (!target.IsArrangeValid || !alignTo.IsArrangeValid)
			{
				return;
			}

			// Without a usable baseline offset, the bottom edge stands in for the baseline.
			double targetBl = target.ActualHeight;
			if (!Double.IsNaN(target.BaselineOffset))
			{
				targetBl = target.BaselineOffset;
			}

			TextBlock alignToTextBlock = alignTo as TextBlock;
			if (alignToTextBlock == null)
			{
				alignToTextBlock = VisualHelper.FindVisualChild<TextBlock>(alignTo);
			}

			if (alignToTextBlock != null)
			{
				double alignToBl = alignToTextBlock.ActualHeight;

				if (!Double.IsNaN(alignToTextBlock.BaselineOffset))
				{
					alignToBl = alignToTextBlock.BaselineOffset;
				}

				Point bl = alignToTextBlock.TranslatePoint(new Point(0, alignToBl), target);
				// E.g. the other baseline at 40 in target coordinates and the target's at 12 give
				// an offset of 28, moving the target down.
				double offset = bl.Y - targetBl;

				if (offset != 0)
				{
					// An existing TranslateTransform is left as is, so the offset is applied once
					// and not recomputed.
					if (target.RenderTransform is TranslateTransform)
					{
						return;
					}

					target.RenderTransform = new TranslateTransform
					{
						X = 0,
						Y = offset
					};
				}
			}
		}
	}
}
