/*
 * Attached property that ties a window's closing to an IWindowCloseCancelable object in both
 * directions. When the window starts to close, the object's CloseWindow decides whether the close
 * goes ahead, and when the object raises WindowClosed, the window is closed. A per-window flag
 * marks a close in progress so the two paths don't set each other off, and the per-window handler
 * is stored so it can be removed when the value changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ixrinia.Utilities.UI.MVVM;

namespace ixrinia.Utilities.UI.Behaviours
{
    public static class WindowCloseCancelableBehaviour
    {
        public static readonly DependencyProperty WindowCloseCancelableProperty =
            DependencyProperty.RegisterAttached(
                "WindowCloseCancelable",
                typeof(IWindowCloseCancelable), typeof(WindowCloseCancelableBehaviour),
                new FrameworkPropertyMetadata(default(IWindowCloseCancelable), OnWindowCloseCancelableChanged));

        /// <summary>
        /// True only while CloseWindow runs inside OnWindowClosing, and read by the WindowClosed
        /// handler to skip calling Close during a close already under way.
        /// </summary>
        private static readonly DependencyProperty IsWindowClosingProperty =
            DependencyProperty.RegisterAttached(
                "IsWindowClosing",
                typeof(bool), typeof(Window),
                new FrameworkPropertyMetadata(default(bool)));

        /// <summary>
        /// Holds the delegate subscribed to the current object so that the same instance can be
        /// unsubscribed when the property changes.
        /// </summary>
        private static readonly DependencyProperty WindowClosedHandlerProperty =
            DependencyProperty.RegisterAttached(
                "WindowClosedHandler",
                typeof(EventHandler<WindowClosedEventArgs>), typeof(Window),
                new FrameworkPropertyMetadata(default(EventHandler<WindowClosedEventArgs>)));

        public static void SetWindowCloseCancelable(DependencyObject dependancyObject, IWindowCloseCancelable value)
        {
            if (dependancyObject is not Window window)
            {
                throw new InvalidCastException($"Paramter '{nameof(dependancyObject)}' must be type '{typeof(Window).FullName}'.");
            }

            window.SetValue(WindowCloseCancelableProperty, value);
        }

        public static IWindowCloseCancelable GetWindowCloseCancelable(DependencyObject window)
        {
            return (IWindowCloseCancelable)window.GetValue(WindowCloseCancelableProperty);
        }

        private static void OnWindowCloseCancelableChanged(DependencyObject dependancyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependancyObject is not Window window)
            {
                throw new InvalidCastException($"Paramter '{nameof(dependancyObject)}' must be type '{typeof(Window).FullName}'.");
            }

            // Detaches from the previous object first, so a replaced or cleared value no longer
            // closes this window.
            if (args.OldValue is IWindowCloseCancelable oldValue)
            {
                var closedHandler = (EventHandler<WindowClosedEventArgs>)dependancyObject.GetValue(WindowClosedHandlerProperty);
                oldValue.WindowClosed -= closedHandler;
                window.Closing -= OnWindowClosing;
            }

            if (args.NewValue is IWindowCloseCancelable newValue)
            {
                var eventHandler = new EventHandler<WindowClosedEventArgs>(
                    delegate (object sender, WindowClosedEventArgs eventArgs)
                    {
                        // Skips the close while OnWindowClosing is running, and for a window that
                        // is not loaded.
                        var isWindowClosing = (bool)dependancyObject.GetValue(IsWindowClosingProperty);
                        if (!isWindowClosing && window.IsLoaded)
                        {
                            // Any exception thrown by Close is discarded here.
                            try
                            {
                                window.Close();
                            }
                            catch
                            {
                            }
                        }
                    });

                dependancyObject.SetCurrentValue(WindowClosedHandlerProperty, eventHandler);
                newValue.WindowClosed += eventHandler;
                window.Closing += OnWindowClosing;
            }
        }

        // I'm manually attaching to this event because there is no Behaviors equivalent which provides a CancelEventArgs object to a trigger.
        private static void OnWindowClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            // A close already cancelled by another handler stays cancelled, and CloseWindow is not
            // asked.
            if (cancelEventArgs.Cancel)
            {
                return;
            }

            var window = (Window)sender;

            try
            {
                window.SetCurrentValue(IsWindowClosingProperty, true);
                var cancelable = (IWindowCloseCancelable)window.GetValue(WindowCloseCancelableProperty);
                // CloseWindow returning false cancels the close, and true lets it continue.
                cancelEventArgs.Cancel = !cancelable.CloseWindow();
            }
            finally
            {
                // Cleared in finally, so an exception from CloseWindow does not leave later
                // WindowClosed events ignored.
                window.SetCurrentValue(IsWindowClosingProperty, false);
            }
        }
    }
}
