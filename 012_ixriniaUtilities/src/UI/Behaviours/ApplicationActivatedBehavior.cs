/*
 * Keeps a bindable Activated flag on a window in step with whether the whole application is
 * active, and lets a binding bring the window to the front by setting that flag to true. While the
 * behavior is attached, it listens to the application's Activated and Deactivated events through
 * weak subscriptions, so the application does not keep the behavior alive. Each event writes the
 * flag with SetCurrentValue, which leaves existing bindings in place.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;

namespace ixrinia.Utilities.UI.Behaviours
{
    public class ApplicationActivatedBehavior : Behavior<Window>
    {
        /// <summary>
        /// Every change to this property goes through OnActivatedChanged.
        /// </summary>
        public static readonly DependencyProperty ActivatedProperty;

        public bool Activated
        {
            get { return (bool)GetValue(ActivatedProperty); }
            set { SetValue(ActivatedProperty, value); }
        }

        static ApplicationActivatedBehavior()
            => ActivatedProperty = DependencyProperty.Register("Activated", typeof(bool), typeof(ApplicationActivatedBehavior),
                new PropertyMetadata(OnActivatedChanged));

        /// <summary>
        /// Suppose a view model sets Activated to true while another program has focus. Then
        /// isActive is false, so the window's Activate() is called and its result is written back.
        /// A failed activation, or no attached window, resets the flag to false. That write
        /// re-enters this callback, where it stops at the !Activated check.
        /// </summary>
        private static void OnActivatedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var isActive = IsApplicationActive();
            var behavior = (ApplicationActivatedBehavior)dependencyObject;

            if (isActive || !behavior.Activated) return;

            // ReSharper disable once SuspiciousTypeConversion.Global
            behavior.SetCurrentValue(ActivatedProperty, behavior.AssociatedObject?.Activate() ?? false);
        }
        protected override void OnAttached()
        {
            if (Application.Current is null) return;

            WeakEventManager<Application, EventArgs>.AddHandler(Application.Current, "Activated", OnActivated);
            WeakEventManager<Application, EventArgs>.AddHandler(Application.Current, "Deactivated", OnDeactivated);

            // Syncs the flag once here so it is correct before the first Activated or Deactivated
            // event arrives.
            var activated = IsApplicationActive();
            SetCurrentValue(ActivatedProperty, activated);
        }

        protected override void OnDetaching()
        {
            // Mirrors the guard in OnAttached.
            if (Application.Current is null) return;

            WeakEventManager<Application, EventArgs>.RemoveHandler(Application.Current, "Activated", OnActivated);
            WeakEventManager<Application, EventArgs>.RemoveHandler(Application.Current, "Deactivated", OnDeactivated);
        }

        private void OnActivated(object sender, EventArgs eventArgs) => SetCurrentValue(ActivatedProperty, true);

        private void OnDeactivated(object sender, EventArgs eventArgs) => SetCurrentValue(ActivatedProperty, false);

        private static bool IsApplicationActive() => Application.Current.IsActive();
    }
}
