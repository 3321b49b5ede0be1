/*
 * A list view that wraps each item in a MacroEditorListViewItem tied to this list, and that holds
 * a read-only flag and an action combo box element as dependency properties.
 */
namespace ixrinia.IDE
{
    using ixrinia.Controls;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Threading;

    public class MacroEditorListView : ixrinia.Controls.ListView
    {
        public bool IsReadOnly
        {
            get
            {
                return (bool) base.GetValue(IsReadOnlyProperty);
            }
            set
            {
                base.SetValue(IsReadOnlyProperty, value);
            }
        }

        public FrameworkElement ActionComboBox
        {
            get
            {
                return (FrameworkElement) base.GetValue(ActionComboBoxProperty);
            }
            set
            {
                base.SetValue(ActionComboBoxProperty, value);
            }
        }

        /// <summary>
        /// Items that are already MacroEditorListViewItem instances are displayed directly; any
        /// other item gets a container from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MacroEditorListViewItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each generated container receives its owning list.
            return new MacroEditorListViewItem(this);
        }

        /// <summary>
        /// Registered as attached with default false, so IsReadOnly reads false until set.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.RegisterAttached("IsReadOnly", typeof(bool), typeof(MacroEditorListView), new UIPropertyMetadata(false));

        /// <summary>
        /// Defaults to null, so ActionComboBox returns null until an element is assigned.
        /// </summary>
        public static readonly DependencyProperty ActionComboBoxProperty = DependencyProperty.RegisterAttached("ActionComboBox", typeof(FrameworkElement), typeof(MacroEditorListView), new UIPropertyMetadata(null));
    }
}
