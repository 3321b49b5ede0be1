/*
 * Attached properties that each write one side of a FrameworkElement's Margin and leave the other
 * three sides as they are. Each change callback reads the element's current Margin, replaces one
 * side and writes the whole Thickness back. This lets an animation of a single side, say Left from
 * 0 to 40, move only that edge, with one write per animated value.
 */
using System.Windows;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Allows setting the margin of a FrameworkElement without overriding existing Margin values.
    /// This is useful for animations that need Left and Right margins that don't map
    /// to a TranslateTransform.
    /// </summary>
    public class MarginHelper
    {
        // Left
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(MarginHelper), new UIPropertyMetadata(OnLeftPropertyChanged));
        /// <summary>
        /// The accessors accept only FrameworkElement, matching the callback, which ignores any
        /// other object given a value through SetValue directly.
        /// </summary>
        public static double GetLeft(FrameworkElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }
        public static void SetLeft(FrameworkElement element, double value)
        {
            element.SetValue(LeftProperty, value);
        }
        /// <summary>
        /// Thickness is a struct, so margins is a copy and only the assignment back to
        /// element.Margin applies the change; Margin (5,5,5,5) with Left 20 gives (20,5,5,5). The
        /// default is 0 and callbacks run only on change, so setting 0 first leaves an existing
        /// left margin untouched.
        /// </summary>
        private static void OnLeftPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FrameworkElement element)
            {
                if (args.NewValue is double left)
                {
                    var margins = element.Margin;
                    margins.Left = left;
                    element.Margin = margins;
                }
            }
        }

        // Right
        public static readonly DependencyProperty RightProperty = DependencyProperty.RegisterAttached("Right", typeof(double), typeof(MarginHelper), new UIPropertyMetadata(OnRightPropertyChanged));
        public static double GetRight(FrameworkElement element)
        {
            return (double)element.GetValue(RightProperty);
        }
        public static void SetRight(FrameworkElement element, double value)
        {
            element.SetValue(RightProperty, value);
        }
        /// <summary>
        /// Works like Left for the right side; a target that is not a FrameworkElement, or a value
        /// that is not a double, is ignored.
        /// </summary>
        private static void OnRightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FrameworkElement element)
            {
                if (args.NewValue is double right)
                {
                    var margins = element.Margin;
                    margins.Right = right;
                    element.Margin = margins;
                }
            }
        }

        // Top
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(MarginHelper), new UIPropertyMetadata(OnTopPropertyChanged));
        public static double GetTop(FrameworkElement element)
        {
            return (double)element.GetValue(TopProperty);
        }
        public static void SetTop(FrameworkElement element, double value)
        {
            element.SetValue(TopProperty, value);
        }
        /// <summary>
        /// Works like Left for the top side, e.g. Margin (0,10,0,10) with Top 4 becomes (0,4,0,10).
        /// </summary>
        private static void OnTopPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FrameworkElement element)
            {
                if (args.NewValue is double top)
                {
                    var margins = element.Margin;
                    margins.Top = top;
                    element.Margin = margins;
                }
            }
        }

        // Bottom
        public static readonly DependencyProperty BottomProperty = DependencyProperty.RegisterAttached("Bottom", typeof(double), typeof(MarginHelper), new UIPropertyMetadata(OnBottomPropertyChanged));
        public static double GetBottom(FrameworkElement element)
        {
            return (double)element.GetValue(BottomProperty);
        }
        public static void SetBottom(FrameworkElement element, double value)
        {
            element.SetValue(BottomProperty, value);
        }
        /// <summary>
        /// Setting the same value again raises no change, so the bottom is not rewritten even if
        /// Margin itself was changed elsewhere since.
        /// </summary>
        private static void OnBottomPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FrameworkElement element)
            {
                if (args.NewValue is double bottom)
                {
                    var margins = element.Margin;
                    margins.Bottom = bottom;
                    element.Margin = margins;
                }
            }
        }
    }
}
