/*
 * A user control whose constructor only builds the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for SubfileMarkerPropertiesView.xaml
    /// </summary>
    public partial class SubfileMarkerPropertiesView : UserControl
    {
        public SubfileMarkerPropertiesView()
        {
            // Creates the XAML-declared child controls; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
