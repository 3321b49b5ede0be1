/*
 * Sets up a keyboard details view whose scheme list is sorted ascending as soon as the
 * markup-defined controls exist.
 */
using ixrinia.Configuration;
using ixrinia.ApplicationContext;
using System.ComponentModel;
using ixrinia.Utilities.UI;
using ixrinia.Repository;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for KeyboardDetailsView.xaml
    /// </summary>
    public partial class KeyboardDetailsView
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public KeyboardDetailsView()
        {
            InitializeComponent();
            // Sorts by the property whose name comes from the Name resource string, so the sort
            // key depends on that resource value.
            lvSchemes.Items.SortDescriptions.Add(new SortDescription(ixrinia.Resources.UIStrings.Name, System.ComponentModel.ListSortDirection.Ascending));
        }

    }
}
