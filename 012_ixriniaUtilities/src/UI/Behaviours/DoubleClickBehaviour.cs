/*
 * Makes a double-click in the attached TextBox select all of its text. The handler is hooked when
 * the behavior attaches and unhooked when it detaches.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Utilities.UI.Behaviours
{
    public class DoubleClickBehaviour : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseDoubleClick += AssociatedObjectMouseDoubleClick;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseDoubleClick -= AssociatedObjectMouseDoubleClick;
            base.OnDetaching();
        }

        /// <summary>
        /// Selects the whole text no matter where in the box the click landed.
        /// </summary>
        void AssociatedObjectMouseDoubleClick(object sender, RoutedEventArgs routedEventArgs)
        {
            AssociatedObject.SelectAll();
        }
    }
}
