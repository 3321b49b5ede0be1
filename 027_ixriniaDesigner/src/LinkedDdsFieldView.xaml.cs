using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for LinkedDdsFieldView.xaml
    /// </summary>
    public partial class LinkedDdsFieldView : UserControl
    {
        /// <summary>
        /// Create a new LinkedDdsFieldView
        /// </summary>
        public LinkedDdsFieldView()
        {
            // The view defines no behaviour beyond its markup.
            InitializeComponent();
        }
    }
}
