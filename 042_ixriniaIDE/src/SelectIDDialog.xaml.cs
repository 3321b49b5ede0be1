/*
 * Lets the user pick a screen ID to open or choose to create a new one. The array is held as the
 * window's DataContext, and after a true result OverrideForEdit carries the pick, or null for
 * create.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for SelectIDDialog.xaml
    /// </summary>
    public partial class SelectIDDialog : Window
    {
        public SelectIDDialog()
        {
            InitializeComponent();
        }

        public ixrinia.Repository.ScreenID[] Overrides
        {
            get
            {
                return DataContext as Repository.ScreenID[];
            }
            set
            {
                DataContext = value;
            }
        }

        public ixrinia.Repository.ScreenID OverrideForEdit { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Preselects the last entry, so Overrides must be set before the window loads.
            if (Overrides.Length > 0)
                this.lvOverrides.SelectedItem = Overrides[Overrides.Length - 1];
        }

        private void OnCreateClicked(object sender, RoutedEventArgs e)
        {
            OverrideForEdit = null;
            DialogResult = true;
            
        }

        private void OnOpenClicked(object sender, RoutedEventArgs e)
        {
            // With nothing selected this is null, which reads the same as create.
            OverrideForEdit = lvOverrides.SelectedItem as ixrinia.Repository.ScreenID;
            DialogResult = true;
        }        
    }
}
