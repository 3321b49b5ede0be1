/*
 * Draws a label from its template's text parts and gives it one of several looks chosen by
 * TextStyle: plain, two offset layers with a highlight and a shadow, or a drop shadow. Property
 * callbacks read the template parts again through GetTemplateParts. ArrangeOverride calls
 * ApplyTextStyle on every arrange, so brushes, margins and effects are set again after each layout
 * pass. MeasureOverride measures the first text part itself and adds room for the offset or
 * shadow. When IsSelectable is on, a mouse press moves the text into a Grid with a new TextBox,
 * hides the text, and hands focus and the click to the TextBox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ixrinia.WpfControls
{
	[TemplatePart(Name = "PART_Grid", Type = typeof(Grid))]
	[TemplatePart(Name = "PART_Text1", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "PART_Text2", Type = typeof(AccessText))]
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	public class LookTextBlock : Control
	{
		public static readonly DependencyProperty BlinkProperty = DependencyProperty.Register("Blink", typeof(bool), typeof(LookTextBlock), new UIPropertyMetadata(false));
		public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.Register("IsSelectable", typeof(bool), typeof(LookTextBlock), new UIPropertyMetadata(false, OnIsSelectablePropertyChanged));
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(LookTextBlock), new PropertyMetadata("", OnTextPropertyChanged));
		public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(LookTextBlock), new PropertyMetadata(TextAlignment.Left));
		public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(LookTextBlock), new PropertyMetadata(null));
		/// <summary>
		/// A change of style reads the parts again, since it can switch UseTwoTextBlocks, and then
		/// measures again so the extra room for the shadow is recomputed.
		/// </summary>
		public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register("TextStyle", typeof(ixrinia.Fields.TextStyle), typeof(LookTextBlock), new PropertyMetadata(ixrinia.Fields.TextStyle.Normal, OnTextStylePropertyChanged));
		public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(LookTextBlock), new PropertyMetadata(TextWrapping.NoWrap));
		/// <summary>
		/// Both template flags share one callback that only reads the template parts again.
		/// </summary>
		public static readonly DependencyProperty UseMnemonicTemplateProperty = DependencyProperty.Register("UseMnemonicTemplate", typeof(bool), typeof(LookTextBlock), new UIPropertyMetadata(true, OnUseTemplatePropertyChanged));
		public static readonly DependencyProperty UseTwoTextBlocksProperty = DependencyProperty.Register("UseTwoTextBlocks", typeof(bool), typeof(LookTextBlock), new UIPropertyMetadata(false, OnUseTemplatePropertyChanged));

		// Variables
		private Grid m_Grid;
		/// <summary>
		/// The first text part, either an AccessText or a TextBlock; GetBaselineOffset and
		/// ApplyTextStyle cast it to one of these two types.
		/// </summary>
		private FrameworkElement m_Text1;
		/// <summary>
		/// Stays null unless UseTwoTextBlocks is true when the parts are read.
		/// </summary>
		private AccessText m_Text2;
		/// <summary>
		/// Created on the first mouse press on a selectable label, not taken from the template;
		/// once it is set, later presses do nothing.
		/// </summary>
		private TextBox m_TextBox;
		/// <summary>
		/// Pixels added to both width and height in MeasureOverride, to make room for the offset
		/// layers or the drop shadow.
		/// </summary>
		private double m_ExtraSize;
		/// <summary>
		/// These brushes are static and shared by all instances; an "as" cast leaves them null if
		/// the resource is missing or is not a SolidColorBrush.
		/// </summary>
		private static SolidColorBrush s_HighlightBrush;
		private static SolidColorBrush s_ShadowBrush;
		private static SolidColorBrush s_TransparentBrush;

		public LookTextBlock()
		{
			DefaultStyleKey = typeof(LookTextBlock);
			SnapsToDevicePixels = true;
			// Needs Application.Current at construction, because the brushes are read from
			// application resources.
			CreateBrushes();
			IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
		}

		public bool Blink
		{
			get { return (bool)GetValue(BlinkProperty); }
			set { SetValue(BlinkProperty, value); }
		}

		public bool IsSelectable
		{
			get { return (bool)GetValue(IsSelectableProperty); }
			set { SetValue(IsSelectableProperty, value); }
		}
		private static void OnIsSelectablePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			LookTextBlock textBlock = sender as LookTextBlock;
			if (textBlock != null)
				textBlock.GetTemplateParts();
		}


		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		private static void OnTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			LookTextBlock textBlock = sender as LookTextBlock;
			if (textBlock != null)
			{
				textBlock.InvalidateMeasure();
				// TextChanged is raised only while a DataContext is set, so an unbound label never
				// raises it.
				if (textBlock.TextChanged != null && textBlock.DataContext != null)
				{
					textBlock.TextChanged.Invoke(textBlock, new EventArgs());
				}
			}
		}

		public TextAlignment TextAlignment
		{
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}

		public TextDecorationCollection TextDecorations
		{
			get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
			set { SetValue(TextDecorationsProperty, value); }
		}

		public ixrinia.Fields.TextStyle TextStyle
		{
			get { return (ixrinia.Fields.TextStyle)GetValue(TextStyleProperty); }
			set { SetValue(TextStyleProperty, value); }
		}
		private static void OnTextStylePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			LookTextBlock textBlock = sender as LookTextBlock;
			if (textBlock != null)
			{
				textBlock.GetTemplateParts();
				textBlock.InvalidateMeasure();
			}
		}

		public TextWrapping TextWrapping
		{
			get { return (TextWrapping)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); }
		}

		public bool UseMnemonicTemplate
		{
			get { return (bool)GetValue(UseMnemonicTemplateProperty); }
			set { SetValue(UseMnemonicTemplateProperty, value); }
		}
		public bool UseTwoTextBlocks
		{
			get { return (bool)GetValue(UseTwoTextBlocksProperty); }
			set { SetValue(UseTwoTextBlocksProperty, value); }
		}

		private static void OnUseTemplatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			LookTextBlock textBlock = sender as LookTextBlock;
			if (textBlock != null)
				textBlock.GetTemplateParts();
		}

		#region events
		public event EventHandler TextChanged;
		#endregion

		#region methods
		protected override Size MeasureOverride(Size availableSize)
		{
			Size desiredSize = base.MeasureOverride(availableSize);
			// Reset on every pass, so a style change to Normal drops the extra room.
			m_ExtraSize = 0;
			// We need to explicitly measure the TextBlocks in the ControlTemplate
			// since their visibility is Collapsed at this point.
			if (!IsSelectable)
			{
				if (m_Text1 != null)
				{
					m_Text1.Measure(availableSize);
					desiredSize = m_Text1.DesiredSize;
				}
				// Two pixels match the 2-pixel margins ApplyTextStyle gives the two layers; for
				// example, a text of 100x20 is measured as 102x22.
				if (TextStyle == ixrinia.Fields.TextStyle.BoldTextShadow || TextStyle == ixrinia.Fields.TextStyle.BoldTextHilite)
				{
					m_ExtraSize = 2;
				}
				else if (TextStyle == ixrinia.Fields.TextStyle.BoldTextDropShadow)
				{
					// The drop shadow grows with the font, for example 30 high gives 3 extra.
					m_ExtraSize = desiredSize.Height / 10;
				}
			}
			if (string.IsNullOrEmpty(Text))
			{
				// Empty or null text has zero height before the extra is added, so a shadow style
				// can still leave a few pixels.
				desiredSize.Height = 0;
			}
			desiredSize.Width += m_ExtraSize;
			desiredSize.Height += m_ExtraSize;
			// The result is clipped only against a finite size, for example 102 in an available 90
			// gives 90.
			if (!Double.IsInfinity(availableSize.Width))
			{
				desiredSize.Width = Math.Min(availableSize.Width, desiredSize.Width);
			}
			if (!Double.IsInfinity(availableSize.Height))
			{
				desiredSize.Height = Math.Min(availableSize.Height, desiredSize.Height);
			}
			return desiredSize;
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			Size finalSize = base.ArrangeOverride(arrangeBounds);
			// ApplyTextStyle sets UseTwoTextBlocks, and a changed value triggers GetTemplateParts,
			// so the parts can be re-read during arrange.
			ApplyTextStyle();

			return finalSize;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			GetTemplateParts();
			// If the control holds focus when the template arrives, focus moves to the new inner
			// part; the TextBox wins if both exist.
			if (IsFocused)
			{
				if (m_Text1 != null)
					Keyboard.Focus(m_Text1);
				if (m_TextBox != null)
					Keyboard.Focus(m_TextBox);
			}
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			if (m_Text1 != null && m_TextBox == null && IsSelectable)
			{
				// Change the template structure from the one in the ControlTemplate, where m_Text1 is directly
				// added to the visual tree as a child, to an arrangment where m_Text1 and m_TextBox are children
				// of a Grid and the Grid levitates for parent.  This allows m_Text1 to be hidden when the TextBox is
				// created.
				if (m_Grid == null)
				{
					// The Grid is built only when the template did not supply PART_Grid, and it
					// becomes the single visual child that GetVisualChild returns.
					RemoveVisualChild(m_Text1);
					m_Grid = new Grid() {Name = "PART_Grid"};
					m_Grid.Children.Add(m_Text1);
					AddVisualChild(m_Grid);
					InvalidateVisual();
				}

				// Create and initialize the TextBox
				var programmedTextBoxStyle = (Style)Application.Current.FindResource("lookLabelTextBoxStyle");
				m_TextBox = new TextBox { Style = programmedTextBoxStyle };
				m_Grid.Children.Add(m_TextBox);

				m_Text1.Visibility = System.Windows.Visibility.Hidden;

				// Laying out the TextBox first lets it take focus and handle the forwarded press
				// at once.
				m_TextBox.UpdateLayout();
				m_TextBox.Focus();
				m_TextBox?.RaiseEvent(e);
			}
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Page keys are handled only when the up/down helper returns false.
			if (!InputHelper.OnPreviewUpDown(this, e))
			{
				InputHelper.OnPreviewPageUpPageDown(this, e);
			}
			base.OnPreviewKeyDown(e);
		}

		private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Select all only when focus comes without a left mouse press and the TextBox is
			// visible and not already selecting, so a click still sets the caret.
			if ((bool)e.NewValue && m_TextBox != null && Mouse.LeftButton != MouseButtonState.Pressed && m_TextBox?.Visibility == Visibility.Visible
			                     && !m_TextBox.IsSelectionActive)
			{
				m_TextBox.SelectAll();
			}
		}

		/// <summary>
		/// Returns the text baseline in this control's coordinates: ActualHeight times
		/// FontFamily.Baseline, moved through TranslatePoint. For example, height 20 with baseline
		/// 0.9 gives 18, plus any top margin. Returns 0 when there is no text part.
		/// </summary>
		public double GetBaselineOffset()
		{
			if (m_Text1 == null)
				return 0;

			FontFamily fontFamily = (m_Text1 is AccessText) ?
				((AccessText)m_Text1).FontFamily :
				((TextBlock)m_Text1).FontFamily;

			var baseline = new Point(0, m_Text1.ActualHeight * fontFamily.Baseline);

			return m_Text1.TranslatePoint(baseline, this).Y;
		}

		/// <summary>
		/// Loaded lazily on first construction; later instances reuse the same static brushes.
		/// </summary>
		private void CreateBrushes()
		{
			if (s_HighlightBrush == null)
				s_HighlightBrush = Application.Current.Resources["lookHilite1Brush"] as SolidColorBrush;
			if (s_ShadowBrush == null)
				s_ShadowBrush = Application.Current.Resources["lookShadow2Brush"] as SolidColorBrush;
			if (s_TransparentBrush == null)
				s_TransparentBrush = new SolidColorBrush(Colors.Transparent);
		}

		/// <summary>
		/// The two-layer styles offset the layers 2 pixels in opposite directions. Shadow moves the
		/// highlight layer down-right and the shadow layer up-left; Hilite swaps them. They clear
		/// any Effect so an earlier drop shadow does not remain.
		/// </summary>
		private void ApplyTextStyle()
		{
			switch (TextStyle)
			{
				case ixrinia.Fields.TextStyle.Normal:
					UseTwoTextBlocks = false;
					break;
				case ixrinia.Fields.TextStyle.BoldTextShadow:
					UseTwoTextBlocks = true;
					if (m_Text1 != null)
					{
						// This was in OnApplyTemplate, but then mnenmonic detection doesn't occur for ColumnHeaders
						if (m_Text1 is AccessText text)
							text.Foreground = s_HighlightBrush;
						else
							((TextBlock)m_Text1).Foreground = s_HighlightBrush;

						m_Text1.Opacity = 0.5;
						m_Text1.Margin = new Thickness(2, 2, 0, 0);
						m_Text1.Effect = null;
					}
					if (m_Text2 != null)
					{
						m_Text2.Foreground = s_ShadowBrush;
						m_Text2.Opacity = 0.5;
						m_Text2.Margin = new Thickness(0, 0, 2, 2);
					}
					break;
				case ixrinia.Fields.TextStyle.BoldTextHilite:
					UseTwoTextBlocks = true;
					if (m_Text1 != null)
					{
						// This was in OnApplyTemplate, but then mnenmonic detection doesn't occur for ColumnHeaders
						if (m_Text1 is AccessText text)
							text.Foreground = s_HighlightBrush;
						else
							((TextBlock)m_Text1).Foreground = s_HighlightBrush;

						m_Text1.Opacity = 0.5;
						m_Text1.Margin = new Thickness(0, 0, 2, 2);
						m_Text1.Effect = null;
					}
					if (m_Text2 != null)
					{
						m_Text2.Foreground = s_ShadowBrush;
						m_Text2.Opacity = 0.5;
						m_Text2.Margin = new Thickness(2, 2, 0, 0);
					}
					break;
				case ixrinia.Fields.TextStyle.BoldTextDropShadow:
					UseTwoTextBlocks = false;
					// The drop-shadow style turns off selection.
					IsSelectable = false;
					if (m_Text1 != null)
					{
						// Depth is height/10 kept between 1 and 8, and blur is height/5 capped at
						// 5; for example, height 30 gives depth 3 and blur 5.
						var dropShadow = new DropShadowEffect
						{
							Color = Colors.Gray,
							ShadowDepth = Math.Max(1, Math.Min(8, m_Text1.DesiredSize.Height / 10)),
							BlurRadius = Math.Min(5, m_Text1.DesiredSize.Height / 5)
						};
						m_Text1.Effect = dropShadow;
					}
					break;
			}
			FontHelper.SetFontStretchTransform(m_Text1);
			FontHelper.SetFontStretchTransform(m_Text2);
			FontHelper.SetFontStretchTransform(m_TextBox);
		}

		/// <summary>
		/// Get template children.
		/// </summary>
		private void GetTemplateParts()
		{
			// ApplyTemplate must run first, or GetTemplateChild finds nothing before the template
			// has been applied.
			ApplyTemplate();
			m_Grid = GetTemplateChild("PART_Grid") as Grid;
			m_Text1 = GetTemplateChild("PART_Text1") as FrameworkElement;
			m_Text2 = UseTwoTextBlocks ? GetTemplateChild("PART_Text2") as AccessText : null;
		}

		protected override Visual GetVisualChild(int index)
		{
			// Ignores the index and returns the Grid if there is one, otherwise the text part.
			return m_Grid ?? m_Text1;
		}
		#endregion
	}

}
