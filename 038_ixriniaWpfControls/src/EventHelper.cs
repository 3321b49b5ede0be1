/*
 * Static helpers that keep state in shared static fields between calls on the UI thread. One field
 * holds the keyboard-focused element, which is restored when focus events stop being ignored.
 * Another is a flag set by HandleMouseDown on a double click, which makes the next HandleMouseUp
 * report that mouse up as one to skip. IsEventFrom matches a routed event's source to an element
 * by data context. TriggerEventCommand posts a command's execution to the element's dispatcher
 * instead of running it inline.
 */
using System.Windows;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
    public static class EventHelper
    {
        /// <summary>
        /// Gets or sets a value indicating if focus events should be ignored. The element that had
        /// keyboard focus when this was set is given focus again when it is reset.
        /// </summary>
        /// <value>
        /// <c>true</c> to ignore the focus events; <c>false</c> to handle the focus events.
        /// </value>
        public static bool IgnoreFocusEvents
        {
            get { return s_IgnoreFocusEvents; }
            set
            {
                // Only a real change acts, so setting true twice does not replace the saved
                // element with one focused later.
                if (value != s_IgnoreFocusEvents)
                {
                    if (value)
                    {
                        s_FocusedElement = Keyboard.FocusedElement;
                    }
                    else
                    {
                        // Focus is moved back only if it has moved elsewhere; the saved element is
                        // then dropped so no reference to it is kept.
                        if (s_FocusedElement != Keyboard.FocusedElement)
                        {
                            Keyboard.Focus(s_FocusedElement);
                        }
                        s_FocusedElement = null;
                    }
                    s_IgnoreFocusEvents = value;
                }
            }
        }

        public static bool IsEventFrom(FrameworkElement element, RoutedEventArgs e)
        {
            object dataContext = null;
            if (e.OriginalSource is FrameworkElement fe)
            {
                dataContext = fe.DataContext;
            }
            else if (e.OriginalSource is FrameworkContentElement fce)
            {
                dataContext = fce.DataContext;
            }

            if (dataContext == null)
            {
                return false;
            }

            // For object types this is reference comparison, so a different but equal data context
            // counts as not from the element, as does a source whose data context is null.
            if (dataContext != element.DataContext)
            {
                return false;
            }

            return true;
        }

        public static void HandleMouseDown(MouseButtonEventArgs e)
        {
            // ClickCount is 2 on the second press of a double click, so only the mouse up after
            // that press is flagged; any other press clears the flag.
            s_IgnoreMouseUp = e.ClickCount == 2;
        }

        public static bool HandleMouseUp(MouseButtonEventArgs e)
        {
            if (s_IgnoreMouseUp)
            {
                // The flag is consumed here, so only one mouse up is skipped per double click.
                s_IgnoreMouseUp = false;
                return true;
            }

            return false;
        }

        public static void TriggerEventCommand(this FrameworkElement element, ICommand command, object parameter = null)
        {
            // With no parameter, the element itself is passed to the command.
            if (parameter == null)
            {
                parameter = element;
            }

            // BeginInvoke queues the call at Normal priority, so Execute runs after the current
            // handler returns; a null element queues nothing.
            element?.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new System.Action
                (
                    () =>
                    {
                        command?.Execute(parameter);
                    })
            );
        }

        private static bool s_IgnoreFocusEvents = false;

        private static bool s_IgnoreMouseUp = false;

        private static IInputElement s_FocusedElement = null;
    }
}
