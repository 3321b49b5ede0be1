/*
 * Attached behavior that mirrors an element's ActualWidth and ActualHeight into the ObservedWidth
 * and ObservedHeight attached properties. Setting ObserveSize to true subscribes to SizeChanged
 * and copies the current size at once. Setting it to false unsubscribes and leaves the last copied
 * values in place. Each later size change copies both dimensions again.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public static class SizeObserver
    {
        public static readonly DependencyProperty ObserveSizeProperty = DependencyProperty.RegisterAttached(
            "ObserveSize", typeof(bool), typeof(SizeObserver), new UIPropertyMetadata(false, OnObserveSizeChanged));

        public static bool GetObserveSize(FrameworkElement element)
        {
            return (bool)element.GetValue(ObserveSizeProperty);
        }

        public static void SetObserveSize(FrameworkElement element, bool value)
        {
            element.SetValue(ObserveSizeProperty, value);
        }

        private static void OnObserveSizeChanged(DependencyObject obj,  DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not FrameworkElements are ignored.
            if (!(obj is FrameworkElement element))
            {
                return;
            }

            // The change callback runs only when the value actually changes, so the handler is not
            // added twice to the same element.
            if ((bool)e.NewValue)
            {
                element.SizeChanged += OnSizeChanged;
                UpdateObservedSizes(element);
            }
            else
            {
                element.SizeChanged -= OnSizeChanged;
            }
        }

        public static readonly DependencyProperty ObservedWidthProperty = DependencyProperty.RegisterAttached(
            "ObservedWidth", typeof(double), typeof(SizeObserver));

        public static double GetObservedWidth(FrameworkElement element)
        {
            return (double)element.GetValue(ObservedWidthProperty);
        }

        public static void SetObservedWidth(FrameworkElement element, double value)
        {
            element.SetValue(ObservedWidthProperty, value);
        }

        public static readonly DependencyProperty ObservedHeightProperty = DependencyProperty.RegisterAttached(
            "ObservedHeight", typeof(double), typeof(SizeObserver));

        public static double GetObservedHeight(FrameworkElement element)
        {
            return (double)element.GetValue(ObservedHeightProperty);
        }

        public static void SetObservedHeight(FrameworkElement element, double value)
        {
            element.SetValue(ObservedHeightProperty, value);
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateObservedSizes((FrameworkElement)sender);
        }

        private static void UpdateObservedSizes(FrameworkElement element)
        {
            // SetCurrentValue changes the value without replacing any binding set on these
            // properties, so a binding on them keeps working.
            element.SetCurrentValue(ObservedWidthProperty, element.ActualWidth);
            element.SetCurrentValue(ObservedHeightProperty, element.ActualHeight);
        }
    }
}
