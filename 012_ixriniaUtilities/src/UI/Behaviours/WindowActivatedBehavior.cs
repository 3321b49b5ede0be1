/*
 * Keeps a bindable Activated flag in step with a window's activation, both ways. The window's
 * Activated and Deactivated events write the flag through SetCurrentValue, so a binding on it
 * stays in place. Setting the flag to true from outside restores a minimized window and activates
 * it, and setting it to false does nothing to the window.
 */
using System;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace ixrinia.Utilities.UI.Behaviours
{
    public class WindowActivatedBehavior : Behavior<Window>
    {
        public static readonly DependencyProperty ActivatedProperty = DependencyProperty.Register("Activated", typeof(bool), typeof(WindowActivatedBehavior), new PropertyMetadata(OnActivatedChanged));

        public bool Activated
        {
            get => (bool)GetValue(ActivatedProperty);
            set => SetValue(ActivatedProperty, value);
        }

        private static void OnActivatedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (WindowActivatedBehavior)dependencyObject;

            // Stops when detached, when the window is already active (this covers the change
            // OnActivated makes), or when the new value is false.
            if (behavior.AssociatedObject is null || behavior.AssociatedObject.IsActive || !behavior.Activated)
            {
                return;
            }

            if (behavior.AssociatedObject.WindowState == WindowState.Minimized)
            {
                behavior.AssociatedObject.WindowState = WindowState.Normal;
            }

            // Activate reports success; writing a failed result back sets false, which re-enters
            // this callback and stops at the check above.
            behavior.SetCurrentValue(ActivatedProperty, behavior.AssociatedObject.Activate());
        }

        protected override void OnAttached()
        {
            if (AssociatedObject is not null)
            {
                // Weak subscriptions keep the window's events from holding this behavior alive.
                WeakEventManager<Window, EventArgs>.AddHandler(AssociatedObject, nameof(Window.Activated), OnActivated);
                WeakEventManager<Window, EventArgs>.AddHandler(AssociatedObject, nameof(Window.Deactivated), OnDeactivated);
                // Seeds the flag, since no event fires for an activation that happened before
                // attaching.
                SetCurrentValue(ActivatedProperty, AssociatedObject.IsActive);
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject is not null)
            {
                WeakEventManager<Window, EventArgs>.RemoveHandler(AssociatedObject, nameof(Window.Activated), OnActivated);
                WeakEventManager<Window, EventArgs>.RemoveHandler(AssociatedObject, nameof(Window.Deactivated), OnDeactivated);
            }
        }

        private void OnActivated(object sender, EventArgs eventArgs)
        {
            SetCurrentValue(ActivatedProperty, true);
        }

        private void OnDeactivated(object sender, EventArgs eventArgs)
        {
            SetCurrentValue(ActivatedProperty, false);
        }
    }
}
