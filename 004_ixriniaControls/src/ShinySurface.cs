/*
 * Shows its content with a reflection beneath it, built from named template parts. OnApplyTemplate
 * finds the content presenter, the reflection border and the scale transform. It points the
 * reflection's VisualBrush at the content and sets the opacity mask's first stop from the
 * content's opacity. MeasureOverride then sizes and offsets the reflection from the content's
 * desired size, so the template must be applied before measuring does anything beyond the base
 * behavior.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Utilities.UI;

namespace ixrinia.Controls
{
	public class ShinySurface : ContentControl
	{
		/// <summary>
		/// A fraction of the content's height used as the gap above the reflection. AffectsMeasure
		/// makes a change re-run MeasureOverride.
		/// </summary>
		public static readonly DependencyProperty ReflectionGapPercentProperty = DependencyProperty.Register("ReflectionGapPercent",
			typeof(Double), typeof(ShinySurface), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

		static ShinySurface()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ShinySurface), new FrameworkPropertyMetadata(typeof(ShinySurface)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			m_Content = GetTemplateChild("PART_Content") as ContentPresenter;
			m_Reflection = GetTemplateChild("PART_Reflection") as Border;
			m_ScaleTransform = GetTemplateChild("PART_ScaleTransform") as ScaleTransform;
			if (m_Content != null)
            {
				VisualBrush brush = GetTemplateChild("PART_ReflectionBrush") as VisualBrush;
                if (brush != null)
					brush.Visual = m_Content;

				LinearGradientBrush mask = GetTemplateChild("PART_OpacityMask") as LinearGradientBrush;
                if (mask != null)
                {
					// The first gradient stop gets half the content's opacity, truncated: Opacity
					// 1 gives 127 and Opacity 0.5 gives 63.
					Byte alpha = (Byte)(255 * (m_Content.Opacity / 2));
					mask.GradientStops[0].Color = Color.FromArgb(alpha, 0xff, 0xff, 0xff);
				}
            }
		}

		protected override Size MeasureOverride(Size constraint)
		{
			// The base measure runs first so that m_Content.DesiredSize is current for the sizing
			// below.
			Size retval = base.MeasureOverride(constraint);

			if (m_Content != null)
            {
				Double halfContentWidth = m_Content.DesiredSize.Width / 2;
				Double halfContentHeight = m_Content.DesiredSize.Height / 2;

                if (m_ScaleTransform != null)
                {
					// Centering on half the desired size makes the scale act about the middle of
					// the content.
					m_ScaleTransform.CenterX = halfContentWidth;
					m_ScaleTransform.CenterY = halfContentHeight;
                }

				if(m_Reflection != null)
                {
					// Content 100 high with ReflectionGapPercent 0.1 gives a margin of
					// (0,10,0,-50). The negative bottom margin means layout reserves only half of
					// the reflection's height.
					Double gap = halfContentHeight * 2 * ReflectionGapPercent;
					m_Reflection.Width = m_Content.DesiredSize.Width;
					m_Reflection.Height = m_Content.DesiredSize.Height;
					m_Reflection.Margin = new Thickness(0, gap, 0, -halfContentHeight);
				}
			}

			return retval;
		}

		public Double ReflectionGapPercent
		{
			get { return (Double)GetValue(ReflectionGapPercentProperty); }
			set { SetValue(ReflectionGapPercentProperty, value); }
		}

		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public ShinySurface()
		{
		}

		private ContentPresenter m_Content;
		private Border m_Reflection;
		private ScaleTransform m_ScaleTransform;
	}
}
