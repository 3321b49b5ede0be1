/*
 * A content control whose BorderBrush follows BorderColor and whose template border takes its
 * thickness from the BorderStyle and BorderWidth pair. The static constructor registers the
 * dependency properties and the default style key. Each property callback reapplies the thickness
 * only once a DataContext is set, and OnApplyTemplate fetches the template parts and applies it
 * once more. Until the template has been applied, SetBorderColors does nothing.
 */
using System.Windows;
using BorderStyle = ixrinia.Fields.BorderStyle;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Colors = System.Windows.Media.Colors;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using FontFamily = System.Windows.Media.FontFamily;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_Border", Type = typeof(System.Windows.Controls.Border))]
    [TemplatePart(Name = "PART_Content", Type = typeof(System.Windows.Controls.ContentPresenter))]
    public class LookBorder : System.Windows.Controls.ContentControl
    {
        private System.Windows.Controls.Border m_Border;
        private System.Windows.Controls.ContentPresenter m_Content;

        /// <summary>
        /// The public static property fields are assigned here, so they exist before any instance,
        /// style or binding refers to them.
        /// </summary>
        static LookBorder()
        {
            BorderColorProperty =
                DependencyProperty.Register("BorderColor", typeof(Color), typeof(LookBorder),
                                            new PropertyMetadata(Colors.Black, OnBorderColorPropertyChanged));
            BorderStyleProperty =
                DependencyProperty.Register("BorderStyle", typeof(BorderStyle), typeof(LookBorder),
                                            new PropertyMetadata(BorderStyle.None, OnBorderStylePropertyChanged));
            BorderWidthProperty =
                DependencyProperty.Register("BorderWidth", typeof (double), typeof (LookBorder),
                                            new PropertyMetadata(0d, OnBorderWidthPropertyChanged));
            IsButtonProperty =
                DependencyProperty.Register("IsButton", typeof(bool), typeof(LookBorder),
                                            new PropertyMetadata(false));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(LookBorder),
                                                     new FrameworkPropertyMetadata(typeof(LookBorder)));
        }

        public LookBorder()
        {
            DefaultStyleKey = typeof(LookBorder);
        }

        public static DependencyProperty BorderColorProperty;

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        private static void OnBorderColorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var border = sender as LookBorder;
            if (border != null)
                border.BorderBrush = new SolidColorBrush((Color)e.NewValue);
            // The other change work waits until a DataContext is set, so it is applied only at
            // the next change or template apply.
            if (border?.DataContext != null)
            {
                border.SetBorderColors();
            }
        }

        public static DependencyProperty BorderStyleProperty;

        public BorderStyle BorderStyle
        {
            get { return (BorderStyle)GetValue(BorderStyleProperty); }
            set { SetValue(BorderStyleProperty, value); }
        }

        private static void OnBorderStylePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var border = sender as LookBorder;
            // A style change can switch the thickness between 0 and BorderWidth, so the thickness
            // is reapplied and the control is arranged again; with no DataContext the change waits
            // for the next template apply.
            if (border?.DataContext != null)
            {
                border.SetBorderColors();
                border.InvalidateArrange();
            }
        }

        public static DependencyProperty BorderWidthProperty;

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        private static void OnBorderWidthPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var border = sender as LookBorder;
            // A new width changes the border thickness and so the control's desired size, which is
            // why measure is invalidated rather than only arrange.
            if (border?.DataContext != null)
            {
                border.SetBorderColors();
                border.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Has no change callback and is not read in this class; it is only stored for styles or
        /// templates to use.
        /// </summary>
        public static DependencyProperty IsButtonProperty;

        public bool IsButton
        {
            get { return (bool)GetValue(IsButtonProperty); }
            set { SetValue(IsButtonProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as casts give null when the template lacks a part; without PART_Content,
            // SetBorderColors returns at its first check.
            m_Border = GetTemplateChild("PART_Border") as System.Windows.Controls.Border;
            m_Content = GetTemplateChild("PART_Content") as System.Windows.Controls.ContentPresenter;
            SetBorderColors();
        }

        /// <summary>
        /// Despite its name it sets only BorderThickness. None gives 0 on every side, and each
        /// listed style gives BorderWidth on every side, e.g. Solid with width 2 gives
        /// Thickness(2,2,2,2). Any enum value not listed leaves the thickness as it was.
        /// </summary>
        private void SetBorderColors()
        {
            if (m_Content == null)
                return;

            switch (BorderStyle)
            {
                case BorderStyle.None:
                    m_Border.BorderThickness = new Thickness(0);
                    return;
                case BorderStyle.Raised:
                case BorderStyle.Sunken:
                case BorderStyle.Etched:
                case BorderStyle.Bump:
                case BorderStyle.Shadow:
                case BorderStyle.Solid:
                case BorderStyle.Dotted:
                    m_Border.BorderThickness = new Thickness(BorderWidth);
                    return;
            }
        }
    }
}
