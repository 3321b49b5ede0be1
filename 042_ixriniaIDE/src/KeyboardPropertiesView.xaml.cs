/*
 * Sets up a keyboard properties view whose key map list is sorted by a resource-named property,
 * and lets the user insert host key tokens into the conversion text box. A browse button opens a
 * context menu, and each menu item click inserts its header, wrapped in braces, at the caret.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using ixrinia.Configuration;
using ixrinia.RuntimeClient;

namespace ixrinia.IDE
{
    /// <summary>
    /// KeyboardPropertiesView
    /// </summary>
    public partial class KeyboardPropertiesView : PropertiesViewBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public KeyboardPropertiesView()
        {
            InitializeComponent();
            lvKeyMaps.Items.SortDescriptions.Add(new SortDescription(ixrinia.Resources.UIStrings.Description, System.ComponentModel.ListSortDirection.Ascending));
        }

        private void OnHostKeysBrowseClicked(object sender, RoutedEventArgs e)
        {
            contextMenuHostKeys.IsOpen = true;
            // Marks the routed event handled so it stops propagating past this handler.
            e.Handled = true;
        }

        private void OnHostKeysMenuClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem menuItem = (MenuItem)sender;
                // A header of ENTER becomes the token {ENTER}.
                string sKeys = '{' + menuItem.Header.ToString() + '}';
                int iSelectionStart = txtConvertTo.SelectionStart;
                // A start of -1 is treated as the end of the existing text.
                if (iSelectionStart == -1)
                    iSelectionStart = txtConvertTo.Text.Length;
                txtConvertTo.SelectedText = sKeys;
                // Puts the caret just after the inserted token, for example start 3 plus the five
                // characters of {TAB} gives 8.
                txtConvertTo.SelectionStart = iSelectionStart + sKeys.Length;
                txtConvertTo.SelectionLength = 0;
            }
        }
    }
}
