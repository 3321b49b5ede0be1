/*
 * Moves keyboard focus to elements marked in XAML through two attached boolean properties, but
 * only while this process owns the foreground window. Setting IsFocused to true queues a focus
 * attempt at Input priority. Setting FocusFirst to true hooks Loaded so that each load queues one,
 * and a TextBox that gains focus also has its text selected. Both paths end in GiveFocusIfActive,
 * which first checks ApplicationIsActivated and then needs an active parent Window, the static
 * IsEmbeddedControl flag, or a popup named "Popup" that already holds keyboard focus.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Utilities.UI
{
    public static class FocusHelper
    {
        /// <summary>
        /// When true, GiveFocusIfActive skips the active-window check but still requires the
        /// process to be in the foreground; the flag is shared by every element in the process.
        /// </summary>
        public static bool IsEmbeddedControl = false;
        public static readonly DependencyProperty IsFocusedProperty =
        DependencyProperty.RegisterAttached(
        "IsFocused", typeof(bool), typeof(FocusHelper),
        new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is set on a non-UIElement. Only a change to true
            // acts, so the value must go back to false and then to true again to refocus.
            var element = (UIElement) obj;
            if ((bool) e.NewValue)
            {
                element.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                    {
                        GiveFocusIfActive(element);
                    }));
            }
        }

        public static bool GetFocusFirst(Control control)
        {
            return (bool)control.GetValue(FocusFirstProperty);
        }

        public static void SetFocusFirst(Control control, bool value)
        {
            control.SetValue(FocusFirstProperty, value);
        }

        public static readonly DependencyProperty FocusFirstProperty =
            DependencyProperty.RegisterAttached("FocusFirst", typeof(bool), typeof(FocusHelper), new PropertyMetadata(false, OnFocusFirstPropertyChanged));

        private static void OnFocusFirstPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is Control control) || !(args.NewValue is bool))
            {
                return;
            }

            if ((bool)args.NewValue)
            {
                // The handler runs on every Loaded event, so a control that is loaded again tries
                // to take focus again.
                control.Loaded += (sender, e) =>
                {
                    control.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                    {
                        if (GiveFocusIfActive(control))
                        {
                            if (control is System.Windows.Controls.TextBox)
                            {
                                ((TextBox) control).SelectAll();
                            }
                        }
                    }));
                };
            }
        }

        /// <summary>
        /// Moves keyboard focus to the specified element, if it is in a visually focus-able state.
        /// </summary>
        /// <param name="element">The element that is to receive keyboard focus.</param>
        /// <returns>True if the element receives keyboard focus.</returns>
        public static bool GiveFocusIfActive(IInputElement element)
        {
            if ((element != null) && ApplicationIsActivated())
            {
                var wd = VisualHelper.FindParent<Window>((DependencyObject) element);
                // IsEmbeddedControl lets focus through even when no active parent Window is found.
                if ((wd != null && wd.IsActive) || IsEmbeddedControl)
                {
                    System.Windows.Input.Keyboard.Focus(element);
                    return true;    
                }
                else
                {
                    var popup = VisualHelper.FindParent<System.Windows.Controls.Primitives.Popup>((DependencyObject) element);
                    // Fallback for elements inside a popup: the popup must be named exactly
                    // "Popup" and already contain keyboard focus.
                    if (popup?.Name == "Popup" && popup.IsKeyboardFocusWithin)
                    {
                        System.Windows.Input.Keyboard.Focus(element);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        ///   Returns 'true' if the current application has focus, 'false' otherwise
        /// </summary>
        public static bool ApplicationIsActivated()
        {
            var activatedHandle = NativeMethods.GetForegroundWindow();
            if (activatedHandle == System.IntPtr.Zero)
            {
                return false;       // No window is currently activated
            }

            var procId = Process.GetCurrentProcess().Id;
            int activeProcId;
            // Looks up the process that owns the foreground window and compares its id with the
            // current process id.
            NativeMethods.GetWindowThreadProcessId(activatedHandle, out activeProcId);

            return activeProcId == procId;
        }
    }
}
