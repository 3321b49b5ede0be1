/*
 * Declares the screen-ID conflict window, which only loads its XAML and implements the modal-view
 * interface.
 */
using System.Windows;

using ixrinia.Utilities;
using ixrinia.Runtime;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for ScrnIDConflictDialog.xaml
    /// </summary>
    public partial class ScreenIDConflictDialog : Window, IModalWindowView
    {
        public ScreenIDConflictDialog()
        {
            InitializeComponent();
        }
    }
}
