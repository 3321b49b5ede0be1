/*
 * Shows a fraction of its child. Measure reports the child's desired size scaled along the reveal
 * axis by PercentVisible. Arrange still gives the child its full length, offset for bottom or
 * right reveals, and ClipToBounds hides the rest. Changing IsExpanded animates PercentVisible
 * toward 1 or 0, with IsAnimating true until the animation completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ixrinia.Controls
{
    /// <summary>
    /// The edge a Revealer shows its child from as PercentVisible grows.
    /// </summary>
    public enum RevealMode
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft
    }

    /// <summary>
    /// Shows the part PercentVisible (0 to 1) of its child, from the edge Reveal names, and takes
    /// only that much room. IsExpanded animates PercentVisible to 1 or 0 over Duration.
    /// </summary>
    public class Revealer : Decorator
    {
        /// <summary>
        /// AffectsMeasure makes every new value, including each animation frame, run
        /// MeasureOverride again. Coercion clamps the value before layout sees it.
        /// </summary>
        public static readonly DependencyProperty PercentVisibleProperty = DependencyProperty.Register("PercentVisible", typeof(double), typeof(Revealer),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null, CoercePercentVisible));

        public static readonly DependencyProperty RevealProperty = DependencyProperty.Register("Reveal", typeof(RevealMode), typeof(Revealer),
            new FrameworkPropertyMetadata(RevealMode.TopToBottom, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The property binds two-way by default, so a bound flag drives expansion. Each change
        /// starts a new animation in OnIsExpandedChanged.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(Revealer),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsExpandedChanged));

        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(Duration), typeof(Revealer),
            new FrameworkPropertyMetadata(new Duration(TimeSpan.FromSeconds(0.2))));

        /// <summary>
        /// True while an IsExpanded change animates; false once the animation ends (037's properties panels close on that).
        /// </summary>
        public static readonly DependencyProperty IsAnimatingProperty = DependencyProperty.Register("IsAnimating", typeof(bool), typeof(Revealer),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Revealer()
        {
            // Without clipping, a child arranged at full length would draw past the reduced size
            // that measure reported.
            ClipToBounds = true;
        }

        public double PercentVisible
        {
            get => (double)GetValue(PercentVisibleProperty);
            set => SetValue(PercentVisibleProperty, value);
        }

        public RevealMode Reveal
        {
            get => (RevealMode)GetValue(RevealProperty);
            set => SetValue(RevealProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public Duration Duration
        {
            get => (Duration)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        public bool IsAnimating
        {
            get => (bool)GetValue(IsAnimatingProperty);
            set => SetValue(IsAnimatingProperty, value);
        }

        private static object CoercePercentVisible(DependencyObject d, object value)
        {
            double percent = (double)value;
            // NaN becomes 0, and other values are clamped; for example, 1.4 gives 1 and -0.2 gives
            // 0. Layout therefore never scales by a negative or over-full fraction.
            return double.IsNaN(percent) ? 0.0 : Math.Max(0.0, Math.Min(1.0, percent));
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var revealer = (Revealer)d;
            // The animation starts from the current value. Collapsing midway at 0.6 runs from 0.6
            // to 0 over the whole Duration rather than jumping.
            var animation = new DoubleAnimation
            {
                From = revealer.PercentVisible,
                To = (bool)e.NewValue ? 1.0 : 0.0,
                Duration = revealer.Duration,
                FillBehavior = FillBehavior.HoldEnd
            };
            // HoldEnd keeps the end value, 1 or 0, in effect after completion, and Completed then
            // clears IsAnimating.
            animation.Completed += (sender, args) => revealer.IsAnimating = false;
            revealer.IsAnimating = true;
            // IsAnimating is raised before the animation starts. BeginAnimation replaces any
            // PercentVisible animation already running.
            revealer.BeginAnimation(PercentVisibleProperty, animation);
        }

        private bool IsVertical => Reveal == RevealMode.TopToBottom || Reveal == RevealMode.BottomToTop;

        protected override Size MeasureOverride(Size constraint)
        {
            var child = Child;
            if (child == null)
                return new Size();

            // The child is measured along the reveal axis without limit, so it keeps its full size
            // while only a part of it shows.
            child.Measure(IsVertical ? new Size(constraint.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, constraint.Height));
            var desired = child.DesiredSize;
            // For example, a child that wants 200 high at PercentVisible 0.25 reports 50 high. In
            // a vertical reveal the width passes through unchanged.
            return IsVertical ? new Size(desired.Width, desired.Height * PercentVisible) : new Size(desired.Width * PercentVisible, desired.Height);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var child = Child;
            if (child == null)
                return arrangeSize;

            var desired = child.DesiredSize;
            // Along the reveal axis the child gets its full desired length, not the smaller
            // arranged length, so it is not squeezed. Across the axis it fills the arranged size.
            double width = IsVertical ? arrangeSize.Width : desired.Width;
            double height = IsVertical ? desired.Height : arrangeSize.Height;
            double x = 0, y = 0;
            // Revealing from the bottom or the right keeps the child's far edge in view.
            if (Reveal == RevealMode.BottomToTop)
                y = arrangeSize.Height - height;
            else if (Reveal == RevealMode.RightToLeft)
                x = arrangeSize.Width - width;

            // For example, with BottomToTop, an arranged height of 50 and a child 200 high, y is
            // -150, so the child's bottom 50 show inside the clip.
            child.Arrange(new Rect(x, y, width, height));
            return arrangeSize;
        }
    }
}
