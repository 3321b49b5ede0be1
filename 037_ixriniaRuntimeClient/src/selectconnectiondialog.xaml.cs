using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Interaction logic for SelectConnectionDialog.xaml
    /// </summary>
    public partial class SelectConnectionDialog : IModalWindowView
    {
        /// <summary>
        /// Modal dialog view hosting the connection selection list.
        /// </summary>
        public SelectConnectionDialog()
        {
            InitializeComponent();
        }
    }
}
