/*
 * Shows a popup that, once open, shifts itself vertically so its content reaches past both the top
 * and bottom edges of its placement target. It then points an arrow at the target's vertical
 * middle and moves keyboard focus into its content. The close button found in the child is wired
 * on the first open where it exists, and the popup closes itself whenever keyboard focus leaves
 * it. The layout work runs through the dispatcher at Input priority.
 */
using ixrinia.Runtime;
using ixrinia.Utilities.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Action = System.Action;

namespace ixrinia.Designer
{
    public class PropertyGridLinkPopup : Popup
    {
        /// <summary>
        /// Cached close button from the child's visual tree; while it is not found it stays null
        /// and the lookup repeats on every open, but once found its Click handler is attached only
        /// that one time.
        /// </summary>
        private Button m_CloseButton;

        public PropertyGridLinkPopup()
        {
            // Both handlers stay attached for the popup's lifetime: OnOpened does placement and
            // focus, and the focus handler closes the popup.
            Opened += OnOpened;
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
        }

        private void OnOpened(object sender, EventArgs e)
        {
            // Hook up the close button
            if (m_CloseButton == null)
            {
                m_CloseButton = Child.FindVisualChildByName("PART_CloseButton") as Button;
                if (m_CloseButton != null)
                {
                    // Marking the click handled stops it from routing further once the popup has
                    // been closed.
                    m_CloseButton.Click += delegate (object obj, RoutedEventArgs args)
                    {
                        IsOpen = false;
                        args.Handled = true;
                    };
                }
            }

            // Ensure the popup is visible in the window
            Dispatcher.Invoke(new Action(delegate ()
            {
                // Assumes PlacementTarget is a FrameworkElement and Child is a
                // PropertyGridLinkPopupContent; the content must already be loaded so its sizes
                // and screen positions are meaningful.
                var target = PlacementTarget as FrameworkElement;
                var childContent = Child as PropertyGridLinkPopupContent;

                // Nothing to do if the content is not loaded yet
                if (!childContent.IsLoaded)
                    return;

                // Find the screen location of the content
                var targetTopLeft = target.PointToScreen(new Point(0.0, 0.0));
                var targetBottomRight = target.PointToScreen(new Point(target.ActualWidth, target.ActualHeight));
                // Half the target's on-screen height, added to its top below to find its vertical
                // middle.
                var verticalir = (targetBottomRight.Y - targetTopLeft.Y) / 2.0;

                var viewportTopLeft = childContent.PointToScreen(new Point(0.0, 0.0));
                var viewportBottomRight = childContent.PointToScreen(new Point(childContent.ActualWidth, childContent.ActualHeight));
                var childElement = Child.FindVisualChildByName("PART_RightArrow") as Path;
                if (childElement != null)
                {
                    // The content must extend 2 × arrowRadius past the target's top or bottom, and
                    // the top edge is checked first. Example: content top 300, target top 290,
                    // arrow height 10 (radius 5): 300 + 10 >= 290, so VerticalOffset drops by (300
                    // − 290) + 10 = 20, putting the content top at 280, ten above the target.
                    var arrowRadius = childElement.ActualHeight / 2.0;
                    // Check top and bottom edges
                    if (viewportTopLeft.Y + (2.0 * arrowRadius) >= targetTopLeft.Y)
                    {
                        VerticalOffset -= (viewportTopLeft.Y - targetTopLeft.Y) + (2.0 * arrowRadius);
                    }
                    else if (viewportBottomRight.Y - (2.0 * arrowRadius) <= targetBottomRight.Y)
                    {
                        VerticalOffset += (targetBottomRight.Y - viewportBottomRight.Y) + (2.0 * arrowRadius);
                    }

                    // Screen positions are read again because VerticalOffset may just have
                    // changed.
                    viewportTopLeft = childContent.PointToScreen(new Point(0.0, 0.0));
                    viewportBottomRight = childContent.PointToScreen(new Point(childContent.ActualWidth, childContent.ActualHeight));
                    var marginLeft = childElement.Margin.Left;
                    // Top margin, relative to the content's top, that puts the arrow's centre on
                    // the target's middle: target top plus half its height, minus content top,
                    // minus the arrow radius.
                    var marginTop = targetTopLeft.Y + verticalir - viewportTopLeft.Y - arrowRadius;
                    childElement.Margin = new System.Windows.Thickness(marginLeft, marginTop, 0, 0);
                }

                // Move keyboard focus to the content of the popup
                Child.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Next));

            }), DispatcherPriority.Input);
        }

        private void OnClosing(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Close when focus leaves
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is moved into the content when the popup opens, so a later loss of focus, such
            // as a click elsewhere, closes it.
            if (!IsKeyboardFocusWithin)
            {
                IsOpen = false;
            }
        }
    }
}
